// Stand-in for the Android platform's process calls, with which the app's head ends the app.
// Off a phone the app runs inside a host (the start program, a test run) that killing this
// process would end too: the call writes one line and hands the ending to the host through Killed.
using System;

namespace Android.OS
{
    /// <summary>
    /// The app's process.
    /// </summary>
    public class Process
    {
        /// <summary>
        /// Raised by KillProcess with the process id: the platform stand-in ends the app there.
        /// </summary>
        public static event Action<int> Killed;

        public static int MyPid()
        {
            return System.Diagnostics.Process.GetCurrentProcess().Id;
        }

        public static void KillProcess(int pid)
        {
            Console.Out.WriteLine("[Process] kill " + pid);
            Killed?.Invoke(pid);
        }
    }
}
