/*
 * This WinForms editor lets a user edit one SMTP parameter value. GetValue copies the fields into
 * a throwaway Parameter_SMTP and returns its serialized Value, and SetValue parses a value the
 * same way to fill the fields. Each field edit, checkbox change and combo change raises
 * ControllerValueChanged.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SecureBackupLibrary
{
	public class ParameterController_SMTP : UserControl, IParameterController
	{
		public const EParameterType ParameterType = EParameterType.SMTP;

		protected TextBox txtServer;
		private CheckBox chkAutenticazione;
		protected TextBox txtUtente;
		private Label label1;
		private Label label2;
		protected TextBox txtPassword;
		private GroupBox box;
		private ToolTip toolTip_Autenticazione;
		private Label label3;
		private ComboBox cmbConnectionType;
		private TextBox txtPort;
		private Label label4;
		private Label label5;
		private IContainer components = null;

		#region .Events
		/// <summary>
		/// Event
		/// </summary>
		public event EventHandler ControllerValueChanged;

		/// <summary>
		/// Event fired at Controller_ValueChanged
		/// </summary>
		/// <param name="e"></param>
		protected void OnControllerValueChanged(EventArgs e)
		{
			if (ControllerValueChanged != null)
			    ControllerValueChanged(this, e);
		}
		#endregion // .Events
		#region .Scalar Properties


		public ParameterController_SMTP()
		{
			InitializeComponent();
		}
		/// <summary>
		/// No validation is done, and an empty string means the value is accepted.
		/// </summary>
		public string CheckValue()
		{
			return "";
		}
		public string GetValue()
		{
			Parameter_SMTP pr = new Parameter_SMTP(null, EParameterType.SMTP, "", "", "", false, "");
			pr.Value_Server = txtServer.Text;
			pr.Value_Login = chkAutenticazione.Checked;
			if (chkAutenticazione.Checked)
			{
				pr.Value_User = txtUtente.Text;
				pr.Value_Password = txtPassword.Text;
			}
			else
			{
				// With authentication off, the literal text "null" is stored for both user and
				// password.
				pr.Value_User = "null";
				pr.Value_Password = "null";
			}
			int port = 0;
			int.TryParse(txtPort.Text, out port);
			// An empty, non-numeric or zero port becomes 25; for example, "abc" gives 0 and is
			// then stored as 25.
			if (port == 0) port = 25;
			pr.Value_Port = port;
			// The combo index maps directly onto the enum, so the item order must match the enum
			// order.
			pr.Value_ConnectionType = (ESMPT_ConnectionType)cmbConnectionType.SelectedIndex;
			return pr.Value;
		}
		public void SetValue(string value)
		{
			Parameter_SMTP pr = new Parameter_SMTP(null, EParameterType.SMTP, "", "", "", false, "");
			pr.Value = value;
			txtServer.Text = pr.Value_Server;
			chkAutenticazione.Checked = pr.Value_Login;
			if (chkAutenticazione.Checked)
			{
				txtUtente.Text = pr.Value_User;
				txtPassword.Text = pr.Value_Password;
			}
			else
			{
				// The fields are cleared when authentication is off, so the "null" text is never
				// shown.
				txtUtente.Text = "";
				txtPassword.Text = "";
			}
			// An enum value with no matching combo item makes the SelectedIndex setter throw.
			cmbConnectionType.SelectedIndex = (int)pr.Value_ConnectionType;
			txtPort.Text = pr.Value_Port.ToString();
		}
		public void SetDescription(string description)
		{
			box.Text = description;
		}
		public void SetOptionalAttributes(string attributes)
		{
		}

		public EParameterType GetParameterType()
		{
			return EParameterType.SMTP;
		}
		#endregion // .Scalar Properties		
		#region .Eventhandler
		private void ctr_Changed(object sender, EventArgs e)
		{
			OnControllerValueChanged(new EventArgs());
		}
		private void chkAutenticazione_CheckedChanged(object sender, EventArgs e)
		{
			OnControllerValueChanged(new EventArgs());

			// The credential boxes are enabled only while authentication is checked, which matches
			// the disabled state they start in.
			txtUtente.Enabled = chkAutenticazione.Checked;
			txtPassword.Enabled = chkAutenticazione.Checked;
		}
		#endregion // .Eventhandler

		#region Component Designer generated code
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new Container();
			this.txtServer = new TextBox();
			this.chkAutenticazione = new CheckBox();
			this.txtUtente = new TextBox();
			this.label1 = new Label();
			this.label2 = new Label();
			this.txtPassword = new TextBox();
			this.box = new GroupBox();
			this.cmbConnectionType = new ComboBox();
			this.txtPort = new TextBox();
			this.label4 = new Label();
			this.label3 = new Label();
			this.label5 = new Label();
			this.toolTip_Autenticazione = new ToolTip(this.components);
			this.box.SuspendLayout();
			this.SuspendLayout();
			// 
			// txtServer
			// 
			this.txtServer.Location = new Point(6, 33);
			this.txtServer.Name = "txtServer";
			this.txtServer.Size = new Size(282, 20);
			this.txtServer.TabIndex = 1;
			this.txtServer.TextChanged += new EventHandler(this.ctr_Changed);
			// 
			// chkAutenticazione
			// 
			this.chkAutenticazione.AutoSize = true;
			this.chkAutenticazione.Location = new Point(6, 72);
			this.chkAutenticazione.Name = "chkAutenticazione";
			this.chkAutenticazione.Size = new Size(15, 14);
			this.chkAutenticazione.TabIndex = 4;
			this.toolTip_Autenticazione.SetToolTip(this.chkAutenticazione, "Autenticazione necessaria\r\n");
			this.chkAutenticazione.UseVisualStyleBackColor = true;
			this.chkAutenticazione.CheckedChanged += new EventHandler(this.chkAutenticazione_CheckedChanged);
			// 
			// txtUtente
			// 
			this.txtUtente.Enabled = false;
			this.txtUtente.Location = new Point(25, 69);
			this.txtUtente.Name = "txtUtente";
			this.txtUtente.Size = new Size(127, 20);
			this.txtUtente.TabIndex = 6;
			this.txtUtente.TextChanged += new EventHandler(this.ctr_Changed);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new Point(22, 56);
			this.label1.Name = "label1";
			this.label1.Size = new Size(39, 13);
			this.label1.TabIndex = 5;
			this.label1.Text = "Utente";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new Point(156, 56);
			this.label2.Name = "label2";
			this.label2.Size = new Size(53, 13);
			this.label2.TabIndex = 7;
			this.label2.Text = "Password";
			// 
			// txtPassword
			// 
			this.txtPassword.Enabled = false;
			this.txtPassword.Location = new Point(159, 69);
			this.txtPassword.Name = "txtPassword";
			this.txtPassword.PasswordChar = '*';
			this.txtPassword.Size = new Size(129, 20);
			this.txtPassword.TabIndex = 8;
			this.txtPassword.TextChanged += new EventHandler(this.ctr_Changed);
			// 
			// box
			// 
			this.box.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
				| AnchorStyles.Left)
				| AnchorStyles.Right)));
			this.box.Controls.Add(this.cmbConnectionType);
			this.box.Controls.Add(this.txtPort);
			this.box.Controls.Add(this.label4);
			this.box.Controls.Add(this.label3);
			this.box.Controls.Add(this.txtServer);
			this.box.Controls.Add(this.label2);
			this.box.Controls.Add(this.chkAutenticazione);
			this.box.Controls.Add(this.txtPassword);
			this.box.Controls.Add(this.label1);
			this.box.Controls.Add(this.txtUtente);
			this.box.Controls.Add(this.label5);
			this.box.Location = new Point(3, 3);
			this.box.Name = "box";
			this.box.Size = new Size(444, 97);
			this.box.TabIndex = 0;
			this.box.TabStop = false;
			this.box.Text = "groupBox1";
			// 
			// cmbConnectionType
			// 
			this.cmbConnectionType.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cmbConnectionType.FormattingEnabled = true;
			this.cmbConnectionType.Items.AddRange(new object[] {
			"Normale",
			"SSL/TLS"});
			this.cmbConnectionType.Location = new Point(310, 68);
			this.cmbConnectionType.Name = "cmbConnectionType";
			this.cmbConnectionType.Size = new Size(121, 21);
			this.cmbConnectionType.TabIndex = 10;
			this.cmbConnectionType.SelectedIndexChanged += new EventHandler(this.ctr_Changed);
			// 
			// txtPort
			// 
			this.txtPort.Location = new Point(310, 33);
			this.txtPort.Name = "txtPort";
			this.txtPort.Size = new Size(121, 20);
			this.txtPort.TabIndex = 3;
			this.txtPort.TextChanged += new EventHandler(this.ctr_Changed);
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new Point(307, 17);
			this.label4.Name = "label4";
			this.label4.Size = new Size(121, 13);
			this.label4.TabIndex = 2;
			this.label4.Text = "Porta SMTP (default:25)";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new Point(3, 17);
			this.label3.Name = "label3";
			this.label3.Size = new Size(71, 13);
			this.label3.TabIndex = 0;
			this.label3.Text = "Server SMTP";
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new Point(307, 56);
			this.label5.Name = "label5";
			this.label5.Size = new Size(102, 13);
			this.label5.TabIndex = 9;
			this.label5.Text = "Tipo di connessione";
			// 
			// toolTip_Autenticazione
			// 
			this.toolTip_Autenticazione.ToolTipTitle = "Autenticazione necessaria";
			// 
			// ParameterController_SMTP
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.box);
			this.Name = "ParameterController_SMTP";
			this.Size = new Size(450, 100);
			this.box.ResumeLayout(false);
			this.box.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion
	}
}
