/*
 * Lets the user pick an action type for a task. The constructor fills a list box from the shared
 * list of action types, one description per entry. GetNewActionOfSelectedType then turns the
 * selected row back into a fresh instance of that entry's type. Rows and list entries share
 * indices, so the shared list must not change between building the dialog and reading the choice.
 */
using System;
using System.Windows.Forms;
using SecureBackupLibrary;

namespace SecureBackup
{
    /// <summary>
    /// Scelta del tipo della nuova azione, fra tutti quelli disponibili
    /// </summary>
    public class DialogActions : Form
    {
        private ListBox lstActions = new ListBox();

        public DialogActions()
        {
            Text = "Nuova azione";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new System.Drawing.Size(360, 400);

            // Called before the loop, so the rows are read from the list that this call fills.
            Action__Base.CreateFullActionTypesList();
            for (int i = 0; i < Action__Base.FullActionTypesList.Count; i++)
                lstActions.Items.Add(Action__Base.FullActionTypesList[i].GetActionDescription());
            lstActions.Name = "lstActions";
            lstActions.Dock = DockStyle.Fill;
            // Double-clicking a row closes the dialog as OK; a double-click with nothing selected
            // does nothing.
            lstActions.DoubleClick += delegate { if (lstActions.SelectedIndex >= 0) DialogResult = DialogResult.OK; };

            Button btnOK = new Button();
            btnOK.Text = "OK";
            btnOK.DialogResult = DialogResult.OK;
            Button btnCancel = new Button();
            btnCancel.Text = "Annulla";
            btnCancel.DialogResult = DialogResult.Cancel;
            FlowLayoutPanel buttons = new FlowLayoutPanel();
            buttons.FlowDirection = FlowDirection.RightToLeft;
            buttons.Dock = DockStyle.Bottom;
            buttons.Height = 35;
            // With right-to-left flow, Annulla is added first and sits at the far right, with OK
            // to its left.
            buttons.Controls.Add(btnCancel);
            buttons.Controls.Add(btnOK);
            Controls.Add(lstActions);
            Controls.Add(buttons);
            AcceptButton = btnOK;
            CancelButton = btnCancel;
        }

        /// <summary>
        /// Nuova azione del tipo scelto, appartenente al task; null se nessun tipo è scelto
        /// </summary>
        public Action__Base GetNewActionOfSelectedType(Task parent)
        {
            if (lstActions.SelectedIndex < 0) return null;
            // The entry's runtime type, not the declared base type, picks the concrete class to
            // build.
            Type actionType = Action__Base.FullActionTypesList[lstActions.SelectedIndex].GetType();
            // Activator looks for a public constructor that takes the task, and throws
            // MissingMethodException when the type has none.
            return (Action__Base)Activator.CreateInstance(actionType, parent);
        }
    }
}
