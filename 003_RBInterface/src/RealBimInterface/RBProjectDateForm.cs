/*
 * Modal dialog for a new project date. Add closes it with OK, and so does Enter; Cancel or Esc
 * close it with Cancel. After OK the caller reads DateLabel and Date. The label is not checked, so
 * it can be empty.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RealBimInterface
{
    /// <summary>
    /// Asks for a new date slot of the project: its label and its date.
    /// </summary>
    public class RBProjectDateForm : Form
    {
        #region Variabili private

        private IContainer components;
        private Label m_lblLabel;
        private TextBox m_txtLabel;
        private DateTimePicker m_cDate;
        private Button btnCancel;
        private Button m_btnOk;

        #endregion

        #region Costruttori
        public RBProjectDateForm()
        {
            InitializeComponent();
        }
        #endregion

        public String DateLabel => m_txtLabel.Text;

        /// <summary>
        /// .Date drops the time of day, so the value is always at midnight.
        /// </summary>
        public DateTime Date => m_cDate.Value.Date;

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
            this.m_lblLabel = new System.Windows.Forms.Label();
            this.m_txtLabel = new System.Windows.Forms.TextBox();
            this.m_cDate = new System.Windows.Forms.DateTimePicker();
            this.btnCancel = new System.Windows.Forms.Button();
            this.m_btnOk = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // m_lblLabel
            // 
            this.m_lblLabel.Location = new System.Drawing.Point(12, 15);
            this.m_lblLabel.Name = "m_lblLabel";
            this.m_lblLabel.Size = new System.Drawing.Size(90, 20);
            this.m_lblLabel.Text = "Label";
            // 
            // m_txtLabel
            // 
            this.m_txtLabel.Location = new System.Drawing.Point(110, 12);
            this.m_txtLabel.Name = "m_txtLabel";
            this.m_txtLabel.Size = new System.Drawing.Size(262, 20);
            this.m_txtLabel.TabIndex = 0;
            // 
            // m_cDate
            // 
            this.m_cDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.m_cDate.Location = new System.Drawing.Point(110, 45);
            this.m_cDate.Name = "m_cDate";
            this.m_cDate.Size = new System.Drawing.Size(262, 20);
            this.m_cDate.TabIndex = 1;
            // 
            // btnCancel
            // 
            this.btnCancel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCancel.Location = new System.Drawing.Point(283, 85);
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
            this.m_btnOk.Location = new System.Drawing.Point(184, 85);
            this.m_btnOk.Name = "m_btnOk";
            this.m_btnOk.Size = new System.Drawing.Size(89, 36);
            this.m_btnOk.TabIndex = 2;
            this.m_btnOk.Text = "Add";
            this.m_btnOk.UseVisualStyleBackColor = false;
            // 
            // RBProjectDateForm
            // 
            this.AcceptButton = this.m_btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(35)))), ((int)(((byte)(35)))), ((int)(((byte)(35)))));
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(384, 133);
            this.Controls.Add(this.m_lblLabel);
            this.Controls.Add(this.m_txtLabel);
            this.Controls.Add(this.m_cDate);
            this.Controls.Add(this.m_btnOk);
            this.Controls.Add(this.btnCancel);
            this.ForeColor = System.Drawing.Color.White;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RBProjectDateForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "RealBIM - New date";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
