/*
 * Implements a single-file parameter editor: a caption, a path text box, a browse button and a
 * placeholder link. Browsing opens a file dialog and restores the process's current directory
 * afterwards. The raw optional attributes string is kept so the placeholder selector can build its
 * list from it, and so the link can appear only when the string contains "placeholder:". Every
 * text change, typed, browsed or inserted, is reported through ControllerValueChanged.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SecureBackupLibrary
{
    public class ParameterController_File : UserControl, IParameterController
    {
        #region Private members

        /// <summary>
        /// This holds the last string passed to SetOptionalAttributes; the placeholder dialog reads
        /// it later, so it must be set before the link is used.
        /// </summary>
        protected string optionalAttributes = "";

        private System.ComponentModel.IContainer components = null;
        private Label lblTitle;
        private TextBox txtPath;
        private Button btnFind;
        private LinkLabel lnkPlaceHolder;

        #endregion

        #region Constants

        public const EParameterType ParameterType = EParameterType.File;        

        #endregion

        #region Parameter management methods

        public ParameterController_File()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns an empty string, meaning no validation error; any path text, including empty, is
        /// accepted.
        /// </summary>
        public string CheckValue()
        {
            return "";
        }

        public string GetValue()
        {
            return txtPath.Text;
        }

        /// <summary>
        /// The text is stored as given; a change made here also raises ControllerValueChanged
        /// through the text box's TextChanged handler.
        /// </summary>
        public void SetValue(string value)
        {
            txtPath.Text = value;
        }

        public void SetDescription(string description)
        {
            lblTitle.Text = description;
        }

        public void SetOptionalAttributes(string attributes)
        {
            optionalAttributes = attributes;
            // The test for "placeholder:" here is case-sensitive.
            lnkPlaceHolder.Visible = optionalAttributes.Contains("placeholder:");

            //*** WIDTH
            string[] columnsList = attributes.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            // Width is read from the text after the first colon of a matching entry, and is
            // applied only when it parses to a positive integer.
            if (attributes.ToLower().Contains(Parameter.OPTIONAL_PARAM__WIDTH + ":"))
            {
                for (int i = 0; i < columnsList.Length; i++)
                {
                    if (columnsList[i].Contains(Parameter.OPTIONAL_PARAM__WIDTH + ":"))
                    {
                        int columnIndexOfAttributesEnd = columnsList[i].IndexOf(':') + 1;
                        if (columnIndexOfAttributesEnd > 1 && columnIndexOfAttributesEnd < columnsList[i].Length)
                        {
                            string match = columnsList[i].Substring(columnIndexOfAttributesEnd);
                            int width = 0;
                            if (int.TryParse(match, out width))
                                if (width > 0) this.Width = width;
                        }
                    }
                }
            }
        }

        public EParameterType GetParameterType()
        {
            return EParameterType.File;
        }

        public event EventHandler ControllerValueChanged;

        protected void OnControllerValueChanged(EventArgs e)
        {
            if (ControllerValueChanged != null)
                ControllerValueChanged(this, e);
        }

        #endregion

        #region Control Events

        private void btnFind_Click(object sender, EventArgs e)
        {
            // The file dialog can change the process's current directory, so it is saved here and
            // put back after the dialog closes, whatever the outcome.
            string path = Environment.CurrentDirectory;
            OpenFileDialog d = new OpenFileDialog();
            d.Multiselect = false;
            d.Title = lblTitle.Text;
            if (d.ShowDialog() == DialogResult.OK)
                txtPath.Text = d.FileName;
            d.Dispose();
            Environment.CurrentDirectory = path;
        }

        private void txtPath_TextChanged(object sender, EventArgs e)
        {
            OnControllerValueChanged(e);
        }

        #endregion

        #region PlaceHolder

        private void lnkPlaceHolder_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            PlaceholderSelector ph = new PlaceholderSelector();
            // With an empty separator, the selected placeholders are joined with nothing between
            // them before insertion.
            ph.Separator = "";
            ph.LoadPlaceholderList(optionalAttributes);
            if (System.Windows.Forms.DialogResult.OK == ph.ShowDialog())
            {
                string oldText = txtPath.Text;
                string newText = ph.GetSelectedPlaceholders();
                try
                {
                    // The selected text goes in at the caret and is then selected, so the user
                    // sees what was added. If insertion throws, it is appended to the end instead.
                    int pos = txtPath.SelectionStart;
                    txtPath.Text = txtPath.Text.Insert(pos, newText);
                    txtPath.SelectionStart = pos;
                    txtPath.SelectionLength = newText.Length;
                    txtPath.Focus();
                }
                catch { txtPath.Text += newText; }
            }
            ph.Dispose();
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
            this.lblTitle = new Label();
            this.txtPath = new TextBox();
            this.btnFind = new Button();
            this.lnkPlaceHolder = new LinkLabel();
            this.SuspendLayout();
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.Location = new Point(4, 4);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new Size(35, 13);
            this.lblTitle.TabIndex = 0;
            this.lblTitle.Text = "label1";
            // 
            // txtPath
            // 
            this.txtPath.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.txtPath.Location = new Point(7, 21);
            this.txtPath.Name = "txtPath";
            this.txtPath.Size = new Size(248, 20);
            this.txtPath.TabIndex = 1;
            this.txtPath.TextChanged += new EventHandler(this.txtPath_TextChanged);
            // 
            // btnFind
            // 
            this.btnFind.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnFind.Location = new Point(261, 19);
            this.btnFind.Name = "btnFind";
            this.btnFind.Size = new Size(27, 23);
            this.btnFind.TabIndex = 3;
            this.btnFind.Text = "...";
            this.btnFind.UseVisualStyleBackColor = true;
            this.btnFind.Click += new EventHandler(this.btnFind_Click);
            // 
            // lnkPlaceHolder
            // 
            this.lnkPlaceHolder.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.lnkPlaceHolder.AutoSize = true;
            this.lnkPlaceHolder.Location = new Point(191, 5);
            this.lnkPlaceHolder.Name = "lnkPlaceHolder";
            this.lnkPlaceHolder.Size = new Size(64, 13);
            this.lnkPlaceHolder.TabIndex = 2;
            this.lnkPlaceHolder.TabStop = true;
            this.lnkPlaceHolder.Text = "Segnaposto";
            this.lnkPlaceHolder.Visible = false;
            this.lnkPlaceHolder.VisitedLinkColor = Color.Blue;
            this.lnkPlaceHolder.LinkClicked += new LinkLabelLinkClickedEventHandler(this.lnkPlaceHolder_LinkClicked);
            // 
            // ParameterController_File
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.lnkPlaceHolder);
            this.Controls.Add(this.btnFind);
            this.Controls.Add(this.txtPath);
            this.Controls.Add(this.lblTitle);
            this.Name = "ParameterController_Path";
            this.Size = new Size(300, 50);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
