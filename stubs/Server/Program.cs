// Stands in for the rental service's server: runs it at the core's default server url (config.json),
// or at the url given as the first argument.
string url = args.Length > 0 ? args[0] : "http://127.0.0.1:5080";
var app = Server.RentalServer.Start(url);
Console.WriteLine($"Rental server stand-in listening on {url}; Ctrl+C stops it.");
app.WaitForShutdown();
