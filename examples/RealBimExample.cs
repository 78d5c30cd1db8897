using System;
using System.Windows.Forms;
using RBInterface;

namespace Examples
{
    /// <summary>
    /// realbim &lt;file&gt; [host:port]: opens the RealBIM upload wizard for the file (login, project,
    /// date slot, upload); host:port points it at another server, such as the stand-in.
    /// </summary>
    public static class RealBimExample
    {
        public static int Run(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: realbim <file> [host:port]");
                return 2;
            }
            if (args.Length > 1)
                RBConnect.ServiceHost = args[1];

            DialogResult eResult = new RBBatchUploaderForm(args[0]).ShowDialog();
            Console.WriteLine($"{eResult}: uploaded '{RBDocument.UploadedFile}' to project '{RBDocument.SelectedProject?.Title}', slot {RBDocument.SelectedSlot:yyyy-MM-dd}");
            return eResult == DialogResult.OK ? 0 : 1;
        }
    }
}
