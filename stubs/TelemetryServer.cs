// Stand-in for the telemetry service that SyncPrintJobs posts to: listens on the loopback prefix it is given,
// prints each request's method, path and body, and answers 200.
// Run: dotnet run stubs/TelemetryServer.cs -- http://127.0.0.1:5080/
using System.Net;

using var listener = new HttpListener();
listener.Prefixes.Add(args[0]);
listener.Start();
Console.WriteLine($"Listening on {args[0]}");
while (true)
{
    var context = await listener.GetContextAsync();
    using var reader = new StreamReader(context.Request.InputStream);
    Console.WriteLine($"{context.Request.HttpMethod} {context.Request.Url?.AbsolutePath}");
    Console.WriteLine(await reader.ReadToEndAsync());
    context.Response.StatusCode = 200;
    context.Response.Close();
}
