// Stand-in for GaltaNorUpdater.exe, the maker's updater, which can't be had here. It updates
// nothing: it writes that it was called, and with what, to GaltaNorUpdater.log beside itself and
// to stdout, and exits 0.
using System;
using System.IO;

namespace com.selmelin.stubs
{
    static class Updater
    {
        static void Main(string[] args)
        {
            string line = "GaltaNorUpdater called with: " + string.Join(" ", args);
            File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GaltaNorUpdater.log"), line + Environment.NewLine);
            Console.WriteLine(line);
        }
    }
}
