// Stand-in for the game's server: the console program (dotnet run --project stubs/GameServer -- --port N).
using System;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        /// <summary>
        /// Options: --port N (else GAME_SERVER_PORT, else server_settings.json), --state FILE (keep
        /// the players in that file), --data DIR (the game's src folder). Runs until Ctrl+C.
        /// </summary>
        public static int Main(string[] args)
        {
            int port = 0;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--port")
                {
                    port = Blueprints.ParseInt(args[i + 1], 0);
                }
                else if (args[i] == "--state")
                {
                    PlayerStore.StatePath = args[i + 1];
                }
                else if (args[i] == "--data")
                {
                    Blueprints.DataRoot = args[i + 1];
                }
            }
            if (port == 0)
            {
                port = Server.ReadPort();
            }
            if (port == 0)
            {
                Console.Error.WriteLine("no port: pass --port N or set " + Server.PORT_ENV);
                return 1;
            }

            ServerHandle handle = Server.Start(port);
            Console.WriteLine("game server on " + handle.Url + " (data " + Blueprints.DataRoot + ")");
            ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => stop.Set();
            stop.WaitOne();
            handle.Stop();
            return 0;
        }
    }
}
