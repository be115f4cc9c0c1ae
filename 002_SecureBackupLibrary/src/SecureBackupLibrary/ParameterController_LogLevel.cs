/*
 * WinForms control that edits a log-level parameter with two combos, one for the level and one for
 * the detail kind. It converts to and from the string value through a Parameter_LogLevel built
 * only for that conversion. It raises ControllerValueChanged when the user changes either
 * selection, but not while Load fills the lists.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;


namespace SecureBackupLibrary
{
	public class ParameterController_LogLevel : System.Windows.Forms.UserControl,IParameterController
	{
		public const EParameterType ParameterType=EParameterType.LogLevel;

		#region Windows - Designer generated - Form Code

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			cmbLogLevels = new System.Windows.Forms.ComboBox();
			lblTitle = new System.Windows.Forms.Label();
			cmbLogDetail = new System.Windows.Forms.ComboBox();
			this.SuspendLayout();

			// cmbLogLevels
			cmbLogLevels.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			cmbLogLevels.FormattingEnabled = true;
			cmbLogLevels.ItemHeight = 13;
			cmbLogLevels.Location = new System.Drawing.Point(7, 20);
			cmbLogLevels.Name = "cmbLogLevels";
			cmbLogLevels.Size = new System.Drawing.Size(140, 21);
			cmbLogLevels.TabIndex = 1;
			cmbLogLevels.SelectedIndexChanged += new System.EventHandler(this.cmbLogLevels_SelectedIndexChanged);
			// 
			// lblTitle
			// 
			lblTitle.AutoSize = true;
			lblTitle.Location = new System.Drawing.Point(4, 4);
			lblTitle.Name = "lblTitle";
			lblTitle.Size = new System.Drawing.Size(35, 13);
			lblTitle.TabIndex = 0;
			lblTitle.Text = "label1";

			// cmbLogDetail
			cmbLogDetail.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			cmbLogDetail.FormattingEnabled = true;
			cmbLogDetail.ItemHeight = 13;
			cmbLogDetail.Location = new System.Drawing.Point(153, 20);
			cmbLogDetail.Name = "cmbLogDetail";
			cmbLogDetail.Size = new System.Drawing.Size(140, 21);
			cmbLogDetail.TabIndex = 2;
			cmbLogDetail.SelectedIndexChanged += new System.EventHandler(this.cmbLogDetail_SelectedIndexChanged);
			// 
			// ParameterController_LogLevel
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(cmbLogDetail);
			this.Controls.Add(cmbLogLevels);
			this.Controls.Add(lblTitle);
			this.Name = "ParameterController_LogLevel";
			this.Size = new System.Drawing.Size(300, 50);
			this.Load += new System.EventHandler(this.ParameterController_LogLevel_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#region Controls
		private System.ComponentModel.IContainer components = null;
		public ComboBox cmbLogLevels;
		public Label lblTitle;
		#endregion
		public ComboBox cmbLogDetail;
		#endregion

		#endregion


		#region Constructor

		public ParameterController_LogLevel()
		{
			InitializeComponent();
		}
		#endregion

		#region LoadForm
		private bool eventsEnabled = true;
		/// <summary>
		/// Fills both combos from Log's enum lists and selects the first item of each, with
		/// eventsEnabled off so this setup raises no change event. The lists must be filled before
		/// SetValue runs, because SetValue sets indexes on them.
		/// </summary>
		private void ParameterController_LogLevel_Load(object sender, EventArgs e)
		{
			eventsEnabled = false;
			cmbLogLevels.Items.Clear();
			string[] logLevels = Log.GetEnumList_Level();
			for (int i=0;i<logLevels.Length;i++) cmbLogLevels.Items.Add(logLevels[i]);
			cmbLogLevels.SelectedIndex = 0;

			cmbLogDetail.Items.Clear();
			logLevels = Log.GetEnumList_Detail();
			for (int i = 0; i < logLevels.Length; i++) cmbLogDetail.Items.Add(logLevels[i]);
			cmbLogDetail.SelectedIndex = 0;

			eventsEnabled = true;
			
		}
		#endregion


		#region IParameterController Members

		public string CheckValue()
		{
			return "";
		}

		public string GetValue()
		{
			Parameter_LogLevel param = new Parameter_LogLevel(null,EParameterType.LogLevel,"","","",false,"");
			// The selected index is cast straight to the enum, so this relies on the order of the
			// GetEnumList results matching the enum numbering.
			param.Value_Detail = (ELogLevel_Detail)cmbLogDetail.SelectedIndex;
			param.Value_Level = (ELogLevel_Level)cmbLogLevels.SelectedIndex;
			return param.Value;
		}

		public void SetValue(string value)
		{
			// A value that fails to parse or gives an index out of range throws, and the empty
			// catch leaves the combos as they were, possibly with only the level updated.
			try
			{
				Parameter_LogLevel param = new Parameter_LogLevel(null, EParameterType.LogLevel, "", "", "", false, "");
				param.Value = value;
				cmbLogLevels.SelectedIndex = (int)param.Value_Level;
				cmbLogDetail.SelectedIndex = (int)param.Value_Detail;
			}
			catch { }
		}

		public void SetDescription(string description)
		{
			lblTitle.Text = description;
		}

		public void SetOptionalAttributes(string attributes)
		{
		}

		public EParameterType GetParameterType()
		{
			return EParameterType.LogLevel;
		}
		public event EventHandler ControllerValueChanged;

		protected void OnControllerValueChanged(EventArgs e)
		{
			if (ControllerValueChanged != null) ControllerValueChanged(this, e);
		}
		#endregion

		private void cmbLogLevels_SelectedIndexChanged(object sender, EventArgs e)
		{
			if(eventsEnabled) OnControllerValueChanged(e);
		}

		private void cmbLogDetail_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (eventsEnabled) OnControllerValueChanged(e);
		}
	}
}
