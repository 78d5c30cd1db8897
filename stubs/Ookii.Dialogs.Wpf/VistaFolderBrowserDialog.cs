// Stand-in for Ookii.Dialogs.Wpf's VistaFolderBrowserDialog (package not served): the members 009
// calls, shown through Windows Forms' FolderBrowserDialog.
using System.Windows.Forms;

namespace Ookii.Dialogs.Wpf
{
    public class VistaFolderBrowserDialog
    {
        public string SelectedPath { get; set; }

        public string Description { get; set; }

        public bool? ShowDialog()
        {
            using (var dlg = new FolderBrowserDialog { SelectedPath = SelectedPath ?? "", Description = Description ?? "" })
            {
                if (dlg.ShowDialog() != DialogResult.OK)
                    return false;
                SelectedPath = dlg.SelectedPath;
                return true;
            }
        }
    }
}
