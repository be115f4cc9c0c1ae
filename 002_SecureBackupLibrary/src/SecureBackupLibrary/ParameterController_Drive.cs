/*
 * A WinForms user control that lets the user pick a fixed drive for a Drive parameter, through the
 * IParameterController methods. The drive list is filled only when the Load event fires, so
 * GetValue, SetValue and CheckValue see no items before the control has loaded. The combo box is
 * owner-drawn: each item is a DriveInfo shown with an icon from a static dictionary shared by all
 * instances, and selection changes are passed on through ControllerValueChanged. The value
 * exchanged with callers is the drive's Name, such as "C:\".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.IO;

namespace SecureBackupLibrary
{
    public partial class ParameterController_Drive : System.Windows.Forms.UserControl, IParameterController
    {
        public const EParameterType ParameterType = SecureBackupLibrary.EParameterType.Drive;

        public ParameterController_Drive() 
        {
            InitializeComponent();
            InitIconLibrary();
        }

        public string CheckValue()
        {
            // Returns an empty string when a drive is selected, otherwise a message for the user
            // saying that none was chosen.
            if (cmbDrives.SelectedIndex >= 0)
                return "";
            else
                return "Non è stato selezionato il drive";
        }

        public string GetValue()
        {
            if (cmbDrives.SelectedIndex >= 0)
            {
                DriveInfo drive = (DriveInfo)cmbDrives.Items[cmbDrives.SelectedIndex];
                return drive.Name;
            }
            else
                return "";
        }

        /// <summary>
        /// Matches by exact, case-sensitive name against the loaded items. A value not in the list,
        /// or a call made before Load filled the list, clears the selection. Changing SelectedIndex
        /// here also raises ControllerValueChanged through cmbDrives_SelectedIndexChanged.
        /// </summary>
        public void SetValue(string value)
        {
            for (int i = 0; i < cmbDrives.Items.Count; i++)
            {
                DriveInfo drive = (DriveInfo)cmbDrives.Items[i];
                if (drive.Name == value) 
                {
                    cmbDrives.SelectedIndex = i;
                    return;
                }
            }

            cmbDrives.SelectedIndex = -1;
        }

        public void SetDescription(string description)
        {
            lblTitle.Text = description;
        }

        public void SetOptionalAttributes(string attributes)
        {
            // Attributes are '|'-separated entries, and only the width entry is used: the width
            // key, ':' and a positive integer, e.g. the key followed by ":200", set Width to 200.
            // Non-numeric or non-positive values are ignored.
            string[] attribs = attributes.Split(new char[]{'|'},StringSplitOptions.RemoveEmptyEntries);

            if (attributes.ToLower().Contains(Parameter.OPTIONAL_PARAM__WIDTH+":"))
            {
                for (int i = 0; i < attribs.Length; i++)
                {
                    if (attribs[i].Contains(Parameter.OPTIONAL_PARAM__WIDTH + ":"))
                    {
                        int posSep = attribs[i].IndexOf(':') + 1;
                        // posSep > 1 requires at least one character before ':' and posSep <
                        // Length requires text after it.
                        if (posSep > 1 && posSep < attribs[i].Length)
                        {                                                        
                            string val = attribs[i].Substring(posSep);

                            int w = 0;
                            if (int.TryParse(val, out w))
                                if (w > 0)
                                    this.Width = w;
                        }
                    }
                }
            }
        }

        public EParameterType GetParameterType()
        {
            return EParameterType.Drive;
        }

        #region "Standard Methods"    
        
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // The icons are static, so disposing any one instance disposes and drops them for all
            // instances; cmbDrives_DrawItem rebuilds them through InitIconLibrary on the next
            // draw.
            ClearIconLibrary();

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region "Events Implementation"
        public event System.EventHandler ControllerValueChanged;

        protected void OnControllerValueChanged(System.EventArgs e)
        {
            if (this.ControllerValueChanged != null)
            {
                this.ControllerValueChanged(this, e);
            }
        }
        #endregion

        #region "Local Routines"

        #region "Icon handling"
        /// <summary>
        /// Shared by every instance and keyed by DriveType; the extra key DriveType.Network+100
        /// holds the icon for a network drive that is not ready.
        /// </summary>
        static Dictionary<DriveType, Icon> iconLibrary = null;
       
        static void InitIconLibrary()
        {
            // Built once; later calls do nothing until ClearIconLibrary sets the dictionary back
            // to null.
            if (iconLibrary == null)
            {
                iconLibrary = new Dictionary<DriveType, Icon>();

                Icon icon = new Icon(Properties.Resources.ICO_Drive_HardDisk, new Size(16, 16));
                // The same Icon object serves both Fixed and NoRootDirectory.
                iconLibrary.Add(DriveType.Fixed, icon);
                iconLibrary.Add(DriveType.NoRootDirectory, icon);

                icon = new Icon(Properties.Resources.ICO_Drive_CDRom, new Size(16, 16));
                iconLibrary.Add(DriveType.CDRom, icon);

                icon = new Icon(Properties.Resources.ICO_Drive_Floppy, new Size(16, 16));
                iconLibrary.Add(DriveType.Removable, icon);

                icon = new Icon(Properties.Resources.ICO_Drive_Network, new Size(16, 16));
                iconLibrary.Add(DriveType.Network, icon);

                icon = new Icon(Properties.Resources.ICO_Drive_NetworkOffline, new Size(16, 16));
                iconLibrary.Add(DriveType.Network+100, icon);

                icon = new Icon(Properties.Resources.ICO_Drive_RAM, new Size(16, 16));
                iconLibrary.Add(DriveType.Ram, icon);

                icon = new Icon(Properties.Resources.ICO_Drive_Removable, new Size(16, 16));
                iconLibrary.Add(DriveType.Unknown, icon);
            }   
        }

        static void ClearIconLibrary()
        {
            if (iconLibrary != null)
            {
                Dictionary<DriveType, Icon>.ValueCollection valueColl = iconLibrary.Values;
                foreach (Icon i in valueColl)
                {
                    i.Dispose();
                }

                iconLibrary.Clear();
                iconLibrary = null;
            }
        }
        #endregion
        #endregion

        private void ParameterController_Drive_Load(object sender, EventArgs e)
        {
            // Only fixed drives are listed, and the items are the DriveInfo objects themselves,
            // which GetValue, SetValue and the draw handler cast back.
            DriveInfo[] drives = DriveInfo.GetDrives();
            for (int i = 0; i < drives.Length; i++)
            {
                if (drives[i].DriveType == DriveType.Fixed)
                    this.cmbDrives.Items.Add(drives[i]);
            }
        }

        private void cmbDrives_SelectedIndexChanged(object sender, EventArgs e)
        {
            OnControllerValueChanged(e);
        }

        private void cmbDrives_DrawItem(object sender, DrawItemEventArgs e)
        {
            // An index of -1 is drawn when there is no item to show, so nothing is painted.
            if (e.Index == -1)
                return;

            DriveInfo driveInfo = (DriveInfo)cmbDrives.Items[e.Index];

            // Needed because another instance's Dispose may have cleared the shared icons.
            InitIconLibrary();

            #region "Icon Select"
            DriveType driveType = driveInfo.DriveType;
            // A network drive that is not ready is shifted by 100 to select the offline icon key.
            if (driveType == DriveType.Network)
                if (!driveInfo.IsReady)
                    driveType += 100;

            // The icon fills a square as tall as the item at its left edge; the text starts one
            // pixel after it.
            Rectangle iconRec = new Rectangle(e.Bounds.X, e.Bounds.Y, e.Bounds.Height, e.Bounds.Height);
            #endregion

            e.DrawBackground(); // Disegna il fondo con il giusto colore
            e.Graphics.DrawIcon(iconLibrary[driveType], iconRec); // ICONA
            string description = driveInfo.Name;
            // Only fixed and RAM drives show the volume label, as "C:\ (label)", and only when the
            // label is not empty.
            switch (driveInfo.DriveType)
            {
                case DriveType.Fixed:
                case DriveType.Ram:
                    if (driveInfo.VolumeLabel != "")
                        description = description + " (" + driveInfo.VolumeLabel + ")";
                    break;
            }
            using (SolidBrush foreBrush = new SolidBrush(e.ForeColor))
                e.Graphics.DrawString(
                    description, // TESTO
                    e.Font,
                    foreBrush,
                    e.Bounds.X + iconRec.Width + 1,
                    e.Bounds.Y);
            if ((e.State & DrawItemState.Focus) == DrawItemState.Focus)
                e.DrawFocusRectangle();
        }       
    }
}
