// Stand-in for the maker's 7zDec.exe decompressor: "e <archive>" unpacks flat and "x <archive>" with
// its folders, into the working folder, handed on to 7-Zip's 7zz (Debian's package 7zip).
using System;
using System.Diagnostics;

namespace SevenZipDecoder
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2 || (args[0] != "e" && args[0] != "x"))
            {
                Console.Error.WriteLine("usage: 7zDec e|x <archive>");
                return 1;
            }

            using (var process = Process.Start(new ProcessStartInfo("7zz", $"{args[0]} -y \"{args[1]}\"") { UseShellExecute = false }))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}
