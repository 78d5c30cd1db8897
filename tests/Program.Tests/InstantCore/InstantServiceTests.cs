/*
 * Exercises DradarixService end to end in three xUnit facts, asserting on the Status and Error of
 * each returned result. The first walks one new account through failing and succeeding sign-ins,
 * profile and password changes and device binding, then signs out. The second builds a menu with
 * sections and an item, reads it back, shares it and deletes it. The third checks city and
 * category lookups, extra fields and a media upload that is downloaded again from its returned
 * link. Access is held per DradarixService instance, so calls that need access must follow a
 * successful sign-in on that same instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using InstantCore;
using InstantCore.Managers;
using InstantCore.Search.Models;
using InstantCore.Support;
using Xunit;
using static Program.Tests.InstantCore.InstantTestSupport;

namespace Program.Tests.InstantCore
{
    /// <summary>DradarixService against the Instant stand-in server: sign-in, menus, lookups and media.</summary>
    public class InstantServiceTests
    {
        [Fact]
        public void SignIn_EachWay_AccountCalls_AndSignOut()
        {
            var service = new DradarixService(Provider());
            // A fresh service has no access. A serial sign-in is refused with LICENSE_MISSING. A
            // wrong password for the known USER gives ACCESS_DENIED, while an unknown user gives
            // PERMISSION_DENIED, so the two failures can be told apart.
            var serial = service.AccessWithSerial("SERIAL-1");
            Assert.Equal(InstantStatus.PERMISSION_DENIED, serial.Status);
            Assert.Equal(InstantError.LICENSE_MISSING, serial.Error.Message);
            Assert.False(service.HasAccess);
            Assert.Equal(InstantStatus.ACCESS_DENIED, service.AccessWithCredentials(USER, "wrong", out _).Status);
            Assert.Equal(InstantStatus.PERMISSION_DENIED, service.AccessWithCredentials("nobody", "x", out _).Status);

            // Eight hex characters from a new Guid keep the username unique across runs, so
            // KEY_EXIST below can only come from the second save in this test.
            string name = "u" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var light = new InstantUser();
            Ok(service.SaveLightUser("Bob", name, "dev-1", "pw1", ref light));
            Assert.Equal(name, light.Username);
            var again = new InstantUser();
            // The same username is rejected with KEY_EXIST even though the device differs.
            Assert.Equal(InstantStatus.KEY_EXIST, service.SaveLightUser("Bob", name, "dev-2", "pw1", ref again).Status);

            // signed keeps the token that a second service instance reuses further down.
            Ok(service.AccessWithCredentials(name, "pw1", out InstantUser signed));
            Assert.True(service.HasAccess);
            Ok(service.GetCurrentUser(out InstantUser current));
            Assert.Equal(light.Oid, current.Oid);
            current.Name = "Robert";
            Ok(service.SaveUser(current));
            service.GetCurrentUser(out current);
            Assert.Equal("Robert", current.Name);
            // A wrong old password gives FAILED. The right one sets pw2, which the hashed sign-in
            // below relies on.
            Assert.Equal(InstantStatus.FAILED, service.PasswordChange("not-it", "pw2").Status);
            Ok(service.PasswordChange("pw1", "pw2"));
            // Server.Log is read under a lock on itself. No logged line may contain the
            // csNewPassword field name after a password change.
            lock (Server.Log)
                Assert.DoesNotContain(Server.Log, l => l.Contains("csNewPassword"));
            Ok(service.PasswordRecovery(name));
            Assert.Equal(InstantStatus.FAILED, service.PasswordRecovery("nobody").Status);
            Ok(service.SaveDevice("dev-3"));
            // Binding dev-4 to the signed-in user is what lets LoginByDevice("dev-4") succeed
            // later.
            Ok(service.SetDeviceToCurrentVisitor("dev-4", out InstantUser withDevice));
            Assert.Equal(name, withDevice.Username);

            // Each extra service starts without access, so these checks show that the token, the
            // SHA-256 hash of the current password and the bound device each sign in on their own.
            // The hash of the old pw1 is refused.
            var byToken = new DradarixService(Provider());
            Ok(byToken.AccessWithToken(signed.Token));
            Ok(byToken.GetCurrentUser(out InstantUser tokenUser));
            Assert.Equal(name, tokenUser.Username);
            var crypted = new DradarixService(Provider());
            Ok(crypted.AccessWithCredentialsPswdCrypt(name, StringSupp.GenerateSHA256String("pw2"), out _));
            Assert.Equal(InstantStatus.ACCESS_DENIED, crypted.AccessWithCredentialsPswdCrypt(name, StringSupp.GenerateSHA256String("pw1"), out _).Status);
            var byDevice = new DradarixService(Provider());
            Ok(byDevice.LoginByDevice("dev-4", out InstantUser deviceUser));
            Assert.Equal(name, deviceUser.Username);
            Assert.Equal(InstantStatus.FAILED, byDevice.LoginByDevice("dev-unknown", out _).Status);

            // After Logout the same instance has no current user, and the earlier token fails on a
            // new instance. Close also drops access, after which calls fail with an
            // ACCESS_REQUIRED message.
            Ok(service.Logout());
            Assert.Equal(InstantStatus.FAILED, service.GetCurrentUser(out _).Status);
            Assert.Equal(InstantStatus.FAILED, new DradarixService(Provider()).AccessWithToken(signed.Token).Status);
            byDevice.Close();
            Assert.False(byDevice.HasAccess);
            Assert.StartsWith("ACCESS_REQUIRED", byDevice.LoadDradarixs(out _).Error.Message);
        }

        [Fact]
        public void Menus_CreateFillListShareAndDelete()
        {
            // InitDradarix stores the menu together with its pre-added section, giving both
            // positive Oids and making the signed-in user the owner.
            var service = SignedIn(out InstantUser owner);
            var menu = new DradarixObj("Lunch", Provider());
            menu.Sections.Add(new InstantSection("Starters", "START"));
            Assert.Equal(InstantStatus.SUCCESS, service.InitDradarix(ref menu));
            Assert.True(menu.Oid > 0);
            Assert.Equal(owner.Oid, menu.OwnerId);
            var starters = Assert.Single(menu.Sections);
            Assert.True(starters.Oid > 0);

            // Later sections go through SaveSection against the menu. Items are saved to a section
            // by its Oid, with their media attached.
            var desserts = new InstantSection("Desserts");
            Assert.Equal(InstantStatus.SUCCESS, service.SaveSection(ref desserts, menu));
            Assert.True(desserts.Oid > 0);
            var item = new InstantItem("Tiramisu");
            item.Medias.Add(new InstantMedia("http://recipes.example/tiramisu", MediaType.WebPage) { FileName = "tiramisu.html" });
            Ok(service.SaveItemToSection(ref item, desserts.Oid));
            Assert.True(item.Oid > 0);

            // Listing keeps sections in insertion order. Items are fetched per section with
            // GetSectionItems before being checked.
            Ok(service.LoadDradarixs(out List<DradarixObj> menus));
            var listed = Assert.Single(menus);
            Assert.Equal(new[] { "Starters", "Desserts" }, listed.Sections.Select(s => s.Name));
            var loadedDesserts = listed.Sections[1];
            Ok(service.GetSectionItems(loadedDesserts));
            Assert.Equal("Tiramisu", Assert.Single(loadedDesserts.Items).Label);
            // A tag lookup is scoped to one menu. An unused tag yields NO_ITEM_FIND rather than
            // FAILED.
            Ok(service.GetSectionByTag(menu.Oid, "START", out InstantSection tagged));
            Assert.Equal(starters.Oid, tagged.Oid);
            Assert.Equal(InstantStatus.NO_ITEM_FIND, service.GetSectionByTag(menu.Oid, "NONE", out _).Status);

            // The QR code comes back as Base64, and its first four decoded bytes must match the
            // PNG file signature.
            Ok(service.GetDradarixQRCode(menu.Oid, out string qr));
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, Convert.FromBase64String(qr).Take(4));

            // The rename is the menu's second save, after which Version reads 2.
            menu.Name = "Dinner";
            Ok(service.SaveDradarix(ref menu));
            Assert.Equal("Dinner", menu.Name);
            Assert.Equal(2, menu.Version);

            // The section named by the last argument ends up after the given ones, so the master
            // lists Home, then Master section. GetUserMaster also returns a non-empty QR string.
            var master = new DradarixObj("Master", Provider());
            Ok(service.SaveDradarixIntoUserMaster(ref master, new List<InstantSection> { new InstantSection("Home") }, owner.Oid, "MASTER", "Master section"));
            Assert.True(master.Oid > 0);
            Ok(service.GetUserMaster(owner.Oid, out DradarixObj gotMaster, out string masterQr));
            Assert.Equal("Master", gotMaster.Name);
            Assert.Equal(new[] { "Home", "Master section" }, gotMaster.Sections.Select(s => s.Name));
            Assert.NotEmpty(masterQr);

            // Another user sees the menu once assigned; the purchase check answers unpaid.
            var guest = SignedIn(out InstantUser other);
            // The owner's service does the assigning. The guest can then list the renamed menu,
            // but its delete is refused with FAILED.
            Ok(service.AssignUserToDradarix(other.Oid, menu.Oid));
            guest.LoadDradarixs(out menus);
            Assert.Equal("Dinner", Assert.Single(menus).Name);
            Assert.Equal(InstantStatus.FAILED, guest.DeleteDradarix(new[] { menu.Oid }).Status);
            Assert.Equal(InstantStatus.ACCESS_DENIED, guest.CheckUserAccess("dev-1", ref menu).Status);
            Assert.False(menu.IsUnlocked);

            // After the owner deletes the menu, only the master is left in the list.
            Ok(service.DeleteDradarix(new[] { menu.Oid }));
            service.LoadDradarixs(out menus);
            Assert.Equal(new[] { "Master" }, menus.Select(m => m.Name));
        }

        [Fact]
        public void Lookups_AndMediaUpload()
        {
            var service = SignedIn(out _);
            // The partial lower-case text mil within IT is enough to find Milano.
            Ok(service.GetCities("mil", "IT", out List<InstantCity> cities));
            Assert.Equal("Milano", Assert.Single(cities).Name);
            // By default categories are grouped, with two top-level entries and Pizza nested under
            // Food. Passing false flattens them in parent-then-child order.
            Ok(service.GetCategories(out List<InstantCategory> grouped));
            Assert.Equal(new[] { "Food", "Drinks" }, grouped.Select(c => c.Name));
            Assert.Equal("Pizza", Assert.Single(grouped[0].SubCategories).Name);
            service.GetCategories(out List<InstantCategory> flat, false);
            Assert.Equal(new[] { "Food", "Pizza", "Drinks" }, flat.Select(c => c.Name));
            // Paging with Take = 2 returns two rows, while total still counts all three
            // categories.
            Ok(service.GetCategories(new CategoryModelSearchCriteria { Take = 2 }, out List<InstantCategory> page, out int total));
            Assert.Equal(2, page.Count);
            Assert.Equal(3, total);
            Ok(service.GetCategory(grouped[1].Oid, out InstantCategory drinks));
            Assert.Equal("Drinks", drinks.Name);
            Ok(service.GetExtraFields(0, "tblListing", out List<InstantField> fields));
            Assert.Equal("Colour", Assert.Single(fields).Name);

            // UploadMedia fills HyperLink. Downloading it must return the same four bytes, so the
            // data round-trips unchanged.
            var media = new InstantMedia { FileName = "logo.png", Type = MediaType.Image, Data = new byte[] { 1, 2, 3, 250 } };
            Ok(service.UploadMedia(ref media, "tblListing"));
            using (var client = new WebClient())
                Assert.Equal(media.Data, client.DownloadData(media.HyperLink));
        }
    }
}
