/*
 * Implements a yes/no parameter editor as two radio buttons under a caption label. The value
 * travels as text: "1" for yes and "0" for no. SetOptionalAttributes reads pipe-separated
 * "key:value" attributes to set the control width and an optional tooltip. Every change of either
 * button is reported through ControllerValueChanged.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SecureBackupLibrary
{
    public class ParameterController_Boolean : UserControl, IParameterController
    {
        #region Private members

        private System.ComponentModel.IContainer components = null;
        private Label lblTitle;
        private RadioButton optYes;
        private RadioButton optNo;
        private Panel panel1;
        private ToolTip toolTip;

        #endregion

        #region Constants

        public const EParameterType ParameterType = EParameterType.Boolean;        

        #endregion

        #region Parameter management methods

        public ParameterController_Boolean()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns an empty string, meaning no validation error; either choice is valid.
        /// </summary>
        public string CheckValue()
        {
            return "";
        }

        public string GetValue()
        {
            // Only a checked No gives "0". The designer starts with No checked.
            if (optNo.Checked) return "0";
            else return "1";
        }

        public void SetValue(string value)
        {
            // Only the exact string "0" selects No. Any other text, including "" or "false",
            // selects Yes. Both buttons are set explicitly, so the pair is consistent even before
            // the panel's radio grouping reacts.
            if (value == "0") optYes.Checked = false;
            else optYes.Checked = true;
            optNo.Checked = !optYes.Checked;
        }

        public void SetDescription(string description)
        {
            lblTitle.Text = description;
        }

        public void SetOptionalAttributes(string attributes)
        {
            string[] attributesList;
            int indexOfAttributesEnd;
            string match;
            int width;
            string tooltipText;

            // For each pipe-separated entry naming the width key, the text after the first colon
            // is parsed. The index check requires both a key and a non-empty value. Only a
            // positive integer is applied, and the last valid entry wins.
            if (attributes.ToLower().Contains(Parameter.OPTIONAL_PARAM__WIDTH + ":"))
            {
                attributesList = attributes.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < attributesList.Length; i++)
                {
                    if (attributesList[i].ToLower().Contains(Parameter.OPTIONAL_PARAM__WIDTH + ":"))
                    {
                        indexOfAttributesEnd = attributesList[i].IndexOf(':') + 1;
                        if (indexOfAttributesEnd > 1 && indexOfAttributesEnd < attributesList[i].Length)
                        {
                            match = attributesList[i].Substring(indexOfAttributesEnd);
                            width = 0;
                            if (int.TryParse(match, out width))
                                if (width > 0)
                                    this.Width = width;
                        }
                    }
                }
            }

            // The tooltip is disabled first, so a call without a tooltip entry clears one set by
            // an earlier call.
            toolTip.Active = false;
            if (attributes.ToLower().Contains("tooltip:"))
            {
                attributesList = attributes.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < attributesList.Length; i++)
                {
                    if (attributesList[i].ToLower().Contains("tooltip:"))
                    {
                        // Splitting at the first colon keeps later colons in the text:
                        // "tooltip:Nota: x" shows "Nota: x".
                        indexOfAttributesEnd = attributesList[i].IndexOf(':') + 1;
                        if (indexOfAttributesEnd > 1 && indexOfAttributesEnd < attributesList[i].Length)
                        {
                            tooltipText = attributesList[i].Substring(indexOfAttributesEnd);
                            toolTip.Active = true;

                            // The same text goes on the control, its label and both buttons, so
                            // hovering any of them shows it.
                            toolTip.SetToolTip(this, tooltipText);
                            toolTip.SetToolTip(lblTitle, tooltipText);
                            toolTip.SetToolTip(optNo, tooltipText);
                            toolTip.SetToolTip(optYes, tooltipText);
                        }
                    }
                }
            }
        }

        public EParameterType GetParameterType()
        {
            return EParameterType.Boolean;
        }

        /// <summary>
        /// Both buttons are wired to this event, so switching the choice raises it once for the
        /// button that unchecks and once for the one that checks.
        /// </summary>
        public event EventHandler ControllerValueChanged;

        protected void OnControllerValueChanged(EventArgs e)
        {
            if (ControllerValueChanged != null)
                ControllerValueChanged(this, e);
        }

        #endregion

        #region Control Events

        private void opt_CheckedChanged(object sender, EventArgs e)
        {
            OnControllerValueChanged(e);
        }

        #endregion

        #region Designer

        protected override void Dispose(bool disposing)
        {
            // The tooltip was created inside this container, so disposing the container also
            // disposes the tooltip.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lblTitle = new Label();
            this.optYes = new RadioButton();
            this.optNo = new RadioButton();
            this.panel1 = new Panel();
            this.toolTip = new ToolTip(this.components);
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.Location = new Point(4, 4);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new Size(35, 13);
            this.lblTitle.TabIndex = 1;
            this.lblTitle.Text = "label1";
            // 
            // optYes
            // 
            this.optYes.AutoSize = true;
            this.optYes.Location = new Point(0, 3);
            this.optYes.Name = "optYes";
            this.optYes.Size = new Size(34, 17);
            this.optYes.TabIndex = 2;
            this.optYes.Text = "Si";
            this.optYes.UseVisualStyleBackColor = true;
            this.optYes.CheckedChanged += new EventHandler(this.opt_CheckedChanged);
            // 
            // optNo
            // 
            this.optNo.AutoSize = true;
            this.optNo.Checked = true;
            this.optNo.Location = new Point(40, 3);
            this.optNo.Name = "optNo";
            this.optNo.Size = new Size(39, 17);
            this.optNo.TabIndex = 3;
            this.optNo.TabStop = true;
            this.optNo.Text = "No";
            this.optNo.UseVisualStyleBackColor = true;
            this.optNo.CheckedChanged += new EventHandler(this.opt_CheckedChanged);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.optYes);
            this.panel1.Controls.Add(this.optNo);
            this.panel1.Location = new Point(7, 20);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(114, 24);
            this.panel1.TabIndex = 4;
            // 
            // toolTip
            // 
            this.toolTip.Active = false;
            // 
            // ParameterController_Boolean
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.Control;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.lblTitle);
            this.Name = "ParameterController_Boolean";
            this.Size = new Size(150, 50);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
