/*
 * A user control that edits a text parameter in a single TextBox. The host passes in the
 * description, the value and a '|'-separated attribute string. That string can resize the control,
 * switch on multiline input, and show a link that opens a placeholder picker and inserts the
 * chosen text at the caret. Every change to the text raises ControllerValueChanged. Subclasses
 * such as the password controller override GetValue and GetParameterType.
 */
using System;
using System.Windows.Forms;

namespace SecureBackupLibrary
{
    /// <summary>
    /// Controlla l'inserimento di un parametro di tipo testo che viene immesso dall'utente
    /// </summary>
    public partial class ParameterController_Text : UserControl, IParameterController
    {
        public const EParameterType ParameterType = EParameterType.Text;
        /// <summary>
        /// Keeps the full attribute string, which is later passed to the placeholder picker.
        /// </summary>
        protected string optionalAttributes = "";


        public ParameterController_Text()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The base version returns an empty string for every value; subclasses may override it to
        /// check their input.
        /// </summary>
        public virtual string CheckValue()
        {
            return "";
        }

        public  virtual string GetValue()
        {
            return txtText.Text;
        }

        public virtual void SetValue(string value)
        {
            txtText.Text = value;
        }

        public virtual void SetDescription(string description)
        {
            lblTitle.Text = description;
        }

        /// <summary>
        /// Each '|'-separated entry of the form key:value sets the width or height when its value
        /// parses as a positive integer. For example, a width entry ending in ":300" sets Width to
        /// 300, while ":0" or ":abc" is ignored. Because the loop does not stop, a later matching
        /// entry overrides an earlier one.
        /// </summary>
        public virtual void SetOptionalAttributes(string attributes)
        {
            optionalAttributes = attributes;
            // The placeholder link is shown when "placeholder:" appears anywhere in the string,
            // with case counted.
            lnkPlaceHolder.Visible = optionalAttributes.Contains("placeholder:");

            string[] OptionalArray = attributes.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

            // The lower-cased check only decides whether to scan, while the match on each entry
            // counts case.
            if (attributes.ToLower().Contains(Parameter.OPTIONAL_PARAM__WIDTH + ":"))
            {
                int i = 0;
                for (; i < OptionalArray.Length; i++)
                {
                    if (OptionalArray[i].Contains(Parameter.OPTIONAL_PARAM__WIDTH + ":"))
                    {
                        int j = OptionalArray[i].IndexOf(':') + 1;
                        // j > 1 requires at least one character before the colon, and j < Length
                        // requires a value after it.
                        if (j > 1 && j < OptionalArray[i].Length)
                        {
                            string sDummy = OptionalArray[i].Substring(j);
                            {
                                int iParam = 0;
                                if (int.TryParse(sDummy, out iParam))
                                    if (iParam > 0)
                                        this.Width = iParam;
                            }
                        }
                    }
                }
            }
            if (attributes.ToLower().Contains(Parameter.OPTIONAL_PARAM__HEIGHT + ":"))
            {
                int i = 0;
                for (; i < OptionalArray.Length; i++)
                {
                    if (OptionalArray[i].Contains(Parameter.OPTIONAL_PARAM__HEIGHT + ":"))
                    {
                        int j = OptionalArray[i].IndexOf(':') + 1;
                        if (j > 1 && j < OptionalArray[i].Length)
                        {
                            string sDummy = OptionalArray[i].Substring(j);
                            {
                                int iParam = 0;
                                if (int.TryParse(sDummy, out iParam))
                                    if (iParam > 0)
                                        this.Height = iParam;
                            }
                        }
                    }
                }
            }

            if (attributes.ToLower().Contains(Parameter.OPTIONAL_PARAM__MULTILINE))
            {
                int i = 0;
                for (; i < OptionalArray.Length; i++)
                {
                    // Multiline is switched on only by an entry equal to the constant, with no
                    // value after it.
                    if (OptionalArray[i] == Parameter.OPTIONAL_PARAM__MULTILINE)
                    {
                        txtText.Multiline = true;
                        txtText.ScrollBars = ScrollBars.Both;
                    }
                }
            }

        }

        public virtual EParameterType GetParameterType()
        {
            return ParameterType;
        }

        #region ControllerValueChanged

        public event EventHandler ControllerValueChanged;

        protected virtual void OnControllerValueChanged(EventArgs e)
        {
            if (ControllerValueChanged != null)
                ControllerValueChanged(this, e);
        }
        #endregion



        /// <summary>
        /// This runs for programmatic changes too, so SetValue and placeholder insertion also raise
        /// ControllerValueChanged.
        /// </summary>
        protected virtual void txtText_TextChanged(object sender, EventArgs e)
        {
            OnControllerValueChanged(e);
        }

        /// <summary>
        /// Opens the picker with the stored attributes. On OK the picked text is inserted at the
        /// caret and selected. If inserting throws, the text is appended at the end instead. The
        /// dialog is disposed whatever the user chose.
        /// </summary>
        private void lnkPlaceHolder_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            PlaceholderSelector frm = new PlaceholderSelector();
            frm.Separator = "";
            frm.LoadPlaceholderList(optionalAttributes);

            if (DialogResult.OK == frm.ShowDialog())
            {
                string sComposition = frm.GetSelectedPlaceholders();

                try
                {
                    int startSelection = this.txtText.SelectionStart;
                    this.txtText.Text = this.txtText.Text.Insert(startSelection, sComposition);
                    this.txtText.SelectionStart = startSelection;
                    this.txtText.SelectionLength = sComposition.Length;
                    this.txtText.Focus();
                }
                catch
                {
                    txtText.Text += sComposition;
                }
            }
            frm.Dispose();
        }
    }
}
