/*
 * WinForms control that edits an age parameter: a checkbox turns it on, a masked text box holds
 * the amount and a combo holds the time reference. Values pass to and from their string form
 * through a throwaway Parameter_Age, which does the parsing and formatting. Load fills the combo,
 * so SetValue must run after Load. The eventsEnabled flag keeps Load's own changes from raising
 * ControllerValueChanged, while user edits and SetValue do raise it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;


namespace SecureBackupLibrary
{
	public class ParameterController_Age : System.Windows.Forms.UserControl, IParameterController
	{
		public const EParameterType ParameterType = EParameterType.Age;

		#region Windows - Designer generated - Form Code

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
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
			this.cmbTimeReference = new System.Windows.Forms.ComboBox();
			this.txtAge = new System.Windows.Forms.MaskedTextBox();
			this.chkTitolo = new System.Windows.Forms.CheckBox();
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// cmbTimeReference
			// 
			this.cmbTimeReference.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbTimeReference.FormattingEnabled = true;
			this.cmbTimeReference.ItemHeight = 13;
			this.cmbTimeReference.Location = new System.Drawing.Point(169, 20);
			this.cmbTimeReference.Name = "cmbTimeReference";
			this.cmbTimeReference.Size = new System.Drawing.Size(120, 21);
			this.cmbTimeReference.TabIndex = 3;
			this.cmbTimeReference.SelectedIndexChanged += new System.EventHandler(this.cmbTimeReference_SelectedIndexChanged);
			// 
			// txtAge
			// 
			this.txtAge.Location = new System.Drawing.Point(7, 20);
			this.txtAge.Mask = "00M 00d 00h 00m";
			this.txtAge.Name = "txtAge";
			this.txtAge.PromptChar = ' ';
			this.txtAge.Size = new System.Drawing.Size(97, 20);
			this.txtAge.TabIndex = 1;
			this.txtAge.TextChanged += new System.EventHandler(this.txtAge_TextChanged);
			// 
			// chkTitolo
			// 
			this.chkTitolo.AutoSize = true;
			this.chkTitolo.Location = new System.Drawing.Point(7, 3);
			this.chkTitolo.Name = "chkTitolo";
			this.chkTitolo.Size = new System.Drawing.Size(80, 17);
			this.chkTitolo.TabIndex = 0;
			this.chkTitolo.Text = "checkBox1";
			this.chkTitolo.UseVisualStyleBackColor = true;
			this.chkTitolo.CheckedChanged += new System.EventHandler(this.chkTitolo_CheckedChanged);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(110, 23);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(53, 13);
			this.label1.TabIndex = 2;
			this.label1.Text = "rispetto a:";
			// 
			// ParameterController_Age
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.label1);
			this.Controls.Add(this.chkTitolo);
			this.Controls.Add(this.txtAge);
			this.Controls.Add(this.cmbTimeReference);
			this.Name = "ParameterController_Age";
			this.Size = new System.Drawing.Size(300, 50);
			this.Load += new System.EventHandler(this.ParameterController_FileFilter_Age_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#region Controls
		private System.ComponentModel.IContainer components = null;
		public ComboBox cmbTimeReference;
		#endregion

		private MaskedTextBox txtAge;
		private CheckBox chkTitolo;
		private Label label1;
		#endregion

		#endregion


		#region Constructor

		public ParameterController_Age()
		{
			InitializeComponent();
		}
		#endregion

		#region LoadForm

		private bool eventsEnabled = true;
		/// <summary>
		/// Items come in the order of FileSupport.GetEnumList_TimeReference, and GetValue and
		/// SetValue map the selected index straight to EAge_TimeReference, so the two orders must
		/// match. Before Load the combo is empty, so an index assignment in SetValue throws and its
		/// empty catch discards it.
		/// </summary>
		private void ParameterController_FileFilter_Age_Load(object sender, EventArgs e)
		{
			eventsEnabled = false;
			cmbTimeReference.Items.Clear();
			string[] issueHandlings = FileSupport.GetEnumList_TimeReference();
			for (int i = 0; i < issueHandlings.Length; i++) cmbTimeReference.Items.Add(issueHandlings[i]);
			cmbTimeReference.SelectedIndex = 0;
			// Replaces the designer mask with the one defined by Age, so the text box and Age
			// parsing agree.
			txtAge.Mask = Age.Mask;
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
			Parameter_Age param=new Parameter_Age(null,EParameterType.Age,"","","",false,"");
			// Unchecked means no age filter: the reference becomes DontUse and an empty Age is
			// stored, whatever the text box holds.
			if (chkTitolo.Checked) {
				param.Value_Reference = (EAge_TimeReference)cmbTimeReference.SelectedIndex;
				Age a = new Age(txtAge.Text);
				param.Value_Age = a;
			} else {
				param.Value_Reference = EAge_TimeReference.DontUse;
				param.Value_Age = new Age();
			}
			return param.Value;
	    }

		public void SetValue(string value)
		{
			try
			{
				Parameter_Age param = new Parameter_Age(null, EParameterType.Age, "", "", "", false, "");
				param.Value = value;
				chkTitolo.Checked = (param.Value_Reference != EAge_TimeReference.DontUse);
				if (chkTitolo.Checked)
				{
					cmbTimeReference.SelectedIndex = (int)param.Value_Reference;
					txtAge.Text = param.Value_Age.ToString(true) ?? "";
				}
				else
				{
					cmbTimeReference.SelectedIndex = 0;
					txtAge.Text = new Age().ToString(true);
				}

				// Called directly because CheckedChanged fires only when Checked actually changes;
				// this keeps the enabled state of the box and combo in step and raises
				// ControllerValueChanged.
				chkTitolo_CheckedChanged(null, null);
				
			}
			catch { }
		}

		public void SetDescription(string description)
		{
			chkTitolo.Text = description;
		}

		public void SetOptionalAttributes(string attributes)
		{
		}

		public EParameterType GetParameterType()
		{
			return EParameterType.Age;
		}
		public event EventHandler ControllerValueChanged;

		protected void OnControllerValueChanged(EventArgs e)
		{
			if (ControllerValueChanged != null) ControllerValueChanged(this, e);
		}
		#endregion

		private void cmbTimeReference_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (eventsEnabled) OnControllerValueChanged(new EventArgs());
		}

		private void chkTitolo_CheckedChanged(object sender, EventArgs e)
		{
			txtAge.Enabled = chkTitolo.Checked;
			cmbTimeReference.Enabled = chkTitolo.Checked;
			if (eventsEnabled)OnControllerValueChanged(new EventArgs());
		}

		private void txtAge_TextChanged(object sender, EventArgs e)
		{
			if (eventsEnabled)OnControllerValueChanged(new EventArgs());
		}
	}
}
