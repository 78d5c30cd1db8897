/*
 * A modal dialog, the third wizard step, lists the custom dates of RBDocument.SelectedProject and
 * stores the chosen one in RBDocument.SelectedSlot. It reads and writes that shared state
 * directly, so a project must be selected before the form is built. A new date goes to
 * RBConnect.AddDate first and reaches the local lists only after eOk. An empty list on load opens
 * date entry at once.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using RBInterface;
using RealBimInterface.Object;
namespace RealBimInterface
{
    public class RBWizardCForm : Form
    {
        #region Variabili private

        private IContainer components;
        private Button btnCancel;
        private Button m_btnOk;
        private ListBox m_cSlotList;
        private Button m_btnPrev;
        private Button m_btnCreate;

        #endregion

        #region Costruttori
        public RBWizardCForm()
        {
            InitializeComponent();
            // The list box shows these DateTime values through the "d" format string set in
            // InitializeComponent.
            m_cSlotList.DataSource = RBDocument.SelectedProject.CustomDates;

        }

        #endregion

        #region Metodi

        private void _ok(bool bMsgBox = true)
        {
            // The as-cast gives null when nothing is selected, the only case rejected.
            var cSel = this.m_cSlotList.SelectedItem as DateTime?;
            if (cSel == null)
            {
                // Load passes false, so its automatic attempt after an empty list stays silent.
                if (bMsgBox)
                    ErrorLogger.Info("Select a valid date, please");

                return;
            }
            RBDocument.SelectedSlot = cSel;
            // Setting DialogResult closes the modal form and returns OK from ShowDialog.
            this.DialogResult = DialogResult.OK;
        }

        #endregion

        #region Eventi

        /// <summary>
        /// Gestione click sul bottone [Ok]. 
        /// Viene verificata la selezione di una data valida in lista
        /// e, qualora presente, il controllo ritornante ha valore ok
        /// </summary>
        /// <param name="sender">
        /// Sorgente dell'evento
        /// </param>
        /// <param name="e">
        /// Dati dell'evento.
        /// </param>
        private void m_btnOk_Click(object sender, EventArgs e)
        {
            this._ok();
        }

        private void m_btnCreate_Click(object sender, EventArgs e)
        {
            var cDateForm = new RBProjectDateForm();
            if (cDateForm.ShowDialog() != DialogResult.OK)
                return;

            Cursor.Current = Cursors.WaitCursor;

            // The server gets the current lists plus the new date and label; on failure the local
            // lists stay unchanged.
            if (RBInterface.RBConnect.AddDate(
                      RBDocument.SelectedProject.Oid,
                      RBDocument.SelectedProject.Title,
                      RBDocument.SelectedProject.CustomDates,
                      RBDocument.SelectedProject.CustomDatesLabel,
                      cDateForm.DateLabel,
                      cDateForm.Date) != RBStatus.eOk)
            {
                Cursor.Current = Cursors.Default;

                ErrorLogger.Info("Can't add date to project: " + RBDocument.SelectedProject.Title);
                return;
            }

            RBDocument.SelectedProject.CustomDates.Add(cDateForm.Date);
            RBDocument.SelectedProject.CustomDatesLabel.Add(cDateForm.DateLabel);

            // Clearing DataSource first makes the list box re-read the list, since List<T> raises
            // no change notifications.
            m_cSlotList.DataSource = null;
            m_cSlotList.DataSource = RBDocument.SelectedProject.CustomDates;
            m_cSlotList.Update();

            Cursor.Current = Cursors.Default;

            // Selects the date just appended, so a following _ok call picks it up.
            m_cSlotList.SelectedItem = RBDocument.SelectedProject.CustomDates[RBDocument.SelectedProject.CustomDates.Count - 1];
        }


        #endregion

        private void RBWizardCForm_Load(object sender, EventArgs e)
        {
            // se non ci sono elementi, ne faccio aggiungere uno
            if (this.m_cSlotList.Items.Count == 0)
            {
                // If the user cancels the date dialog, the list stays empty and _ok returns
                // without closing the form.
                this.m_btnCreate_Click(null, null);
                this._ok(false);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnCancel = new System.Windows.Forms.Button();
            this.m_btnOk = new System.Windows.Forms.Button();
            this.m_cSlotList = new System.Windows.Forms.ListBox();
            this.m_btnPrev = new System.Windows.Forms.Button();
            this.m_btnCreate = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCancel.Font = new System.Drawing.Font("Calibri", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnCancel.ForeColor = System.Drawing.Color.White;
            this.btnCancel.Location = new System.Drawing.Point(520, 271);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(89, 44);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = false;
            // 
            // m_btnOk
            // 
            this.m_btnOk.BackColor = System.Drawing.Color.DimGray;
            this.m_btnOk.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_btnOk.Font = new System.Drawing.Font("Calibri", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_btnOk.ForeColor = System.Drawing.Color.White;
            this.m_btnOk.Location = new System.Drawing.Point(420, 271);
            this.m_btnOk.Name = "m_btnOk";
            this.m_btnOk.Size = new System.Drawing.Size(89, 44);
            this.m_btnOk.TabIndex = 3;
            this.m_btnOk.Text = "Upload";
            this.m_btnOk.UseVisualStyleBackColor = false;
            this.m_btnOk.Click += new System.EventHandler(this.m_btnOk_Click);
            // 
            // m_cSlotList
            // 
            this.m_cSlotList.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.m_cSlotList.Font = new System.Drawing.Font("Calibri", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_cSlotList.ForeColor = System.Drawing.Color.White;
            this.m_cSlotList.FormatString = "d";
            this.m_cSlotList.FormattingEnabled = true;
            this.m_cSlotList.ItemHeight = 23;
            this.m_cSlotList.Location = new System.Drawing.Point(12, 12);
            this.m_cSlotList.Name = "m_cSlotList";
            this.m_cSlotList.Size = new System.Drawing.Size(599, 188);
            this.m_cSlotList.TabIndex = 0;
            // 
            // m_btnPrev
            // 
            this.m_btnPrev.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.m_btnPrev.DialogResult = System.Windows.Forms.DialogResult.No;
            this.m_btnPrev.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_btnPrev.Font = new System.Drawing.Font("Calibri", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_btnPrev.ForeColor = System.Drawing.Color.White;
            this.m_btnPrev.Location = new System.Drawing.Point(321, 271);
            this.m_btnPrev.Name = "m_btnPrev";
            this.m_btnPrev.Size = new System.Drawing.Size(89, 44);
            this.m_btnPrev.TabIndex = 2;
            this.m_btnPrev.Text = "<< Prev";
            this.m_btnPrev.UseVisualStyleBackColor = false;
            // 
            // m_btnCreate
            // 
            this.m_btnCreate.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.m_btnCreate.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_btnCreate.Font = new System.Drawing.Font("Calibri", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_btnCreate.ForeColor = System.Drawing.Color.White;
            this.m_btnCreate.Location = new System.Drawing.Point(12, 271);
            this.m_btnCreate.Name = "m_btnCreate";
            this.m_btnCreate.Size = new System.Drawing.Size(132, 44);
            this.m_btnCreate.TabIndex = 1;
            this.m_btnCreate.Text = "[+] Create New";
            this.m_btnCreate.UseVisualStyleBackColor = false;
            this.m_btnCreate.Click += new System.EventHandler(this.m_btnCreate_Click);
            // 
            // RBWizardCForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(35)))), ((int)(((byte)(35)))), ((int)(((byte)(35)))));
            this.ClientSize = new System.Drawing.Size(623, 336);
            this.Controls.Add(this.m_btnCreate);
            this.Controls.Add(this.m_btnPrev);
            this.Controls.Add(this.m_cSlotList);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.m_btnOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RBWizardCForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "RealBIM - Wizard (3/3)";
            this.Load += new System.EventHandler(this.RBWizardCForm_Load);
            this.ResumeLayout(false);

        }
        #endregion

    }
}
