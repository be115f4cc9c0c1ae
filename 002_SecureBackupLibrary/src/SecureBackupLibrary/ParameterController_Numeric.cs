/*
 * A WinForms control that edits one numeric parameter: a title, a NumericUpDown and an optional
 * unit label in a split panel. Values pass in and out as strings. SetOptionalAttributes reads
 * width, minimum, maximum and unit from the parameter's option string. Each change to the number
 * is raised as ControllerValueChanged.
 */
using System;
using System.Windows.Forms;

namespace SecureBackupLibrary
{
    public partial class ParameterController_Numeric : UserControl , IParameterController
    {
        public ParameterController_Numeric()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The GetParameterType method below returns the same type.
        /// </summary>
        public const EParameterType ParameterType = EParameterType.Numeric;

        /// <summary>
        /// Any value the box accepts is valid, so there is never an error message.
        /// </summary>
        public string  CheckValue()
        {
 	        return "";
        }
        public string GetValue()
        {
            // The decimal is turned into text with the current culture's format.
            return numValue.Value + "";
        }
        public void SetValue(string value)
        {
            // A text that does not parse leaves v at 0, which is then clamped into the range like
            // any other value. Decimal holds the whole range of the box, beyond 32 bits.
            decimal v=0;decimal.TryParse(value, out v);
            if (v < numValue.Minimum) v = numValue.Minimum;
            if (v > numValue.Maximum) v = numValue.Maximum;
            numValue.Value = v;
        }

        public void SetDescription(string description)
        {
            lblTitle.Text = description;
        }

        /// <summary>
        /// Options are separated by '|', and each has the form key:value. The test on the whole
        /// string ignores case, but the test on each entry does not. The check on p needs at least
        /// one character before the colon and a non-empty value after it. When a key appears more
        /// than once, the last valid entry wins.
        /// </summary>
        public void SetOptionalAttributes(string attributes)
        {
            string[] opt = attributes.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

            if (attributes.ToLower().Contains(Parameter.OPTIONAL_PARAM__WIDTH + ":"))
            {
                for (int i = 0; i < opt.Length; i++)
                {
                    if (opt[i].Contains(Parameter.OPTIONAL_PARAM__WIDTH + ":"))
                    {
                        int p = opt[i].IndexOf(':')+1;
                        if (p > 1 && p < opt[i].Length)
                        {
                            string width = opt[i].Substring(p);
                            int iWidth = 0;
                            // Width is applied only when it is a positive whole number.
                            if (int.TryParse(width, out iWidth))
                                if (iWidth > 0) Width = iWidth;
                        }
                    }
                }
            }
            if (attributes.ToLower().Contains(Parameter.OPTIONAL_PARAM__MIN + ":"))
            {
                for (int i = 0; i < opt.Length; i++)
                {
                    if (opt[i].Contains(Parameter.OPTIONAL_PARAM__MIN + ":"))
                    {
                        int p = opt[i].IndexOf(':') + 1;
                        if (p > 1 && p < opt[i].Length)
                        {
                            string min = opt[i].Substring(p);
                            int iMin = 0;
                            // Unlike width and maximum, the minimum may be zero or negative.
                            if (int.TryParse(min, out iMin))
                                numValue.Minimum = iMin;
                        }
                    }
                }
            }
            if (attributes.ToLower().Contains(Parameter.OPTIONAL_PARAM__MAX + ":"))
            {
                for (int i = 0; i < opt.Length; i++)
                {
                    if (opt[i].Contains(Parameter.OPTIONAL_PARAM__MAX + ":"))
                    {
                        int p = opt[i].IndexOf(':') + 1;
                        if (p > 1 && p < opt[i].Length)
                        {
                            string max = opt[i].Substring(p);
                            int iMax = 0;
                            if (int.TryParse(max, out iMax))
                                if (iMax > 0) numValue.Maximum = iMax;
                        }
                    }
                }
            }

            if (attributes.ToLower().Contains(Parameter.OPTIONAL_PARAM__UNIT + ":"))
            {
                for (int i = 0; i < opt.Length; i++)
                {
                    if (opt[i].Contains(Parameter.OPTIONAL_PARAM__UNIT + ":"))
                    {
                        int p = opt[i].IndexOf(':') + 1;
                        if (p > 1 && p < opt[i].Length)
                        {
                            string unit = opt[i].Substring(p);
                            lblMeasure.Text = unit;
                        }
                    }
                }
            }
            // The unit panel shows only when the label holds text that is not blank, whether that
            // text came from an option or was already set on the label.
            splitContainer.Panel2Collapsed =  ( lblMeasure.Text.Trim()=="");
            // Showing the unit panel leaves the splitter at 0 under Mono, and the anchored box with
            // no width: the box gets back the width left of the unit.
            if (!splitContainer.Panel2Collapsed)
            {
                splitContainer.SplitterDistance = Math.Max(splitContainer.Width - lblMeasure.PreferredWidth - splitContainer.SplitterWidth - 4, 0);
                numValue.Width = Math.Max(splitContainer.Panel1.Width - 2 * numValue.Left, 0);
            }

        }

        /// <summary>
        /// Virtual, so subclasses that only change the range report their own type.
        /// </summary>
        public virtual EParameterType GetParameterType()
        {
            return EParameterType.Numeric;
        }

        /// <summary>
        /// Raised for every change of the box's value, including changes made by SetValue.
        /// </summary>
        public event EventHandler ControllerValueChanged;
        protected void  OnControllerValueChanged(EventArgs e)
        {
            if (ControllerValueChanged != null) ControllerValueChanged(this, e);
        }

        private void numValue_ValueChanged(object sender, EventArgs e)
        {
            OnControllerValueChanged(e);
        }
    }

}
