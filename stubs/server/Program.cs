// Replaces the shop's backend: starts the stand-in server on 127.0.0.1, port from env TORRITEC_PORT (default 5080).

int port = int.TryParse(Environment.GetEnvironmentVariable("TORRITEC_PORT"), out var p) ? p : 5080;
var app = TorriTecServer.Create(port);
await app.StartAsync();
Console.WriteLine("TorriTec backend listening on " + string.Join(", ", app.Urls));
await app.WaitForShutdownAsync();
