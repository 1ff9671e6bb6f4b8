// Stand-in for the licensing and sign-in service: starts LicenceServer on the loopback port given as the argument.
using System;
using System.Threading;

using var server = new NORRALINServer.LicenceServer(int.Parse(args[0]));
Console.WriteLine($"Licence server stand-in on http://localhost:{args[0]}/ (Ctrl+C ends it)");
Thread.Sleep(Timeout.Infinite);
