using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Text;


using System.IO;
using System.Text;
using System.Diagnostics;
using System.Collections.Generic;
using System;
using LibLAS;

namespace AnPtCloudEngine
{
    /// <summary>
    /// Engine vers. is XX.XX, format month year.
    /// </summary>
    public static class AnVersionInfo
    {
        public const float AN_VER = 2;
        /// <summary>
        /// Engine version, read as month and year in the form XX.XX (10.02 is month 10 of year 02).
        /// It is written into the OBJ header next to AN_VER.
        /// </summary>
        public const float ENGINE_VER = 10.02f;
    }


    /// <summary>
    /// Status error enum.
    /// </summary>
    public enum AnPtCloudEngineStatus {
        /// <summary>
        /// Success is 0, so callers can treat any non-zero status as a failure. Each later member
        /// takes the next integer in order, so reordering them changes the numeric values.
        /// </summary>
        Success=0,
        Error,
        InvalidPoissonParams,
        InvalidFileIn,
        InvalidFileOut,
        FileNotFound,
        InvalidFileContent,
        InvalidParam,
        InvalidString,
        InvalidLAS,
        InvalidPLY,
        InvalidVersion
    }

    /// <summary>
    /// Global error manager. Return last exception raised.
    /// Each method return an info status, <see cref="AnPtCloudEngineStatus"/>.
    /// </summary>
    public static class ErrorMngr
    {
        /// <summary>
        /// Return the exception who crash the last operation.
        /// Info: Await exception also with status success (the exception was captured by the engine for normal behaviour
        /// but status crashed).
        /// </summary>
        public static Exception LastError { get; internal set; }
    }

    /// <summary>
    /// Relative orientation of the only boundary which is taken int account.
    /// </summary>
    public enum PoissonBoundaryType
    {
        /// <summary>
        /// Allows function/gradient to have discontinuities along the top edge.
        /// </summary>
        Free = 1,
        /// <summary>
        /// Forces the function to obtain values of 0 along the top edge.
        /// </summary>
        Dirichlet = 2,
        /// <summary>
        /// Forces the function's gradient to vanish along the top edge (so there are no boundary artifacts).
        /// </summary>
        Neumann = 3
    }


    /// <summary>
    /// Shared argument checks. Each returns a status and never throws, so callers can map a failure
    /// to their own status code.
    /// </summary>
    public static class ValidationUtil
    {
     
        public static AnPtCloudEngineStatus ValidateString(string cs)
        {
            if (String.IsNullOrEmpty(cs))
                return AnPtCloudEngineStatus.InvalidString;
            else
                return AnPtCloudEngineStatus.Success;
        }

        /// <summary>
        /// Runs the null/empty check before touching the file system, so an empty path reports
        /// InvalidString rather than FileNotFound.
        /// </summary>
        public static AnPtCloudEngineStatus ValidateFile(string csFile)
        {
            AnPtCloudEngineStatus s = ValidateString(csFile);
            if (s != AnPtCloudEngineStatus.Success)
                return s;

            if (!File.Exists(csFile))
                return AnPtCloudEngineStatus.FileNotFound;
            else
                return AnPtCloudEngineStatus.Success;
        }

        /// <summary>
        /// A null object is InvalidParam. An object whose Load failed stays non-null with IsLoaded
        /// false, and that case is reported separately as InvalidLAS.
        /// </summary>
        public static AnPtCloudEngineStatus ValidateLAS(LASFile cInfo)
        {
            if (cInfo == null)
                return AnPtCloudEngineStatus.InvalidParam;
            if (!cInfo.IsLoaded)
                return AnPtCloudEngineStatus.InvalidLAS;
            return AnPtCloudEngineStatus.Success;
        }


    }

    /// <summary>
    /// Poisson supported programs (.exe).
    /// </summary>
    public enum AnPoissonExecutable
    {
        PoissonRecon,
        SurfaceTrimmer
    }

    /// <summary>
    /// Poisson library wrapper.
    /// </summary>
    public static class AnPtCloudEngine
    {
        /// <summary>
        /// Defaults for the SurfaceTrimmer --trim and --smooth values, used as the default
        /// parameter values of RunSurfaceTrimmer and ConvertToPLYMesh.
        /// </summary>
        public const uint DEF_SURFACETRIMMER_TRIM = 6;
        public const uint DEF_SURFACETRIMMER_SMOOTH = 5;


