/*
 * Starts the executable named by EXE_MAPPER_CLI from the folder holding the executing assembly,
 * passes it input and output OBJ paths plus a resolution, blocks until it exits, and returns its
 * exit code.
 */
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace BrateBex.NewPresentation.Utils
{
    /// <summary>
    /// Utility class to invoke extern ANP_UVMapper.exe
    /// </summary>
    public static class UVMapperUtils
    {
        public const string EXE_MAPPER_CLI = "ANP_UVMapper.exe";

        public static int GenerateUVForObj(string objFileIn, string objFileOut, int res)
        {
            string exePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), EXE_MAPPER_CLI);
            // Both paths are wrapped in quotes so that spaces survive, and res follows as a bare
            // third argument.
            var process = Process.Start(
                new ProcessStartInfo(exePath, $"\"{objFileIn}\" \"{objFileOut}\" {res}")
                { CreateNoWindow = true, WindowStyle = ProcessWindowStyle.Hidden });
            process.WaitForExit();
            return process.ExitCode;
        }
    }
}
