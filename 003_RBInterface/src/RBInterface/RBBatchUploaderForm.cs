/*
 * Uploads a single file to the service. Construction loads the saved credentials, the Load event
 * runs the connection wizard, and a successful wizard starts an upload of Filename on a worker
 * task. The file type sent comes from TypeOverride or, failing that, from the file extension.
 * While the upload runs, the form shows a marquee bar and refuses to close. On success it sets
 * DialogResult.OK after a short pause; on failure it shows the error with buttons to rerun the
 * wizard or retry. A close that is allowed to proceed disconnects from the service.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using RealBimInterface.Object;
namespace RBInterface
{
    public partial class RBBatchUploaderForm : Form
    {
        /// <summary>
        /// Path of the file to send; _upload takes its extension and passes it unchanged to
        /// RBConnect.AddFile.
        /// </summary>
        public string Filename { get; set; }
        /// <summary>
        /// When not null, this replaces the type id _upload derives from the extension; an empty
        /// string still counts as an override.
        /// </summary>
        public string TypeOverride { get; set; }

        public RBBatchUploaderForm(string csFilename="", string csTypeOverride=null)
        {
            InitializeComponent();

            Filename = csFilename;
            TypeOverride = csTypeOverride;

            // Puts the stored login and password into RBDocument before the Load event makes the
            // wizard try to connect with them.
            RBConnect.LoadSettings();
        }

        /// <summary>
        /// Assigned by _upload to the worker task and read by _canClose and the completion code;
        /// null until the first upload starts.
        /// </summary>
        private Task<RBStatus> m_cUploadTask;

        #region Private Events
        /// <summary>
        /// Only TaskStatus.Running blocks closing; a null task or a finished one allows it.
        /// </summary>
        private Boolean _canClose()
        {
            if (m_cUploadTask?.Status == TaskStatus.Running)
                return false;

            return true;
        }

        /// <summary>
        /// Runs RBConnect.DoWizard, which covers login, project and date choice. On eOk it starts
        /// the upload without waiting for it and returns true; any other status returns false, so
        /// the Load handler can offer a retry.
        /// </summary>
        private Boolean _wizard()
        {
            if (string.IsNullOrWhiteSpace(Filename) || !System.IO.File.Exists(Filename))
            {
                this.DialogResult = DialogResult.Cancel;
            }

            var cStatus = RBConnect.DoWizard();

            if (cStatus == RBStatus.eOk)
            {
                // _upload is async void, so this call returns as soon as the upload reaches its
                // first await, before the file has been sent.
                _upload();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Derives the type id, switches the form to its busy state and runs RBConnect.AddFile on a
        /// worker thread with the project and slot left in RBDocument. It then shows either success
        /// or the error.
        /// </summary>
        private async void _upload()
        {
            string typ = RBFileId.eDefault;
            // Lower-casing makes the match case-insensitive: "Plan.TIFF" gives ".tiff" and
            // therefore RBFileId.eOrtho.
            var ext = System.IO.Path.GetExtension(Filename)?.ToLower();

            // A file without an extension is only logged: the controls stay as they are and
            // nothing is sent.
            if (String.IsNullOrWhiteSpace(ext))
            {
                ErrorLogger.Info("Invalid file extension");
                return;
            }

            // The override wins even for a known extension; an extension matched by no branch
            // keeps RBFileId.eDefault.
            if (this.TypeOverride != null)
            {
                typ = this.TypeOverride;
            }
            else if (ext == ".jpg" || ext == ".jpeg" || ext == ".png" || ext == ".bmp")
            {
                typ = RBFileId.eImage;
            }
            else if (ext == ".tif" || ext == ".tiff")
            {
                typ = RBFileId.eOrtho;
            }
            else if (ext == ".hdr")
            {
                typ = RBFileId.eImage360;
            }
            else if (ext == ".doc" || ext == ".docx" || ext == ".odt" || ext == ".rtf")
            {
                typ = RBFileId.eDoc;
            }
            else if (ext == ".xls" || ext == ".xlsx" || ext == ".csv")
            {
                typ = RBFileId.eXls;
            }
            else if (ext == ".ppt" || ext == ".pptx")
            {
                typ = RBFileId.ePpt;
            }
            else if (ext == ".txt")
            {
                typ = RBFileId.eTxt;
            }
            else if (ext == ".pdf")
            {
                typ = RBFileId.ePdf;
            }
            else if (ext == ".zip" || ext == ".rar" || ext == ".7z")
            {
                typ = RBFileId.eZip;
            }
            else if (ext == ".drc")
            {
                typ = RBFileId.eDrc;
            }
            else if (ext == ".dae")
            {
                typ = RBFileId.eDae;
            }

            lblUploading.Visible = true;
            lblDescription.Visible = true;
            lblErr.Visible = false;
            progressBar1.Visible = true;
            btnWizard.Visible = false;
            btnUpload.Visible = false;
            Exception cEx = null;

            RBStatus cStatus = RBStatus.eCancel;
            try
            {
                // The inner catch turns any exception from AddFile into eError and keeps it in
                // cEx. The task therefore completes with a status instead of faulting.
                m_cUploadTask = Task.Run(() =>
                {
                    try
                    {
                        return RBConnect.AddFile(Filename, RBDocument.SelectedProject.Oid, typ, null);
                    }
                    catch (Exception ex)
                    {
                        ErrorLogger.Log(ex);
                        cEx = ex;
                        return RBStatus.eError;
                    }
                });
                // The await resumes on the UI thread, so the control changes below run there.
                await m_cUploadTask;
            }
            catch (Exception ex)
            {
                cEx = ex;
                ErrorLogger.Log(ex);
                cStatus = RBStatus.eError;
            }

            // The task has completed here, so reading Result does not block; its status replaces
            // the eCancel default.
            if(m_cUploadTask != null)
                cStatus = m_cUploadTask.Result;

            if (cStatus == RBStatus.eOk)
            {
                lblUploading.Text = $"Upload complete: {System.IO.Path.GetFileName(Filename)}!";
                lblDescription.Text = "I'm closing the window...";
                lblErr.Visible = false;
                progressBar1.Visible = true;
                btnWizard.Visible = false;
                btnUpload.Visible = false;
                // The completion text stays on screen until _delayClosed sets the dialog result.
                _delayClosed();
            }
            else
            {
                lblUploading.Visible = false;
                lblDescription.Visible = false;
                lblErr.Visible = true;
                // cEx is null when AddFile returned a failing status without throwing, so the
                // message then shows only the status.
                lblErr.Text = $"Error while uploading: {System.IO.Path.GetFileName(Filename)}! Error: {cEx?.Message} - STATUS: {cStatus}";
                progressBar1.Visible = false;
                btnWizard.Visible = true;
                btnUpload.Visible = true;
            }
        }

        /// <summary>
        /// Waits 700 ms, then sets DialogResult to OK. On a modally shown form this closes it
        /// through the FormClosing check below.
        /// </summary>
        private async void _delayClosed()
        {
            await Task.Delay(700);
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// When the wizard fails, asks whether to retry. Yes calls this handler again recursively,
        /// adding one nested call per retry; No cancels the dialog.
        /// </summary>
        private void RBMainDefaultTemplateForm_Load(object sender, EventArgs e)
        {
            if (!_wizard())
            {
                if (MessageBox.Show("Run 'Wizard' again? Click 'No' to exit.", "RealBIM", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                {
                    this.DialogResult = DialogResult.Cancel;
                    return;
                }
                RBMainDefaultTemplateForm_Load(null, null);
            }
        }

        private void RBMainDefaultTemplateForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!this._canClose())
            {
                System.Windows.Forms.MessageBox.Show($"There is a pending upload!\nPlease close this form and wait.", "RealBIM", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // Keeps the form open while the upload task is still in the Running state.
                e.Cancel = true;
                return;
            }
            else
            {
                // Ends the session whether or not the upload succeeded; a failing disconnect is
                // only logged, and the close goes on.
                RBStatus cStatus = RBConnect.Disconnect();
                if (cStatus != RBStatus.eOk)
                {
                    ErrorLogger.Log($"Fail to logout, but the window will close now!", cStatus);
                }
            }
        }

        private void btnWizard_Click(object sender, EventArgs e)
        {
            // The result is ignored: on success _wizard has already started an upload, and on
            // failure the error controls stay shown.
            _wizard();
        }

        private void btnUpload_Click(object sender, EventArgs e)
        {
            // Retries with the same file and the project and slot already chosen, without
            // rerunning the wizard.
            _upload();
        }
        #endregion
    }
}
