/*
 * Dialog for a licence request: eight fields in a two-column table, labels on the left and
 * controls on the right. The hardware code is chosen from a drop-down list that is filled when the
 * form is built. SetLicenza copies an existing licence into the fields before the dialog is shown.
 * GetLicenza reads the fields back into a new CLicenza once the dialog has closed with OK.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace SecureBackupLibrary
{
    /// <summary>
    /// Richiesta di una nuova licenza: dati dell'intestatario, codice hardware e programma
    /// </summary>
    public class License_Request : Form
    {
        /// <summary>
        /// The controls exist from construction on, so SetLicenza can be called before ShowDialog
        /// and GetLicenza after it.
        /// </summary>
        private TextBox txtRagioneSociale = new TextBox();
        private TextBox txtIndirizzo = new TextBox();
        private TextBox txtPartitaIVACodiceFiscale = new TextBox();
        private TextBox txtEMail = new TextBox();
        private ComboBox cmbCodiceHDD = new ComboBox();
        private TextBox txtCodiceProgramma = new TextBox();
        private TextBox txtNomeProgramma = new TextBox();
        private TextBox txtCodiceAttivazione = new TextBox();

        public License_Request()
        {
            Text = "Richiesta licenza";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new System.Drawing.Size(420, 300);

            TableLayoutPanel table = new TableLayoutPanel();
            table.Dock = DockStyle.Fill;
            table.ColumnCount = 2;
            // The label column is fixed at 150 pixels and the control column takes the remaining
            // width.
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 150));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            AddField(table, "Ragione sociale", txtRagioneSociale);
            AddField(table, "Indirizzo", txtIndirizzo);
            AddField(table, "Partita IVA / Cod. fiscale", txtPartitaIVACodiceFiscale);
            AddField(table, "E-Mail", txtEMail);
            AddField(table, "Codice hardware", cmbCodiceHDD);
            AddField(table, "Codice programma", txtCodiceProgramma);
            AddField(table, "Nome programma", txtNomeProgramma);
            AddField(table, "Codice attivazione", txtCodiceAttivazione);

            Button btnOK = new Button();
            btnOK.Text = "Richiedi";
            btnOK.DialogResult = DialogResult.OK;
            Button btnCancel = new Button();
            btnCancel.Text = "Annulla";
            btnCancel.DialogResult = DialogResult.Cancel;
            FlowLayoutPanel buttons = new FlowLayoutPanel();
            buttons.FlowDirection = FlowDirection.RightToLeft;
            buttons.Dock = DockStyle.Fill;
            buttons.Controls.Add(btnCancel);
            buttons.Controls.Add(btnOK);
            // The button row goes in the row after the last field, because AddField leaves
            // RowCount one past it, and it spans both columns.
            table.Controls.Add(buttons, 0, table.RowCount);
            table.SetColumnSpan(buttons, 2);
            Controls.Add(table);
            AcceptButton = btnOK;
            CancelButton = btnCancel;

            // A drop-down list accepts only items already in it, which is why SetLicenza adds a
            // stored code that detection did not find.
            cmbCodiceHDD.DropDownStyle = ComboBoxStyle.DropDownList;
            // Codici di dischi fissi e rimovibili, poi BIOS, CPU e scheda madre
            foreach (DriveInfo di in DriveInfo.GetDrives())
                if (di.DriveType == DriveType.Fixed || di.DriveType == DriveType.Removable)
                    cmbCodiceHDD.Items.Add(Parameter_License.CLicenza.RilevaCodiceHDD(di));
            // The drive codes, taken only from fixed and removable drives, come first; the three
            // hardware codes follow in BIOS, CPU, motherboard order.
            foreach (Parameter_License.CLicenza.HWType hwType in new Parameter_License.CLicenza.HWType[] {
                Parameter_License.CLicenza.HWType.BIOS, Parameter_License.CLicenza.HWType.CPU, Parameter_License.CLicenza.HWType.MotherBoard })
                cmbCodiceHDD.Items.Add(Parameter_License.CLicenza.RilevaCodiceHW(hwType));
        }

        private void AddField(TableLayoutPanel table, string description, Control control)
        {
            Label label = new Label();
            label.Text = description;
            label.AutoSize = true;
            control.Dock = DockStyle.Fill;
            // Label and control share the current RowCount as their row, and the increment after
            // them moves the next field down by one.
            table.Controls.Add(label, 0, table.RowCount);
            table.Controls.Add(control, 1, table.RowCount);
            table.RowCount++;
        }

        /// <summary>
        /// Mostra i dati della licenza corrente
        /// </summary>
        public void SetLicenza(Parameter_License.CLicenza licenza)
        {
            txtRagioneSociale.Text = licenza.RagioneSociale;
            txtIndirizzo.Text = licenza.Indirizzo;
            txtPartitaIVACodiceFiscale.Text = licenza.PartitaIVACodiceFiscale;
            txtEMail.Text = licenza.EMail;
            // Without this, a code missing from the list would not be selected, so GetLicenza
            // would not read it back.
            if (!cmbCodiceHDD.Items.Contains(licenza.CodiceHDD)) cmbCodiceHDD.Items.Add(licenza.CodiceHDD);
            cmbCodiceHDD.SelectedItem = licenza.CodiceHDD;
            txtCodiceProgramma.Text = licenza.CodiceProgramma;
            txtNomeProgramma.Text = licenza.NomeProgramma;
            txtCodiceAttivazione.Text = licenza.CodiceAttivazione;
        }

        /// <summary>
        /// La richiesta costruita dai campi, null se annullata
        /// </summary>
        public Parameter_License.CLicenza GetLicenza()
        {
            // Cancel, Escape or the close box leave a result other than OK, so nothing is built
            // and the caller gets null.
            if (DialogResult != DialogResult.OK) return null;
            Parameter_License.CLicenza licenza = new Parameter_License.CLicenza();
            licenza.RagioneSociale = txtRagioneSociale.Text;
            licenza.Indirizzo = txtIndirizzo.Text;
            licenza.PartitaIVACodiceFiscale = txtPartitaIVACodiceFiscale.Text;
            licenza.EMail = txtEMail.Text;
            // With no item selected, Convert.ToString(null) gives an empty string rather than
            // null.
            licenza.CodiceHDD = Convert.ToString(cmbCodiceHDD.SelectedItem);
            licenza.CodiceProgramma = txtCodiceProgramma.Text;
            licenza.NomeProgramma = txtNomeProgramma.Text;
            licenza.CodiceAttivazione = txtCodiceAttivazione.Text;
            return licenza;
        }
    }
}
