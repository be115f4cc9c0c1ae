/*
 * Dialog that lists the placeholders declared in a parameter's option string and returns the
 * chosen ones joined by a separator the caller sets. The caller fills the list with
 * LoadPlaceholderList, shows the form, and reads GetSelectedPlaceholders after an OK result. Ok is
 * enabled only while an item is selected, and a double-click closes the form with OK.
 */
using System;
using System.Windows.Forms;

namespace SecureBackupLibrary
{
    public partial class PlaceholderSelector : Form
    {
        #region Dati

        string m_Separator = "";

        #endregion

        #region Form

        public PlaceholderSelector()
        {
            InitializeComponent();
        }

        #endregion

        #region Metodi

        /// <summary>
        /// Carica la lista dei placeholder partendo da una stringa ottenuta da un parametro
        /// </summary>
        /// <param name="list"></param>
        public void LoadPlaceholderList(string list)
        {
            // Clearing removes the sample rows set in the designer. Only entries of the form
            // placeholder:name:description are listed. A ':' inside the description produces more
            // than three parts, and that entry is dropped.
            listPlaceholders.Items.Clear();
            String[] placeholders = list.Split(new char[1] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < placeholders.Length; i++)
            {
                if (placeholders[i].StartsWith("placeholder:"))
                {
                    String[] definition = placeholders[i].Split(new char[1] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                    if (definition.Length == 3)
                    {
                        listPlaceholders.Items.Add(new ListViewItem(new String[2] { definition[1], definition[2] }));
                    }
                }
            }
            // A width of -1 sizes each column to its longest item.
            listPlaceholders.Columns[0].Width = -1;
            listPlaceholders.Columns[1].Width = -1;
        }

        #region Separator

        public string Separator
        {
            get { return m_Separator; }
            set { m_Separator = value; }
        }

        #endregion

        public String GetSelectedPlaceholders()
        {
            String selected = "";
            foreach(ListViewItem lvi in listPlaceholders.SelectedItems)
            {
                if (selected != "") selected += m_Separator;
                selected += lvi.Text;
            }
            // Item Text is the first column, the placeholder name. The result is wrapped in the
            // separator on both sides: with "," and [YEAR] and [MONTH] selected it returns
            // ",[YEAR],[MONTH],", and with nothing selected it returns the separator twice.
            return m_Separator+selected+m_Separator;
        }

        private void listPlaceholders_SelectedIndexChanged(object sender, EventArgs e)
        {
            btnOk.Enabled = listPlaceholders.SelectedItems.Count > 0;
        }

        private void listPlaceholders_DoubleClick(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        #endregion
   }
}
