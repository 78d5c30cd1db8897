using System;
using System.Linq;

namespace Servers
{
    /// <summary>Starts the stand-in server named by the first argument: class &lt;Name&gt;Server, method Run(string[]).</summary>
    static class Program
    {
        static int Main(string[] args)
        {
            var type = typeof(Program).Assembly.GetTypes().FirstOrDefault(t => string.Equals(t.Name, args.FirstOrDefault() + "Server", StringComparison.OrdinalIgnoreCase));
            if (type == null) { Console.Error.WriteLine("usage: Servers.exe <server> [args...]"); return 2; }
            return (int)type.GetMethod("Run").Invoke(null, new object[] { args.Skip(1).ToArray() });
        }
    }
}
