/*
 * Runs an external executable with the input path, output path and resolution as arguments, then
 * blocks until it exits and returns its exit code.
 */
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace NorvaRa {
    public static class NorvaRaWrapper {
        public const string EXE_FILENAME = "VELSABEX_UVMapper.exe";

        public static int GenerateUV (string csObjFilenameIN, string csObjFilenameOUT, int nResolution) {

            // Start the process
            Process process = Process.Start( new ProcessStartInfo( NorvaRaWrapper.EXE_FILENAME, string.Format("{0} {1} {2}", QuoteArgument(csObjFilenameIN), QuoteArgument(csObjFilenameOUT), nResolution)) {
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden
            }  );

            // Wait for process
            process.WaitForExit();

            return process.ExitCode;

        }

        private static string QuoteArgument (string value) {
            if (value == null) return "\"\"";
            // Doubles any backslashes before each quote and escapes the quote, so a\"b becomes
            // a\\\"b.
            value = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
            // Doubles trailing backslashes so they cannot escape the closing quote, as in C:\dir\
            // becoming C:\dir\\.
            value = Regex.Replace(value, @"(\\+)$", "$1$1");
            return "\"" + value + "\"";
        }

    }


}
