/*
 * Runs the publish steps on the two-wall sample in order: a folder named after the document gets
 * the IFC file, .drc meshes converted from an OBJ and a CSV of the selection, the folder is
 * zipped, the zip goes through the batch uploader wizard to a local RealBimServer, and the result
 * is recorded as a CachedModel in UserPrefs. The server's project list sets which project the
 * upload must target, and its stored resources show what arrived. The registry serial,
 * RBConnect.ServiceHost and RBDocument.UploadedFile are process-wide and are set before the wizard
 * opens. The server is stopped in finally, and the cache entry is dropped at the end.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using BrateBex.NewPresentation;
using DraroVik;
using Microsoft.Win32;
using Obj2Drc;
using RBInterface;
using RealBimInterface;
using Servers;
using Xunit;
using static Program.Tests.RBInterface.RBInterfaceTests;

namespace Program.Tests.DraroVik
{
    /// <summary>
    /// The steps of the main window's "Publish on RealBIM" below the window, in its order, against
    /// the RealBIM stand-in (the uploader form under Xvfb, driven like the 003 tests do).
    /// </summary>
    [Collection("RealBIM upload")]
    public class RealBimPublishTests
    {
        [Fact]
        public void ModelIsPackedZippedUploadedAndCached()
        {
            string realDocName = "TowerA1";
            // No entry may exist yet, so the cached entry checked later can only come from this
            // run.
            Assert.Null(UserPrefs.Get(realDocName));
            var dir = DraroVikSamples.NewFolder();
            var selected = DraroVikSamples.OpenWalls(dir);
            // The folder's contents become the archive's root entries, so the copied file is
            // listed as plain walls.ifc.
            var workingDir = Path.Combine(dir, realDocName);
            Directory.CreateDirectory(workingDir);
            File.Copy(Path.Combine(dir, "walls.ifc"), Path.Combine(workingDir, "walls.ifc"));

            // The viewer's OBJ export (WPF) stands here as an OBJ with two materials.
            var obj = Path.Combine(workingDir, realDocName + ".obj");
            File.WriteAllText(Path.Combine(workingDir, realDocName + ".mtl"), "newmtl wall\nKd 0.8 0.8 0.8\nnewmtl glass\nKd 0.2 0.4 0.9\n");
            File.WriteAllText(obj, "mtllib " + realDocName + ".mtl\nv 0 0 0\nv 1 0 0\nv 1 1 0\nv 0 1 0\nv 0 0 1\nv 1 0 1\n" +
                "usemtl wall\nf 1 2 3 4\nusemtl glass\nf 1 2 6 5\n");
            // Converts the OBJ into files in the folder; the archive check expects one _mesh_N.drc
            // per material (two here), plus a document JSON and sceneinfo.json.
            Obj2DrcAPI.UnpackAsProject(obj, workingDir);
            // Only the converted output is shipped, and the archive check rejects a leftover OBJ.
            File.Delete(obj);
            Assert.True(ProductIOEngine.Serialize(selected, Path.Combine(workingDir, realDocName + ".csv"), ProductIOEngine.SerializationFormat.CSV));
            var zip = Path.Combine(dir, realDocName + ".zip");
            // The zip is written beside the folder rather than inside it, so it can't pack itself.
            ZipFile.CreateFromDirectory(workingDir, zip);

            // A password of its own: the wizard keeps the last login in the user settings every test
            // process on the machine shares, and a stored login that works skips the login dialog.
            var pwd = Guid.NewGuid().ToString("N");
            // The client is aimed at server.Port below, not at a fixed port.
            var server = new RealBimServer(0, "tester", pwd);
            try
            {
                Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Melbelix Group\Serial\CurrentVersion").SetValue("QSerial", "TEST-0001");
                RBConnect.ServiceHost = "localhost:" + server.Port;
                // Its Oid of 12 is the project id the uploaded resource must carry.
                var project = new RealBimServer.Project { Oid = 12, Title = "Tower", DateType = "fixed" };
                project.Dates.Add("2024-03-01");
                project.Labels.Add("Start");
                server.Projects.Add(project);

                // Cleared so that a URL left by an earlier upload in the same process can't pass
                // the RealUrl check.
                RBDocument.UploadedFile = null;
                // The handlers sign in with this server's credentials, then press OK on the next
                // two wizard forms and keep their default choices.
                var res = Drive(new RBBatchUploaderForm(zip, RBFileId.eDrc),
                    On<RBWizardAForm>(f =>
                    {
                        Find<TextBox>(f, "m_txtLogin").Text = "tester";
                        Find<TextBox>(f, "m_txtPwd").Text = pwd;
                        Find<Button>(f, "m_btnOk").PerformClick();
                    }),
                    On<RBWizardBForm>(f => Find<Button>(f, "m_btnOk").PerformClick()),
                    On<RBWizardCForm>(f => Find<Button>(f, "m_btnOk").PerformClick()));

                // Built from what the wizard leaves in RBDocument: the chosen project's title and
                // the uploaded file's name.
                var cache = new CachedModel
                {
                    OriginFilename = Path.Combine(dir, "walls.ifc"),
                    ArchiveFilename = zip,
                    ArchiveCreationDate = new FileInfo(zip).LastWriteTime,
                    DocumentNameKey = realDocName,
                    RealProjectName = RBDocument.SelectedProject.Title,
                    RealUrl = RBDocument.UploadedFile,
                    RealPublishedTimes = 1
                };
                Assert.Equal(DialogResult.OK, res);
                UserPrefs.Set(realDocName, cache);

                // Exactly one resource arrived, and it matches the zip byte for byte, under
                // project 12 as a drc file.
                var uploaded = Assert.Single(server.Resources);
                Assert.Equal(File.ReadAllBytes(zip), uploaded.Bytes);
                Assert.Equal((12, RBFileId.eDrc), (uploaded.ProjectId, uploaded.Type));
                Assert.Equal(("Tower", realDocName + ".zip"), (UserPrefs.Get(realDocName).RealProjectName, UserPrefs.Get(realDocName).RealUrl));
            }
            finally
            {
                server.Stop();
            }
            using (var archive = ZipFile.OpenRead(zip))
            {
                var names = archive.Entries.Select(e => e.FullName).ToList();
                // Every listed entry must be present; the archive may hold more.
                Assert.Superset(new[] { "walls.ifc", realDocName + ".csv", realDocName + ".json", "sceneinfo.json", realDocName + "_mesh_0.drc", realDocName + "_mesh_1.drc" }.ToHashSet(), names.ToHashSet());
                Assert.DoesNotContain(realDocName + ".obj", names);
            }
            // Drops the entry so that later tests in the collection find no cached TowerA1.
            UserPrefs.CacheDictionary.Remove(realDocName);
        }
    }
}
