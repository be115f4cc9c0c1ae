using System;
using System.Reflection;
using System.Windows.Forms;

namespace SecureBackup
{
    /// <summary>
    /// Informazioni sul programma, lette dagli attributi dell'assembly
    /// </summary>
    public class AboutBox : Form
    {
        public AboutBox()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            Text = "Informazioni su " + Application.ProductName;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new System.Drawing.Size(360, 170);

            Label lblInfo = new Label();
            lblInfo.Name = "lblInfo";
            lblInfo.Dock = DockStyle.Fill;
            lblInfo.Padding = new Padding(10);
            // An attribute missing from the assembly yields null, and the null-conditional access
            // turns that into null text, which the concatenation writes as an empty line.
            lblInfo.Text = Application.ProductName + Environment.NewLine +
                "Versione " + Application.ProductVersion + Environment.NewLine +
                GetAttribute<AssemblyCopyrightAttribute>(assembly)?.Copyright + Environment.NewLine +
                Application.CompanyName + Environment.NewLine + Environment.NewLine +
                GetAttribute<AssemblyDescriptionAttribute>(assembly)?.Description;

            Button btnOK = new Button();
            btnOK.Text = "OK";
            btnOK.DialogResult = DialogResult.OK;
            btnOK.Dock = DockStyle.Bottom;
            Controls.Add(lblInfo);
            Controls.Add(btnOK);
            // Enter and Escape both press the same button, so either key closes the dialog with
            // OK.
            AcceptButton = btnOK;
            CancelButton = btnOK;
        }

        private static T GetAttribute<T>(Assembly assembly) where T : Attribute
        {
            // Attribute.GetCustomAttribute returns null when no T is present, and the cast keeps
            // it null.
            return (T)Attribute.GetCustomAttribute(assembly, typeof(T));
        }
    }
}
