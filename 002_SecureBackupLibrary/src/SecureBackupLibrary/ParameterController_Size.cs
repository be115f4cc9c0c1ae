/*
 * Edits a size as a whole number plus a unit from ESize_Unit, and leaves the text form of a size
 * to Parameter_Size. GetValue builds a throwaway Parameter_Size from the two controls and returns
 * its Value. SetValue parses text through the same class. A change in either control raises
 * ControllerValueChanged.
 */
using System;
using System.Windows.Forms;

namespace SecureBackupLibrary
{
    /// <summary>
    /// Dimensione: un numero e la sua unità di misura (B, KB, MB, GB)
    /// </summary>
    public class ParameterController_Size : UserControl, IParameterController
    {
        public const EParameterType ParameterType = EParameterType.Size;

        private Label lblTitle = new Label();
        protected NumericUpDown numValue = new NumericUpDown();
        protected ComboBox cmbUnit = new ComboBox();

        public ParameterController_Size()
        {
            lblTitle.AutoSize = true;
            lblTitle.Location = new System.Drawing.Point(4, 4);
            numValue.Location = new System.Drawing.Point(7, 20);
            numValue.Size = new System.Drawing.Size(85, 20);
            // The maximum matches int's range, so the (int) cast in GetValue never overflows; the
            // default minimum of 0 keeps the number non-negative.
            numValue.Maximum = int.MaxValue;
            numValue.TextAlign = HorizontalAlignment.Right;
            numValue.UpDownAlign = LeftRightAlignment.Left;
            numValue.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            // The unit names are taken from the text of a zero size, as the word after the space:
            // "0 KB" gives "KB". The combo therefore shows the same names the value text uses.
            cmbUnit.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbUnit.Location = new System.Drawing.Point(96, 20);
            cmbUnit.Size = new System.Drawing.Size(50, 21);
            cmbUnit.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            foreach (ESize_Unit unit in Enum.GetValues(typeof(ESize_Unit)))
                cmbUnit.Items.Add(NewParameter(0, unit).Value.Split(' ')[1]);
            cmbUnit.SelectedIndex = 0;
            Size = new System.Drawing.Size(150, 50);
            Controls.Add(lblTitle);
            Controls.Add(numValue);
            Controls.Add(cmbUnit);
            // Setting numValue.Value in SetValue raises ValueChanged as well, so listeners also
            // hear changes made in code.
            numValue.ValueChanged += delegate (object sender, EventArgs e) { OnControllerValueChanged(e); };
            cmbUnit.SelectedIndexChanged += delegate (object sender, EventArgs e) { OnControllerValueChanged(e); };
        }

        private static Parameter_Size NewParameter(int number, ESize_Unit unit)
        {
            // No owner and empty name fields: the object serves only to convert between number,
            // unit and text.
            Parameter_Size param = new Parameter_Size(null, EParameterType.Size, "", "", "", false, "");
            param.Value_Number = number;
            param.Value_Unit = unit;
            return param;
        }

        public string CheckValue()
        {
            return "";
        }

        public string GetValue()
        {
            // The combo index is cast straight to ESize_Unit, which holds only while the enum's
            // values run 0, 1, 2… in the order Enum.GetValues lists them.
            return NewParameter((int)numValue.Value, (ESize_Unit)cmbUnit.SelectedIndex).Value;
        }

        public void SetValue(string value)
        {
            Parameter_Size param = new Parameter_Size(null, EParameterType.Size, "", "", value, false, "");
            // Negative numbers are clamped to 0, as NumericUpDown throws outside its range.
            numValue.Value = Math.Max(param.Value_Number, 0);
            // A unit index outside the combo's items throws ArgumentOutOfRangeException.
            cmbUnit.SelectedIndex = (int)param.Value_Unit;
        }

        public void SetDescription(string description)
        {
            lblTitle.Text = description;
        }

        public void SetOptionalAttributes(string attributes)
        {
            // Options are separated by '|', and empty ones are dropped. Only a width option with a
            // positive integer after its first ':' is used, and when there are several, the last
            // valid one wins.
            string[] opt = attributes.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < opt.Length; i++)
            {
                int iWidth;
                if (opt[i].StartsWith(Parameter.OPTIONAL_PARAM__WIDTH + ":") && int.TryParse(opt[i].Substring(opt[i].IndexOf(':') + 1), out iWidth) && iWidth > 0)
                    Width = iWidth;
            }
        }

        public virtual EParameterType GetParameterType()
        {
            return EParameterType.Size;
        }

        public event EventHandler ControllerValueChanged;
        protected void OnControllerValueChanged(EventArgs e)
        {
            if (ControllerValueChanged != null) ControllerValueChanged(this, e);
        }
    }
}
