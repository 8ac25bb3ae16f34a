// Stands in for the phone: runs the app on the Android stand-in and takes a person's commands, one a line.
using System;
using System.IO;

namespace Device
{
    public static class Program
    {
        /// <summary>
        /// The first argument, if any, is the phone's data folder (default: dorvedor-device in the temp folder).
        /// </summary>
        public static void Main(string[] args)
        {
            string dataDir = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "dorvedor-device");
            Console.WriteLine("commands: " + Phone.Commands + " | quit");
            Console.Write(Phone.Start(dataDir));
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                Console.Write(Phone.Execute(line));
            }
        }
    }
}