        /// <summary>
        /// Start to PoissonRecon.exe process with default parameters.
        /// </summary>
        /// <param name="csFileNameIn">Input .ply file path.</param>
        /// <param name="csFileNameOut">Output .ply file path.</param>
        /// <param name="bPolygonMesh">Use polygon mesh (flag --polygonMesh) ? False by default.</param>
        /// <returns>Engine status.</returns>
        public static AnPtCloudEngineStatus RunPoissonRecon(string csFileNameIn, string csFileNameOut, bool bPolygonMesh = false)
        {
            if (ValidationUtil.ValidateFile(csFileNameIn) != AnPtCloudEngineStatus.Success)
                return AnPtCloudEngineStatus.InvalidFileIn;
            if (ValidationUtil.ValidateString(csFileNameOut) != AnPtCloudEngineStatus.Success)
                return AnPtCloudEngineStatus.InvalidFileOut;

            try {
      

                // With bPolygonMesh false the format leaves a trailing space, which does not
                // change the argument list. The file paths are quoted so that paths with spaces
                // reach the tool as single arguments.
                string csArgs = String.Format("--in \"{0}\" --out \"{1}\" --density --colors {2}", csFileNameIn, csFileNameOut, bPolygonMesh ? "--polygonMesh" : "");
                // A non-zero exit code is turned into an exception so that it takes the same catch
                // path as a launch failure and is recorded in ErrorMngr.LastError.
                if(!_runExe(AnPoissonExecutable.PoissonRecon, "poissonrecon.exe", csArgs))
                    throw new Exception("PoissonRecon: Crash!");

            } catch (Exception e)
            {
                ErrorMngr.LastError = e;
                return AnPtCloudEngineStatus.Error;
            }

            return AnPtCloudEngineStatus.Success;
        }

        /// <summary>
        /// Same run as the simple overload, but the tool options come from
        /// cAdvancedParams.ToString(). A null parameter set is rejected before anything is
        /// launched.
        /// </summary>
        public static AnPtCloudEngineStatus RunPoissonRecon(string csFileNameIn, string csFileNameOut, PoissonExportationParams cAdvancedParams)
        {
            if (ValidationUtil.ValidateFile(csFileNameIn) != AnPtCloudEngineStatus.Success)
                return AnPtCloudEngineStatus.InvalidFileIn;
            if (ValidationUtil.ValidateString(csFileNameOut) != AnPtCloudEngineStatus.Success)
                return AnPtCloudEngineStatus.InvalidFileOut;
            if (cAdvancedParams == null)
                return AnPtCloudEngineStatus.InvalidPoissonParams;

            try
            {

                // "--density --colors" is always passed, and the preset's options are appended
                // after it. ExtraData from the preset therefore ends up last on the command line.
                string csArgs = String.Format("--in \"{0}\" --out \"{1}\" --density --colors {2}",
                    csFileNameIn, csFileNameOut, cAdvancedParams.ToString());
                if (!_runExe(AnPoissonExecutable.PoissonRecon, "poissonrecon.exe", csArgs))
                    throw new Exception("PoissonRecon: Crash!");

            }
            catch (Exception e)
            {
                ErrorMngr.LastError = e;
                return AnPtCloudEngineStatus.Error;
            }

            return AnPtCloudEngineStatus.Success;
        }



        /// <summary>
        /// Start to SurfaceTrimmer.exe process with user parameters.
        /// </summary>
        /// <param name="csFileNameIn">Input .ply file path.</param>
        /// <param name="csFileNameOut">Output .ply file path.</param>
        /// <param name="bPolygonMesh">Use polygon mesh (flag --polygonMesh) ? False by default.</param>
        /// <param name="nTrim">Trimming threshold (parameter --trim) ? Default 6.</param>
        /// <param name="nSmooth">Smooth the (non-polygon) mesh (parameter --smooth) ? Default 5.</param>
        /// <returns>Engine status.</returns>
        public static AnPtCloudEngineStatus RunSurfaceTrimmer(string csFileNameIn, string csFileNameOut, bool bPolygonMesh = false, uint nTrim = DEF_SURFACETRIMMER_TRIM, uint nSmooth = DEF_SURFACETRIMMER_SMOOTH)
        {
            if (ValidationUtil.ValidateFile(csFileNameIn) != AnPtCloudEngineStatus.Success)
                return AnPtCloudEngineStatus.InvalidFileIn;
            if (ValidationUtil.ValidateString(csFileNameOut) != AnPtCloudEngineStatus.Success)
                return AnPtCloudEngineStatus.InvalidFileOut;
      

            try {

                // nTrim and nSmooth are unsigned, so negative values cannot reach the command
                // line. A value of 0 is passed through unchanged.
                string csArgs = String.Format("--in \"{0}\" --out \"{1}\" --trim {2} --smooth {3} {4}",
                    csFileNameIn, csFileNameOut, nTrim, nSmooth, bPolygonMesh ? "--polygonMesh" : "");
                if (!_runExe(AnPoissonExecutable.SurfaceTrimmer, "surfacetrimmer.exe", csArgs))
                    throw new Exception("PoissonRecon: SurfaceTrimmer!");

            } catch (Exception e)
            {
                ErrorMngr.LastError = e;
                return AnPtCloudEngineStatus.Error;
            }

            return AnPtCloudEngineStatus.Success;
        }

