// Stand-in for the vendor's setup programs (products, PostgreSQL and the default base): it
// appends its own file name and its arguments to setup.log beside itself and exits 0, so the
// installer's silent installs run through on Windows and under Mono alike.
using System;
using System.IO;
using System.Reflection;

namespace Setup
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var exe = Assembly.GetEntryAssembly().Location;
            var log = Path.Combine(Path.GetDirectoryName(exe), "setup.log");

            File.AppendAllText(log, Path.GetFileName(exe) + " " + string.Join(" ", args) + Environment.NewLine);
            return 0;
        }
    }
}
