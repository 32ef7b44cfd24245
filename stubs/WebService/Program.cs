// Starts the stand-in web service with webservice.json beside it; Ctrl+C ends it.
using WebService;

var settings = WebServiceSettings.Load(Path.Combine(AppContext.BaseDirectory, "webservice.json"));
using var server = new StandInServer(settings);
server.Start();
Console.WriteLine($"Stand-in web service on http://localhost:{settings.Port}/, Ctrl+C ends it");
await Task.Delay(Timeout.Infinite);
