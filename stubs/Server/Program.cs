// Stand-in for the app's servers: the start program, which serves data/ on 127.0.0.1 until killed
// or until standard input closes.
using System;
using System.Threading;

namespace ElneTro.Server
{
    /// <summary>
    /// Starts the servers' stand-in on the port given (default 5080) and prints its base URL.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 5080;
            var server = new StandInServer();
            Console.WriteLine(server.Start(port));

            var done = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) =>
            {
                e.Cancel = true;
                done.Set();
            };

            if (StdinIsPipe())
            {
                // A closed pipe on stdin ends the run (stdin of /dev/null does not).
                new Thread(() =>
                {
                    while (Console.In.ReadLine() != null)
                    {
                    }

                    done.Set();
                }) { IsBackground = true }.Start();
            }

            done.Wait();
            server.Stop();
            return 0;
        }

        private static bool StdinIsPipe()
        {
            try
            {
                var target = new System.IO.FileInfo("/proc/self/fd/0").LinkTarget;
                return target != null && target.StartsWith("pipe:", StringComparison.Ordinal);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
