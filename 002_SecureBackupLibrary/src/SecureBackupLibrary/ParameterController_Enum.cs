/*
 * A WinForms user control that edits one enum-type parameter with a title label and a drop-down
 * list. SetOptionalAttributes fills the list from 'enum:value:text' entries and may set the width;
 * SetValue selects the entry whose value matches and GetValue returns the selected entry's value.
 * Selection changes raise ControllerValueChanged, except while items are being added.
 * SetOptionalAttributes has to run before SetValue, since SetValue can only select items already
 * in the list.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace SecureBackupLibrary
{
    /// <summary>
    /// A controller of a parameter in the form
    /// </summary>
    public class ParameterController_Enum : UserControl, IParameterController
    {
        public const EParameterType ParameterType = EParameterType.Enum;

        /// <summary>
        /// Attribute string as last passed to SetOptionalAttributes.
        /// </summary>
        protected string optionalAttributes = "";
        protected Label lblTitle;
        private ComboBox cmbEnums;

        private bool eventsEnabled = true;
        /// <summary>
        /// Pairs the stored value with its display text; ToString returns Text so the combo box
        /// shows it.
        /// </summary>
        private class ComboItem
        {
            public string Value;
            public string Text;

            public override string ToString()
            {
                return Text;
            }
            public ComboItem(string EnumValueText)
            {
                // sintassi dell'enum:   enum:Value:Text

                if (EnumValueText.Contains("enum:"))
                {
                    // Splitting "enum:lessthan:Se il tempo..." gives three parts; a text with
                    // another colon gives more, and any count other than three leaves Value and
                    // Text null.
                    string[] items = EnumValueText.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries); // separa il valore dal testo
                    if (items.Length == 3)
                    {
                        Value = items[1];
                        Text = items[2];
                    }
                }
                
            }
        }

        // Costruisce un controllo di parametro, specifico per gli enum
        public ParameterController_Enum()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Check if the user has incosistent data in the control, 
        /// and returns an empty string if ok, otherwise it returns an error descripton
        /// </summary>
        public virtual string CheckValue()
        {
            // Fails when nothing is selected, for example when SetValue never ran or the list is
            // empty.
            if (cmbEnums.SelectedItem != null)
            {
                return "";
            }
            else
            {
                return "Nessun valore selezionato";
            }
        }

        /// <summary>
        /// Returns the value of the control
        /// </summary>
        public virtual string GetValue()
        {
            if (cmbEnums.SelectedItem != null)
            {
                return ((ComboItem)cmbEnums.SelectedItem).Value;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Imposta il valore per il parametro
        /// </summary>
        public virtual void SetValue(string value)
        {
            // On an empty list, setting index 0 throws ArgumentOutOfRangeException; the catch then
            // finds no items and leaves the selection empty.
            try
            {
                // cerca il valore dell'enum nella combobox
                int index = 0;

                // Takes the first match; a value not in the list falls back to index 0.
                for (int i = 0; i < cmbEnums.Items.Count; i++)
                {
                    if (((ComboItem)cmbEnums.Items[i]).Value == value)
                    {
                        index = i;
                        break;
                    }
                }

                // imposta l'indice trovato
                cmbEnums.SelectedIndex = index;


            }
            catch
            {
                // imposta il primo elemento della lista
                if (cmbEnums.Items.Count > 0) 
                    cmbEnums.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Imposta la descrizione del parametro
        /// </summary>
        public virtual void SetDescription(string description)
        {
            this.lblTitle.Text = description;
        }

        /// <summary>
        /// Imposta i valori dei dati accessori
        /// </summary>
        public virtual void SetOptionalAttributes(string attributes)
        {
            optionalAttributes = attributes;

            // attributi:

            // width:<numero>
            string[] items = attributes.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries); // separa gli attributi
            // The text after the first colon must parse as a positive integer, so a width entry
            // ending in ":300" sets Width to 300, while zero or non-numeric text is ignored.
            if (attributes.ToLower().Contains(Parameter.OPTIONAL_PARAM__WIDTH + ":"))
            {
                for (int i = 0; i < items.Length; i++)
                {
                    if (items[i].Contains(Parameter.OPTIONAL_PARAM__WIDTH + ":"))
                    {
                        int index = items[i].IndexOf(':') + 1;
                        // index > 1 requires at least one character before the colon; index <
                        // Length requires something after it.
                        if (index > 1 && index < items[i].Length)
                        {
                            string str_width = items[i].Substring(index);
                            int width = 0;
                            if (int.TryParse(str_width, out width))
                                if (width > 0) this.Width = width;
                        }
                    }
                }
            }

            // enum:Valore:Testo
            if (attributes.ToLower().Contains(Parameter.OPTIONAL_PARAM__ENUM + ":"))
            {
                // Items are only ever added, so calling this again appends a second copy of each
                // entry.
                for (int i = 0; i < items.Length; i++)
                {
                    if (items[i].Contains(Parameter.OPTIONAL_PARAM__ENUM + ":"))
                    {
                        // Disables the change event while the item is added.
                        eventsEnabled = false;
                        ComboItem ci = new ComboItem(items[i]);
                        cmbEnums.Items.Add(ci);
                        eventsEnabled = true;
                    }
                }
            }

        }

        public virtual EParameterType GetParameterType()
        {
            return EParameterType.Enum;
        }


        public event EventHandler ControllerValueChanged;
        protected virtual void OnControllerValueChanged(EventArgs e)
        {
            if (ControllerValueChanged != null)
                ControllerValueChanged(this, e);
        }

        /// <summary>
        /// Forwards the combo's event unless items are being added.
        /// </summary>
        private void cmbEnums_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (eventsEnabled)
                OnControllerValueChanged(new EventArgs());
        }

        #region Codice generato da Designer
        private System.ComponentModel.IContainer components = null;


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposes designer components only on an explicit Dispose, not from finalization.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblTitle = new System.Windows.Forms.Label();
            this.cmbEnums = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.Location = new System.Drawing.Point(4, 4);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(35, 13);
            this.lblTitle.TabIndex = 3;
            this.lblTitle.Text = "label1";
            // 
            // cmbEnums
            // 
            this.cmbEnums.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.cmbEnums.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbEnums.FormattingEnabled = true;
            this.cmbEnums.Location = new System.Drawing.Point(7, 20);
            this.cmbEnums.Name = "cmbEnums";
            this.cmbEnums.Size = new System.Drawing.Size(132, 21);
            this.cmbEnums.TabIndex = 4;
            this.cmbEnums.SelectedIndexChanged += new System.EventHandler(this.cmbEnums_SelectedIndexChanged);
            // 
            // ParameterController_Enum
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.cmbEnums);
            this.Controls.Add(this.lblTitle);
            this.Name = "ParameterController_Enum";
            this.Size = new System.Drawing.Size(150, 50);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        #endregion
    }
}
