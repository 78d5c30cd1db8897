using System;
using System.IO;
using Obj2Drc;

namespace Examples
{
    /// <summary>obj2drc in.obj outFolder: unpacks the OBJ as a web-viewer project (one .drc per material, model json, sceneinfo.json).</summary>
    public static class Obj2DrcExample
    {
        public static int Run(string[] args)
        {
            if (args.Length < 2) { Console.Error.WriteLine("usage: obj2drc in.obj outFolder"); return 2; }
            Obj2DrcAPI.UnpackAsProject(args[0], args[1]);
            foreach (string f in Directory.GetFiles(args[1]))
                Console.WriteLine("{0} ({1} bytes)", f, new FileInfo(f).Length);
            return 0;
        }
    }
}
