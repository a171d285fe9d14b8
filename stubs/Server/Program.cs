// Replacement for the school's REST API: `dotnet run --project stubs/Server` serves it on the
// app's API address (JACK_API_URL, the setting RestRequestHandler reads) until Ctrl+C.
using DRAROLIO.Jack.Mobile;
using DRAROLIO.Jack.Server;

var app = JackServer.Start(RestRequestHandler.ApiUrl);
Console.WriteLine("Servidor de Jack en " + RestRequestHandler.ApiUrl);
await app.WaitForShutdownAsync();
