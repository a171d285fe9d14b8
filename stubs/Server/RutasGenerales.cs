// Replacement for the school's REST API: the public routes (customization, terms, programmes,
// campuses, news, moments, images), the token route and the push clients.
using DRAROLIO.Jack.Mobile;

namespace DRAROLIO.Jack.Server
{
    public static class RutasGenerales
    {
        public static void Mapear(WebApplication app, Almacen almacen)
        {
            var datos = almacen.Datos;

            app.MapGet("/api/moviles/personalizacion", () => Respuesta.Json(datos.Personalizacion));

            app.MapGet("/api/moviles/terminos", () => Respuesta.Json(datos.TerminosUrl));

            app.MapGet("/terminos", () => Results.Content(datos.TerminosHtml, "text/html; charset=utf-8"));

            app.MapGet("/imagenes/{nombre}", (string nombre) =>
                almacen.Imagenes.TryGetValue(nombre, out var imagen)
                    ? Results.Bytes(imagen.Bytes, imagen.Tipo)
                    : Respuesta.Error(404, "La imagen no existe."));

            app.MapGet("/api/programas", () => Respuesta.Json(datos.Programas));

            app.MapGet("/api/programas/{codigo:int}", (int codigo) =>
            {
                var programa = datos.Programas.FirstOrDefault(p => p.Id == codigo);
                return programa != null ? Respuesta.Json(programa) : Respuesta.Error(404, "El programa no existe.");
            });

            app.MapGet("/api/sedes", () => Respuesta.Json(datos.Sedes));

            app.MapGet("/api/sedes/{codigo:int}", (int codigo) =>
            {
                var sede = datos.Sedes.FirstOrDefault(s => s.Id == codigo);
                return sede != null ? Respuesta.Json(sede) : Respuesta.Error(404, "La sede no existe.");
            });

            app.MapGet("/api/noticias", (HttpRequest request) =>
                Respuesta.Json(Pagina(datos.Noticias.OrderByDescending(n => n.Date), request)));

            // With page it is a page of moments, newest first; without it, the institution's
            // moment settings (overlay and hashtag).
            app.MapGet("/api/momentos", (HttpRequest request) =>
            {
                if (!request.Query.ContainsKey("page"))
                    return Respuesta.Json(new { OverlayUrl = datos.MomentosOverlayUrl, Hashtag = datos.MomentosHashtag });

                lock (almacen)
                {
                    var pagina = Pagina(datos.Momentos.OrderByDescending(m => m.mom_fecha), request).ToList();
                    foreach (var momento in pagina)
                    {
                        momento.OverlayUrl = datos.MomentosOverlayUrl;
                        momento.Hashtag = datos.MomentosHashtag;
                    }
                    return Respuesta.Json(pagina);
                }
            });

            app.MapPost("/api/momentos", async (HttpRequest request) =>
            {
                if (!request.HasFormContentType)
                    return Respuesta.Error(400, "La foto debe enviarse como multipart/form-data.");
                var form = await request.ReadFormAsync();
                var archivo = form.Files.FirstOrDefault();
                if (archivo == null || archivo.Length == 0)
                    return Respuesta.Error(400, "No se recibió la foto del momento.");

                using var memoria = new MemoryStream();
                await archivo.CopyToAsync(memoria);
                lock (almacen)
                {
                    var momento = new Momento
                    {
                        mom_consecutivoP = datos.Momentos.Select(m => m.mom_consecutivoP).DefaultIfEmpty().Max() + 1,
                        mom_descripcion = request.Query["descripcion"],
                        mom_fecha = DateTime.Now,
                        OverlayUrl = datos.MomentosOverlayUrl,
                        Hashtag = datos.MomentosHashtag
                    };
                    var nombre = "momento-" + momento.mom_consecutivoP + Path.GetExtension(archivo.FileName);
                    almacen.Imagenes[nombre] = (memoria.ToArray(), string.IsNullOrEmpty(archivo.ContentType) ? "application/octet-stream" : archivo.ContentType);
                    momento.image_url = almacen.UrlBase + "/imagenes/" + nombre;
                    datos.Momentos.Add(momento);
                    return Respuesta.Json(momento);
                }
            });

            app.MapPost("/token", async (HttpRequest request) =>
            {
                var form = request.HasFormContentType ? await request.ReadFormAsync() : FormCollection.Empty;
                if (form["grant_type"] != "password")
                    return Respuesta.Json(new { error = "unsupported_grant_type", error_description = "El tipo de autorización no es válido." }, 400);
                if (form["aplentId"] != datos.AplentId)
                    return Respuesta.Json(new { error = "invalid_client", error_description = "La aplicación no pertenece a la institución." }, 400);

                var usuario = datos.Usuarios.FirstOrDefault(u => string.Equals(u.Login, form["username"], StringComparison.OrdinalIgnoreCase) && u.Clave == form["password"]);
                if (usuario == null)
                    return Respuesta.Json(new { error = "invalid_grant", error_description = "El usuario o la contraseña son incorrectos." }, 400);

                return Respuesta.Json(new { access_token = almacen.EmitirToken(usuario), token_type = "bearer", roles = usuario.Roles, userName = usuario.Login });
            });

            app.MapPost("/api/clientes", async (HttpRequest request) =>
            {
                var cliente = await request.ReadFromJsonAsync<ClientePush>();
                if (string.IsNullOrEmpty(cliente?.Id))
                    return Respuesta.Error(400, "El identificador del dispositivo es obligatorio.");
                lock (almacen.Clientes)
                    almacen.Clientes.Add(cliente.Id);
                return Results.Ok();
            });

            app.MapDelete("/api/clientes/{id}", (string id) =>
            {
                lock (almacen.Clientes)
                    return almacen.Clientes.Remove(id) ? Results.Ok() : Respuesta.Error(404, "El dispositivo no está registrado.");
            });
        }

        /// <summary>
        /// The 1-based page of the query's page and pageSize (defaults 1 and 10).
        /// </summary>
        public static IEnumerable<T> Pagina<T>(IEnumerable<T> lista, HttpRequest request)
        {
            var pagina = int.TryParse(request.Query["page"], out var p) ? p : 1;
            var tamano = int.TryParse(request.Query["pageSize"], out var t) ? t : 10;
            if (pagina < 1 || tamano < 1)
                throw new SolicitudInvalidaException(400, "La página y su tamaño deben ser mayores que cero.");
            return lista.Skip((pagina - 1) * tamano).Take(tamano);
        }

        class ClientePush
        {
            public string Id { get; set; }
        }
    }
}
