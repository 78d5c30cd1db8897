/*
 * Walks one signed-in session through the menu service, printing each step's status. Later steps
 * reuse what earlier ones filled in: the menu's Oid after InitDradarix, and its first section's
 * Oid for the item. Only a failed sign-in stops the run early, and the exit code depends on the
 * logout alone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using InstantCore;
using InstantCore.Managers;

namespace Examples
{
    /// <summary>
    /// Examples.exe instant &lt;baseUrl&gt; &lt;user&gt; &lt;password&gt;: signs in, creates a menu with a
    /// section and an item, lists the menus, saves the menu's QR code to a PNG file and logs out,
    /// printing each status.
    /// </summary>
    public static class InstantExample
    {
        public static int Run(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: Examples.exe instant <baseUrl> <user> <password>");
                return 2;
            }
            var cProvider = new InstantProvider("example", args[0].EndsWith("/") ? args[0] : args[0] + "/");
            var cService = new DradarixService(cProvider);

            var cAccess = cService.AccessWithCredentials(args[1], args[2], out InstantUser cUser);
            Console.WriteLine($"Sign-in: {cAccess.Status} {cUser?.Username} (oid {cUser?.Oid}) {cAccess.Error?.Message}");
            if (cAccess.Status != InstantStatus.SUCCESS)
                return 1;

            var cMenu = new DradarixObj("Menu " + DateTime.Now.ToString("HH:mm:ss"), cProvider);
            cMenu.Sections.Add(new InstantSection("Starters"));
            // InitDradarix takes the menu by ref, and the menu's Oid and the section's are read
            // after it returns.
            Console.WriteLine($"Create menu: {cService.InitDradarix(ref cMenu)} oid {cMenu.Oid}, section oid {cMenu.Sections.FirstOrDefault()?.Oid}");

            var cItem = new InstantItem("Bruschetta");
            cItem.Medias.Add(new InstantMedia("http://recipes.example/bruschetta", MediaType.WebPage) { FileName = "bruschetta.html" });
            // With no section, the item is saved to section 0.
            var cSave = cService.SaveItemToSection(ref cItem, cMenu.Sections.FirstOrDefault()?.Oid ?? 0);
            Console.WriteLine($"Add item: {cSave.Status} oid {cItem.Oid} {cSave.Error?.Message}");

            var cList = cService.LoadDradarixs(out List<DradarixObj> cMenus);
            Console.WriteLine($"Menus: {cList.Status} {cList.Error?.Message}");
            // A null list from LoadDradarixs prints no rows instead of throwing.
            foreach (var cEach in cMenus ?? new List<DradarixObj>())
                Console.WriteLine($"  {cEach.Oid} {cEach.Name} v{cEach.Version}: {string.Join(", ", cEach.Sections.Select(s => s.Name))}");

            var cQr = cService.GetDradarixQRCode(cMenu.Oid, out string csQrBase64);
            string csFile = Path.Combine(Path.GetTempPath(), "instant-menu-" + cMenu.Oid + ".png");
            // The PNG is written only on success; otherwise the error message is printed in place
            // of the path.
            if (cQr.Status == InstantStatus.SUCCESS)
                File.WriteAllBytes(csFile, Convert.FromBase64String(csQrBase64));
            Console.WriteLine($"QR code: {cQr.Status} {(cQr.Status == InstantStatus.SUCCESS ? csFile : cQr.Error?.Message)}");

            var cLogout = cService.Logout();
            Console.WriteLine($"Logout: {cLogout.Status}");
            return cLogout.Status == InstantStatus.SUCCESS ? 0 : 1;
        }
    }
}
