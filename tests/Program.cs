// Runs the tests, then ends the process at once: Mono, ending its runtime, can crash on the runner's
// last timer and turn a run that passed into one that failed.
using System;
using System.Runtime.InteropServices;
using Xunit.Runner.InProc.SystemConsole;

namespace Tests
{
    internal static class Program
    {
        public static int Main(string[] args)
        {
            int result = ConsoleRunner.Run(args).GetAwaiter().GetResult();
            Console.Out.Flush();
            _exit(result);
            return result;
        }

        [DllImport("libc")]
        private static extern void _exit(int status);
    }
}
