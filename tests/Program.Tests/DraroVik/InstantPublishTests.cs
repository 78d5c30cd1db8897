using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrateBex;
using DraroVik;
using Instant.Helper;
using InstantCore;
using InstantCore.Managers;
using Microsoft.Win32;
using Servers;
using Xunit;

namespace Program.Tests.DraroVik
{
    /// <summary>
    /// The Instant publishing the dialog runs through InstantHelper, against the Instant stand-in
    /// (InstantProvider.Master's Url pointed at it). The licence (serial) access is refused; the
    /// rest runs behind it on a service signed in with credentials.
    /// </summary>
    public class InstantPublishTests
    {
        [Fact]
        public void MenuSectionItemAndQrArePublished()
        {
            var server = InstantServer.Start("ann", "pw");
            string masterUrl = InstantProvider.Master.Url;
            InstantProvider.Master.Url = server.BaseUrl;
            try
            {
                Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Melbelix Group\Serial\CurrentVersion").SetValue("QSerial", "TEST-0001");
                InstantHelper.GetSerial(out string serial);
                Assert.Equal(Status.LOGIN_ERROR, InstantHelper.DradarixAccess(serial));
                Assert.Null(InstantHelper.InstantService);

                var service = new DradarixService(InstantProvider.Master);
                Assert.Equal(InstantStatus.SUCCESS, service.AccessWithCredentials("ann", "pw", out InstantUser user).Status);
                typeof(InstantHelper).GetProperty(nameof(InstantHelper.InstantService)).SetValue(null, service);
                Assert.Equal(Status.Success, InstantHelper.DradarixAccess(serial));

                // A new menu with its first section, as the dialog's "New" does.
                Assert.Equal(Status.NoItemFound, InstantHelper.LoadDradarixs(out List<DradarixObj> none));
                Assert.Equal(Status.Success, InstantHelper.CreateDradarix("Tower menu", "Main - Tower", out DradarixObj created));
                Assert.Equal(Status.Success, InstantHelper.LoadDradarixs(out List<DradarixObj> menus));
                var menu = Assert.Single(menus);
                Assert.Equal(("Tower menu", "Main - Tower"), (menu.Name, Assert.Single(menu.Sections).Name));
                var section = menu.Sections[0];
                Assert.Equal(Status.NoItemFound, InstantHelper.LoadSectionItems(section, out List<InstantItem> empty));

                // A section added to the menu, as the dialog's "+" does.
                var offices = new InstantSection("Offices");
                Assert.Equal(InstantStatus.SUCCESS, InstantHelper.InstantService.SaveSection(ref offices, menu));
                InstantHelper.LoadDradarixs(out menus);
                Assert.Equal(new[] { "Main - Tower", "Offices" }, menus[0].Sections.Select(s => s.Name).OrderBy(n => n));

                // The published model as an item with its link, then the menu's QR code saved as a picture.
                Assert.Equal(Status.Success, InstantHelper.CreateInstantItem("Tower", "https://host/realbim/TowerA1.zip", section.Oid));
                Assert.Equal(Status.Success, InstantHelper.LoadSectionItems(section, out List<InstantItem> items));
                Assert.Equal("Tower", Assert.Single(items).Label);
                var link = Assert.Single(server.Rows("Contents").Single()["Attachments"]);
                Assert.Equal(("https://host/realbim/TowerA1.zip", (int)MediaType.WebPage), ((string)link["HyperLink"], (int)link["MediaType"]));
                Assert.Equal(Status.ParamNotReferenced, InstantHelper.LoadSectionItems(null, out items));

                Assert.Equal(Status.Success, InstantHelper.GetQR(menu.Oid, out string qr));
                var jpg = Path.Combine(DraroVikSamples.NewFolder(), "qr.jpg");
                using (var bitmap = Utils.Base642Image(ref qr))
                    bitmap.Save(jpg);
                Assert.True(new FileInfo(jpg).Length > 0);

                Assert.Equal(Status.Success, InstantHelper.Logout());
            }
            finally
            {
                typeof(InstantHelper).GetProperty(nameof(InstantHelper.InstantService)).SetValue(null, null);
                InstantProvider.Master.Url = masterUrl;
                server.Dispose();
            }
        }
    }
}
