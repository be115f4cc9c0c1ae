namespace SecureBackupLibrary
{
    partial class ParameterController_Text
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

        #region Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.txtText = new System.Windows.Forms.TextBox();
            this.lblTitle = new System.Windows.Forms.Label();
            this.lnkPlaceHolder = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            // 
            // txtText
            // 
            this.txtText.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.txtText.Location = new System.Drawing.Point(7, 20);
            this.txtText.Name = "txtText";
            this.txtText.Size = new System.Drawing.Size(280, 20);
            this.txtText.TabIndex = 1;
            this.txtText.TextChanged += new System.EventHandler(this.txtText_TextChanged);
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.Location = new System.Drawing.Point(4, 4);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(35, 13);
            this.lblTitle.TabIndex = 0;
            this.lblTitle.Text = "label1";
            // 
            // lnkPlaceHolder
            // 
            this.lnkPlaceHolder.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.lnkPlaceHolder.AutoSize = true;
            this.lnkPlaceHolder.Location = new System.Drawing.Point(223, 6);
            this.lnkPlaceHolder.Name = "lnkPlaceHolder";
            this.lnkPlaceHolder.Size = new System.Drawing.Size(64, 13);
            this.lnkPlaceHolder.TabIndex = 2;
            this.lnkPlaceHolder.TabStop = true;
            this.lnkPlaceHolder.Text = "Segnaposto";
            this.lnkPlaceHolder.Visible = false;
            this.lnkPlaceHolder.VisitedLinkColor = System.Drawing.Color.Blue;
            this.lnkPlaceHolder.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkPlaceHolder_LinkClicked);
            // 
            // ParameterController_Text
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lnkPlaceHolder);
            this.Controls.Add(this.txtText);
            this.Controls.Add(this.lblTitle);
            this.Name = "ParameterController_Text";
            this.Size = new System.Drawing.Size(300, 50);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        protected System.Windows.Forms.TextBox txtText;
        protected System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.LinkLabel lnkPlaceHolder;
    }
}
