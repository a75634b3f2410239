// Stand-in of the game's server (a Pomelo game server behind an HTTP gate), which is not part of the
// tree and is not rebuilt: a plain program that lets the game's own code run against it, on
// 127.0.0.1 only. The gate answers /game.check and /game.login; the connector speaks the line-JSON
// wire format of stubs/Plugins' PomeloClient; the accounts live in memory, seeded from seed.json.
//   GameServer [--gate-port 8106] [--port 3010] [--data seed.json] [--guide-step N]
// Runs until killed or until its standard input closes (an input that is /dev/null is not read).
using System;
using System.IO;
using System.Threading;
using SimpleJson;

namespace GameServer
{
    static class Program
    {
        static int Main(string[] args)
        {
            int gatePort = 8106, port = 3010;
            string data = null;
            int guideStep = -1;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--gate-port": gatePort = int.Parse(args[i + 1]); break;
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--data": data = args[i + 1]; break;
                    case "--guide-step": guideStep = int.Parse(args[i + 1]); break;
                    default:
                        Console.Error.WriteLine("usage: GameServer [--gate-port N] [--port N] [--data FILE] [--guide-step N]");
                        return 2;
                }
            }
            Server server = new Server(data);
            // a new account starts at this step of the new-player guide (1000: past it, in the city)
            if (guideStep >= 0)
                ((JsonObject)server.Seed["newPlayer"])["guideStep"] = guideStep;
            server.Start(gatePort, port);
            Console.WriteLine("[GameServer] gate http://127.0.0.1:{0}/  connector 127.0.0.1:{1}", server.GatePort, server.Port);

            bool devNull = false;
            try { devNull = File.Exists("/proc/self/fd/0") && new FileInfo("/proc/self/fd/0").LinkTarget == "/dev/null"; }
            catch (Exception) { }
            if (devNull) Thread.Sleep(Timeout.Infinite);
            while (Console.In.ReadLine() != null) { }
            server.Stop();
            return 0;
        }
    }
}
