using System;

// dotnet run --project example -- WORLD.json: one command a line from standard input.
var host = new Example.Host(args.Length > 0 ? args[0] : "example/world.json");
for (string line; (line = Console.ReadLine()) != null;) Console.Write(host.Run(line));
