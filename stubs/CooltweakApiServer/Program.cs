// Stand-in for the product's web API server: starts ApiServer from the command line.
//   mono CooltweakApiServer.exe [--version 2.1.0] [--packs <folder of *.locale>] [--port 8080]
using System;

namespace CooltweakApiServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string version = "2.1.0", packs = null;
            int port = 0;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--version": version = args[i + 1]; break;
                    case "--packs": packs = args[i + 1]; break;
                    case "--port": port = int.Parse(args[i + 1]); break;
                    default: Console.Error.WriteLine("Unknown option " + args[i]); return 2;
                }
            }
            using (ApiServer server = new ApiServer(version, packs, port).Start())
            {
                Console.WriteLine("Cooltweak API stand-in {0} on {1} ({2} language packs); Enter stops it.", version, server.Url, server.Packs.Count);
                Console.ReadLine();
            }
            return 0;
        }
    }
}
