/*
 * A numeric controller limited to 0 to 100, with "%" as its unit. Its own layout code runs after
 * the base constructor and changes only the range and the unit label.
 */
using System.Windows.Forms;

namespace SecureBackupLibrary
{
    public class ParameterController_Percent : ParameterController_Numeric
    {
        new public const EParameterType ParameterType = EParameterType.Percent;

        private System.ComponentModel.IContainer components = null;
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ((System.ComponentModel.ISupportInitialize)( this.numValue)).BeginInit();
            this.SuspendLayout();
            // 
            // lblMeasure
            // 
            lblMeasure.Size = new System.Drawing.Size(15, 13);
            lblMeasure.Text = "%";
            // 
            // numValue
            // 
            this.numValue.Maximum = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.numValue.Minimum = new decimal(new int[] {
            0,
            0,
            0,
            0});
            // 
            // ParameterController_Percent
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "ParameterController_Percent";
            ((System.ComponentModel.ISupportInitialize)(this.numValue)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public ParameterController_Percent()
            : base()
        {
            // Runs after the base layout is built, so these settings replace the base range and
            // unit. Min, max and unit options can still change them later.
            InitializeComponent();
        }

        public override EParameterType GetParameterType()
        {
            return EParameterType.Percent;
        }
    }

}
