using System.Collections;
using System.Linq;
using System.Resources;
using DraroVik;
using Xunit;

namespace Program.Tests.DraroVik
{
    public class ApplicationResourcesTests
    {
        [Fact]
        public void TheBuiltApplicationHoldsItsStartPageAndThePanelsClassIcons()
        {
            // WPF can't start here: the test reads the application's resources, where WPF looks at start.
            var app = typeof(UserPrefs).Assembly;
            using (var reader = new ResourceReader(app.GetManifestResourceStream("DraroVik.g.resources")))
            {
                var keys = reader.Cast<DictionaryEntry>().Select(e => (string)e.Key).ToList();
                // App.xaml: StartupUri="MainWindow.xaml", resolved against the application's root.
                Assert.Contains("mainwindow.baml", keys);
                Assert.Contains("instant/instantdialog.baml", keys);
                // 001's Category2ThumbnailConverter loads Media/<class>.png from the application.
                foreach (var icon in new[] { "COLONNA", "COM", "COM_2", "COM_3", "ELETTRICO", "FINESTRA", "MURO", "MECCANICA", "PLATE", "PORTA", "RINGHIERA", "SCALE", "SOLAIO", "TETTO", "TRAVE" })
                    Assert.Contains("media/" + icon.ToLowerInvariant() + ".png", keys);
            }
        }
    }
}
