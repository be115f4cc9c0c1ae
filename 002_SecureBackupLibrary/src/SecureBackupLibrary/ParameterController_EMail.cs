/*
 * Specializes the text parameter editor for email addresses. It reuses the base text box and
 * label, and adds a format check to CheckValue before deferring to the base validation. An empty
 * field skips the format check entirely.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SecureBackupLibrary
{
    public class ParameterController_EMail : ParameterController_Text
    {
        #region Private members

        private System.ComponentModel.IContainer components = null;

        #endregion

        #region Constants

        public const EParameterType ParameterType = EParameterType.EMail;        

        #endregion

        #region Parameter management methods

        public ParameterController_EMail()
        {
            InitializeComponent();
        }

        public override string CheckValue()
        {
            string message = "L'indirizzo email '" + lblTitle.Text + "' non è valido";
            if (txtText.Text == "") return base.CheckValue();
            if (!txtText.Text.Contains("@")) return message;
            if (!txtText.Text.Contains(".")) return message;
            if (txtText.Text.Contains(" ")) return message;
            if (txtText.Text.IndexOf("@") < 1) return message;
            if (txtText.Text.IndexOf("@") > txtText.Text.LastIndexOf(".")) return message;
            if (txtText.Text.Length < 6) return message;
            return base.CheckValue(); 
        }

        public override EParameterType GetParameterType()
        {
            return EParameterType.EMail;
        }

        public override void SetOptionalAttributes(string attributes)
        {
            base.SetOptionalAttributes(attributes);
        }

        #endregion

        #region Designer

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ParameterController_EMail
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.MaximumSize = new Size(0, 0);
            this.MinimumSize = new Size(0, 0);
            this.Name = "ParameterController_EMail";
            this.Size = new Size(300, 50);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
