/*
 * Main configuration window for backup tasks: it loads a task set from settings.xml, lists each
 * task and its actions as rows of one grid, and shows the editors for the selected object in the
 * lower panel. The fields currentTaskSet, currentTask and currentAction hold the selection shared
 * by the grid handlers, the toolbar handlers and ShowToolbar, which enables buttons from that
 * selection, from whether any task is running and from whether the agent service is stopped.
 * Editor changes come back through MainForm_ControllerValueChanged, which copies the value into
 * the object and redraws its row. Three timers poll CPU figures, the service status and task
 * progress. Window geometry, column widths, splitter height and collapse flags are read at load
 * and written back to settings.xml when the form closes.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using SecureBackupLibrary;
using System.ServiceProcess;
using System.Net;
using System.Diagnostics;
namespace SecureBackup
{
    /// <summary>Form principale dell'interfaccia utente</summary>
    public class MainForm : Form
    {
        /// <summary>
        /// Keys into row.Cells for the grid columns; each string has to match the Name given to a
        /// column in InitializeComponent, or the cell lookup fails. The constant
        /// tblObjects_colSchedule maps to the column named "colPlanning", so the constant name and
        /// the column name differ.
        /// </summary>
        private const string tblObjects_colObj = "colObj";
        private const string tblObjects_colObjType = "colObjType";
        private const string tblObjects_colIcon = "colIcon";
        private const string tblObjects_colName = "colName";
        private const string tblObjects_colSchedule = "colPlanning";
        private const string tblObjects_colLastRun = "colLastRun";
        private const string tblObjects_colLastResult = "colLastResult";

        /// <summary>
        /// Kind of object a grid row carries, stored as the value of the hidden type column: a task
        /// drawn expanded, a task drawn collapsed, or an action. Handlers cast that cell value back
        /// to this enum to decide how to treat the row, so every live row must have it set.
        /// </summary>
        private enum ObjectType
        {
            TaskOpened = 0,
            TaskClosed = 1,
            Action = 2
        }

        /// <summary>Costruttore</summary>
        public MainForm()
        {
            // Must run before anything else, because every control, column and timer used by the
            // load and event handlers is created there.
            InitializeComponent();
        }

        /// <summary>
        /// Container passed to the three timers when they are created, so Dispose releases them
        /// together with it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
            private System.Windows.Forms.GroupBox groupBox;
            private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel;
            private System.Windows.Forms.SplitContainer splitContainer;
            /// <summary>
            /// Grid of tasks and actions; its SelectionChanging event lets
            /// tblObjects_SelectionChanging veto a change of row while the editors hold invalid
            /// values.
            /// </summary>
            private System.Windows.Forms.DataGridViewExt tblObjects;
            private System.Windows.Forms.ToolStrip toolStrip;
            private System.Windows.Forms.ToolStripButton btnSave;
            private System.Windows.Forms.ToolStripButton btnExit;
            private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
            private System.Windows.Forms.ToolStripButton btnTask_New;
            private System.Windows.Forms.ToolStripButton btnTask_Execute;
            private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
            private System.Windows.Forms.ToolStripButton btnAction_Add;
            private System.Windows.Forms.ToolStripButton btnSettings;
            private System.Windows.Forms.ToolStripButton btnTask_Remove;
            private System.Windows.Forms.ToolStripButton btnAction_Remove;
            private System.Windows.Forms.ToolStripButton btnAction_Up;
            private System.Windows.Forms.ToolStripButton btnAction_Down;
            private System.Windows.Forms.ToolStripButton btnTask_Abort;
            /// <summary>
            /// Hidden columns: colObj holds the Task or Action__Base object itself and colObjType
            /// its ObjectType, so any handler can go from a row back to the model object.
            /// </summary>
            private System.Windows.Forms.DataGridViewTextBoxColumn colObj;
            private System.Windows.Forms.DataGridViewTextBoxColumn colObjType;
            private System.Windows.Forms.DataGridViewImageColumn colIcon;
            private System.Windows.Forms.DataGridViewTextBoxColumn colName;
            private System.Windows.Forms.DataGridViewTextBoxColumn colPlanning;
            private System.Windows.Forms.DataGridViewTextBoxColumn colLastRun;
            private System.Windows.Forms.DataGridViewTextBoxColumn colLastResult;
            private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel_Classes;
            /// <summary>
            /// Refreshes the CPU and pause labels in the status strip about once a second.
            /// </summary>
            private System.Windows.Forms.Timer tmrCPU;
            private System.Windows.Forms.StatusStrip statusStrip;
            private System.Windows.Forms.ToolStripStatusLabel lblCPUUsage_Total;
            private System.Windows.Forms.ToolStripStatusLabel lblCPUUsage_Process;
            private System.Windows.Forms.ToolStripStatusLabel lblSleepTime;
            private System.Windows.Forms.ToolStripButton btnTask_Copy;
            private System.Windows.Forms.ToolStripButton btnAction_Copy;
            private System.Windows.Forms.ToolStripButton btnService_Stop;
            private System.Windows.Forms.ToolStripButton btnService_Start;
            private System.Windows.Forms.ToolStripLabel lblAgent;
            /// <summary>
            /// Polls the agent service status; its interval is switched between 5 and 30 seconds by
            /// tmrService_Tick depending on whether the status just changed.
            /// </summary>
            private System.Windows.Forms.Timer tmrService;
            /// <summary>
            /// Reloads per-task progress while the agent is running; ShowAgent turns it on and off.
            /// </summary>
            private System.Windows.Forms.Timer tmrReloadSettings;
            private System.Windows.Forms.ToolStripButton btnHelp;
            private System.Windows.Forms.ToolStripStatusLabel lblNewVersion;

            /// <summary>
            /// Builds a horizontal split with the object grid on top and, in the fixed lower panel,
            /// a group box holding the scrolling editor panel and a second right-to-left panel at
            /// its top right; both panels are handed to PlaceWindowsFormControllers. Most task and
            /// action buttons start disabled until ShowToolbar enables them. tmrCPU (990 ms) and
            /// tmrService (30 s) start enabled, while tmrReloadSettings (5 s) starts disabled.
            /// </summary>
            private void InitializeComponent()
            {
                this.components = new System.ComponentModel.Container();
                System.Windows.Forms.DataGridViewCellStyle columnHeadersCellStyle = new System.Windows.Forms.DataGridViewCellStyle();
                System.Windows.Forms.DataGridViewCellStyle defaultCellStyle = new System.Windows.Forms.DataGridViewCellStyle();
                System.Windows.Forms.DataGridViewCellStyle iconCellStyle = new System.Windows.Forms.DataGridViewCellStyle();
                this.groupBox = new System.Windows.Forms.GroupBox();
                this.flowLayoutPanel_Classes = new System.Windows.Forms.FlowLayoutPanel();
                this.flowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
                this.splitContainer = new System.Windows.Forms.SplitContainer();
                this.tblObjects = new System.Windows.Forms.DataGridViewExt();
                this.colObj = new System.Windows.Forms.DataGridViewTextBoxColumn();
                this.colObjType = new System.Windows.Forms.DataGridViewTextBoxColumn();
                this.colIcon = new System.Windows.Forms.DataGridViewImageColumn();
                this.colName = new System.Windows.Forms.DataGridViewTextBoxColumn();
                this.colPlanning = new System.Windows.Forms.DataGridViewTextBoxColumn();
                this.colLastRun = new System.Windows.Forms.DataGridViewTextBoxColumn();
                this.colLastResult = new System.Windows.Forms.DataGridViewTextBoxColumn();
                this.toolStrip = new System.Windows.Forms.ToolStrip();
                this.btnSettings = new System.Windows.Forms.ToolStripButton();
                this.btnSave = new System.Windows.Forms.ToolStripButton();
                this.btnExit = new System.Windows.Forms.ToolStripButton();
                this.btnHelp = new System.Windows.Forms.ToolStripButton();
                this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
                this.btnTask_New = new System.Windows.Forms.ToolStripButton();
                this.btnTask_Copy = new System.Windows.Forms.ToolStripButton();
                this.btnTask_Remove = new System.Windows.Forms.ToolStripButton();
                this.btnTask_Execute = new System.Windows.Forms.ToolStripButton();
                this.btnTask_Abort = new System.Windows.Forms.ToolStripButton();
                this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
                this.btnAction_Add = new System.Windows.Forms.ToolStripButton();
                this.btnAction_Copy = new System.Windows.Forms.ToolStripButton();
                this.btnAction_Up = new System.Windows.Forms.ToolStripButton();
                this.btnAction_Down = new System.Windows.Forms.ToolStripButton();
                this.btnAction_Remove = new System.Windows.Forms.ToolStripButton();
                this.btnService_Stop = new System.Windows.Forms.ToolStripButton();
                this.btnService_Start = new System.Windows.Forms.ToolStripButton();
                this.lblAgent = new System.Windows.Forms.ToolStripLabel();
                this.tmrCPU = new System.Windows.Forms.Timer(this.components);
                this.statusStrip = new System.Windows.Forms.StatusStrip();
                this.lblCPUUsage_Total = new System.Windows.Forms.ToolStripStatusLabel();
                this.lblCPUUsage_Process = new System.Windows.Forms.ToolStripStatusLabel();
                this.lblSleepTime = new System.Windows.Forms.ToolStripStatusLabel();
                this.lblNewVersion = new System.Windows.Forms.ToolStripStatusLabel();
                this.tmrService = new System.Windows.Forms.Timer(this.components);
                this.tmrReloadSettings = new System.Windows.Forms.Timer(this.components);
                this.groupBox.SuspendLayout();
                this.splitContainer.Panel1.SuspendLayout();
                this.splitContainer.Panel2.SuspendLayout();
                this.splitContainer.SuspendLayout();
                ((System.ComponentModel.ISupportInitialize)(this.tblObjects)).BeginInit();
                this.toolStrip.SuspendLayout();
                this.statusStrip.SuspendLayout();
                this.SuspendLayout();
                // 
                // groupBox
                // 
                this.groupBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
                this.groupBox.Controls.Add(this.flowLayoutPanel_Classes);
                this.groupBox.Controls.Add(this.flowLayoutPanel);
                this.groupBox.Location = new System.Drawing.Point(3, 3);
                this.groupBox.Name = "groupBox";
                this.groupBox.Size = new System.Drawing.Size(786, 310);
                this.groupBox.TabIndex = 5;
                this.groupBox.TabStop = false;
                // 
                // flowLayoutPanel_Classes
                // 
                this.flowLayoutPanel_Classes.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
                this.flowLayoutPanel_Classes.AutoSize = true;
                this.flowLayoutPanel_Classes.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
                this.flowLayoutPanel_Classes.Location = new System.Drawing.Point(767, 0);
                this.flowLayoutPanel_Classes.MaximumSize = new System.Drawing.Size(1000, 21);
                this.flowLayoutPanel_Classes.MinimumSize = new System.Drawing.Size(10, 21);
                this.flowLayoutPanel_Classes.Name = "flowLayoutPanel_Classes";
                this.flowLayoutPanel_Classes.Size = new System.Drawing.Size(10, 21);
                this.flowLayoutPanel_Classes.TabIndex = 1;
                this.flowLayoutPanel_Classes.WrapContents = false;
                // 
                // flowLayoutPanel
                // 
                this.flowLayoutPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
                this.flowLayoutPanel.AutoScroll = true;
                this.flowLayoutPanel.Location = new System.Drawing.Point(6, 19);
                this.flowLayoutPanel.Name = "flowLayoutPanel";
                this.flowLayoutPanel.Size = new System.Drawing.Size(774, 285);
                this.flowLayoutPanel.TabIndex = 0;
                // 
                // splitContainer
                // 
                this.splitContainer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
                this.splitContainer.BackColor = System.Drawing.SystemColors.Control;
                this.splitContainer.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
                this.splitContainer.Location = new System.Drawing.Point(0, 28);
                this.splitContainer.Name = "splitContainer";
                this.splitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
                this.splitContainer.Panel1.Controls.Add(this.tblObjects);
                this.splitContainer.Panel1MinSize = 50;
                this.splitContainer.Panel2.Controls.Add(this.groupBox);
                this.splitContainer.Panel2MinSize = 50;
                this.splitContainer.Size = new System.Drawing.Size(792, 520);
                this.splitContainer.SplitterDistance = 200;
                this.splitContainer.TabIndex = 7;
                // 
                // tblObjects
                // 
                this.tblObjects.AllowUserToAddRows = false;
                this.tblObjects.AllowUserToDeleteRows = false;
                this.tblObjects.AllowUserToResizeRows = false;
                this.tblObjects.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
                this.tblObjects.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
                this.tblObjects.BackgroundColor = System.Drawing.SystemColors.Window;
                this.tblObjects.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
                this.tblObjects.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
                columnHeadersCellStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
                columnHeadersCellStyle.BackColor = System.Drawing.SystemColors.Control;
                columnHeadersCellStyle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                columnHeadersCellStyle.ForeColor = System.Drawing.SystemColors.WindowText;
                columnHeadersCellStyle.SelectionBackColor = System.Drawing.SystemColors.Highlight;
                columnHeadersCellStyle.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
                columnHeadersCellStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
                this.tblObjects.ColumnHeadersDefaultCellStyle = columnHeadersCellStyle;
                this.tblObjects.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
                this.tblObjects.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
                this.colObj,
                this.colObjType,
                this.colIcon,
                this.colName,
                this.colPlanning,
                this.colLastRun,
                this.colLastResult});
                defaultCellStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
                defaultCellStyle.BackColor = System.Drawing.SystemColors.Window;
                defaultCellStyle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                defaultCellStyle.ForeColor = System.Drawing.SystemColors.ControlText;
                defaultCellStyle.SelectionBackColor = System.Drawing.SystemColors.Highlight;
                defaultCellStyle.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
                defaultCellStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
                this.tblObjects.DefaultCellStyle = defaultCellStyle;
                this.tblObjects.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
                this.tblObjects.GridColor = System.Drawing.Color.Maroon;
                this.tblObjects.Location = new System.Drawing.Point(3, 3);
                this.tblObjects.MultiSelect = false;
                this.tblObjects.Name = "tblObjects";
                this.tblObjects.ReadOnly = true;
                this.tblObjects.RowHeadersVisible = false;
                this.tblObjects.RowHeadersWidth = 26;
                this.tblObjects.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
                this.tblObjects.ShowEditingIcon = false;
                this.tblObjects.ShowSelectionRectangle = false;
                this.tblObjects.Size = new System.Drawing.Size(786, 194);
                this.tblObjects.TabIndex = 7;
                this.tblObjects.UseColSpan = true;
                this.tblObjects.SelectionChanging += new System.Windows.Forms.DataGridViewExt.SelectionChangingHandler(this.tblObjects_SelectionChanging);
                this.tblObjects.SelectionChanged += new System.EventHandler(this.tblObjects_SelectionChanged);
                this.tblObjects.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.tblObjects_CellContentClick);
                // 
                // colObj
                // 
                this.colObj.HeaderText = "colObj";
                this.colObj.Name = "colObj";
                this.colObj.ReadOnly = true;
                this.colObj.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
                this.colObj.Visible = false;
                // 
                // colObjType
                // 
                this.colObjType.HeaderText = "colObjType";
                this.colObjType.Name = "colObjType";
                this.colObjType.ReadOnly = true;
                this.colObjType.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
                this.colObjType.Visible = false;
                // 
                // colIcon
                // 
                this.colIcon.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
                iconCellStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
                iconCellStyle.NullValue = null;
                iconCellStyle.SelectionBackColor = System.Drawing.SystemColors.Window;
                iconCellStyle.SelectionForeColor = System.Drawing.SystemColors.WindowText;
                this.colIcon.DefaultCellStyle = iconCellStyle;
                this.colIcon.HeaderText = "";
                this.colIcon.MinimumWidth = 37;
                this.colIcon.Name = "colIcon";
                this.colIcon.ReadOnly = true;
                this.colIcon.Resizable = System.Windows.Forms.DataGridViewTriState.False;
                this.colIcon.Width = 37;
                // 
                // colName
                // 
                this.colName.HeaderText = "Nome";
                this.colName.Name = "colName";
                this.colName.ReadOnly = true;
                this.colName.Resizable = System.Windows.Forms.DataGridViewTriState.True;
                this.colName.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
                // 
                // colPlanning
                // 
                this.colPlanning.HeaderText = "Pianificazione";
                this.colPlanning.Name = "colPlanning";
                this.colPlanning.ReadOnly = true;
                this.colPlanning.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
                // 
                // colLastRun
                // 
                this.colLastRun.HeaderText = "Ultima esecuzione";
                this.colLastRun.Name = "colLastRun";
                this.colLastRun.ReadOnly = true;
                this.colLastRun.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
                // 
                // colLastResult
                // 
                this.colLastResult.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
                this.colLastResult.HeaderText = "Ultimo esito";
                this.colLastResult.Name = "colLastResult";
                this.colLastResult.ReadOnly = true;
                this.colLastResult.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
                // 
                // toolStrip
                // 
                this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.btnSettings,
                this.btnSave,
                this.btnExit,
                this.btnHelp,
                this.toolStripSeparator1,
                this.btnTask_New,
                this.btnTask_Copy,
                this.btnTask_Remove,
                this.btnTask_Execute,
                this.btnTask_Abort,
                this.toolStripSeparator2,
                this.btnAction_Add,
                this.btnAction_Copy,
                this.btnAction_Up,
                this.btnAction_Down,
                this.btnAction_Remove,
                this.btnService_Stop,
                this.btnService_Start,
                this.lblAgent});
                this.toolStrip.Location = new System.Drawing.Point(0, 0);
                this.toolStrip.Name = "toolStrip";
                this.toolStrip.Size = new System.Drawing.Size(792, 25);
                this.toolStrip.TabIndex = 9;
                this.toolStrip.Text = "Agente attivo";
                // 
                // btnSettings
                // 
                this.btnSettings.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
                this.btnSettings.Image = SecureBackup.Properties.Resources.ICO_Settings;
                this.btnSettings.ImageTransparentColor = System.Drawing.Color.Magenta;
                this.btnSettings.Name = "btnSettings";
                this.btnSettings.Size = new System.Drawing.Size(23, 22);
                this.btnSettings.Text = "Impostazioni generali";
                this.btnSettings.ToolTipText = "Impostazioni generali";
                this.btnSettings.Click += new System.EventHandler(this.btnSettings_Click);
                // 
                // btnSave
                // 
                this.btnSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
                this.btnSave.Enabled = false;
                this.btnSave.Image = SecureBackup.Properties.Resources.ICO_Save;
                this.btnSave.ImageTransparentColor = System.Drawing.Color.Magenta;
                this.btnSave.Name = "btnSave";
                this.btnSave.Size = new System.Drawing.Size(23, 22);
                this.btnSave.Text = "Salva le modifiche";
                this.btnSave.ToolTipText = "Salva le modifiche";
                this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
                // 
                // btnExit
                // 
                this.btnExit.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
                this.btnExit.Image = SecureBackup.Properties.Resources.ICO_Exit;
                this.btnExit.ImageTransparentColor = System.Drawing.Color.Magenta;
                this.btnExit.Name = "btnExit";
                this.btnExit.Size = new System.Drawing.Size(23, 22);
                this.btnExit.Text = "Chiudi il programma di configurazione";
                this.btnExit.ToolTipText = "Chiudi il programma di configurazione";
                this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
                // 
                // btnHelp
                // 
                this.btnHelp.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
                this.btnHelp.Image = SecureBackup.Properties.Resources.ICO_About;
                this.btnHelp.ImageTransparentColor = System.Drawing.Color.Magenta;
                this.btnHelp.Name = "btnHelp";
                this.btnHelp.Size = new System.Drawing.Size(23, 22);
                this.btnHelp.Text = "About";
                this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
                // 
                // toolStripSeparator1
                // 
                this.toolStripSeparator1.Name = "toolStripSeparator1";
                this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
                // 
                // btnTask_New
                // 
                this.btnTask_New.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
                this.btnTask_New.Image = SecureBackup.Properties.Resources.ICO_Task_Add;
                this.btnTask_New.ImageTransparentColor = System.Drawing.Color.Magenta;
                this.btnTask_New.Name = "btnTask_New";
                this.btnTask_New.Size = new System.Drawing.Size(23, 22);
                this.btnTask_New.Text = "Nuovo task";
                this.btnTask_New.ToolTipText = "Nuovo task";
                this.btnTask_New.Click += new System.EventHandler(this.btnTask_New_Click);
                // 
                // btnTask_Copy
                // 
                this.btnTask_Copy.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
                this.btnTask_Copy.Enabled = false;
                this.btnTask_Copy.Image = SecureBackup.Properties.Resources.ICO_Task_Copy;
                this.btnTask_Copy.ImageTransparentColor = System.Drawing.Color.Magenta;
                this.btnTask_Copy.Name = "btnTask_Copy";
                this.btnTask_Copy.Size = new System.Drawing.Size(23, 22);
                this.btnTask_Copy.Text = "Duplica task";
                this.btnTask_Copy.Click += new System.EventHandler(this.btnTask_Copy_Click);
                // 
                // btnTask_Remove
                // 
                this.btnTask_Remove.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
                this.btnTask_Remove.Enabled = false;
                this.btnTask_Remove.Image = SecureBackup.Properties.Resources.ICO_Task_Remove;
                this.btnTask_Remove.ImageTransparentColor = System.Drawing.Color.Magenta;
                this.btnTask_Remove.Name = "btnTask_Remove";
                this.btnTask_Remove.Size = new System.Drawing.Size(23, 22);
                this.btnTask_Remove.Text = "Rimuovi il task...";
                this.btnTask_Remove.Click += new System.EventHandler(this.btnTask_Remove_Click);
                // 
                // btnTask_Execute
                // 
                this.btnTask_Execute.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
                this.btnTask_Execute.Enabled = false;
                this.btnTask_Execute.Image = SecureBackup.Properties.Resources.ICO_Task_Execute;
                this.btnTask_Execute.ImageTransparentColor = System.Drawing.Color.Magenta;
                this.btnTask_Execute.Name = "btnTask_Execute";
                this.btnTask_Execute.Size = new System.Drawing.Size(23, 22);
                this.btnTask_Execute.Text = "Esegui il task";
                this.btnTask_Execute.ToolTipText = "Esegui il task";
                this.btnTask_Execute.Click += new System.EventHandler(this.btnTask_Execute_Click);
                // 
                // btnTask_Abort
                // 
                this.btnTask_Abort.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
                this.btnTask_Abort.Enabled = false;
                this.btnTask_Abort.Image = SecureBackup.Properties.Resources.ICO_Task_Abort;
                this.btnTask_Abort.ImageTransparentColor = System.Drawing.Color.Magenta;
                this.btnTask_Abort.Name = "btnTask_Abort";
                this.btnTask_Abort.Size = new System.Drawing.Size(23, 22);
                this.btnTask_Abort.Text = "Ferma il task in esecuzione";
                this.btnTask_Abort.Click += new System.EventHandler(this.btnTask_Abort_Click);
                // 
                // toolStripSeparator2
                // 
                this.toolStripSeparator2.Name = "toolStripSeparator2";
                this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
                // 
                // btnAction_Add
                // 
                this.btnAction_Add.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
                this.btnAction_Add.Enabled = false;
                this.btnAction_Add.Image = SecureBackup.Properties.Resources.ICO_Action_Add;
                this.btnAction_Add.ImageTransparentColor = System.Drawing.Color.Magenta;
                this.btnAction_Add.Name = "btnAction_Add";
                this.btnAction_Add.Size = new System.Drawing.Size(23, 22);
                this.btnAction_Add.Text = "Nuova azione...";
                this.btnAction_Add.ToolTipText = "Nuova azione...";
                this.btnAction_Add.Click += new System.EventHandler(this.btnAction_Add_Click);
                // 
                // btnAction_Copy
                // 
                this.btnAction_Copy.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
                this.btnAction_Copy.Enabled = false;
                this.btnAction_Copy.Image = SecureBackup.Properties.Resources.ICO_Action_Copy;
                this.btnAction_Copy.ImageTransparentColor = System.Drawing.Color.Magenta;
                this.btnAction_Copy.Name = "btnAction_Copy";
                this.btnAction_Copy.Size = new System.Drawing.Size(23, 22);
                this.btnAction_Copy.Text = "Duplica azione";
                this.btnAction_Copy.Click += new System.EventHandler(this.btnAction_Copy_Click);
                // 
                // btnAction_Up
                // 
                this.btnAction_Up.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
                this.btnAction_Up.Enabled = false;
                this.btnAction_Up.Image = SecureBackup.Properties.Resources.ICO_Action_Up;
                this.btnAction_Up.ImageTransparentColor = System.Drawing.Color.Magenta;
                this.btnAction_Up.Name = "btnAction_Up";
                this.btnAction_Up.Size = new System.Drawing.Size(23, 22);
                this.btnAction_Up.Text = "Sposta su";
                this.btnAction_Up.Click += new System.EventHandler(this.btnAction_Up_Click);
                // 
                // btnAction_Down
                // 
                this.btnAction_Down.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
                this.btnAction_Down.Enabled = false;
                this.btnAction_Down.Image = SecureBackup.Properties.Resources.ICO_Action_Down;
                this.btnAction_Down.ImageTransparentColor = System.Drawing.Color.Magenta;
                this.btnAction_Down.Name = "btnAction_Down";
                this.btnAction_Down.Size = new System.Drawing.Size(23, 22);
                this.btnAction_Down.Text = "Sposta giù";
                this.btnAction_Down.Click += new System.EventHandler(this.btnAction_Down_Click);
                // 
                // btnAction_Remove
                // 
                this.btnAction_Remove.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
                this.btnAction_Remove.Enabled = false;
                this.btnAction_Remove.Image = SecureBackup.Properties.Resources.ICO_Action_Remove;
                this.btnAction_Remove.ImageTransparentColor = System.Drawing.Color.Magenta;
                this.btnAction_Remove.Name = "btnAction_Remove";
                this.btnAction_Remove.Size = new System.Drawing.Size(23, 22);
                this.btnAction_Remove.Text = "Rimuovi l'azione...";
                this.btnAction_Remove.Click += new System.EventHandler(this.btnAction_Remove_Click);
                // 
                // btnService_Stop
                // 
                this.btnService_Stop.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
                this.btnService_Stop.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
                this.btnService_Stop.Enabled = false;
                this.btnService_Stop.Image = SecureBackup.Properties.Resources.ICO_Service_Stop;
                this.btnService_Stop.ImageTransparentColor = System.Drawing.Color.Magenta;
                this.btnService_Stop.Name = "btnService_Stop";
                this.btnService_Stop.Size = new System.Drawing.Size(23, 22);
                this.btnService_Stop.Text = "Ferma l'agente";
                this.btnService_Stop.Click += new System.EventHandler(this.btnService_Stop_Click);
                // 
                // btnService_Start
                // 
                this.btnService_Start.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
                this.btnService_Start.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
                this.btnService_Start.Enabled = false;
                this.btnService_Start.Image = SecureBackup.Properties.Resources.ICO_Service_Start;
                this.btnService_Start.ImageTransparentColor = System.Drawing.Color.Magenta;
                this.btnService_Start.Name = "btnService_Start";
                this.btnService_Start.Size = new System.Drawing.Size(23, 22);
                this.btnService_Start.Text = "Avvia l'agente";
                this.btnService_Start.Click += new System.EventHandler(this.btnService_Start_Click);
                // 
                // lblAgent
                // 
                this.lblAgent.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
                this.lblAgent.Name = "lblAgent";
                this.lblAgent.Size = new System.Drawing.Size(129, 22);
                this.lblAgent.Text = "Stato agente sconosciuto";
                // 
                // tmrCPU
                // 
                this.tmrCPU.Enabled = true;
                this.tmrCPU.Interval = 990;
                this.tmrCPU.Tick += new System.EventHandler(this.tmrCPU_Tick);
                // 
                // statusStrip
                // 
                this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.lblCPUUsage_Total,
                this.lblCPUUsage_Process,
                this.lblSleepTime,
                this.lblNewVersion});
                this.statusStrip.Location = new System.Drawing.Point(0, 551);
                this.statusStrip.Name = "statusStrip";
                this.statusStrip.Size = new System.Drawing.Size(792, 22);
                this.statusStrip.TabIndex = 6;
                this.statusStrip.Text = "statusStrip1";
                // 
                // lblCPUUsage_Total
                // 
                this.lblCPUUsage_Total.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
                this.lblCPUUsage_Total.BorderStyle = System.Windows.Forms.Border3DStyle.SunkenOuter;
                this.lblCPUUsage_Total.Name = "lblCPUUsage_Total";
                this.lblCPUUsage_Total.Size = new System.Drawing.Size(55, 17);
                this.lblCPUUsage_Total.Text = "CPU: 0%";
                // 
                // lblCPUUsage_Process
                // 
                this.lblCPUUsage_Process.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
                this.lblCPUUsage_Process.BorderStyle = System.Windows.Forms.Border3DStyle.SunkenOuter;
                this.lblCPUUsage_Process.Name = "lblCPUUsage_Process";
                this.lblCPUUsage_Process.Size = new System.Drawing.Size(125, 17);
                this.lblCPUUsage_Process.Text = "SecureBackup CPU: 0%";
                // 
                // lblSleepTime
                // 
                this.lblSleepTime.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
                this.lblSleepTime.BorderStyle = System.Windows.Forms.Border3DStyle.SunkenOuter;
                this.lblSleepTime.Name = "lblSleepTime";
                this.lblSleepTime.Size = new System.Drawing.Size(66, 17);
                this.lblSleepTime.Text = "Pausa: 0ms";
                this.lblSleepTime.Visible = false;
                // 
                // lblNewVersion
                // 
                this.lblNewVersion.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                this.lblNewVersion.ForeColor = System.Drawing.Color.Red;
                this.lblNewVersion.IsLink = true;
                this.lblNewVersion.LinkColor = System.Drawing.Color.Red;
                this.lblNewVersion.Name = "lblNewVersion";
                this.lblNewVersion.Size = new System.Drawing.Size(134, 17);
                this.lblNewVersion.Text = "Nuova versione online!";
                this.lblNewVersion.Visible = false;
                this.lblNewVersion.VisitedLinkColor = System.Drawing.Color.Red;
                this.lblNewVersion.Click += new System.EventHandler(this.lblNewVersion_Click);
                // 
                // tmrService
                // 
                this.tmrService.Enabled = true;
                this.tmrService.Interval = 30000;
                this.tmrService.Tick += new System.EventHandler(this.tmrService_Tick);
                // 
                // tmrReloadSettings
                // 
                this.tmrReloadSettings.Interval = 5000;
                this.tmrReloadSettings.Tick += new System.EventHandler(this.tmrReloadSettings_Tick);
                // 
                // MainForm
                // 
                this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
                this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
                this.ClientSize = new System.Drawing.Size(792, 573);
                this.Controls.Add(this.statusStrip);
                this.Controls.Add(this.toolStrip);
                this.Controls.Add(this.splitContainer);
                this.MinimumSize = new System.Drawing.Size(600, 440);
                this.Name = "MainForm";
                this.Text = "Dalnevia Secure Backup";
                this.Load += new System.EventHandler(this.MainForm_Load);
                this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
                this.groupBox.ResumeLayout(false);
                this.groupBox.PerformLayout();
                this.splitContainer.Panel1.ResumeLayout(false);
                this.splitContainer.Panel2.ResumeLayout(false);
                this.splitContainer.ResumeLayout(false);
                ((System.ComponentModel.ISupportInitialize)(this.tblObjects)).EndInit();
                this.toolStrip.ResumeLayout(false);
                this.toolStrip.PerformLayout();
                this.statusStrip.ResumeLayout(false);
                this.statusStrip.PerformLayout();
                this.ResumeLayout(false);
                this.PerformLayout();
            }
        #endregion

        #region Variabili
            /// <summary>
            /// Task set being edited. MainForm_Load replaces it, every toolbar and timer handler
            /// reads it, and its ValuesChanged flag drives the Save button and the unsaved-changes
            /// prompts.
            /// </summary>
            private TaskSet currentTaskSet = new TaskSet();
            /// <summary>
            /// Selected task, or the parent of the selected action; null when no row is selected or
            /// the general settings are shown.
            /// </summary>
            private Task currentTask = null;
            /// <summary>
            /// Selected action; when it is non-null, currentTask is its parent, which ShowToolbar
            /// relies on to tell an action selection from a task selection.
            /// </summary>
            private Action__Base currentAction = null;
            /// <summary>
            /// Last service status seen by tmrService_Tick. The value -1 is not a
            /// ServiceControllerStatus member, so it stands for unknown, and ShowAgent handles it
            /// in its default case.
            /// </summary>
            private ServiceControllerStatus oldServiceStatus = (ServiceControllerStatus)(-1);
            /// <summary>
            /// Recreated on each service poll; null when it could not be built, in which case the
            /// status stays unknown.
            /// </summary>
            private ServiceController serviceController = null;
            /// <summary>
            /// True when the service is stopped or its status is unknown. Every editing button and
            /// the editor panel require it, and CheckAndGetCurrentValues only shows validation
            /// messages while it holds.
            /// </summary>
            private bool AgentStopped = false;
            /// <summary>
            /// Objects whose change events this form has already subscribed to; the Contains checks
            /// use it so each handler is attached once per object, however often the object is
            /// shown.
            /// </summary>
            private ArrayList eventLinked = new ArrayList();
            private DateTime lastSettingsFileDate = DateTime.MinValue;
            /// <summary>
            /// Makes the service-not-installed message appear once; a later successful status read
            /// clears it, so a new failure alerts again.
            /// </summary>
            private bool ServiceAlerted = false;
        #endregion

        #region MainForm -> Load/FormClosing
            /// <summary>Caricamento della form</summary>
            /// <param name="sender">Oggetto chiamante</param>
            /// <param name="e">Parametri passati all'evento</param>
            private void MainForm_Load(object sender, EventArgs e)
            {
                //Impostazioni della form
                    this.Text = "Dalnevia Secure Backup v" + Application.ProductVersion;
                    // The title set above carries the running product version, and the update
                    // check later sends it as the user agent.
                    this.Icon = SecureBackup.Properties.Resources.IconaPrincipale;
                    // Made here: under Mono it would be made when the first controllers are
                    // placed, and the table would then move its current cell and check them half
                    // placed.
                    this.BindingContext = new BindingContext();

                //Setta vuoto il task e l'azione corrente
                    this.currentTaskSet = new TaskSet();
                    // No task or action is selected yet, so ShowToolbar sees only the empty
                    // selection until a row is chosen.
                    this.currentTask = null;
                    this.currentAction = null;

                //Carica le impostazioni
                    try
                    {
                        // Without settings.xml the set stays empty and the grid has no rows; any
                        // error while loading or drawing is swallowed so the window still opens.
                        if (File.Exists("settings.xml"))
                        {
                            this.currentTaskSet.LoadSettings("settings.xml");

                            // After drawing, row 0 is selected and the selection handler is called
                            // by hand so the editors of the first task appear; the handler itself
                            // returns unless the grid has a selected current row.
                            ShowTable(this.currentTaskSet);
                            if (this.tblObjects.Rows.Count > 0)
                            {
                                this.tblObjects.Rows[0].Selected = true;
                                tblObjects_SelectionChanged(null, null);
                            }
                        }
                    }
                    catch { }

                //Imposta Position e Size
                    string FormSizeValue;
                    string[] FormSizeValues;
                    try
                    {
                        // The stored value has the shape written in FormClosing,
                        // "(left,top)-(width,height)". Splitting on parentheses, comma and hyphen
                        // with empty entries removed gives four strings; for example
                        // "(10,20)-(800,600)" yields 10, 20, 800, 600, applied as Left 10, Top 20,
                        // Width 800, Height 600.
                        FormSizeValue = this.currentTaskSet[TaskSet.PARAM_FORM_SIZE].Value;
                        FormSizeValues = FormSizeValue.Split(new char[] { '(', ')', ',', ('-') }, StringSplitOptions.RemoveEmptyEntries);
                        // Any other count, such as a missing or empty parameter, leaves the
                        // designer size in place; a non-numeric part throws and the catch leaves
                        // the remaining values unapplied.
                        if (FormSizeValues.Length == 4)
                        {
                            this.Top = int.Parse(FormSizeValues[1]);
                            this.Left = int.Parse(FormSizeValues[0]);
                            this.Width = int.Parse(FormSizeValues[2]);
                            this.Height = int.Parse(FormSizeValues[3]);

                            //Controlla che non si sia messo in una posizione non visibile come conseguenza di cambiamenti della risoluzione
                                if (this.Top > System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height) this.Top = 0;
                                if (this.Left > System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width) this.Left = 0;
                        }
                    }
                    catch
                    {
                    }

                //Imposta il WindowState
                    string FormWindowStateValue;
                    try
                    {
                        // The three accepted strings are those written by FormClosing; an empty or
                        // unknown value leaves the window state unchanged.
                        FormWindowStateValue = this.currentTaskSet[TaskSet.PARAM_FORM_WINDOWSTATE].Value;
                        if (FormWindowStateValue != "")
                        {
                            switch (FormWindowStateValue)
                            {
                                case "minimized":
                                    this.WindowState = FormWindowState.Minimized;
                                    break;
                                case "maximized":
                                    this.WindowState = FormWindowState.Maximized;
                                    break;
                                case "normal":
                                    this.WindowState = FormWindowState.Normal;
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    catch
                    {
                    }

                //Imposta la larghezza delle colonne
                    string ColumnsWidth;
                    try
                    {
                        // The stored value lists the widths of the visible columns separated by
                        // '|', in grid order, as FormClosing writes it.
                        ColumnsWidth = this.currentTaskSet[TaskSet.PARAM_COLUMNS_WIDTH].Value;
                        FormSizeValues = ColumnsWidth.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                        // FormSizeIndex counts only visible columns, so the two hidden columns
                        // consume no stored width: with five visible columns and
                        // "37|200|150|120|279", columns 0 and 1 are skipped and the icon column
                        // takes 37, the name column 200, and so on.
                        int FormSizeIndex = 0;
                        for (int i = 0; i < this.tblObjects.Columns.Count; i++)
                        {
                            if (this.tblObjects.Columns[i].Visible)
                            {
                                if (FormSizeIndex <= FormSizeValues.Length)
                                {
                                    this.tblObjects.Columns[i].Width = int.Parse(FormSizeValues[FormSizeIndex]);
                                    FormSizeIndex++;
                                }
                                else
                                    break;
                            }
                        }
                    }
                    catch
                    {
                    }

                //Imposta l'altezza dello splitter
                    try
                    {
                        // A missing or non-numeric value, or one the split container rejects, is
                        // ignored and the designer distance of 200 stays.
                        this.splitContainer.SplitterDistance = int.Parse(this.currentTaskSet[TaskSet.PARAM_SPLITTER_HEIGHT].Value);
                    }
                    catch
                    {
                    }

                //Controlla se il servizio principale è attivo
                    tmrService_Tick(null, null);
                    // tmrService_Tick only calls ShowAgent when the status differs from the last
                    // one seen, so it is called here once more to set the toolbar and editing
                    // state whatever the status.
                    ShowAgent();

                //Se c'è un aggiornamento disponibile segnalalo nella finestra
                    try
                    {
                        // Asks a web endpoint for the list of current versions. GetResponse
                        // blocks, so Load waits for the reply; any network or parsing error is
                        // swallowed and the update label stays hidden.
                        HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://updates.example/backend/fileversion.aspx?file=securebackup");
                        request.UserAgent = this.Text;
                        string reply;
                        using (WebResponse response = request.GetResponse())
                        using (Stream receiveStream = response.GetResponseStream())
                        using (StreamReader readStream = new StreamReader(receiveStream))
                            reply = readStream.ReadToEnd();

                        // The reply must contain the product key followed by a colon. After that,
                        // every '|'-separated entry holding a colon is compared, whatever name
                        // precedes it, using the text after its first colon as the version.
                        if ((reply != "") && reply.ToLower().Contains("securebackup:"))
                        {
                            // Each dotted part of the running version becomes an int; TryParse
                            // leaves 0 for a part that is not a number, so "1.2.x" compares as 1,
                            // 2, 0.
                            string[] productParts = Application.ProductVersion.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                            int[] productNumbers = new int[productParts.Length];
                            for (int i = 0; i < productParts.Length; i++) int.TryParse(productParts[i], out productNumbers[i]);
                            // Lower-casing the whole reply only affects the names; version digits
                            // are unchanged.
                            string[] onlineEntries = reply.ToLower().Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

                            for (int k = 0; k < onlineEntries.Length; k++)
                            {
                                if (onlineEntries[k].Contains(":"))
                                {
                                    string onlineVersion = onlineEntries[k].Substring(onlineEntries[k].IndexOf(":") + 1);
                                    string[] onlineParts = onlineVersion.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                                    int[] onlineNumbers = new int[onlineParts.Length];

                                    for (int i = 0; i < onlineParts.Length; i++) int.TryParse(onlineParts[i], out onlineNumbers[i]);

                                    // Components are compared pairwise only up to the shorter of
                                    // the two versions. The first component that differs decides:
                                    // greater online shows the label, smaller stops. For example,
                                    // product 1.2.3 against online 1.3.0: index 0 is equal, index 1
                                    // has 3 > 2, so the label shows "1.3.0".
                                    for (int i = 0; i < onlineNumbers.Length && i < productNumbers.Length; i++)
                                    {
                                        if (onlineNumbers[i] < productNumbers[i]) break;
                                        if (onlineNumbers[i] > productNumbers[i])
                                        {
                                            this.lblNewVersion.Text = "Disponibile la versione " + onlineVersion + "! CLICK per aggiornare";
                                            this.lblNewVersion.Visible = true;
                                            break;
                                        }
                                    }
                                }

                                // The first entry that showed the label ends the search, so its
                                // version is the one displayed.
                                if (this.lblNewVersion.Visible) break;
                            }
                        }
                    }
                    catch { }
            }

            /// <summary>Evento verificato quando viene chiusa la form</summary>
            /// <param name="sender">Oggetto chiamante</param>
            /// <param name="e">Parametri passati all'evento</param>
            private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
            {
                //Rileva se ci sono dati da salvare, chiede conferma e riprende i dati
                    e.Cancel = (!EvalutateClosingApp());

                    // Layout is written only when closing goes ahead, into a fresh copy loaded
                    // from settings.xml rather than into currentTaskSet, so task edits the user
                    // chose not to save are not written with it; with no settings file, nothing is
                    // saved.
                    if (!e.Cancel)
                    {
                        try
                        {
                            if (File.Exists("settings.xml"))
                            {
                                TaskSet ts = new TaskSet();
                                ts.LoadSettings("settings.xml");

                                //Salva la posizione della finestra e lo stato
                                switch (this.WindowState)
                                {
                                    case FormWindowState.Normal:
                                        // Written in the shape MainForm_Load parses; for example
                                        // Left 10, Top 20, Width 800, Height 600 gives
                                        // "(10,20)-(800,600)".
                                        ts[TaskSet.PARAM_FORM_SIZE].Value = "(" + this.Left + "," + this.Top + ")-(" + this.Width + "," + this.Height + ")";
                                        ts[TaskSet.PARAM_FORM_WINDOWSTATE].Value = "normal";
                                        break;
                                    // Minimized and maximized store only the state and keep the
                                    // last normal size already in the file, so the next load
                                    // restores that size before applying the state.
                                    case FormWindowState.Minimized:
                                        ts[TaskSet.PARAM_FORM_WINDOWSTATE].Value = "minimized";
                                        break;
                                    case FormWindowState.Maximized:
                                        ts[TaskSet.PARAM_FORM_WINDOWSTATE].Value = "maximized";
                                        break;
                                }

                                //Salva la lunghezza delle colonne
                                string ColumnsWidth = "";
                                // Widths of visible columns joined with '|' in grid order; for
                                // widths 37, 200 and 150 the value is "37|200|150".
                                for (int i = 0; i < this.tblObjects.Columns.Count; i++)
                                {
                                    if (this.tblObjects.Columns[i].Visible)
                                    {
                                        if (ColumnsWidth != "") ColumnsWidth += "|";
                                        ColumnsWidth += this.tblObjects.Columns[i].Width;
                                    }
                                }
                                ts[TaskSet.PARAM_COLUMNS_WIDTH].Value = ColumnsWidth;

                                //Salva l'altezza dello splitter
                                ts[TaskSet.PARAM_SPLITTER_HEIGHT].Value = this.splitContainer.SplitterDistance.ToString();

                                //Salva informazioni di chiusura per tutti i task
                                Task oldTask = null;
                                // Collapse flags are copied from the grid to the freshly loaded
                                // copy, matching tasks by Description; a task not present in the
                                // file, such as one added and not saved, gets no flag.
                                for (int i = 0; i < this.tblObjects.Rows.Count; i++)
                                {
                                    DataGridViewRow row = this.tblObjects.Rows[i];
                                    // Hidden leftover rows from ShowTable still hold their last
                                    // object and type: only the rows shown count.
                                    if (!row.Visible) continue;
                                    // Action rows need no flag, since their expansion follows
                                    // their parent task.
                                    ObjectType rowType = (ObjectType)row.Cells[tblObjects_colObjType].Value;
                                    switch (rowType)
                                    {
                                        case ObjectType.TaskOpened:
                                            Task t = (Task)row.Cells[tblObjects_colObj].Value;
                                            // When several tasks share a description, the flag
                                            // goes to whichever task FindTask_ByDescription
                                            // returns.
                                            oldTask = ts.FindTask_ByDescription(t["Description"].Value);
                                            if (oldTask != null) oldTask["Collapsed"].Value = "0";
                                            break;
                                        case ObjectType.TaskClosed:
                                            t = (Task)row.Cells[tblObjects_colObj].Value;
                                            oldTask = ts.FindTask_ByDescription(t["Description"].Value);
                                            if (oldTask != null) oldTask["Collapsed"].Value = "1";
                                            break;
                                        case ObjectType.Action:
                                            break;
                                        default:
                                            // The throw lands in the surrounding catch, which
                                            // abandons the whole layout save before SaveSettings,
                                            // leaving the file as it was.
                                            throw new Exception(rowType + " not defined");
                                    }
                                }

                                //Salva il File XML
                                ts.SaveSettings("settings.xml");
                            }
                        }
                        catch
                        {
                        }
                    }
            }
        #endregion

        #region Gestione interfaccia
            /// <summary>Controlla la validità dei valori nei controller e li recupera da questi se corretti</summary>
            /// <param name="obj">Oggetto da cui leggere i parametri</param>
            protected bool CheckAndGetCurrentValues(ObjectWithParameters obj)
            {
                // CheckValuesFromControllers yields an empty string when every editor holds a
                // valid value, otherwise a message. On error false is returned without reading
                // anything, and the message is shown only while the agent is stopped; callers such
                // as tblObjects_SelectionChanging use the false result to keep the user on the
                // current object.
                string result;
                if ((result = obj.CheckValuesFromControllers()) != "")
                {
                    if (AgentStopped) MessageBox.Show(result, "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                // Values are copied from the editors into the object only after the whole object
                // validated, then the toolbar is refreshed so the Save button follows the set's
                // ValuesChanged flag.
                obj.GetValuesFromControllers();
                ShowToolbar();
                return true;
            }

            /// <summary>Attiva l'interfaccia in base allo stato del TaskSet</summary>
            protected void ShowTable(TaskSet ts)
            {
                // Rows are reused in place rather than cleared: current is the index of the row
                // being written, rows are appended only when the grid is too short, and rows left
                // over from a longer previous layout are hidden at the end. For example, two tasks
                // with one and three actions fill rows 0 to 5 (task, action, task, three actions);
                // if the grid held 8 rows, rows 6 and 7 are hidden but keep their old objects.
                int current = -1;
                for (int i = 0; i < ts.TaskList.Count; i++)
                {
                    current++;
                    while (!(this.tblObjects.Rows.Count > current)) this.tblObjects.Rows.Add();
                    // Task rows are always made visible here; action rows get their visibility
                    // from the parent's collapse flag in ShowTable_Row.
                    this.tblObjects.Rows[current].Visible = true;


                    Task t = ts.TaskList[i];
                    ShowTable_Row(this.tblObjects.Rows[current], t);

                    for (int j = 0; j < t.ActionList.Count; j++)
                    {
                        current++;
                        while (!(this.tblObjects.Rows.Count > current)) this.tblObjects.Rows.Add();
                        ShowTable_Row(this.tblObjects.Rows[current], t.ActionList[j]);
                    }
                }

                // Leftover rows keep their cell values, which is why FindRow and FormClosing have
                // to take hidden rows into account.
                for (int i = current + 1; i < this.tblObjects.Rows.Count; i++) this.tblObjects.Rows[i].Visible = false;
            }
            /// <summary>
            /// Fills a task row. A task that is inactive or running is drawn grey; italic marks
            /// only an inactive task that is not running, and a running task keeps whatever font
            /// the row had. A new font object is made only when the italic state has to change, and
            /// a null row font, meaning the grid default applies, is replaced as well so the row
            /// carries its own font.
            /// </summary>
            protected void ShowTable_Row(DataGridViewRow row, Task task)
            {
                bool Exec = task.ExecuteInProgress();
                // Only the exact string "1" counts as collapsed and only the exact string "0" as
                // inactive; any other value, including an empty one, means expanded and active.
                bool Collapsed = task["Collapsed"].Value == "1";
                bool Inactive = (task["Active"].Value == "0") || Exec;

                //Configura il font
                if (Inactive)
                {
                    if (Exec == false)
                    {
                        bool Higlight = false;
                        if (row.DefaultCellStyle.Font == null) Higlight = true;
                        else if (row.DefaultCellStyle.Font.Italic == false) Higlight = true;

                        if (Higlight) row.DefaultCellStyle.Font = new System.Drawing.Font(this.tblObjects.DefaultCellStyle.Font, System.Drawing.FontStyle.Italic);
                    }
                    // Grey applies to both inactive and running tasks; only the font tells them
                    // apart.
                    row.DefaultCellStyle.ForeColor = System.Drawing.SystemColors.GrayText;
                }
                else
                {
                    if (Exec == false)
                    {
                        bool Higlight = false;
                        if (row.DefaultCellStyle.Font == null) Higlight = true;
                        else if (row.DefaultCellStyle.Font.Italic == true) Higlight = true;

                        if (Higlight) row.DefaultCellStyle.Font = this.tblObjects.DefaultCellStyle.Font;
                    }

                    row.DefaultCellStyle.ForeColor = System.Drawing.SystemColors.ControlText;
                }

                //Colonne speciali
                row.Cells[tblObjects_colObj].Value = task;
                if (Collapsed)
                {
                    row.Cells[tblObjects_colObjType].Value = ObjectType.TaskClosed;
                    row.Cells[tblObjects_colIcon].Value = SecureBackup.Properties.Resources.plus_task;
                }
                else
                {
                    row.Cells[tblObjects_colObjType].Value = ObjectType.TaskOpened;
                    row.Cells[tblObjects_colIcon].Value = SecureBackup.Properties.Resources.minus_task;
                }

                DateTime LastRun;
                // DateTime.MinValue means the task never ran and is shown as "---"; otherwise the
                // time is formatted day/month/year with 24-hour hours and minutes.
                LastRun = ((Parameter_DateTime)task["LastRun"]).Value_DateTime;
                if (LastRun == DateTime.MinValue)
                    row.Cells[tblObjects_colLastRun].Value = "---";
                else
                    row.Cells[tblObjects_colLastRun].Value = LastRun.ToString("dd/MM/yyyy HH:mm");


                // Any value other than "0", including an empty string, appends the self-update
                // suffix to the name.
                if (task["UpdateAtEndOfTask"].Value != "0")
                    row.Cells[tblObjects_colName].Value = task["Description"].Value + " + Aggiornamento SecureBackup";
                else
                    row.Cells[tblObjects_colName].Value = task["Description"].Value;

                // The schedule and last-run parameters are cast to their specific parameter
                // classes, so those keys must hold those types or the cast throws.
                row.Cells[tblObjects_colSchedule].Value = ((Parameter_Schedule)task["Schedule"]).Value_Descriptive;
                row.Cells[tblObjects_colLastResult].Value = task["LastResult"].Value;

                // A row that last showed an action carries a column-span tag on its cells; every
                // cell tag is reset to the non-spanned marker so the task row draws in separate
                // columns again.
                if (row.Cells[tblObjects_colName].Tag != null) if (row.Cells[tblObjects_colName].Tag.ToString() != "colspanned:false;")
                    {
                        for (int i = 0; i < row.Cells.Count; i++) row.Cells[i].Tag = "colspanned:false;";
                    }
            }
            /// <summary>
            /// Draws an action row with the same grey and italic rules as a task, but decided from
            /// the parent task, so every action of an inactive or running task looks like its task.
            /// The row is hidden when the parent is collapsed, which is the only place action rows
            /// are shown or hidden apart from ShowTable's leftovers. The name cell gets a
            /// three-column span tag, after clearing all tags if it held a different one, and
            /// finally the jump target of this action is marked.
            /// </summary>
            protected void ShowTable_Row(DataGridViewRow row, Action__Base a)
            {
                bool Exec = a.Parent.ExecuteInProgress();
                bool Collapsed = a.Parent["Collapsed"].Value == "1";
                bool Inactive = (a.Parent["Active"].Value == "0") || Exec;

                //Configura il font
                if (Inactive)
                {
                    if (Exec == false)
                    {
                        bool Higlight = false;
                        if (row.DefaultCellStyle.Font == null) Higlight = true;
                        else if (row.DefaultCellStyle.Font.Italic == false) Higlight = true;

                        if (Higlight) row.DefaultCellStyle.Font = new System.Drawing.Font(this.tblObjects.DefaultCellStyle.Font, System.Drawing.FontStyle.Italic);

                    }
                    row.DefaultCellStyle.ForeColor = System.Drawing.SystemColors.GrayText;
                }
                else
                {
                    if (Exec == false)
                    {
                        bool Higlight = false;
                        if (row.DefaultCellStyle.Font == null) Higlight = true;
                        else if (row.DefaultCellStyle.Font.Italic == true) Higlight = true;

                        if (Higlight) row.DefaultCellStyle.Font = this.tblObjects.DefaultCellStyle.Font;
                    }

                    row.DefaultCellStyle.ForeColor = System.Drawing.SystemColors.ControlText;
                }

                //Configura la visibiilità della linea di esecuzione
                row.Visible = !Collapsed;

                //Colonne speciali
                row.Cells[tblObjects_colObj].Value = a;
                row.Cells[tblObjects_colObjType].Value = ObjectType.Action;
                row.Cells[tblObjects_colIcon].Value = SecureBackup.Properties.Resources.action;
                // The planning and last-run cells are not written here, so a reused row keeps
                // whatever they held before.
                row.Cells[tblObjects_colName].Value = a.ToString();
                row.Cells[tblObjects_colLastResult].Value = a["LastResult"].Value;

                if (row.Cells[tblObjects_colName].Tag != null) if (row.Cells[tblObjects_colName].Tag.ToString() != "colspan:3;")
                    {
                        for (int i = 0; i < row.Cells.Count; i++) row.Cells[i].Tag = null;
                    }
                row.Cells[tblObjects_colName].Tag = "colspan:3;";

                // Called for every action row drawn, so the bold jump mark is recomputed on each
                // redraw.
                ShowActionJumpingInfo(row, a);
            }

            /// <summary>
            /// Turns the service status into the agent label and the start/stop buttons. Any
            /// failure reading the status leaves -1, which falls into the default case; both
            /// stopped and unknown count as stopped, so editing stays possible when the service
            /// cannot be reached. Finally it refreshes the editing state and runs the progress
            /// timer only while the agent is not stopped.
            /// </summary>
            protected void ShowAgent()
            {
                bool stopped = false;
                ServiceControllerStatus s = (ServiceControllerStatus)(-1);
                // Status is read only from the controller kept by tmrService_Tick; this method
                // never creates one.
                if (this.serviceController != null)
                {
                    try { s = this.serviceController.Status; }
                    catch { }
                }
                switch (s)
                {
                    // Only a stopped service can be started and only a running one stopped; both
                    // pending states disable both buttons until the next poll.
                    case ServiceControllerStatus.Stopped:
                        this.lblAgent.Text = "Agente disattivato";
                        this.btnService_Start.Enabled = true;
                        this.btnService_Stop.Enabled = false;
                        stopped = true;
                        break;
                    case ServiceControllerStatus.StopPending:
                        this.lblAgent.Text = "Agente in disattivazione...";
                        this.btnService_Start.Enabled = false;
                        this.btnService_Stop.Enabled = false;
                        break;
                    case ServiceControllerStatus.Running:
                        this.lblAgent.Text = "Agente attivo";
                        this.btnService_Start.Enabled = false;
                        this.btnService_Stop.Enabled = true;
                        break;
                    case ServiceControllerStatus.StartPending:
                        this.lblAgent.Text = "Agente in attivazione....";
                        this.btnService_Start.Enabled = false;
                        this.btnService_Stop.Enabled = false;
                        break;
                    // Unknown status disables both service buttons yet still counts as stopped,
                    // unlocking the editors.
                    default:
                        this.lblAgent.Text = "Stato agente sconosciuto";
                        this.btnService_Start.Enabled = false;
                        this.btnService_Stop.Enabled = false;
                        stopped = true;
                        break;
                }

                //Aggiorna la gestione dell'interfaccia se si passa da/a started/stopped
                this.AgentStopped = stopped;
                // EnableInterface redraws the table with the new AgentStopped value before the
                // toolbar reads it.
                EnableInterface();
                ShowToolbar();

                //Controlla se occorre ricaricare la configurazione
                    if (this.AgentStopped)
                        tmrReloadSettings.Enabled = false;
                    else
                        tmrReloadSettings.Enabled = true;

            } //ShowAgent

            /// <summary>Attiva la ToolBar in base allo stato del currentTask e del currentAction</summary>
            protected void ShowToolbar()
            {
                // An action selection needs both fields set; _task is true only when a task is
                // selected and no action, so the two flags are never true together.
                bool _action = (this.currentAction != null) && (this.currentTask != null);
                bool _task = (!_action) && (this.currentTask != null);

                // True when any task of the set is running, whichever row is selected; while it
                // holds, every editing button is off.
                bool exec = false;
                if (this.currentTaskSet != null)
                {
                    for (int i = 0; i < this.currentTaskSet.TaskList.Count; i++)
                    {
                        if (this.currentTaskSet.TaskList[i].ExecuteInProgress())
                        {
                            exec = true;
                            break;
                        }
                    }
                }

                // Every editing button requires a stopped agent and no running task. For example,
                // with the agent running all of them are disabled, even Save with unsaved changes.
                btnSettings.Enabled = (this.AgentStopped) && (!exec);
                btnSave.Enabled = (this.AgentStopped) && (!exec) && (this.currentTaskSet.ValuesChanged);

                btnTask_New.Enabled = (this.AgentStopped) && (!exec);
                // The _task test comes before the indexer, so currentTask is non-null when
                // "Active" is read; an inactive task cannot be run by hand.
                btnTask_Execute.Enabled = (this.AgentStopped) && (!exec) && (_task) && (this.currentTask["Active"].Value != "0");
                btnTask_Copy.Enabled = (this.AgentStopped) && (!exec) && (_task);
                btnTask_Remove.Enabled = (this.AgentStopped) && (!exec) && (_task);
                // Abort is enabled when any task runs, not only the selected one; its handler acts
                // only on currentTask.
                btnTask_Abort.Enabled = (this.AgentStopped) && (exec);

                // A new action can be added to a selected task or next to a selected action.
                btnAction_Add.Enabled = (this.AgentStopped) && (!exec) && ((_task) || (_action));
                btnAction_Copy.Enabled = (this.AgentStopped) && (!exec) && (_action);
                btnAction_Remove.Enabled = (this.AgentStopped) && (!exec) && (_action);
                btnAction_Up.Enabled = (this.AgentStopped) && (!exec) && (_action);
                btnAction_Down.Enabled = (this.AgentStopped) && (!exec) && (_action);
            }

            /// <summary>Collega alla form un TaskSet</summary>
            protected void ShowTaskSet(TaskSet ts)
            {
                // The set's change event is subscribed once, tracked through eventLinked. Then its
                // editors are created, placed in the two panels and filled with the current
                // values, in that order.
                if (!eventLinked.Contains(ts))
                {
                    ts.ControllerValueChanged += new ParameterEventHandler(MainForm_ControllerValueChanged);
                    eventLinked.Add(ts);
                }

                this.groupBox.Text = "Parametri generali";

                // The same two panels are reused by ShowTask and ShowAction, so the last object
                // shown owns the editors in them.
                ts.CreateWindowsFormsControllers();
                ts.PlaceWindowsFormControllers(this.flowLayoutPanel, this.flowLayoutPanel_Classes);

                ts.SetValuesToControllers();
            }
            /// <summary>Collega alla form un task</summary>
            protected void ShowTask(Task t)
            {
                // Only the Description, Active, Schedule and UpdateAtEndOfTask parameters report
                // changes to the form, so only edits to these redraw the task row at once.
                // ExecuteFinished is also subscribed here, once, so the interface unlocks when a
                // run started from this form ends.
                if (!eventLinked.Contains(t))
                {
                    t["Description"].ControllerValueChanged += new ParameterEventHandler(MainForm_ControllerValueChanged);
                    t["Active"].ControllerValueChanged += new ParameterEventHandler(MainForm_ControllerValueChanged);
                    t["Schedule"].ControllerValueChanged += new ParameterEventHandler(MainForm_ControllerValueChanged);
                    t["UpdateAtEndOfTask"].ControllerValueChanged += new ParameterEventHandler(MainForm_ControllerValueChanged);

                    t.ExecuteFinished += new EventHandler(currentTask_ExecuteFinished);

                    eventLinked.Add(t);
                }

                this.groupBox.Text = "Definizione delle azioni pianificate";

                t.CreateWindowsFormsControllers();
                t.PlaceWindowsFormControllers(this.flowLayoutPanel, this.flowLayoutPanel_Classes);

                t.SetValuesToControllers();
            }

            /// <summary>Collega alla form un'azione</summary>
            protected void ShowAction(Action__Base a)
            {
                // The action's own change event covers all of its parameters, unlike a task where
                // four are subscribed one by one.
                if (!eventLinked.Contains(a))
                {
                    a.ControllerValueChanged += new ParameterEventHandler(MainForm_ControllerValueChanged);
                    eventLinked.Add(a);
                }

                // The group box caption becomes the action's description, unlike the fixed
                // captions for tasks and the general settings.
                this.groupBox.Text = a.GetActionDescription();

                a.CreateWindowsFormsControllers();
                a.PlaceWindowsFormControllers(this.flowLayoutPanel, this.flowLayoutPanel_Classes);

                a.SetValuesToControllers();
            }
            /// <summary>
            /// Shows where a conditional action jumps. It first removes bold from every row,
            /// keeping italic where present, then bolds the row JumpNActions rows below the action.
            /// Because each call clears every mark first, only the most recent call's target stays
            /// bold: ShowTable leaves the mark of the last action drawn, and selecting an action
            /// marks its own target.
            /// </summary>
            protected void ShowActionJumpingInfo(DataGridViewRow row, Action__Base a)
            {
                //Aggiorna lo stile locale dell'azione
                    for (int j = 0; j < this.tblObjects.Rows.Count; j++)
                    {
                        if (this.tblObjects.Rows[j].DefaultCellStyle.Font.Bold)
                        {
                            if (this.tblObjects.Rows[j].DefaultCellStyle.Font.Italic)
                                this.tblObjects.Rows[j].DefaultCellStyle.Font = new System.Drawing.Font(this.tblObjects.DefaultCellStyle.Font, System.Drawing.FontStyle.Italic);
                            else
                                this.tblObjects.Rows[j].DefaultCellStyle.Font = this.tblObjects.DefaultCellStyle.Font;
                        }
                    }

                //Ottiene il conteggio del salto
                    string s = "";
                    // Only the listed action types jump. FileCounter jumps unless its check mode
                    // is "no_control", InfoHTTP unless it is "no_keys"; for any other type s stays
                    // empty and nothing is marked.
                    switch (a.GetActionType())
                    {
                        case "InfoCheckProcess":
                            s = a["JumpNActions"].Value;
                            break;
                        case "DiskInfo":
                            s = a["JumpNActions"].Value;
                            break;
                        case "InfoFile":
                            s = a["JumpNActions"].Value;
                            break;
                        case "FileCounter":
                            if (a["CheckMode"].Value != "no_control") s = a["JumpNActions"].Value;
                            break;
                        case "InfoHTTP":
                            if (a["CheckMode"].Value != "no_keys") s = a["JumpNActions"].Value;
                            break;
                        case "InfoPing":
                            s = a["JumpNActions"].Value;
                            break;
                        case "RemoteDiskInfo":
                            s = a["JumpNActions"].Value;
                            break;
                        case "TestTaskLogState":
                            s = a["JumpNActions"].Value;
                            break;
                    }

                    // Empty or "0" means no jump. A non-numeric value leaves j at 0 after TryParse
                    // and marks the row just after the action.
                    if ((s != "") && (s != "0"))
                    {
                        int j = 0;
                        int.TryParse(s, out j);

                        // The distance is counted in grid rows, not in the task's action list. For
                        // example, an action on row 4 with JumpNActions 2 marks row 7; when the
                        // jump passes the task's last action, the mark lands on the next task's
                        // row or its actions.
                        int idx = row.Index + 1 + j;

                        // A target beyond the last grid row is not marked.
                        if (idx < this.tblObjects.Rows.Count)
                        {
                            if (this.tblObjects.Rows[idx].DefaultCellStyle.Font.Italic)
                                this.tblObjects.Rows[idx].DefaultCellStyle.Font = new System.Drawing.Font(this.tblObjects.Font, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic);
                            else
                                this.tblObjects.Rows[idx].DefaultCellStyle.Font = new System.Drawing.Font(this.tblObjects.Font, System.Drawing.FontStyle.Bold);
                        }
                    }
            }

            /// <summary>
            /// Locks the editors unless the agent is stopped and no task runs, while the grid stays
            /// usable for browsing as long as no task runs. It then redraws the whole table so grey
            /// and italic follow the new state.
            /// </summary>
            protected void EnableInterface()
            {
                //Controlla se ci sono task in esecuzione
                    bool exec = false;
                    if (this.currentTaskSet != null)
                        for (int i = 0; i < this.currentTaskSet.TaskList.Count; i++)
                            if (this.currentTaskSet.TaskList[i].ExecuteInProgress())
                            {
                                exec = true;
                                break;
                            }

                this.flowLayoutPanel.Enabled = ((!exec) && (this.AgentStopped));
                this.tblObjects.Enabled = ((!exec) );

                if (this.currentTaskSet!=null) ShowTable(this.currentTaskSet);
                // DoEvents processes pending window messages, including repaints, so the new
                // enabled state and the redrawn rows show before this handler returns.
                Application.DoEvents();
            }
        #endregion

        #region Eventi Form
            /// <summary>Viene verificato quando un controller cambia il prorpio valore</summary>
            /// <remarks>E' necessario ripulire la tabella</remarks>
            /// <param name="sender">Oggetto chiamante</param>
            /// <param name="e">Parametri passati all'evento</param>
            private void MainForm_ControllerValueChanged(object sender, ParameterEventArgs e)
            {
                // Called when an editor value changes. Values that the editor itself or the whole
                // owning object reports as invalid are ignored. A valid value is copied into its
                // parameter, then the owner's row and the toolbar are refreshed.
                ObjectWithParameters owp = e.Parameter.Parent;

                // A parameter without a parent object cannot be placed in the grid, so it is
                // ignored.
                if (owp == null)
                    return;
                else
                    if (e.Parameter.Controller != null)
                        if (e.Parameter.Controller.CheckValue() != "") return;

                // For the task set only the parameter and the toolbar are updated; FindRow then
                // finds no row for the set, since rows hold only tasks and actions, and the method
                // returns there.
                if (owp is TaskSet)
                {
                    TaskSet ts = (TaskSet)owp;
                    if (e.Parameter.Controller != null)
                    {
                        if (ts.CheckValuesFromControllers() != "") return;
                        e.Parameter.GetValuesFromController(e.Parameter.Controller);
                    }
                    ShowToolbar();
                }

                // The row is found by reference, so it can be a hidden leftover row when the
                // object is no longer drawn.
                DataGridViewRow row = this.FindRow(owp);
                if (row == null) return;

                if (owp is Task)
                {
                    Task t = (Task)owp;
                    if (e.Parameter.Controller != null)
                    {
                        if (t.CheckValuesFromControllers() != "") return;
                        e.Parameter.GetValuesFromController(e.Parameter.Controller);
                    }

                    ShowTable_Row(row, t);
                    ShowToolbar();

                    // An action takes its look from the parent's Active flag, so the following
                    // action rows are redrawn until the next visible row that is not an action,
                    // normally the next task.
                    if (e.Parameter.Key == "Active")
                    {
                        for (int i = (row.Index + 1); i < this.tblObjects.Rows.Count; i++)
                        {
                            DataGridViewRow row2 = this.tblObjects.Rows[i];
                            // Hidden rows are skipped: actions of a collapsed task and leftover
                            // rows; hidden action rows get their new look at the next ShowTable.
                            if (!row2.Visible) continue;
                            if ((ObjectType)row2.Cells[tblObjects_colObjType].Value == ObjectType.Action)
                                ShowTable_Row(row2, (Action__Base)this.tblObjects.Rows[i].Cells[tblObjects_colObj].Value);
                            else break;
                        }
                    }
                }
                else if (owp is Action__Base)
                {
                    // An action's edits change only its own row; the jump mark is recomputed by
                    // ShowTable_Row.
                    Action__Base a = (Action__Base)owp;
                    if (e.Parameter.Controller != null)
                    {
                        if (a.CheckValuesFromControllers() != "") return;
                        e.Parameter.GetValuesFromController(e.Parameter.Controller);
                    }

                    ShowTable_Row(row, a);
                    ShowToolbar();
                }
            }

            /// <summary>Viene verificato quando l'esecuzione di un task è finita</summary>
            /// <param name="sender">Oggetto chiamante</param>
            /// <param name="e">Parametri passati all'evento</param>
            private void currentTask_ExecuteFinished(object sender, EventArgs e)
            {
                // Raised by a task when its run ends; unlocking and redrawing here makes the grid,
                // editors and buttons follow the finished state.
                EnableInterface();
                ShowToolbar();
            }
        #endregion

        #region Eventi Tabella
            /// <summary>La selezione è cambiata nella tabella</summary>
            /// <param name="sender">Oggetto chiamante</param>
            /// <param name="e">Parametri passati all'evento</param>
            private void tblObjects_SelectionChanged(object sender, EventArgs e)
            {
                // Also called directly with null arguments after code moves the selection, so
                // every check reads the grid rather than the event arguments.
                if (this.tblObjects.CurrentRow == null) return;
                if (!this.tblObjects.CurrentRow.Selected) return;
                if (this.tblObjects.CurrentRow.Cells[tblObjects_colObjType] == null) return;
                if (this.tblObjects.CurrentRow.Cells[tblObjects_colObjType].Value == null) return;

                ObjectType ot = (ObjectType)this.tblObjects.CurrentRow.Cells[tblObjects_colObjType].Value;

                // Both task kinds select the task and clear the action; an action row selects the
                // action and makes its parent the current task, the pairing ShowToolbar relies on.
                switch (ot)
                {
                    case ObjectType.TaskOpened:
                    case ObjectType.TaskClosed:
                        this.currentTask = (Task)this.tblObjects.CurrentRow.Cells[tblObjects_colObj].Value;
                        this.currentAction = null;

                        if (this.currentTask != null) ShowTask(this.currentTask);
                        break;
                    case ObjectType.Action:
                        this.currentAction = (Action__Base)this.tblObjects.CurrentRow.Cells[tblObjects_colObj].Value;
                        // currentTask is taken from the action's parent rather than from the task
                        // row above it.
                        this.currentTask = this.currentAction.Parent;

                        if (this.currentAction != null) {
                            ShowAction(this.currentAction);
                            // Marks the jump target of the newly selected action, replacing the
                            // mark left by the last redraw.
                            this.ShowActionJumpingInfo(this.tblObjects.CurrentRow, this.currentAction);
                        }
                        break;
                    default:
                        throw new Exception(ot + " not defined");
                }

                ShowToolbar();
            }

            /// <summary>Controllo che si possa cambiare selezione</summary>
            private void tblObjects_SelectionChanging(object sender, DataGridViewExt.SelectionCancelEventArg e)
            {
                // Leaving a row is refused while the current editors hold invalid values;
                // otherwise their values are copied into the object before the editors are
                // replaced by those of the next row.
                e.Cancel = !RetrieveCurrentValues();
            }

            /// <summary>Ricambia lo stato del task</summary>
            private void tblObjects_CellContentClick(object sender, DataGridViewCellEventArgs e)
            {
                // Toggles expansion when the icon cell of the selected task row is clicked; clicks
                // in other columns and on action rows do nothing.
                if (this.tblObjects.CurrentRow == null) return;
                if (!this.tblObjects.CurrentRow.Selected) return;
                if (this.tblObjects.CurrentRow.Cells[tblObjects_colObjType] == null) return;
                if (this.tblObjects.CurrentRow.Cells[tblObjects_colObjType].Value == null) return;
                if (e.ColumnIndex != (this.tblObjects.CurrentRow.Cells[tblObjects_colIcon]).ColumnIndex) return;

                ObjectType ot = (ObjectType)this.tblObjects.CurrentRow.Cells[tblObjects_colObjType].Value;
                switch (ot)
                {
                    case ObjectType.TaskOpened:
                        Task t = (Task)this.tblObjects.CurrentRow.Cells[tblObjects_colObj].Value;
                        // The collapse flag is changed without setting ValuesChanged, so toggling
                        // does not enable Save; FormClosing writes the flags into settings.xml on
                        // exit instead.
                        t["Collapsed"].Value = "1";
                        ShowTable(currentTaskSet);
                        break;
                    case ObjectType.TaskClosed:
                        t = (Task)this.tblObjects.CurrentRow.Cells[tblObjects_colObj].Value;
                        t["Collapsed"].Value = "0";
                        ShowTable(currentTaskSet);
                        break;
                }
            }
        #endregion

        #region Eventi ToolBar
            /// <summary>Modifica le impostazioni generali</summary>
            /// <param name="sender">Oggetto chiamante</param>
            /// <param name="e">Parametri passati all'evento</param>
            private void btnSettings_Click(object sender, EventArgs e)
            {
                // Shows the general settings of the set: the selection fields are cleared first so
                // ShowToolbar disables the task and action buttons.
                if (this.currentTaskSet != null)
                {
                    //Seleziona il task specificato
                        this.currentAction = null;
                        this.currentTask = null;
                        // With no row selected, the editors now belong to the set until a row is
                        // chosen again.
                        this.tblObjects.ClearSelection();

                    //Mette in risalto il task
                        ShowTaskSet(this.currentTaskSet);
                        ShowToolbar();
                }
            }
            /// <summary>Salva le modifiche nel file</summary>
            /// <param name="sender">Oggetto chiamante</param>
            /// <param name="e">Parametri passati all'evento</param>
            private void btnSave_Click(object sender, EventArgs e)
            {
                // Saves the whole set. A false result from SaveSettings becomes an IOException so
                // both failure paths show the same message and keep ValuesChanged set.
                try
                {
                    if (!this.currentTaskSet.SaveSettings("settings.xml")) throw new IOException("settings.xml");
                    // Cleared only after a successful save; EvalutateClosingApp and the service
                    // start handler rely on this flag to learn whether the save worked.
                    this.currentTaskSet.ValuesChanged = false;

                    ShowToolbar();
                }
                catch (Exception ex)
                {
                    // Le modifiche restano da salvare.
                    MessageBox.Show("Impossibile salvare i dati: " + ex.Message, "Salvataggio", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            /// <summary>Esce dall'applicazione</summary>
            /// <remarks>Potrebbe non uscire se ci sono dati da salvare</remarks>
            /// <param name="sender">Oggetto chiamante</param>
            /// <param name="e">Parametri passati all'evento</param>
            private void btnExit_Click(object sender, EventArgs e)
            {
                // Closing asks in FormClosing, once.
                this.Close();
            }

            /// <summary>
            /// Opens the about box modally; the main form waits until it is closed.
            /// </summary>
            private void btnHelp_Click(object sender, EventArgs e)
            {
                AboutBox ab = new AboutBox();
                ab.ShowDialog();
            }

            /// <summary>Nuovo task</summary>
            /// <param name="sender">Oggetto chiamante</param>
            /// <param name="e">Parametri passati all'evento</param>
            private void btnTask_New_Click(object sender, EventArgs e)
            {
                //Aggiunge il task
                    Task t = new Task(this.currentTaskSet);
                    // A new task starts active and collapsed, named from the current date and
                    // time, and is appended after all existing tasks.
                    t["Active"].Value = "1";
                    t["Collapsed"].Value = "1";
                    t["Description"].Value = "Task del " + DateTime.Today.ToShortDateString() + " " + DateTime.Now.ToShortTimeString();
                    // Appending puts the new task row after every row of the existing tasks, and
                    // ValuesChanged enables Save.
                    this.currentTaskSet.TaskList.Add(t);

                //Ricarica l'interfaccia
                    this.currentTaskSet.ValuesChanged = true;
                    ShowTable(this.currentTaskSet);
                    // Setting CurrentCell moves the selection onto the new row, which normally
                    // raises the selection events. The direct call covers the two cases tested:
                    // the row did not end up selected, or it is the grid's only row; the handler
                    // still returns unless the current row is selected.
                    DataGridViewRow row = this.FindRow(t);
                    if (row != null)
                    {
                        this.tblObjects.CurrentCell = row.Cells[tblObjects_colName];
                        if ((!row.Selected) || (this.tblObjects.Rows.Count == 1))
                        {
                            tblObjects_SelectionChanged(null, null);
                        }
                    }
            }
            /// <summary>Copia il Task</summary>
            /// <param name="sender">Oggetto chiamante</param>
            /// <param name="e">Parametri passati all'evento</param>
            private void btnTask_Copy_Click(object sender, EventArgs e)
            {
                // Duplicates the selected task with Clone, gives it a "Copia di" name and clears
                // its run history so it starts fresh, then inserts it right after the original.
                if ((this.currentTaskSet != null) && (this.currentTask != null))
                {
                    //Utilizzo la sintassi del clone per avere una copia del Task
                        Task t = (Task)this.currentTask.Clone();
                        t["Description"].Value = "Copia di " + t["Description"].Value;
                        t["LastRun"].Value = "";
                        t["LastStart"].Value = "";
                        t["LastResult"].Value = "";
                        t.Parent = this.currentTaskSet;

                    //Inserisce il duplicato in lista
                    int idx = this.currentTaskSet.TaskList.IndexOf(currentTask);
                    // Inserting after the original keeps the original's row index unchanged, so
                    // the selection stays on the original task; the copy is appended only when the
                    // original is no longer in the list.
                    if (idx >= 0)
                        this.currentTaskSet.TaskList.Insert(idx + 1, t);
                    else
                        this.currentTaskSet.TaskList.Add(t);

                    this.currentTaskSet.ValuesChanged = true;

                    //Ricarica l'interfaccia
                        ShowTable(this.currentTaskSet);
                        ShowToolbar();
                }
            }
            /// <summary>Rimozione del Task</summary>
            /// <param name="sender">Oggetto chiamante</param>
            /// <param name="e">Parametri passati all'evento</param>
            private void btnTask_Remove_Click(object sender, EventArgs e)
            {
                if (this.currentTask == null) return;
                // The confirmation defaults to Cancel, so pressing Enter does not delete.
                if (DialogResult.OK == MessageBox.Show("Sei sicuro di voler eliminare il task?", "Eliminazione task", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2))
                {
                    //Rimuove il task
                    this.currentTaskSet.TaskList.Remove(this.currentTask);
                    this.currentTaskSet.ValuesChanged = true;

                    //Ricarica l'interfaccia
                        ShowTable(this.currentTaskSet);
                        this.tblObjects.ClearSelection();
                        this.currentTask = null;
                        this.currentAction = null;
                        // The panel still held the removed task's editors; clearing it, together
                        // with the selection fields, leaves nothing selected.
                        this.flowLayoutPanel.Controls.Clear();
                        ShowToolbar();
                }
            }

            /// <summary>Esecuzione del task</summary>
            /// <param name="sender">Oggetto chiamante</param>
            /// <param name="e">Parametri passati all'evento</param>
            private void btnTask_Execute_Click(object sender, EventArgs e)
            {
                // Runs the selected task by hand when it is not already running.
                if (this.currentTask != null)
                {
                    if (!this.currentTask.ExecuteInProgress())
                    {
                        //Collega gli eventi per la segnalazione dei cambiamenti
                            for (int i = 0; i < this.currentTask.ActionList.Count; i++)
                            {
                                // Each action's change event is subscribed before the run, once
                                // per action, so changes the actions report during execution reach
                                // MainForm_ControllerValueChanged and redraw their rows.
                                Action__Base a = this.currentTask.ActionList[i];
                                if (!eventLinked.Contains(a))
                                {
                                    a.ControllerValueChanged += new ParameterEventHandler(MainForm_ControllerValueChanged);
                                    eventLinked.Add(a);
                                }
                            }

                        // EnableInterface then locks grid and editors if the task now reports that
                        // it is running, and ShowToolbar enables Abort.
                        this.currentTask.Execute();
                        EnableInterface();
                        ShowToolbar();
                    }
                }
            }

            /// <summary>Stop del task</summary>
            /// <param name="sender">Oggetto chiamante</param>
            /// <param name="e">Parametri passati all'evento</param>
            private void btnTask_Abort_Click(object sender, EventArgs e)
            {
                // Asks the selected task to stop, if it is running.
                if (this.currentTask != null)
                {
                    if (this.currentTask.ExecuteInProgress())
                    {
                        this.currentTask.ExecuteAbort();
                        EnableInterface();
                        ShowToolbar();
                        // ShowToolbar enables Abort whenever any task still reports running, so
                        // the button is turned off afterwards to stop repeated requests while the
                        // abort completes.
                        btnTask_Abort.Enabled = false;
                    }
                }
            }

            /// <summary>Aggiunta dell'azione</summary>
            /// <param name="sender">Oggetto chiamante</param>
            /// <param name="e">Parametri passati all'evento</param>
            private void btnAction_Add_Click(object sender, EventArgs e)
            {
                // Needs a selected task or action; the dialog picks the action type and builds an
                // action bound to the current task.
                if (this.currentTask == null) return;

                DialogActions dlg = new DialogActions();
                if (DialogResult.OK == dlg.ShowDialog())
                {
                    // A null result creates nothing and leaves the task untouched.
                    Action__Base a = dlg.GetNewActionOfSelectedType(this.currentTask);
                    if (a != null)
                    {
                        // With an action selected, the new one goes right after it; with only the
                        // task selected, it goes at the end of its list.
                        if (this.currentAction == null)
                            this.currentTask.ActionList.Add(a);
                        else
                        {
                            int idx = this.currentTask.ActionList.IndexOf(currentAction);
                            if (idx >= 0)
                                this.currentTask.ActionList.Insert(idx + 1, a);
                            else
                                this.currentTask.ActionList.Add(a);
                        }

                        //Segna il task come espanso
                        this.currentTask["Collapsed"].Value = "0";

                        //Ricarica l'interfaccia
                            ShowTable(this.currentTaskSet);

                            // The task was expanded before redrawing, so the new action's row is
                            // visible and can become the current cell, which in turn moves the
                            // selection onto it.
                            DataGridViewRow row = FindRow(a);
                            this.tblObjects.CurrentCell = row.Cells[tblObjects_colName];

                            // The change is flagged on the task rather than directly on the set.
                            this.currentTask.ValuesChanged = true;

                        ShowToolbar();
                    }
                }
            }
            /// <summary>Copia dell'azione</summary>
            /// <param name="sender">Oggetto chiamante</param>
            /// <param name="e">Parametri passati all'evento</param>
            private void btnAction_Copy_Click(object sender, EventArgs e)
            {
                // Duplicates the selected action with a cleared LastResult, bound to the same task
                // and placed right after the original, so the selection stays on the original row.
                if ((this.currentTask != null) && (this.currentAction != null))
                {
                    //Utilizza la sintassi del clone per avere una copia dell'Azione
                        Action__Base a = (Action__Base)this.currentAction.Clone();
                        a["LastResult"].Value = "";
                        a.Parent = this.currentTask;

                    //Inserisce la copia dopo l'azione corrente
                        int idx = this.currentTask.ActionList.IndexOf(currentAction);
                        if (idx >= 0)
                            this.currentTask.ActionList.Insert(idx + 1, a);
                        else
                            this.currentTask.ActionList.Add(a);

                        this.currentTaskSet.ValuesChanged = true;

                    //Ricarica l'interfaccia
                        ShowTable(this.currentTaskSet);
                        ShowToolbar();
                }
            }
            /// <summary>Rimozione dell'azione</summary>
            /// <param name="sender">Oggetto chiamante</param>
            /// <param name="e">Parametri passati all'evento</param>
            private void btnAction_Remove_Click(object sender, EventArgs e)
            {
                // Deletes the selected action after a confirmation that defaults to Cancel, then
                // clears the selection and the editor panel as for task removal.
                if (this.currentAction == null) return;
                if (this.currentTask == null) return;

                if (DialogResult.OK == MessageBox.Show("Sei sicuro di voler eliminare l'azione?", "Eliminazione azione", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2))
                {
                    //Rimuove l'azione
                    this.currentTask.ActionList.Remove(this.currentAction);
                    this.currentTask.ValuesChanged = true;

                    //Ricarica l'interfaccia
                        ShowTable(this.currentTaskSet);
                        this.tblObjects.ClearSelection();
                        this.currentTask = null;
                        this.currentAction = null;
                        this.flowLayoutPanel.Controls.Clear();
                        ShowToolbar();
                }
            }
            /// <summary>Sposta l'azione verso l'alto</summary>
            /// <param name="sender">Oggetto chiamante</param>
            /// <param name="e">Parametri passati all'evento</param>
            private void btnAction_Up_Click(object sender, EventArgs e)
            {
                // Moves the selected action one place up. At the top of its task it moves to the
                // end of the previous task, which is expanded and becomes currentTask; the first
                // action of the first task stays put. For example, with task A holding a1, a2 and
                // task B holding b1, Up on b1 leaves A with a1, a2, b1 and B empty.
                if (this.currentAction == null) return;
                if (this.currentTask == null) return;

                if (this.currentTask.ActionList.Contains(this.currentAction))
                {
                    // Contains was checked above, so idx is at least 0 here.
                    int idx = this.currentTask.ActionList.IndexOf(this.currentAction);

                    //Muove all'interno del task
                    if (idx > 0)
                    {
                        //Muove l'azione
                        this.currentTask.ActionList.RemoveAt(idx);
                        // Removing first and inserting at idx - 1 swaps the action with its
                        // predecessor: a1, a2, a3 with a3 at index 2 becomes a1, a3, a2.
                        this.currentTask.ActionList.Insert(idx - 1, this.currentAction);

                        //Ricarica l'interfaccia
                            ShowTable(this.currentTaskSet);
                            DataGridViewRow row = FindRow(this.currentAction);
                            this.tblObjects.CurrentCell = row.Cells[tblObjects_colName];

                            this.currentTask.ValuesChanged = true;

                            ShowToolbar();
                    }
                    else
                    {
                        //Muove nel task superiore la azione
                            int idx2 = this.currentTaskSet.TaskList.IndexOf(this.currentTask);

                        //Se non è il primo Task lo sposta nel task precedente in ultima posizione
                            if (idx2 > 0)
                            {
                                //Muove l'azione
                                this.currentTask.ActionList.RemoveAt(idx);
                                // Both the old and the new parent task get their change flag set.
                                this.currentTask.ValuesChanged = true;

                                //Muove il task superiore
                                this.currentTask = this.currentTaskSet.TaskList[idx2 - 1];
                                // The receiving task is expanded so the moved action's row is
                                // visible and can become the current cell.
                                this.currentTask["Collapsed"].Value = "0";
                                this.currentTask.ActionList.Add(this.currentAction);
                                this.currentAction.Parent = this.currentTask;

                            //Ricarica l'interfaccia
                                ShowTable(this.currentTaskSet);
                                DataGridViewRow row = FindRow(this.currentAction);
                                this.tblObjects.CurrentCell = row.Cells[tblObjects_colName];

                                this.currentTask.ValuesChanged = true;

                                ShowToolbar();
                            }
                    }
                }
            }
            /// <summary>Sposta l'azione verso il basso</summary>
            /// <param name="sender">Oggetto chiamante</param>
            /// <param name="e">Parametri passati all'evento</param>
            private void btnAction_Down_Click(object sender, EventArgs e)
            {
                // Mirror of btnAction_Up_Click: within the task the action swaps with its
                // successor, and from the last place it moves to the front of the next task, which
                // is expanded and becomes currentTask. For example, task A with a1, a2 and task B
                // with b1: Down on a2 gives A with a1 and B with a2, b1. The last action of the
                // last task stays put.
                if (this.currentAction == null) return;
                if (this.currentTask == null) return;
                if (this.currentTask.ActionList.Contains(this.currentAction))
                {
                    int idx = this.currentTask.ActionList.IndexOf(this.currentAction);

                    //Muove nel task corrente
                    if (idx < this.currentTask.ActionList.Count - 1)
                    {
                        //Muove l'azione
                        this.currentTask.ActionList.RemoveAt(idx);
                        // Removing and reinserting at idx + 1 swaps with the successor: a1, a2, a3
                        // with a1 at index 0 becomes a2, a1, a3.
                        this.currentTask.ActionList.Insert(idx + 1, this.currentAction);

                        //Ricarica l'interfaccia
                            ShowTable(this.currentTaskSet);
                            DataGridViewRow row = FindRow(this.currentAction);
                            this.tblObjects.CurrentCell = row.Cells[tblObjects_colName];
                            this.currentTask.ValuesChanged = true;

                            ShowToolbar();
                    }
                    else
                    {
                        //Muove nel task inferiore la azione
                            int idx2 = this.currentTaskSet.TaskList.IndexOf(this.currentTask);

                        //Se non è l'ultimo Task lo sposta nel task successivo in prima posizione
                            if (idx2 < this.currentTaskSet.TaskList.Count - 1)
                            {
                                //Muove l'azione
                                this.currentTask.ActionList.RemoveAt(idx);
                                this.currentTask.ValuesChanged = true;

                                //Muove nel task inferiore
                                this.currentTask = this.currentTaskSet.TaskList[idx2 + 1];
                                this.currentTask["Collapsed"].Value = "0";
                                // Insert at 0 puts the action first in the next task, the
                                // counterpart of Add at the end when moving up.
                                this.currentTask.ActionList.Insert(0, this.currentAction);
                                this.currentAction.Parent = this.currentTask;

                            //Ricarica l'interfaccia
                                ShowTable(this.currentTaskSet);
                                DataGridViewRow row = FindRow(this.currentAction);
                                this.tblObjects.CurrentCell = row.Cells[tblObjects_colName];
                                this.currentTask.ValuesChanged = true;

                                ShowToolbar();
                            }
                    }
                }
            }
        #endregion

        #region Eventi Agente
            /// <summary>Avvio servizio principale</summary>
            /// <param name="sender">Oggetto chiamante</param>
            /// <param name="e">Parametri passati all'evento</param>
            private void btnService_Start_Click(object sender, EventArgs e)
            {
                //Azioni necessarie se la configurazione è stata cambiata
                    if (this.currentTaskSet.ValuesChanged)
                    {
                        // With unsaved changes the user is asked first: Cancel aborts the start,
                        // Yes validates the current editors and saves (stopping if they are
                        // invalid), No starts the agent with what the file already holds.
                        DialogResult dr = MessageBox.Show("Per avviare l'agente con le impostazioni correnti, è necessario salvare i dati, altrimenti lavorerà con le impostazioni precedenti.\r\n\r\nVuoi salvare i dati?", "Avvio agente", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button3);
                        if (dr == DialogResult.Cancel) return;
                        if (dr == DialogResult.Yes)
                        {
                            //Recupera e Salva
                                if (!RetrieveCurrentValues()) return;
                                this.btnSave_Click(null, null);
                        }
                    }

                //Avvia l'agente
                    this.btnService_Start.Enabled = false;
                    // The start button is turned off before the call to avoid a second request.
                    // ServiceController.Start sends the request without waiting, so the status
                    // read just after is usually still pending.
                    try
                    {
                        if (this.serviceController != null) this.serviceController.Start();
                    }
                    catch(Exception ex)
                    {
                        MessageBox.Show("Errore: " + ex.Message, "Avvio agente", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    // The poll rebuilds the controller and, when the status changed, shortens the
                    // poll interval to 5 seconds so the final state shows soon; ShowAgent then
                    // refreshes the buttons whatever the poll found.
                    tmrService_Tick(null, null);
                    ShowAgent();
            }
            /// <summary>Interruzione servizio principale</summary>
            /// <param name="sender">Oggetto chiamante</param>
            /// <param name="e">Parametri passati all'evento</param>
            private void btnService_Stop_Click(object sender, EventArgs e)
            {
                // Same sequence as for starting: the button is turned off, the request is sent
                // without waiting, and the status is polled and shown at once.
                this.btnService_Stop.Enabled = false;
                try
                {
                    if (this.serviceController != null) this.serviceController.Stop();
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Errore: " + ex.Message, "Stop agente", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                tmrService_Tick(null, null);
                ShowAgent();
            }
        #endregion

        #region Gestione delle segnalazioni di valori
            /// <summary>Permette di trovare la riga in oggetto</summary>
            /// <param name="obj">La riga da trovare</param>
            /// <remarks>NULL se la riga non viene trovata</remarks>
            private DataGridViewRow FindRow(ObjectWithParameters obj)
            {
                // Finds the row holding this exact object by reference comparison in the hidden
                // object column. Live rows for present objects always come before ShowTable's
                // hidden leftovers, so the first match is the live row; an object no longer drawn
                // can still match a leftover.
                for (int i = 0; i < this.tblObjects.Rows.Count; i++)
                {
                    DataGridViewRow row = this.tblObjects.Rows[i];
                    if (row.Cells[tblObjects_colObj].Value == obj) return row;
                }

                // Null when no row holds the object, which is always the case for the task set
                // itself.
                return null;
            }

            /// <summary>Controlla o aggiorna i valori correnti</summary>
            private bool RetrieveCurrentValues()
            {
                // Validates and reads the editors of whatever is shown: the action first, then the
                // task, then the set; since currentTaskSet is normally non-null, the result is the
                // check of one of them.
                ObjectWithParameters obj = null;
                if (this.currentAction != null) obj = this.currentAction;
                else if (this.currentTask != null) obj = this.currentTask;
                else obj = this.currentTaskSet;

                if (obj != null)
                    return this.CheckAndGetCurrentValues(obj);
                else
                    return true;
            }

            /// <summary>Chiede se salvare o la pezzi se si chiude il programma con modifiche effettuate</summary>
            /// <returns>
            ///     TRUE -> si deve uscire, modifiche memorizzate o cancellate
            ///     FALSE -> non si deve uscire, mancato salvataggio causato da errore sintassi o annullamento dell'azione dall'utente
            /// </returns>
            private bool EvalutateClosingApp()
            {
                //Controlla e recupera i valori correnti
                    if (!RetrieveCurrentValues()) return false;

                //Controlla se ci sono dati da salvare
                if (this.currentTaskSet.ValuesChanged)
                {
                    // Cancel keeps the program open. Yes saves, and closes only if the save
                    // succeeded; No closes discarding the changes.
                    DialogResult dr = MessageBox.Show("Stai chiudendo il programma e alcune modifiche non sono state salvate.\r\n\r\nVuoi salvare i dati?", "Chiusura", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button3);
                    if (dr == DialogResult.Cancel) return false;
                    if (dr == DialogResult.Yes)
                    {
                        this.btnSave_Click(null, null);
                        // btnSave_Click clears ValuesChanged only on success, so a failed save,
                        // already reported by its own message, keeps the program open.
                        return !this.currentTaskSet.ValuesChanged;
                    }
                    return true;
                }
                return true;
            }
        #endregion

        #region Gestione visualizzazione dei parametri
            /// <summary>Esegue uno step di aggiornamento del controllo di CPU</summary>
            /// <param name="sender">Oggetto chiamante</param>
            /// <param name="e">Parametri passati all'evento</param>
            private void tmrCPU_Tick(object sender, EventArgs e)
            {
                // The static CPU figures are truncated to whole percents; for example 12.7 shows
                // as 12%.
                lblCPUUsage_Total.Text = "CPU: " + (int)TaskSet.CPUUsage_Total + "%";
                lblCPUUsage_Process.Text = "SecureBackup CPU: " + (int)TaskSet.CPUUsage_ThisProcess + "%";

                // The pause label is visible only while the selected task is running; it shows
                // that task's current sleep time.
                if (this.currentTask != null)
                {
                    if (this.currentTask.ExecuteInProgress())
                    {
                        lblSleepTime.Text = "Pausa: " + this.currentTask.CurrentSleepTime + " msec";
                        lblSleepTime.Visible = true;
                    }
                    else
                        lblSleepTime.Visible = false;
                }
                else
                    lblSleepTime.Visible = false;

            }
            /// <summary>E' richiesto un aggiornamento dello stato dell'agente principale</summary>
            /// <param name="sender">Oggetto chiamante</param>
            /// <param name="e">Parametri passati all'evento</param>
            private void tmrService_Tick(object sender, EventArgs e)
            {
                //Inizializza il controllo del servizio
                    try
                    {
                        // The controller is disposed and rebuilt on every poll, so each tick reads
                        // a fresh status from the local machine, named ".", for the agent service.
                        if (this.serviceController != null) this.serviceController.Dispose();
                        this.serviceController = new ServiceController();
                        this.serviceController.MachineName = ".";
                        this.serviceController.ServiceName = "SecureBackupService";
                    }
                    catch
                    {
                        this.serviceController = null;
                    }

                //Ottiene lo stato corrente del servizio
                    ServiceControllerStatus newServiceStatus = (ServiceControllerStatus)(-1);
                    // A failed read leaves the status at -1 (unknown) and shows the installation
                    // message only once until a later read succeeds.
                    if (this.serviceController != null)
                    {
                        try
                        {
                            newServiceStatus = this.serviceController.Status;
                            ServiceAlerted = false;
                        }
                        catch(Exception) {
                            if (!ServiceAlerted)
                            {
                                ServiceAlerted = true;
                                MessageBox.Show("Il servizio SecureBackupService non è installato correttamente. Configurarlo/Installarlo nelle impostazioni generali", "Agente", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                        }
                    }

                //Se è cambiato aggiorna la form
                    if (newServiceStatus != this.oldServiceStatus)
                    {
                        // A change of status updates the display and shortens the next poll to 5
                        // seconds; two equal readings in a row return it to 30 seconds. For
                        // example, a start request polled as pending, then running, then running
                        // again gives intervals of 5, 5 and 30 seconds.
                        this.oldServiceStatus = newServiceStatus;
                        ShowAgent();

                        this.tmrService.Interval = 5000;
                    }
                    else this.tmrService.Interval = 30000;
            }
            /// <summary>E' richiesto l'aggiornamento del progresso dei task in funzione dello stato dei task</summary>
            /// <param name="sender">Oggetto chiamante</param>
            /// <param name="e">Parametri passati all'evento</param>
            private void tmrReloadSettings_Tick(object sender, EventArgs e)
            {
                // Runs only while the agent is running. For each task, GetInfoFromFile returning
                // true means it has new progress: the task is expanded and its row and action rows
                // are redrawn. Errors are swallowed so the timer keeps going.
                try
                {
                    for (int i = 0; i < this.currentTaskSet.TaskList.Count; i++)
                    {
                        Task t = this.currentTaskSet.TaskList[i];
                        if (t.GetInfoFromFile())
                        {
                            // Setting the flag to "0" before redrawing makes the action rows
                            // visible, since ShowTable_Row for an action derives visibility from
                            // it.
                            t["Collapsed"].Value = "0";
                            DataGridViewRow row = this.FindRow(t);
                            // A task with no row, such as one added since the last redraw, forces
                            // a full redraw and a fresh pass of the selection handler.
                            if (row == null)
                            {
                                ShowTable(this.currentTaskSet);
                                tblObjects_SelectionChanged(null, null);
                            }
                            else {
                                // Action rows are redrawn one by one; an action without a row is
                                // skipped.
                                ShowTable_Row(row, t);
                                for (int j = 0; j < t.ActionList.Count; j++)
                                {
                                    Action__Base a = t.ActionList[j];
                                    row = this.FindRow(a);
                                    if (row != null) ShowTable_Row(row, a);
                                }
                            }
                        }
                    }
                }
                catch { }
            }

            /// <summary>
            /// Launches the updater and exits so it can replace the program.
            /// </summary>
            private void lblNewVersion_Click(object sender, EventArgs e)
            {
                if (MessageBox.Show("Il programma SecureBackup ora verrà chiuso per permetterne l'aggiornamento", "Avviso", MessageBoxButtons.OKCancel, MessageBoxIcon.Information) == DialogResult.OK)
                {
                    // The updater has to sit next to the running executable; if it is missing the
                    // user is told and nothing closes.
                    FileInfo fi = new FileInfo(Path.Combine(Application.StartupPath, "SecureBackupUpdater.exe"));
                    if (!fi.Exists)
                    {
                        MessageBox.Show("Il software 'SecureBackupUpdater.exe' non esiste", "Avviso", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }

                    // The updater starts in its own folder with the "from_gui" argument, so it can
                    // tell it was started from this window.
                    ProcessStartInfo psi = new ProcessStartInfo(fi.FullName, "from_gui");
                    psi.WorkingDirectory = fi.DirectoryName;
                    Process.Start(psi);
                    // Application.Exit raises FormClosing, so the unsaved-changes prompt still
                    // appears; choosing Cancel there keeps this window open while the updater is
                    // already running.
                    Application.Exit();
                }
            }
            

        #endregion
    }
}
