// Stand-in for the activation server, which cannot be had here. It listens on 127.0.0.1 at the
// port given on its command line and refuses every activation and trial request, so no licence
// key ever comes from it. Usage: dotnet run --project stubs/ActivationServer -- PORT
using System.Net;
using System.Text;
using System.Text.Json;

var port = args.Length == 1 && int.TryParse(args[0], out var given) ? given : 5080;
using var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/");
listener.Start();
Console.WriteLine($"Serveur d’activation de remplacement sur http://127.0.0.1:{port}/ (refuse toute demande)");

while (true)
{
    var context = await listener.GetContextAsync();
    var message = context.Request.Url?.AbsolutePath.TrimEnd('/') == "/trial"
        ? "Essai refusé : ce serveur d’activation de remplacement n’émet aucune licence."
        : "Activation refusée : ce serveur d’activation de remplacement n’émet aucune licence.";
    var body = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(new { LicenseKey = (string?)null, Message = message }));
    context.Response.StatusCode = (int)HttpStatusCode.Forbidden;
    context.Response.ContentType = "application/json; charset=utf-8";
    await context.Response.OutputStream.WriteAsync(body);
    context.Response.Close();
}
