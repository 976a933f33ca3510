// Stand-in for the app's servers: runs the server alone (`dotnet run --project stubs/Server [port]`).
var url = StubServer.ServerApp.Start(args.Length > 0 ? int.Parse(args[0]) : 5080);
Console.WriteLine("Listening on " + url);
Thread.Sleep(Timeout.Infinite);
