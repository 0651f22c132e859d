/*
 * Plays a script file through a Runner: each line that is not blank and does not start with # is
 * echoed after "> " and passed to Step, and the lines Step returns are printed indented by two
 * spaces.
 */
using System;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Example
{
    public static class Program
    {
        /// <summary>Example.exe SCRIPT [DATA.json]: plays the script, printing after each step the new lines of the log.</summary>
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: Example.exe SCRIPT [DATA.json]");
                return 2;
            }
            // No byte-order mark is written, so the output starts with the first echoed line.
            Console.OutputEncoding = new UTF8Encoding(false);
            var runner = new Runner(args.Length > 1 ? JObject.Parse(File.ReadAllText(args[1])) : null);
            foreach (var line in File.ReadAllLines(args[0]))
            {
                if (line.Trim() == "" || line.TrimStart().StartsWith("#")) continue;
                Console.WriteLine("> " + line);
                foreach (var l in runner.Step(line)) Console.WriteLine("  " + l);
            }
            return 0;
        }
    }
}
