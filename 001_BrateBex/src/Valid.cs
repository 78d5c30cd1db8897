/*
 * Argument validation that reduces a list of values to one Status plus the 1-based position of the
 * first bad value, which ErrorMngr.Check then reports. Strings must not be blank, and a string
 * starting with "file:" must also name an existing file. Arrays must be non-empty with every
 * element valid; anything else only has to be non-null.
 */
using System;
using System.IO;

namespace BrateBex
{
    public enum Status
    {
        Success = 0,
        ExceptionThrow,

        ParamNotReferenced,
        InvalidString,
        InvalidFile,
        InvalidArraySize,
        InvalidArrayEntry,
        ConstraintFail,
        // Returned by 009's Instant helper: nothing found, and refused by the service.
        NoItemFound,
        LOGIN_ERROR,

        Exception = -1,
    }

    public static class Valid
    {
        public const string FILE = "file:";

        /// <summary>
        /// IsNullOrWhiteSpace already covers the null and empty cases.
        /// </summary>
        internal static Status InternalValidateString(string str) =>
            (string.IsNullOrEmpty(str) || string.IsNullOrWhiteSpace(str) ? Status.InvalidString : Status.Success);

        internal static Status InternalValidateObj(object obj) =>
            (obj == null ? Status.ParamNotReferenced : Status.Success);

        internal static Status InternalValidateArray(Array arr)
        {
            if (arr == null) return Status.ParamNotReferenced;
            if (arr.Length < 1) return Status.InvalidArraySize;

            int idx = 0;
            // Each element goes back through Validate on its own, so nested arrays and "file:"
            // strings inside arrays are checked the same way; the element's position is not passed
            // out.
            foreach (var item in arr) if (Validate(ref idx, item) != Status.Success) return Status.InvalidArrayEntry;
            return Status.Success;
        }

        /// <summary>
        /// Analizza un elenco di parametri e restituisce uno stato unico.
        /// Il parametro idx restituisce la posizione (a partire da 1) del
        /// primo parametro non valido.
        /// </summary>
        public static Status Validate(ref int idx, params object[] lst)
        {
            // With no values at all, the result is Success and idx stays 1.
            idx = 1;

            foreach (var o in lst)
            {
                Status e;

                // A null string fails this type test and falls through to the null check, giving
                // ParamNotReferenced rather than InvalidString.
                if (o is string)
                {
                    e = InternalValidateString((string)o);
                    if (e == Status.Success)
                    {
                        string name = o.ToString();

                        if (name.StartsWith(Valid.FILE))
                        {
                            string file = name.Substring(Valid.FILE.Length);
                            e = InternalValidateString(file);
                            if (e == Status.Success) e = _validateFile(file);
                        }
                    }
                }
                else if (o is Array)
                    e = InternalValidateArray((Array)o);
                else
                    e = InternalValidateObj(o);

                if (e != Status.Success) return e;
                // Example: Validate(ref idx, store, "", list) accepts store, raises idx to 2, then
                // returns InvalidString with idx still 2.
                idx = idx + 1;
            }

            return Status.Success;
        }

        // --- private ------------------------------------------
        private static Status _validateFile(string file) => (File.Exists(file) ? Status.Success : Status.InvalidFile);
    }
}
