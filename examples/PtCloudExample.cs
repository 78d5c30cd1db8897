using System;
using System.IO;
using AnPtCloudEngine;

namespace Examples
{
    /// <summary>ptcloud in.las out.obj: LAS -> PLY mesh (PoissonRecon + SurfaceTrimmer stand-ins) -> OBJ with vertex colours.</summary>
    public static class PtCloudExample
    {
        public static int Run(string[] args)
        {
            if (args.Length < 2) { Console.Error.WriteLine("usage: ptcloud in.las out.obj"); return 2; }
            // The engine starts its tools in the temp folder: like the library's callers, hand it full paths.
            string lasPath = Path.GetFullPath(args[0]), objPath = Path.GetFullPath(args[1]);
            AnPtCloudEngineStatus s;
            LASFile las = LASFile.Load(lasPath, out s);
            if (s != AnPtCloudEngineStatus.Success) { Console.Error.WriteLine(s + ": " + ErrorMngr.LastError); return 1; }
            Console.WriteLine("LAS: {0} points, format {1}", las.PointsCount, las.Format);

            string ply = Path.ChangeExtension(objPath, ".ply");
            s = AnLAS2Mesh.ConvertToPLYMesh(las, PoissonExportationParams.DefaultPreset, ply, -1, cProgressCallback: (msg, i, n) => Console.WriteLine("  {0} ({1}/{2})", msg, i, n));
            PLYFile mesh = s == AnPtCloudEngineStatus.Success ? PLYFile.Load(ply, out s) : null;
            if (s == AnPtCloudEngineStatus.Success)
                s = mesh.ConvertToOBJ(objPath);
            if (s != AnPtCloudEngineStatus.Success) { Console.Error.WriteLine(s + ": " + ErrorMngr.LastError); return 1; }
            Console.WriteLine("OBJ: {0} vertices, {1} triangles -> {2}", mesh.VerticesCount, mesh.TrianglesCount, objPath);
            return 0;
        }
    }
}
