// Stand-in for the phone itself: PhoneHost.exe [--data DIR] [launch-uri] starts the app in DIR
// (default phone-data) and reads the user's lines from standard input (see Shell).
using System;
using System.IO;

namespace PhoneHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var data = "phone-data";
            string launchUri = null;
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
                else launchUri = args[i];
            }
            var shell = new Shell();
            Write(shell.Start(Path.GetFullPath(data), launchUri));
            string line;
            while (!shell.Closed && (line = Console.ReadLine()) != null)
                Write(shell.Run(line));
            if (!shell.Closed) Write(shell.Run("quit"));
            return 0;
        }

        private static void Write(System.Collections.Generic.IEnumerable<string> lines)
        {
            foreach (var line in lines) Console.WriteLine(line);
            Console.Out.Flush();
        }
    }
}
