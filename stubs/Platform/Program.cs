// Stand-in for the phone launching the app: the start program. It starts the servers' stand-in
// (or uses one given), points the app at it, starts the app on the phone stand-in, shows each
// navigation, alert and action sheet, and takes answers and a few commands from standard input.
using System;
using System.Threading;
using ElneTro.Server;
using Plugin.Settings;

namespace ElneTro.Platform
{
    /// <summary>
    /// Runs the app on the phone stand-in:
    /// ElneTro.Platform [--server URL] [--group 96DUR] [--settings FILE] [restaurant://...]
    /// Standard input: answers to alerts and sheets (a number or a button's text), else the commands
    /// "go ROUTE", "back", "quit".
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string server = null;
            string group = "96DUR";
            string link = null;
            for (var i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--server":
                        server = args[++i];
                        break;
                    case "--group":
                        group = args[++i];
                        break;
                    case "--settings":
                        CrossSettings.FilePath = args[++i];
                        break;
                    default:
                        if (args[i].StartsWith("restaurant://", StringComparison.Ordinal))
                        {
                            link = args[i];
                        }
                        else
                        {
                            Console.Error.WriteLine("usage: ElneTro.Platform [--server URL] [--group ID] [--settings FILE] [restaurant://...]");
                            return 2;
                        }

                        break;
                }
            }

            StandInServer standIn = null;
            if (server == null)
            {
                standIn = new StandInServer();
                server = standIn.Start();
                Console.WriteLine("[Server] stand-in at " + server);
            }

            Phone.UseServer(server, group);
            Console.WriteLine("[Settings] " + CrossSettings.FilePath);

            var done = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) =>
            {
                e.Cancel = true;
                done.Set();
            };

            // The app ended itself (its process killed, as its exit asks): so does its start.
            Android.OS.Process.Killed += pid => done.Set();
            Phone.AnswerFromConsole = true;
            Phone.Start();
            if (link != null)
            {
                Phone.OpenLink(link);
            }

            new Thread(() => ReadConsole(done)) { IsBackground = true, Name = "console" }.Start();
            done.Wait();
            standIn?.Stop();
            return 0;
        }

        private static void ReadConsole(ManualResetEventSlim done)
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                if (Phone.ConsoleLine(line))
                {
                    continue;
                }

                var words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
                var command = words.Length > 0 ? words[0] : string.Empty;
                try
                {
                    if (command == "quit")
                    {
                        break;
                    }
                    else if (command == "go" && words.Length == 2)
                    {
                        Phone.GoTo(words[1]).Wait();
                    }
                    else if (command == "back")
                    {
                        Phone.Back();
                    }
                    else if (command.Length > 0)
                    {
                        Console.WriteLine("commands: go ROUTE | back | quit (or an answer when asked)");
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("[Console] " + ex.GetBaseException().Message);
                }
            }

            if (line != null)
            {
                done.Set();
                return;
            }

            // Standard input ended: questions from now on are dismissed; the run goes on until killed.
            Phone.AnswerFromConsole = false;
            while (Phone.ConsoleLine(null))
            {
            }
        }
    }
}
