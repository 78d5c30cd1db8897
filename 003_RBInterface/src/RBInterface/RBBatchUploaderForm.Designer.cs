namespace RBInterface
{
    partial class RBBatchUploaderForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnUpload = new System.Windows.Forms.Button();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.lblUploading = new System.Windows.Forms.Label();
            this.btnWizard = new System.Windows.Forms.Button();
            this.lblErr = new System.Windows.Forms.Label();
            this.lblDescription = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btnUpload
            // 
            this.btnUpload.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnUpload.BackColor = System.Drawing.Color.DimGray;
            this.btnUpload.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnUpload.Font = new System.Drawing.Font("Calibri", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnUpload.ForeColor = System.Drawing.Color.White;
            this.btnUpload.Location = new System.Drawing.Point(188, 142);
            this.btnUpload.Name = "btnUpload";
            this.btnUpload.Size = new System.Drawing.Size(138, 44);
            this.btnUpload.TabIndex = 2;
            this.btnUpload.Text = "Try again";
            this.btnUpload.UseVisualStyleBackColor = false;
            this.btnUpload.Visible = false;
            this.btnUpload.Click += new System.EventHandler(this.btnUpload_Click);
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(30, 78);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(454, 32);
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progressBar1.TabIndex = 100;
            this.progressBar1.Visible = false;
            // 
            // lblUploading
            // 
            this.lblUploading.AutoSize = true;
            this.lblUploading.Font = new System.Drawing.Font("Calibri", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblUploading.Location = new System.Drawing.Point(30, 21);
            this.lblUploading.Name = "lblUploading";
            this.lblUploading.Size = new System.Drawing.Size(342, 19);
            this.lblUploading.TabIndex = 50;
            this.lblUploading.Text = "Uploading the document on RealBIM. Please wait...";
            this.lblUploading.Visible = false;
            // 
            // btnWizard
            // 
            this.btnWizard.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnWizard.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.btnWizard.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnWizard.Font = new System.Drawing.Font("Calibri", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnWizard.ForeColor = System.Drawing.Color.White;
            this.btnWizard.Location = new System.Drawing.Point(30, 142);
            this.btnWizard.Name = "btnWizard";
            this.btnWizard.Size = new System.Drawing.Size(138, 44);
            this.btnWizard.TabIndex = 1;
            this.btnWizard.Text = "Wizard";
            this.btnWizard.UseVisualStyleBackColor = false;
            this.btnWizard.Click += new System.EventHandler(this.btnWizard_Click);
            // 
            // lblErr
            // 
            this.lblErr.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblErr.Font = new System.Drawing.Font("Calibri", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblErr.ForeColor = System.Drawing.Color.Tomato;
            this.lblErr.Location = new System.Drawing.Point(30, 43);
            this.lblErr.Name = "lblErr";
            this.lblErr.Padding = new System.Windows.Forms.Padding(2);
            this.lblErr.Size = new System.Drawing.Size(454, 75);
            this.lblErr.TabIndex = 200;
            this.lblErr.Text = "Sorry, there is a problem...";
            this.lblErr.Visible = false;
            // 
            // lblDescription
            // 
            this.lblDescription.AutoSize = true;
            this.lblDescription.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDescription.ForeColor = System.Drawing.Color.DarkGray;
            this.lblDescription.Location = new System.Drawing.Point(31, 43);
            this.lblDescription.Name = "lblDescription";
            this.lblDescription.Size = new System.Drawing.Size(456, 14);
            this.lblDescription.TabIndex = 201;
            this.lblDescription.Text = "Depending by the size of document, I'll close this window for you after publishing!";
            this.lblDescription.Visible = false;
            // 
            // RBBatchUploaderForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(35)))), ((int)(((byte)(35)))), ((int)(((byte)(35)))));
            this.ClientSize = new System.Drawing.Size(509, 211);
            this.Controls.Add(this.lblDescription);
            this.Controls.Add(this.lblErr);
            this.Controls.Add(this.btnWizard);
            this.Controls.Add(this.lblUploading);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.btnUpload);
            this.ForeColor = System.Drawing.Color.White;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "RBBatchUploaderForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "RealBIM - Publish your model";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.RBMainDefaultTemplateForm_FormClosing);
            this.Load += new System.EventHandler(this.RBMainDefaultTemplateForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button btnUpload;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Label lblUploading;
        private System.Windows.Forms.Button btnWizard;
        private System.Windows.Forms.Label lblErr;
        private System.Windows.Forms.Label lblDescription;
    }
}
