using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace SKPWrehouseDownloader
{
    partial class SKPDownloadDlg
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
            this.m_cLabel = new System.Windows.Forms.Label();
            this.m_cProgressBar = new System.Windows.Forms.ProgressBar();
            this.m_cCancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // m_cLabel
            // 
            this.m_cLabel.AutoSize = true;
            this.m_cLabel.Location = new System.Drawing.Point(12, 12);
            this.m_cLabel.Name = "m_cLabel";
            this.m_cLabel.Text = "Downloading the model...";
            // 
            // m_cProgressBar
            // 
            this.m_cProgressBar.Location = new System.Drawing.Point(12, 36);
            this.m_cProgressBar.Name = "m_cProgressBar";
            this.m_cProgressBar.Size = new System.Drawing.Size(360, 23);
            // 
            // m_cCancelButton
            // 
            this.m_cCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_cCancelButton.Location = new System.Drawing.Point(297, 72);
            this.m_cCancelButton.Name = "m_cCancelButton";
            this.m_cCancelButton.Size = new System.Drawing.Size(75, 23);
            this.m_cCancelButton.Text = "Cancel";
            // 
            // SKPDownloadDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_cCancelButton;
            this.ClientSize = new System.Drawing.Size(384, 107);
            this.Controls.Add(this.m_cLabel);
            this.Controls.Add(this.m_cProgressBar);
            this.Controls.Add(this.m_cCancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SKPDownloadDlg";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Download";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private Label m_cLabel;
        private ProgressBar m_cProgressBar;
        private Button m_cCancelButton;
    }
}
