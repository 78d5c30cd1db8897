/*
 * Tests the upload wizard and the SOAP and REST client classes against a local RealBimServer
 * reached over https on localhost. The constructor starts the server with port 0 and a random
 * password, writes a serial value under the current user's registry and points
 * RBConnect.ServiceHost at the server; Dispose stops the server and deletes the temporary folder.
 * Wizard tests hand Drive a list of steps: Drive shows the main form modally while a timer finds
 * each newly shown dialog and applies the next step to it. The other tests call the clients
 * directly and then inspect the server's Projects and Resources lists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using RBInterface;
using RealBimInterface;
using Servers;
using SolnoNex.Soap;
using Xunit;

namespace Program.Tests.RBInterface
{
    /// <summary>
    /// The upload wizard (003) and the SOAP/rest clients (008) against the RealBIM stand-in on
    /// 127.0.0.1 over https (certificate from setup.sh). WinForms under Xvfb: a timer drives the
    /// dialogs' controls as they open.
    /// </summary>
    [Collection("RealBIM upload")]
    public class RBInterfaceTests : IDisposable
    {
        /// <summary>
        /// A fresh random password per test instance; tests pass it as is, or as its MD5 hex, to
        /// sign in.
        /// </summary>
        readonly string m_csPwd = Guid.NewGuid().ToString("N");
        readonly RealBimServer m_cServer;
        readonly string m_csDir = Path.Combine(Path.GetTempPath(), "rbinterface-" + Guid.NewGuid().ToString("N"));

        public RBInterfaceTests()
        {
            Directory.CreateDirectory(m_csDir);
            // Port 0 is passed here, and the port actually in use is read back later from
            // m_cServer.Port.
            m_cServer = new RealBimServer(0, "tester", m_csPwd);
            // The licence serial the service host is built from, and the host pointed at the stand-in.
            Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Melbelix Group\Serial\CurrentVersion").SetValue("QSerial", "TEST-0001");
            RBConnect.ServiceHost = "localhost:" + m_cServer.Port;
        }

        public void Dispose()
        {
            m_cServer.Stop();
            Directory.Delete(m_csDir, true);
        }

        /// <summary>
        /// Base address passed to the SOAP and REST clients; it changes per test because the port
        /// does.
        /// </summary>
        string Url => "https://localhost:" + m_cServer.Port + "/realbim";

        /// <summary>
        /// Lower-case hex MD5 of the UTF-8 bytes, two digits per byte, so always 32 characters; the
        /// clients are given this value instead of the plain password.
        /// </summary>
        static string Md5(string csText) => string.Concat(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(csText)).Select(b => b.ToString("x2")));

        #region Dialog driver
        /// <summary>
        /// Searches nested controls by name and takes the first match; it throws if no control has
        /// that name or if the match is of another type.
        /// </summary>
        internal static T Find<T>(Form f, string csName) where T : Control => (T)f.Controls.Find(csName, true)[0];

        /// <summary>A step acting on the top dialog when it is a TForm; the action runs posted to the dialog.</summary>
        internal static Func<Form, bool> On<TForm>(Action<Form> cAct) => f =>
        {
            // Returning false leaves the step pending, so Drive retries it on the next tick
            // against whatever dialog is on top then.
            if (!(f is TForm)) return false;
            // The action is queued onto the dialog's own message loop instead of running inside
            // the timer tick.
            f.BeginInvoke(new Action(() => cAct(f)));
            return true;
        };

        static Func<Form, bool> OnMessageBox(DialogResult eAnswer) => f =>
        {
            // The message box is recognised by its runtime type name.
            if (f.GetType().Name != "MessageBoxForm") return false;
            // Setting DialogResult closes the modal box with that answer.
            f.BeginInvoke(new Action(() => f.DialogResult = eAnswer));
            return true;
        };

        /// <summary>
        /// Runs posted work on the thread that made the control. Mono's WindowsFormsSynchronizationContext
        /// posts through one control made on whichever thread built the process's first control, and
        /// xunit runs each test on any pool thread, so an await in the dialogs would never come back.
        /// </summary>
        class ControlContext : System.Threading.SynchronizationContext
        {
            readonly Control m_cControl;
            public ControlContext(Control cControl) { m_cControl = cControl; }
            /// <summary>
            /// Only Post is overridden; Send and everything else keep the base class behaviour.
            /// </summary>
            public override void Post(System.Threading.SendOrPostCallback d, object state) => m_cControl.BeginInvoke(d, state);
        }

        /// <summary>Shows the form modally while the steps are applied in order, one per new dialog.</summary>
        internal static DialogResult Drive(Form cMain, params Func<Form, bool>[] cSteps)
        {
            // i is the index of the next step, and cLast is the dialog the previous step acted on.
            int i = 0;
            Form cLast = null;
            var cWatch = Stopwatch.StartNew();
            var cOld = System.Threading.SynchronizationContext.Current;
            // AutoInstall is turned off so that creating or showing forms does not replace the
            // ControlContext installed next. Both settings are restored in the finally block.
            WindowsFormsSynchronizationContext.AutoInstall = false;
            System.Threading.SynchronizationContext.SetSynchronizationContext(new ControlContext(cMain));
            // This Windows Forms timer raises Tick on this thread's message loop, which keeps
            // running while ShowDialog blocks.
            using (var cTimer = new Timer { Interval = 150 })
            {
                cTimer.Tick += (s, e) =>
                {
                    // Only this thread's dialogs: other tests may show forms at the same time.
                    Form f = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Visible && !x.InvokeRequired);
                    if (f == null) return;
                    // After 60 seconds, every tick answers the top dialog No, which closes dialogs
                    // until ShowDialog returns. The step-count check below then fails if any steps
                    // were left.
                    if (cWatch.Elapsed > TimeSpan.FromSeconds(60))
                        f.DialogResult = DialogResult.No;
                    else if (i < cSteps.Length && f != cLast && cSteps[i](f))
                    {
                        cLast = f;
                        i++;
                    }
                };
                cTimer.Start();
                DialogResult eResult;
                try { eResult = cMain.ShowDialog(); }
                finally
                {
                    // Restored even if ShowDialog throws, so the thread gets its previous context
                    // back.
                    WindowsFormsSynchronizationContext.AutoInstall = true;
                    System.Threading.SynchronizationContext.SetSynchronizationContext(cOld);
                }
                // Every step must have run; a dialog that never appeared leaves i short.
                Assert.Equal(cSteps.Length, i);
                return eResult;
            }
        }
        #endregion

        [Fact]
        public void UploadThroughWizard()
        {
            string csZip = Path.Combine(m_csDir, "model.zip");
            // 3000 bytes counting 0 to 255 over and over (the cast wraps), so the uploaded content
            // can be compared byte for byte.
            byte[] cBytes = Enumerable.Range(0, 3000).Select(n => (byte)n).ToArray();
            File.WriteAllBytes(csZip, cBytes);
            // The project starts with one date and its label, so the two dates added in the wizard
            // become the second and third.
            var cProject = new RealBimServer.Project { Oid = 40, Title = "Tower", DateType = "fixed" };
            cProject.Dates.Add("2024-03-01");
            cProject.Labels.Add("Start");
            m_cServer.Projects.Add(cProject);

            // Builds a step that fills the date dialog with a label and a day in March 2024, then
            // confirms it.
            Action<Form> fAddDate(string csLabel, int nDay) => f =>
            {
                Find<TextBox>(f, "m_txtLabel").Text = csLabel;
                Find<DateTimePicker>(f, "m_cDate").Value = new DateTime(2024, 3, nDay);
                Find<Button>(f, "m_btnOk").PerformClick();
            };
            // Step order: sign in, pick the first project, then twice press Create and fill in the
            // date dialog it opens, then confirm on wizard C.
            DialogResult eResult = Drive(new RBBatchUploaderForm(csZip, RBFileId.eDrc),
                On<RBWizardAForm>(f =>
                {
                    Find<TextBox>(f, "m_txtLogin").Text = "tester";
                    Find<TextBox>(f, "m_txtPwd").Text = m_csPwd;
                    Find<Button>(f, "m_btnOk").PerformClick();
                }),
                On<RBWizardBForm>(f =>
                {
                    Find<ListBox>(f, "m_cProjectList").SelectedIndex = 0;
                    Find<Button>(f, "m_btnOk").PerformClick();
                }),
                On<RBWizardCForm>(f => Find<Button>(f, "m_btnCreate").PerformClick()),
                On<RBProjectDateForm>(fAddDate("Survey", 5)),
                On<RBWizardCForm>(f => Find<Button>(f, "m_btnCreate").PerformClick()),
                On<RBProjectDateForm>(fAddDate("Final", 7)),
                On<RBWizardCForm>(f => Find<Button>(f, "m_btnOk").PerformClick()));

            Assert.Equal(DialogResult.OK, eResult);
            Assert.Equal(40, RBDocument.SelectedProject.Oid);
            // The selected slot ends up as the last date entered, 7 March.
            Assert.Equal(new DateTime(2024, 3, 7), RBDocument.SelectedSlot);
            Assert.Equal("model.zip", RBDocument.UploadedFile);
            // Exactly one resource must exist, carrying the zip's bytes, the eDrc type and project
            // 40.
            var cResource = Assert.Single(m_cServer.Resources);
            Assert.Equal(cBytes, cResource.Bytes);
            Assert.Equal(RBFileId.eDrc, cResource.Type);
            Assert.Equal(40, cResource.ProjectId);
            // Each added date keeps its own label on the service.
            Assert.Equal(new[] { "2024-03-01", "2024-03-05", "2024-03-07" }, cProject.Dates);
            Assert.Equal(new[] { "Start", "Survey", "Final" }, cProject.Labels);
        }

        [Fact]
        public void WrongPasswordReportsErrorAndUploadsNothing()
        {
            string csZip = Path.Combine(m_csDir, "model.zip");
            File.WriteAllBytes(csZip, new byte[] { 1, 2, 3 });
            m_cServer.Projects.Add(new RealBimServer.Project { Oid = 41, Title = "Tower" });
            var cErrors = new List<string>();

            DialogResult eResult = Drive(new RBBatchUploaderForm(csZip, RBFileId.eDrc),
                On<RBWizardAForm>(f =>
                {
                    // The error label is read each time a wizard-A form appears; both readings are
                    // later expected to equal the wrong-credentials text.
                    cErrors.Add(Find<Label>(f, "m_lblError").Text);
                    Find<TextBox>(f, "m_txtLogin").Text = "tester";
                    Find<TextBox>(f, "m_txtPwd").Text = "wrong";
                    Find<Button>(f, "m_btnOk").PerformClick();
                }),
                On<RBWizardAForm>(f =>
                {
                    cErrors.Add(Find<Label>(f, "m_lblError").Text);
                    // Cancel brings up a message box, which the next step answers No; the wizard
                    // then ends with Cancel.
                    Find<Button>(f, "btnCancel").PerformClick();
                }),
                OnMessageBox(DialogResult.No));

            Assert.Equal(DialogResult.Cancel, eResult);
            Assert.Equal(new[] { "Wrong username or password", "Wrong username or password" }, cErrors);
            Assert.Empty(m_cServer.Resources);
        }

        [Fact]
        public void SoapSupportCalls()
        {
            var cSoap = new RalroNoSoapSupport();
            // The SOAP calls take the MD5 hex of the password, not the password itself.
            string csMd5 = Md5(m_csPwd);

            cSoap.CreateProject(Url, "Bridge", "tester", csMd5);
            // The server assigns the Oid, so the project is found by its title.
            int nPrj = Assert.Single(m_cServer.Projects, p => p.Title == "Bridge").Oid;

            // UploadFile returns the new resource's Oid, which is used to find the resource on the
            // server.
            int nRes = cSoap.UploadFile(Url, nPrj, "tester", csMd5, "report", ".pdf", new byte[] { 37, 80, 68, 70 }, new DateTime(2024, 3, 5));
            Assert.Equal(new byte[] { 37, 80, 68, 70 }, m_cServer.Resources.Single(r => r.Oid == nRes).Bytes);
            Assert.Equal("10000009", m_cServer.Resources.Single(r => r.Oid == nRes).Type);

            CloudAttachment cAttach = Assert.Single(cSoap.GetAllegatiByProject(Url, nPrj, "tester", csMd5));
            Assert.Equal(nRes, cAttach.Id);
            Assert.Equal("report", cAttach.FileName);
            // Only the date part is compared, so any time of day in the returned IssueDate does
            // not matter.
            Assert.Equal(new DateTime(2024, 3, 5), cAttach.IssueDate.Date);

            cSoap.SetReceiversForUpload(Url, nRes, "tester", csMd5, new List<int> { 7, 8 }, true);
            // The receiver ids passed in become the resource's Acl list, in the same order.
            Assert.Equal(new[] { 7, 8 }, m_cServer.Resources.Single(r => r.Oid == nRes).Acl);

            cSoap.DeleteFile(Url, nRes, "tester", csMd5);
            Assert.Empty(m_cServer.Resources);
            // The file is deleted before the project, and each delete is checked by its list
            // becoming empty.
            cSoap.DeleteProject(Url, nPrj, "tester", csMd5);
            Assert.Empty(m_cServer.Projects);

            // A refused login stops the call with the service's message.
            Assert.Equal("Wrong username or password", Assert.Throws<Exception>(() => cSoap.CreateProject(Url, "Other", "tester", Md5("wrong"))).Message);
            Assert.Empty(m_cServer.Projects);
        }

        [Fact]
        public void RestSupportCalls()
        {
            var cRest = new RalroNoRestSupport();
            cRest.ConnectRealBim(Url);
            // A wrong password throws with the server's message, while the right MD5 returns a
            // positive value.
            Assert.Equal("Wrong username or password", Assert.Throws<Exception>(() => cRest.LoginRealBim("tester", Md5("wrong"))).Message);
            Assert.True(cRest.LoginRealBim("tester", Md5(m_csPwd)) > 0);

            int nPrj = cRest.CreateProject("Dam");
            Assert.Equal("Dam", m_cServer.Projects.Single(p => p.Oid == nPrj).Title);

            // The content includes 0, CR, LF and 255, so any text conversion or line-ending change
            // during upload would show up in the comparison.
            int nRes = cRest.UploadFile(nPrj, "plan", ".pdf", new MemoryStream(new byte[] { 0, 13, 10, 255, 37 }), new DateTime(2024, 3, 5));
            var cResource = m_cServer.Resources.Single(r => r.Oid == nRes);
            Assert.Equal(new byte[] { 0, 13, 10, 255, 37 }, cResource.Bytes);
            // The stored file name is the given name joined with the extension.
            Assert.Equal("plan.pdf", cResource.FileName);

            // Deleting the project also removes its resource: both lists end up empty.
            cRest.DeleteProject(nPrj);
            Assert.Empty(m_cServer.Projects);
            Assert.Empty(m_cServer.Resources);
        }
    }
}
