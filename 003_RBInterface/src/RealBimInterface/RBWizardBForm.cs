/*
 * Project step of the wizard. The constructor binds the given items, turned into RBProject by
 * RBProject.CastFrom, to the list and shows each one's Title. Next has no DialogResult of its own,
 * so the dialog stays open unless its handler sets one. Both Next and Create New set
 * RBDocument.SelectedProject and then close with OK. Cancel closes with Cancel.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using RBInterface;
using RealBimInterface.Object;
using SolnoNex.RalroNoService;
namespace RealBimInterface
{
    /// <summary>
    /// Project step of the wizard: picks one of the listed projects, or creates a new one, as
    /// RBDocument.SelectedProject.
    /// </summary>
    public class RBWizardBForm : Form
    {
        #region Variabili private

        private IContainer components;
        private ListBox m_cProjectList;
        private TextBox m_txtProject;
        private Button m_btnCreate;
        private Button btnCancel;
        private Button m_btnOk;

        #endregion

        #region Costruttori
        public RBWizardBForm(item[] cProjects)
        {
            InitializeComponent();
            m_cProjectList.DataSource = RBProject.CastFrom(cProjects);
            m_cProjectList.DisplayMember = "Title";
        }
        #endregion

        #region Eventi

        /// <summary>
        /// With nothing selected, it logs a hint and the dialog stays open.
        /// </summary>
        private void m_btnOk_Click(object sender, EventArgs e)
        {
            var cSel = this.m_cProjectList.SelectedItem as RBProject;
            if (cSel == null)
            {
                ErrorLogger.Info("Select a project, please");
                return;
            }
            // Set before closing, since the caller reads the choice from RBDocument after OK.
            RBDocument.SelectedProject = cSel;
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Creates a project from the text box. On success it closes with OK; on failure it logs
        /// the name and the dialog stays open so the user can try again.
        /// </summary>
        private void m_btnCreate_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            // AddProject sets RBDocument.SelectedProject to the new project.
            RBStatus eStatus = RBConnect.AddProject(m_txtProject.Text, out Int32 nPrjId);
            Cursor.Current = Cursors.Default;

            if (eStatus != RBStatus.eOk)
            {
                ErrorLogger.Info("Can't create project: " + m_txtProject.Text);
                return;
            }
            this.DialogResult = DialogResult.OK;
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.m_cProjectList = new System.Windows.Forms.ListBox();
            this.m_txtProject = new System.Windows.Forms.TextBox();
            this.m_btnCreate = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.m_btnOk = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // m_cProjectList
            // 
            this.m_cProjectList.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.m_cProjectList.Font = new System.Drawing.Font("Calibri", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_cProjectList.ForeColor = System.Drawing.Color.White;
            this.m_cProjectList.ItemHeight = 23;
            this.m_cProjectList.Location = new System.Drawing.Point(12, 12);
            this.m_cProjectList.Name = "m_cProjectList";
            this.m_cProjectList.Size = new System.Drawing.Size(599, 188);
            this.m_cProjectList.TabIndex = 0;
            // 
            // m_txtProject
            // 
            this.m_txtProject.Location = new System.Drawing.Point(12, 225);
            this.m_txtProject.Name = "m_txtProject";
            this.m_txtProject.Size = new System.Drawing.Size(290, 20);
            this.m_txtProject.TabIndex = 1;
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
            this.m_btnCreate.TabIndex = 2;
            this.m_btnCreate.Text = "[+] Create New";
            this.m_btnCreate.UseVisualStyleBackColor = false;
            this.m_btnCreate.Click += new System.EventHandler(this.m_btnCreate_Click);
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
            this.m_btnOk.Text = "Next >>";
            this.m_btnOk.UseVisualStyleBackColor = false;
            this.m_btnOk.Click += new System.EventHandler(this.m_btnOk_Click);
            // 
            // RBWizardBForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(35)))), ((int)(((byte)(35)))), ((int)(((byte)(35)))));
            this.ClientSize = new System.Drawing.Size(623, 336);
            this.Controls.Add(this.m_cProjectList);
            this.Controls.Add(this.m_txtProject);
            this.Controls.Add(this.m_btnCreate);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.m_btnOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RBWizardBForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "RealBIM - Wizard (2/3)";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
