// Replacement for the school's REST API: builds and starts the server on a given address, for the
// console program and for tests that run it in-process.
using Newtonsoft.Json;

namespace DRAROLIO.Jack.Server
{
    /// <summary>
    /// Starts the replacement of the school's REST API with a fresh copy of data.json; every change
    /// stays in memory until the app is stopped.
    /// </summary>
    public static class JackServer
    {
        /// <summary>
        /// Builds the app, binds it to url (e.g. "http://127.0.0.1:5080"), starts it and returns it;
        /// the caller stops it with StopAsync/DisposeAsync.
        /// </summary>
        public static WebApplication Start(string url)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.WebHost.UseUrls(url);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var app = builder.Build();

            var almacen = Almacen.Cargar(Path.Combine(AppContext.BaseDirectory, "data.json"), url);

            app.Use(async (context, next) =>
            {
                try
                {
                    Verificar(context, almacen);
                    await next();
                }
                catch (SolicitudInvalidaException ex)
                {
                    await Escribir(context, ex.Estado, ex.Message);
                }
                catch (Exception ex) when (!context.Response.HasStarted)
                {
                    await Escribir(context, 500, "Ocurrió un error en el servidor: " + ex.Message);
                }
            });

            RutasGenerales.Mapear(app, almacen);
            RutasResultados.Mapear(app, almacen);
            RutasEvaluaciones.Mapear(app, almacen);

            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        /// <summary>
        /// Checks the Aplent header on the API routes (the push clients routes send it empty) and
        /// the bearer token on the results and evaluations routes; the token's user is kept in
        /// context.Items["usuario"]. A failed check throws the 401 reply.
        /// </summary>
        static void Verificar(HttpContext context, Almacen almacen)
        {
            var ruta = context.Request.Path;
            var esApi = ruta.StartsWithSegments("/api") || ruta.StartsWithSegments("/token");
            if (esApi && !ruta.StartsWithSegments("/api/clientes") && context.Request.Headers["Aplent"] != almacen.Datos.AplentId)
                throw new SolicitudInvalidaException(401, "La aplicación no está autorizada para consultar la información de la institución.");

            if (ruta.StartsWithSegments("/api/resultados") || ruta.StartsWithSegments("/api/evaluaciones"))
            {
                var autorizacion = context.Request.Headers.Authorization.ToString();
                var token = autorizacion.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? autorizacion.Substring(7).Trim() : null;
                var usuario = almacen.UsuarioDelToken(token);
                if (usuario == null)
                    throw new SolicitudInvalidaException(401, "La sesión no es válida o ha expirado, inicie sesión nuevamente.");
                context.Items["usuario"] = usuario;
            }
        }

        static Task Escribir(HttpContext context, int estado, string mensaje)
        {
            context.Response.StatusCode = estado;
            context.Response.ContentType = "application/json";
            return context.Response.WriteAsync(JsonConvert.SerializeObject(new { Message = mensaje }));
        }
    }

    /// <summary>
    /// Replies serialized with Newtonsoft.Json, as the app reads them: char as a one-char string,
    /// and the client models' [JsonIgnore] helpers left out.
    /// </summary>
    public static class Respuesta
    {
        public static IResult Json(object valor, int estado = 200)
        {
            return Results.Text(JsonConvert.SerializeObject(valor), "application/json", statusCode: estado);
        }

        public static IResult Error(int estado, string mensaje)
        {
            return Json(new { Message = mensaje }, estado);
        }
    }

    /// <summary>
    /// Thrown by a route to answer with a status and a {"Message"} body.
    /// </summary>
    public class SolicitudInvalidaException : Exception
    {
        public SolicitudInvalidaException(int estado, string mensaje) : base(mensaje)
        {
            Estado = estado;
        }

        public int Estado { get; }
    }
}
