// Starts the stand-ins of stubs/: the MongoDB server (default 127.0.0.1:27017) and the name-recognition service
// (default 127.0.0.1:8085). Usage: dotnet run --project stubs/StandIns [-- mongoPort recognitionPort]
using System;
using System.Threading;
using StandIns;

int mongoPort = args.Length > 0 ? int.Parse(args[0]) : 27017;
int recognitionPort = args.Length > 1 ? int.Parse(args[1]) : 8085;
using var mongo = MongoStandIn.Start(mongoPort);
using var recognition = RecognitionStandIn.Start(recognitionPort);
Console.WriteLine($"MongoDB stand-in listening on mongodb://127.0.0.1:{mongo.Port}");
Console.WriteLine($"Recognition stand-in listening on {recognition.Url}");
Thread.Sleep(Timeout.Infinite);
