using System;
using System.Linq;

namespace Examples
{
    /// <summary>Runs the example named by the first argument: class &lt;Name&gt;Example, method Run(string[]).</summary>
    static class Program
    {
        static int Main(string[] args)
        {
            var type = typeof(Program).Assembly.GetTypes().FirstOrDefault(t => string.Equals(t.Name, args.FirstOrDefault() + "Example", StringComparison.OrdinalIgnoreCase));
            if (type == null) { Console.Error.WriteLine("usage: Examples.exe <example> [args...]"); return 2; }
            return (int)type.GetMethod("Run").Invoke(null, new object[] { args.Skip(1).ToArray() });
        }
    }
}
