// Local stand-in for the app's servers: runs LocalServer by hand until Enter is pressed.
using System;
using System.IO;

namespace FoodJournal.Server.Host
{
    public static class Program
    {
        /// <summary>
        /// Arguments: the root folder (default "server-data") and the port (default: a free one).
        /// </summary>
        public static void Main(string[] args)
        {
            var root = Path.GetFullPath(args.Length > 0 ? args[0] : "server-data");
            using (var server = new LocalServer(root, args.Length > 1 ? int.Parse(args[1]) : 0))
            {
                Console.WriteLine($"Serving {root} at {server.BaseAddress}; press Enter to stop.");
                Console.ReadLine();
            }
        }
    }
}
