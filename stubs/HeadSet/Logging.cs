// Stands in for the host softphone's log: one line a call, to standard error.
using System;

namespace HeadSet.Log
{
    public static class Logging
    {
        public static void WriteTrace(string tag, string text)
        {
            Console.Error.WriteLine(tag + " TRACE " + text);
        }

        public static void WriteError(string tag, int code, string text)
        {
            Console.Error.WriteLine(tag + " ERROR " + code + " " + text);
        }
    }
}
