// Stand-in for FiveM and FXServer: the console program. Usage: FivemHost <server.cfg> [--script <file>]
using System;
using System.IO;
using System.Threading.Tasks;

namespace FivemHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string? cfg = null;
            string? script = null;
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i] == "--script" && i + 1 < args.Length)
                {
                    script = args[++i];
                }
                else
                {
                    cfg ??= args[i];
                }
            }

            if (cfg == null || !File.Exists(cfg))
            {
                Console.Error.WriteLine("usage: FivemHost <server.cfg> [--script <file>]");
                return 2;
            }

            using var host = new Host(cfg);
            host.OnOutput += line => Console.WriteLine(line);
            host.Start();
            Task.Run(() =>
            {
                if (script != null)
                {
                    foreach (var line in File.ReadAllLines(script))
                    {
                        host.Send(line);
                    }
                }

                string? input;
                while ((input = Console.In.ReadLine()) != null)
                {
                    host.Send(input);
                }
            });
            host.Stopped.Wait();
            return 0;
        }
    }
}