        /// <summary>
        /// Returns null for an enum value with no case. _runExe would then fail on buff.Length, and
        /// that exception surfaces through the caller's catch block.
        /// </summary>
        private static byte[] _getExe(AnPoissonExecutable eExe)
        {
            switch (eExe)
            {
                case AnPoissonExecutable.PoissonRecon: return ExeResources.PoissonRecon;
                case AnPoissonExecutable.SurfaceTrimmer: return ExeResources.SurfaceTrimmer;
            }
            return null;
        }

        /// <summary>
        /// Extracts the embedded executable into a fresh per-call GUID folder under the temp path,
        /// runs it to completion, and deletes the folder afterwards. Because each call gets its own
        /// folder, concurrent runs never share an exe file.
        /// </summary>
        private static bool _runExe(AnPoissonExecutable exe, string csExeName, string csArgs)
        {
            string csTempDir = System.IO.Path.GetTempPath();
            string csExeDir = Path.Combine(csTempDir, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(csExeDir);

            try
            {
                string csExePath = Path.Combine(csExeDir, csExeName);
                byte[] buff = _getExe(exe);
                // CreateNew throws if the file already exists instead of overwriting it. The
                // folder was just created, so the file can only exist already if something else is
                // writing there.
                using (FileStream fs = new FileStream(csExePath, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                {
                    fs.Write(buff, 0, buff.Length);
                }

                // UseShellExecute=false is needed here to run without a window. With it set this
                // way, Verb has no effect.
                using (Process proc = Process.Start(new ProcessStartInfo
                {
                    FileName = csExePath,
                    Arguments = csArgs,
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    WorkingDirectory = csTempDir,
                    Verb = "runas",
                    WindowStyle = ProcessWindowStyle.Hidden
                }))
                {
                    // Blocks with no timeout. A tool that hangs stalls the calling thread
                    // indefinitely.
                    proc.WaitForExit();
                    return proc.ExitCode == 0;
                }
            }
            finally
            {
                // Runs even when writing or starting the exe throws, so the extracted binary does
                // not stay behind in the temp folder.
                _deleteDir(csExeDir);
            }
        }

        /// <summary>
        /// Best effort. A folder that is still locked, or one without delete rights, is left in
        /// place silently rather than replacing the result of the run.
        /// </summary>
        private static void _deleteDir(string csDir)
        {
            try
            {
                Directory.Delete(csDir, true);
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }
    }


    /// <summary>
    /// Vector3 simple structure.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public struct Vector3<T>
    {
        /// <summary>
        /// X component.
        /// </summary>
        public T x;
        /// <summary>
        /// Y component.
        /// </summary>
        public T y;
        /// <summary>
        /// Z component.
        /// </summary>
        public T z;

        public Vector3(T X, T Y, T Z)
        {
            x = X;
            y = Y;
            z = Z;
        }

    }

    /// <summary>
    /// Color structure.
    /// </summary>
    public struct Color
    {
        /// <summary>
        /// R component.
        /// </summary>
        public float r;
        /// <summary>
        /// G component.
        /// </summary>
        public float g;
        /// <summary>
        /// B component.
        /// </summary>
        public float b;

        public Color(float R, float G, float B)
        {
            r = R;
            g = G;
            b = B;
        }

        public static Color FromLASColor(LASColor cColor)
        {
            Color c = new Color(cColor.R, cColor.G, cColor.B);
            // If any channel is above 255 the colours are treated as 16-bit and the top byte is
            // kept. For example, R=65280 gives 65280>>8 = 255, while an 8-bit value such as 200 is
            // kept as 200. The shift is decided per point, so a 16-bit point with all channels at
            // or below 255 is read as 8-bit.
            int nShift = (((cColor.R | cColor.G | cColor.B) > 255) ? 8 : 0);

            c.r = ((cColor.R >> nShift) & 255);
            c.g = ((cColor.G >> nShift) & 255);
            c.b = ((cColor.B >> nShift) & 255);
            return c;
        }


        /// <summary>
        /// Writes integer channels in the 0..255 range, separated by spaces, matching the uchar
        /// red/green/blue properties of PLY_HEADER. Invariant formatting keeps the file readable
        /// whatever the local culture is.
        /// </summary>
        public override string ToString()
        {
            int r_i =Utils.RoundToInt(r);
            int g_i = Utils.RoundToInt(g);
            int b_i =Utils.RoundToInt(b);

            return String.Format("{0} {1} {2}", r_i.ToStr(), g_i.ToStr(), b_i.ToStr());
        }

    }



    /// <summary>
    /// Header data for a LAS file plus an open reader. The points are streamed later through
    /// Reader.GetNextPoint, so the reader's position is shared by every consumer of this object.
    /// </summary>
    public class LASFile
    {
        public LASReader Reader { get; private set; } = null;
        public LASHeader Header { get; private set; } = null;
        public byte Format { get; private set; } = 0;
        public long PointsCount { get; private set; } = 0;
        public Vector3<double> Min { get; private set; } = new Vector3<double>(0, 0, 0);
        public Vector3<double> Scale { get; private set; } = new Vector3<double>(0, 0, 0);
        public string ModelName { get; private set; }
        public string FileName { get; private set; }
        public bool IsLoaded { get; private set; } = false;

        private LASFile()
        {

        }

        /// <summary>
        /// Always returns an object, never null. Failures are reported through e and
        /// IsLoaded=false, and the exception is stored in ErrorMngr.LastError.
        /// </summary>
        public static LASFile Load(string csFileName, out AnPtCloudEngineStatus e)
        {
            e = AnPtCloudEngineStatus.Success;

            LASFile cLAS = new LASFile();
            try {

                e = ValidationUtil.ValidateFile(csFileName);
                if (e != AnPtCloudEngineStatus.Success)
                    throw new Exception("LASInfo: Invalid IN File: " + e);

                cLAS.FileName = csFileName;
                cLAS.ModelName = Path.GetFileNameWithoutExtension(csFileName);
                cLAS.Reader = new LASReader(csFileName);

                cLAS.Header = cLAS.Reader.GetHeader();
                LASHeader cHeader = cLAS.Header;

                cLAS.Format = cHeader.DataFormatId;
                cLAS.PointsCount = cHeader.PointRecordsCount;
                cLAS.Min = new Vector3<double>(cHeader.GetMinX(), cHeader.GetMinY(), cHeader.GetMinZ());

                double dScaleX = cHeader.GetScaleX();
                double dScaleY = cHeader.GetScaleY();
                double dScaleZ = cHeader.GetScaleZ();

                // A zero scale would turn the later division into Infinity or NaN, so it is
                // replaced by 1.
                if (dScaleX == 0.0)
                    dScaleX = 1.0;
                if (dScaleY == 0.0)
                    dScaleY = 1.0;
                if (dScaleZ == 0.0)
                    dScaleZ = 1.0;

                // Overrides all three scales with 1, whatever the header says. Exported
                // coordinates are then only shifted by Min, never divided, so a file's units are
                // kept as they are.
                dScaleX = dScaleY = dScaleZ = 1.0;
                cLAS.Scale = new Vector3<double>(dScaleX, dScaleY, dScaleZ);
                cLAS.IsLoaded = true;
            }
            catch (Exception ex)
            {
                ErrorMngr.LastError = ex;
                cLAS.IsLoaded = false;
                e = AnPtCloudEngineStatus.Error;
            }

            return cLAS;
        }


    }




    /// <summary>
    /// Loader for ASCII PLY meshes in the layout written by PoissonRecon with --colors, and an OBJ
    /// writer for the loaded mesh.
    /// </summary>
    public class PLYFile
    {
        /// <summary>
        /// str.Format with args: vertex count.
        /// </summary>
        public const string PLY_HEADER = "ply\nformat ascii 1.0\nelement vertex {0}\nproperty float x\nproperty float y\nproperty float z\nproperty float nx\nproperty float ny\nproperty float nz\nproperty uchar red\nproperty uchar green\nproperty uchar blue\nend_header\n";
        /// <summary>
        /// The trailing space is part of the prefix, so Substring leaves only the count. Given
        /// "element vertex 42", the result is "42".
        /// </summary>
        public const string ELEMENT_VERTEX = "element vertex ";
        public const string ELEMENT_FACE = "element face ";
        public const string PLY = "ply";
        public const string FORMAT_ASCII = "format ascii";
        public const string END_HEADER = "end_header";

        public List<Vector3<float>> Vertices = new List<Vector3<float>>();
        public List<Vector3<int>> Triangles = new List<Vector3<int>>();
        public List<Color> Colors = new List<Color>();
        public int TrianglesCount { get; private set; } = 0;
        public int VerticesCount { get; private set; } = 0;

        public string ModelName { get; private set; }
        public string FileName { get; private set; }
        public bool IsLoaded { get; private set; } = false;

        private PLYFile()
        {

        }

        public static PLYFile Load(string csFileName, out AnPtCloudEngineStatus e, AnOperationCallback cProgressCallback = null)
        {
            e = AnPtCloudEngineStatus.Success;
            PLYFile ply = new PLYFile();

            try {
                e = ValidationUtil.ValidateFile(csFileName);
                if (e != AnPtCloudEngineStatus.Success)
                    throw new Exception("PLYFile: Invalid IN File: "+e);


                ply.FileName = csFileName;
                ply.ModelName = Path.GetFileNameWithoutExtension(csFileName);

                int idx = 0;
                bool bInHeader = true;
                bool readVertex = true;
                string[] splitFormat = new string[] { " " };

                if (cProgressCallback != null)
                    cProgressCallback("Reading PLY Header...", 0, 100);

                string[] lines = File.ReadAllLines(csFileName);
                // At least the magic line, the format line and one more line are required before
                // the header loop starts.
                if (lines == null || lines.Length < 3)
                    throw new Exception("PLYFile: Invalid file content, empty file!");
                if (!lines[0].StartsWith(PLY))
                    throw new Exception("PLYFile: Invalid file content, ply header not found!");
                if (!lines[1].StartsWith(FORMAT_ASCII))
                    throw new Exception("PLYFile: Invalid file content, format ASCII required!");

                foreach (string line in lines)
                {
                    if (bInHeader)
                    {
                        //Get header:
                        if (line.StartsWith(ELEMENT_VERTEX))
                        {
                            // CastInt throws on a malformed count. That exception ends the load
                            // and is recorded as Error.
                            ply.VerticesCount = Utils.CastInt(line.Substring(ELEMENT_VERTEX.Length));
                        }
                        if (line.StartsWith(ELEMENT_FACE))
                        {
                            ply.TrianglesCount = Utils.CastInt(line.Substring(ELEMENT_FACE.Length));
                        }
                        if (line.StartsWith(END_HEADER))
                        {
                            bInHeader = false;
                        }
                    }
                    else
                    {
                        if (cProgressCallback != null)
                            cProgressCallback("Loading PLY data...", 20, 100);
                        //Get data:
                        if (ply.VerticesCount < 1 || ply.TrianglesCount < 1)
                            throw new Exception(String.Format("PLYFile: Invalid elements, vertices: {0} ; faces: {1}.", ply.VerticesCount, ply.TrianglesCount));

                        //Split data:
                        string[] data = line.Split(splitFormat, System.StringSplitOptions.RemoveEmptyEntries);
                        if (readVertex)
                        {
                            //Fill vertex info:
                            float x, y, z;
                            // TryParse leaves 0 in place for unreadable text rather than failing,
                            // so a bad token becomes a coordinate of 0.
                            Utils.ToFloat(data[0], out x);
                            Utils.ToFloat(data[1], out y);
                            Utils.ToFloat(data[2], out z);
                            ply.Vertices.Add(new Vector3<float>(x,y,z));

                            //nx .. ny .. nz ignore..
                            //Fill color:
                            int r, g, b;
                            // Column 3 is the density value (--density) and is skipped. Colours
                            // are read from columns 4 to 6, which holds only for the exact header
                            // order that PoissonRecon writes.
                            Utils.ToInt(data[4], out r);
                            Utils.ToInt(data[5], out g);
                            Utils.ToInt(data[6], out b);
                            // Stored normalised to 0..1, so 255 becomes 1.0. Colours from LAS
                            // export stay in 0..255, so the same Color type holds two different
                            // ranges.
                            float rf = (float)r / 255f;
                            float gf = (float)g / 255f;
                            float bf = (float)b / 255f;
                            ply.Colors.Add(new Color(rf, gf, bf));
                        }
                        else
                        {
                            //Face element:
                            int i0, i1, i2;
                            // data[0] is the vertex count of the face and is not checked; only the
                            // first three indices are read, so a polygon is cut down to a
                            // triangle. The indices are shifted from PLY 0-based to OBJ 1-based
                            // here, at load time.
                            Utils.ToInt(data[1], out i0);
                            Utils.ToInt(data[2], out i1);
                            Utils.ToInt(data[3], out i2);
                            ply.Triangles.Add(new Vector3<int>(i0+1,i1+1,i2+1));

                        }


                        //Reset index to read vertices & faces:
                        idx++;

                        //Read Faces:
                        if (idx >= ply.VerticesCount)
                        {
                            idx = 0;
                            readVertex = false;
                        }
                    }
                }
                if (cProgressCallback != null)
                    cProgressCallback("Loading PLY completed!", 100, 100);

                ply.IsLoaded = true;
            }
            catch (Exception ex)
            {
                ErrorMngr.LastError = ex;
                ply.IsLoaded = false;
                e = AnPtCloudEngineStatus.Error;
            }

            return ply;
        }

        /// <summary>
        /// Convert a PLY mesh in OBJ.
        /// </summary>
        /// <param name="csOutFileName">Output file name.</param>
        public AnPtCloudEngineStatus ConvertToOBJ(string csOutFileName, AnOperationCallback cProgressCallback = null)
        {
            // Writes "v x y z r g b" lines (positions followed by 0..1 colours), then "f" lines
            // that already carry 1-based indices. The file is overwritten, never appended.
            if (ValidationUtil.ValidateString(csOutFileName) != AnPtCloudEngineStatus.Success)
                return AnPtCloudEngineStatus.InvalidFileOut;
            if (!IsLoaded)
                return AnPtCloudEngineStatus.InvalidPLY;
    

                if (cProgressCallback != null)
                    cProgressCallback("Preparing OBJ stream...", 1, 100);

                using (StreamWriter f = new StreamWriter(csOutFileName, false, Encoding.ASCII))
                {
                    f.WriteLine("# Generated with AnPTCloudEngine v " + AnVersionInfo.AN_VER.ToStr());
                    f.WriteLine("# Powered PoissonRecon engine v " + AnVersionInfo.ENGINE_VER.ToStr());
                    f.WriteLine(String.Format("# Vertices={0};Faces={1}", this.VerticesCount, this.TrianglesCount));
                    f.WriteLine("#####");

                    if (cProgressCallback != null)
                        cProgressCallback("Writing OBJ vertices...", 5, 100);

                    // The loops go by the header counts, not by the list sizes. If the file had
                    // fewer data lines than declared, the indexer throws, and that exception
                    // reaches the caller, since this method has no catch block.
                    for (int i = 0; i < this.VerticesCount; i++)
                    {
                        Vector3<float> v = this.Vertices[i];
                        Color c = this.Colors[i];
                        f.WriteLine(String.Format("v {0} {1} {2} {3} {4} {5}", v.x.ToStr(), v.y.ToStr(), v.z.ToStr(), c.r.ToStr(),c.g.ToStr(),c.b.ToStr()));
                    }
                    f.WriteLine("##########");

                    if (cProgressCallback != null)
                        cProgressCallback("Writing OBJ triangles...", 50, 100);

                    for (int j = 0; j < this.TrianglesCount; j++)
                    {
                        Vector3<int> t = this.Triangles[j];
                        f.WriteLine(String.Format("f {0} {1} {2}", t.x.ToStr(), t.y.ToStr(), t.z.ToStr()));
                    }

                    if (cProgressCallback != null)
                        cProgressCallback("Flushing OBJ...", 95, 100);

                    f.Flush();
                    f.Close();

                }  

            return AnPtCloudEngineStatus.Success;
        }
    }



    /// <summary>
    /// Options for a PoissonRecon run, rendered as command-line text by ToString. The static
    /// presets are shared instances, so a caller that changes one changes it for every later user.
    /// </summary>
    public sealed class PoissonExportationParams {
        /// <summary>
        /// Current default preset. This is the same as type new PoissonExportationParams().
        /// <para>Default preset --iters 8 --samplesPerNode 1 --depth 8</para>
        /// <para>It's a bit clue-less preset representing down-grade exportation compared to other presets (very fast).</para>
        /// <para>Max distances from original cloud are bigger than others presets.</para>
        /// </summary>
        public static readonly PoissonExportationParams DefaultPreset = new PoissonExportationParams();
        /// <summary>
        /// Fake discret preset will produce a very flat model, like a piece a paper, lost of detail but very fast.
        /// <para>Preset --degree 1 --iters 10.</para> 
        /// </summary>
        public static readonly PoissonExportationParams DiscretePreset = new PoissonExportationParams() { Degree = 1, Iters = 10 };
        /// <summary>
        /// Not too bad preset, best quality compromise.
        /// <para>Preset --iters 12 --samplesPerNode 5</para>
        /// </summary>
        public static readonly PoissonExportationParams GoodPreset = new PoissonExportationParams() { Iters = 12, SamplesPerNode = 5 };
        /// <summary>
        /// Very good preset, best quality anyway you'll need a few more processing time.
        /// <para>Preset --iters 12 --samplesPerNode 10</para>
        /// </summary>
        public static readonly PoissonExportationParams VeryGoodPreset = new PoissonExportationParams() { Iters = 12, SamplesPerNode = 10 };
        /// <summary>
        /// Fantastic preset it's slow but remarkable.
        /// <para>Preset --iters 16 --samplesPerNode 15 -depth 9</para>
        /// </summary>
        public static readonly PoissonExportationParams FantasticPreset = new PoissonExportationParams() { Iters = 16, SamplesPerNode = 15, Depth=9 };
        /// <summary>
        /// Preset very slow but very remarkable.
        /// <para>Preset --iters 18 --samplesPerNode 17 -depth 10</para>
        /// </summary>
        public static readonly PoissonExportationParams HDPreset = new PoissonExportationParams() { Iters = 18, SamplesPerNode = 17, Depth = 10 };
        /// <summary>
        /// Preset very slow but very remarkable.
        /// <para>Preset --iters 64 --samplesPerNode 20 -depth 12</para>
        /// </summary>
        public static readonly PoissonExportationParams ULTRAPreset = new PoissonExportationParams() { Iters = 64, SamplesPerNode = 20, Depth = 12 };
        /// <summary>
        /// Slowest preset available, so much information and perfect reconstruction. Require a lot of RAM
        /// <para>Preset --iters 64 --samplesPerNode 20 -depth 13 -scale 0.73</para>
        /// </summary>
        public static readonly PoissonExportationParams RECONSTRUCTIONPreset = new PoissonExportationParams() { Iters = 64, SamplesPerNode = 20, Depth = 13, Scale=.73f };



        /// <summary>
        /// Degree of the polynomial used to approximate the indicator function.
        /// </summary>
        public uint Degree = 2;
        /// <summary>
        /// Relative orientation of the only boundary which is taken int account.
        /// </summary>
        public PoissonBoundaryType BoundaryType = PoissonBoundaryType.Neumann;
        /// <summary>
        /// Maximum depth of the tree.
        /// <para>NB: Ignored when --Width param is defined in parameters list.</para>
        /// </summary>
        public uint Depth = 8;
        /// <summary>
        /// Target width that the cube representing the reconstruction bounding box should have in each dimension.
        /// <para>NB: This flag supersedes --depth. Set to 0.0 to take off.</para>
        /// </summary>
        public float Width = 0.0f; //Optional, if Width = 0.0 will use Depth param
        /// <summary>
        /// Ratio between the diameter of the cube used for reconstruction and the diameter of the samples’ bounding cube.
        /// </summary>
        public float Scale = 1.1f;
        /// <summary>
        /// Minimum number of sample points that should fall within an octree node as the octree construction is adapted to sampling density.
        /// </summary>
        public float SamplesPerNode = 1.0f;
        /// <summary>
        /// Number of iterations. Set to default 8.
        /// </summary>
        public int Iters = 8;
        /// <summary>
        /// Specifies a confidence threshold. Set to default 0.
        /// <para>When the confidence is non-zero, contributions of the normals (their length and orientations) are weighted by min{||p||/t,1}, where ||p|| is the distance of the vertex position to the center of the reconstruction cube and t is the specified threshold.</para>
        /// </summary>
        public float Confidence = 0.0f;
        /// <summary>
        /// Specifies the distance t of the confidence threshold from the center of the reconstruction cube. Set to default 0.
        /// </summary>
        public float ConfidenceBias = 0.0f;
        /// <summary>
        /// Enables the writing of the normal coordinates into the .ply file.
        /// </summary>
        public bool Normals = false;
        /// <summary>
        /// Exports the linearly interpolated iso-surface (rather than using step functions on the dual cubes).
        /// </summary>
        public bool LinearFit = false;
        /// <summary>
        /// Interprets the faces in the .ply file as constituting a polygon mesh, specified using the line-sequence convention.
        /// </summary>
        public bool PolygonMesh = false;
        public string ExtraData = "";

        public PoissonExportationParams()
        {
          
        }

        /// <summary>
        /// Returns a shallow copy, so a preset can be adjusted without changing the shared static
        /// instance. A null argument gives the plain defaults. All fields are value types or
        /// strings, so the shallow copy is enough.
        /// </summary>
        public static PoissonExportationParams CreateFromPreset(PoissonExportationParams cParams)
        {
            PoissonExportationParams p = new PoissonExportationParams();
            if (cParams == null)
                return p;

            p = (PoissonExportationParams)cParams.MemberwiseClone();
            return p;
        }

        /// <summary>
        /// Culture-independent formatting keeps the decimal separator a '.', for example "--scale
        /// 1.1". The boolean flags carry their own leading space, and Trim removes the trailing
        /// space left when ExtraData is empty.
        /// </summary>
        public override string ToString()
        {
            return String.Format("--degree {0} --bType {1} {2} --scale {3} --samplesPerNode {4} --iters {5} --confidence {6} --confidenceBias {7} {8}{9}{10} {11}",
                Degree, (int)BoundaryType, _depthOrWidth(), Scale.ToStr(), SamplesPerNode.ToStr(), Iters.ToStr(), Confidence.ToStr(), ConfidenceBias.ToStr(), Normals ? " --normals" : "", LinearFit ? " --linearFit" : "", PolygonMesh ? " --polygonMesh" : "", ExtraData).Trim();
        }

        private string _depthOrWidth()
        {
            // A positive Width replaces --depth entirely. With Width 0 or negative, Depth is used
            // instead.
            return Width > 0.0f ? "--width "+Width.ToStr() : "--depth "+Depth;
        }

    }

    /// <summary>
    /// Helper to manange temp process files to extreme reduce temp disk space.
    /// </summary>
    public static class AnTempFileMngr
    {
        /// <summary>
        /// Maps each full temp path to its cache flag. Entries flagged true survive a plain clear
        /// and go only when the clear is forced. The dictionary is static and has no locking.
        /// </summary>
        private static Dictionary<string, bool> g_cTmpFilesDic = new Dictionary<string, bool>();

        /// <summary>
        /// Clear a temp file (if not forced cache remove all draft files, also if not cached).
        /// </summary>
        /// <param name="csFileName">File path to clear.</param>
        /// <param name="bForceCache">Force cache if true also if file is defined as not cached.</param>
        /// <returns></returns>
        public static AnPtCloudEngineStatus ClearTempFile(string csFileName, bool bForceCache = false)
        {
            AnPtCloudEngineStatus s = ValidationUtil.ValidateString(csFileName);
            if (s != AnPtCloudEngineStatus.Success)
                return s;

            try
            {

                if (g_cTmpFilesDic.ContainsKey(csFileName))
                {
                    bool cache = g_cTmpFilesDic[csFileName];

                    // This condition reduces to "!cache || bForceCache". Unknown paths are left
                    // alone and still report Success.
                    if ((cache && bForceCache) || !cache)
                    {
                        g_cTmpFilesDic.Remove(csFileName);
                        if (File.Exists(csFileName))
                            File.Delete(csFileName);
                    }
                }
                return AnPtCloudEngineStatus.Success;
            }
            catch (Exception e)
            {
                ErrorMngr.LastError = e;
            }
            return AnPtCloudEngineStatus.Error;
        }


        /// <summary>
        /// Clear any temp file placed in list/dict file names.
        /// </summary>
        /// <param name="bForceCache">Ignore caching reference of a temp file. Use on the end of the Engine job.</param>
        /// <returns>Status: success if not exceptions raised.</returns>
        public static AnPtCloudEngineStatus ClearAllTempFiles(bool bForceCache = false)
        {
            List<string> csTmpCleans = new List<string>();
            try
            {
                // Files are deleted during the enumeration, but the keys are removed only after
                // it. Removing them inside the loop would invalidate the enumerator.
                foreach (KeyValuePair<string, bool> pair in g_cTmpFilesDic)
                {
                    bool cache = pair.Value;
                    string csFileName = pair.Key;
                    if ((cache && bForceCache) || !cache)
                    {
                        csTmpCleans.Add(csFileName);
                        if (File.Exists(pair.Key))
                            File.Delete(pair.Key);
                    }
                }

                foreach (string cs in csTmpCleans)
                {
                    g_cTmpFilesDic.Remove(cs);
                }

                return AnPtCloudEngineStatus.Success;
            }
            catch (Exception e)
            {
                ErrorMngr.LastError = e;
            }
            return AnPtCloudEngineStatus.Error;
        }

        /// <summary>
        /// Return a temp path of a file to create on sub folder (can be cached) and add in dictionary for clear function and optional reference.
        /// </summary>
        /// <param name="csFileName">File name. If null provide an automatic .tmp file with random name and cache false.</param>
        /// <param name="bCache">If param csFileName is null this param will be ignored and return false to avoid caching files in <see cref="AnTempFileMngr"/> dictionary.</param>
        /// <returns>File name with fill path.</returns>
        public static string GetTempFile(string csFileName = null, bool bCache = false)
        {
            if (String.IsNullOrEmpty(csFileName))
            {
                csFileName = Guid.NewGuid().ToString() + ".tmp";
                bCache = false;
            }

            string tmp = Path.Combine(Path.GetTempPath(), csFileName);
            // Deletes a leftover non-cached file at the same path before it is handed out again. A
            // cached file is kept, and its existence is what lets callers skip regenerating it.
            if (ClearTempFile(tmp, false) != AnPtCloudEngineStatus.Success)
                return null;

            //Save in dict:
            if (!g_cTmpFilesDic.ContainsKey(tmp))
                g_cTmpFilesDic.Add(tmp, bCache);
            else
                g_cTmpFilesDic[tmp] = bCache;

            return tmp;
        }

    }


    public static class Utils
    {

        /// <summary>
        /// Round value to int.
        /// </summary>
        /// <param name="f">Value to round.</param>
        public static int RoundToInt(float f)
        {
            return (int)Math.Round(f);
        }

        /// <summary>
        /// Use invariant culture format for float.
        /// </summary>
        public static string ToStr(this float f)
        {
            return f.ToString(CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Use invariant culture format for int.
        /// </summary>
        /// <param name="n"></param>
        /// <returns></returns>
        public static string ToStr(this int n)
        {
            return n.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Use invariant culture format for double.
        /// </summary>
        /// <param name="d"></param>
        /// <returns></returns>
        public static string ToStr(this double d)
        {
            return d.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Cast string to int.
        /// </summary>
        /// <param name="cs"></param>
        /// <returns></returns>
        public static int CastInt(this string cs)
        {
            // Throws FormatException or OverflowException on bad input, unlike ToFloat and ToInt
            // below.
            return Convert.ToInt32(cs, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The parse result is discarded. Input that cannot be parsed yields 0, with no exception.
        /// </summary>
        public static void ToFloat(this string cs, out float f)
        {
           
            float.TryParse(cs, NumberStyles.Float, CultureInfo.InvariantCulture.NumberFormat, out f);
        }

        public static void ToInt(this string cs, out int n)
        {
            int.TryParse(cs, NumberStyles.Integer, CultureInfo.InvariantCulture.NumberFormat, out n);
        }


    }

    /// <summary>
    /// Operation callback for process progress.
    /// </summary>
    /// <param name="csMsg"></param>
    /// <param name="i"></param>
    /// <param name="nTotal"></param>
    public delegate void AnOperationCallback(string csMsg, long i, long nTotal);


   
}
