/*
 * Login dialog. The constructor fills the error line from RBConnect.ErrorStatus and the login box
 * from RBDocument.Login, so both should be set before the form is built. The password box is
 * masked. After OK the caller reads Login and Pwd. Cancel closes the dialog with Cancel.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using RBInterface;
namespace RealBimInterface
{
    /// <summary>
    /// Login step of the wizard, shown when the stored credentials are refused: it shows the
    /// service's error and asks for login and password.
    /// </summary>
    public class RBWizardAForm : Form
    {
        #region Variabili private

        private IContainer components;
        private Label m_lblError;
        private Label m_lblLogin;
        private TextBox m_txtLogin;
        private Label m_lblPwd;
        private TextBox m_txtPwd;
        private Button btnCancel;
        private Button m_btnOk;

        #endregion

        #region Costruttori
        public RBWizardAForm()
        {
            InitializeComponent();
            // Must follow InitializeComponent, since the labels and text boxes are created there.
            m_lblError.Text = RBConnect.ErrorStatus;
            m_txtLogin.Text = RBDocument.Login;
        }
        #endregion

        public String Login => m_txtLogin.Text;

        public String Pwd => m_txtPwd.Text;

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
            this.m_lblError = new System.Windows.Forms.Label();
            this.m_lblLogin = new System.Windows.Forms.Label();
            this.m_txtLogin = new System.Windows.Forms.TextBox();
            this.m_lblPwd = new System.Windows.Forms.Label();
            this.m_txtPwd = new System.Windows.Forms.TextBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.m_btnOk = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // m_lblError
            // 
            this.m_lblError.ForeColor = System.Drawing.Color.Tomato;
            this.m_lblError.Location = new System.Drawing.Point(12, 12);
            this.m_lblError.Name = "m_lblError";
            this.m_lblError.Size = new System.Drawing.Size(360, 20);
            // 
            // m_lblLogin
            // 
            this.m_lblLogin.Location = new System.Drawing.Point(12, 45);
            this.m_lblLogin.Name = "m_lblLogin";
            this.m_lblLogin.Size = new System.Drawing.Size(90, 20);
            this.m_lblLogin.Text = "Login";
            // 
            // m_txtLogin
            // 
            this.m_txtLogin.Location = new System.Drawing.Point(110, 42);
            this.m_txtLogin.Name = "m_txtLogin";
            this.m_txtLogin.Size = new System.Drawing.Size(262, 20);
            this.m_txtLogin.TabIndex = 0;
            // 
            // m_lblPwd
            // 
            this.m_lblPwd.Location = new System.Drawing.Point(12, 78);
            this.m_lblPwd.Name = "m_lblPwd";
            this.m_lblPwd.Size = new System.Drawing.Size(90, 20);
            this.m_lblPwd.Text = "Password";
            // 
            // m_txtPwd
            // 
            this.m_txtPwd.Location = new System.Drawing.Point(110, 75);
            this.m_txtPwd.Name = "m_txtPwd";
            this.m_txtPwd.Size = new System.Drawing.Size(262, 20);
            this.m_txtPwd.TabIndex = 1;
            this.m_txtPwd.UseSystemPasswordChar = true;
            // 
            // btnCancel
            // 
            this.btnCancel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCancel.Location = new System.Drawing.Point(283, 115);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(89, 36);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = false;
            // 
            // m_btnOk
            // 
            this.m_btnOk.BackColor = System.Drawing.Color.DimGray;
            this.m_btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_btnOk.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_btnOk.Location = new System.Drawing.Point(184, 115);
            this.m_btnOk.Name = "m_btnOk";
            this.m_btnOk.Size = new System.Drawing.Size(89, 36);
            this.m_btnOk.TabIndex = 2;
            this.m_btnOk.Text = "Login";
            this.m_btnOk.UseVisualStyleBackColor = false;
            // 
            // RBWizardAForm
            // 
            this.AcceptButton = this.m_btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(35)))), ((int)(((byte)(35)))), ((int)(((byte)(35)))));
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(384, 163);
            this.Controls.Add(this.m_lblError);
            this.Controls.Add(this.m_lblLogin);
            this.Controls.Add(this.m_txtLogin);
            this.Controls.Add(this.m_lblPwd);
            this.Controls.Add(this.m_txtPwd);
            this.Controls.Add(this.m_btnOk);
            this.Controls.Add(this.btnCancel);
            this.ForeColor = System.Drawing.Color.White;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RBWizardAForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "RealBIM - Wizard (1/3)";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
