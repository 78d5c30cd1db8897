using System;
using System.IO;
using System.Linq;
using NorvaRa;

namespace Examples
{
    /// <summary>norvara &lt;in.obj&gt; &lt;out.obj&gt; [resolution]: maps texture coordinates through the UV mapper (stand-in beside Examples.exe).</summary>
    public static class NorvaRaExample
    {
        public static int Run(string[] args)
        {
            if (args.Length < 2) { Console.Error.WriteLine("usage: norvara <in.obj> <out.obj> [resolution]"); return 2; }
            string csIn = Path.GetFullPath(args[0]), csOut = Path.GetFullPath(args[1]);
            // The wrapper starts the mapper by bare name: run from the folder that holds it.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            int nExit = NorvaRaWrapper.GenerateUV(csIn, csOut, args.Length > 2 ? int.Parse(args[2]) : 40);
            Console.WriteLine("exit code: " + nExit);
            if (File.Exists(csOut))
                Console.WriteLine("vt lines: " + File.ReadLines(csOut).Count(l => l.StartsWith("vt ")));
            return nExit;
        }
    }
}
