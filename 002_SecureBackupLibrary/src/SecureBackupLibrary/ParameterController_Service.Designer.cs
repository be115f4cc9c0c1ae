namespace SecureBackupLibrary
{
    partial class ParameterController_Service
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.groupBox = new System.Windows.Forms.GroupBox();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.txtUtente = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.optAccount = new System.Windows.Forms.RadioButton();
            this.optAccountSistemaLocale = new System.Windows.Forms.RadioButton();
            this.btnDisinstalla = new System.Windows.Forms.Button();
            this.btnInstalla = new System.Windows.Forms.Button();
            this.chkDiritti = new System.Windows.Forms.CheckBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.groupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox
            // 
            this.groupBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox.Controls.Add(this.txtPassword);
            this.groupBox.Controls.Add(this.txtUtente);
            this.groupBox.Controls.Add(this.label1);
            this.groupBox.Controls.Add(this.optAccount);
            this.groupBox.Controls.Add(this.optAccountSistemaLocale);
            this.groupBox.Controls.Add(this.btnDisinstalla);
            this.groupBox.Controls.Add(this.btnInstalla);
            this.groupBox.Controls.Add(this.chkDiritti);
            this.groupBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBox.Location = new System.Drawing.Point(0, 3);
            this.groupBox.Name = "groupBox";
            this.groupBox.Size = new System.Drawing.Size(299, 146);
            this.groupBox.TabIndex = 0;
            this.groupBox.TabStop = false;
            this.groupBox.Text = "Account che esegue il servizio di Windows";
            // 
            // txtPassword
            // 
            this.txtPassword.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtPassword.Location = new System.Drawing.Point(89, 63);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new System.Drawing.Size(137, 20);
            this.txtPassword.TabIndex = 5;
            this.txtPassword.TextChanged += new System.EventHandler(this.ctr_Changed);
            // 
            // txtUtente
            // 
            this.txtUtente.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtUtente.Location = new System.Drawing.Point(89, 41);
            this.txtUtente.Name = "txtUtente";
            this.txtUtente.Size = new System.Drawing.Size(137, 20);
            this.txtUtente.TabIndex = 3;
            this.toolTip1.SetToolTip(this.txtUtente, "Indicare l'utente con una delle sintassi:\r\n\r\n  NomeUtente\r\n  .\\NomeUtente\r\n  NOMEPC\\NomeUtente\r\n  DOMINIO\\NomeUtente");
            this.txtUtente.TextChanged += new System.EventHandler(this.ctr_Changed);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(25, 66);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(53, 13);
            this.label1.TabIndex = 4;
            this.label1.Text = "Password";
            // 
            // optAccount
            // 
            this.optAccount.AutoSize = true;
            this.optAccount.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.optAccount.Location = new System.Drawing.Point(10, 42);
            this.optAccount.Name = "optAccount";
            this.optAccount.Size = new System.Drawing.Size(65, 17);
            this.optAccount.TabIndex = 2;
            this.optAccount.TabStop = true;
            this.optAccount.Text = "Account";
            this.optAccount.UseVisualStyleBackColor = true;
            this.optAccount.CheckedChanged += new System.EventHandler(this.chkAutenticazione_CheckedChanged);
            // 
            // optAccountSistemaLocale
            // 
            this.optAccountSistemaLocale.AutoSize = true;
            this.optAccountSistemaLocale.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.optAccountSistemaLocale.Location = new System.Drawing.Point(10, 19);
            this.optAccountSistemaLocale.Name = "optAccountSistemaLocale";
            this.optAccountSistemaLocale.Size = new System.Drawing.Size(145, 17);
            this.optAccountSistemaLocale.TabIndex = 1;
            this.optAccountSistemaLocale.TabStop = true;
            this.optAccountSistemaLocale.Text = "Account di sistema locale";
            this.optAccountSistemaLocale.UseVisualStyleBackColor = true;
            this.optAccountSistemaLocale.CheckedChanged += new System.EventHandler(this.chkAutenticazione_CheckedChanged);
            // 
            // btnDisinstalla
            // 
            this.btnDisinstalla.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnDisinstalla.Location = new System.Drawing.Point(47, 115);
            this.btnDisinstalla.Name = "btnDisinstalla";
            this.btnDisinstalla.Size = new System.Drawing.Size(112, 23);
            this.btnDisinstalla.TabIndex = 6;
            this.btnDisinstalla.Text = "Disinstalla servizio";
            this.btnDisinstalla.UseVisualStyleBackColor = true;
            this.btnDisinstalla.Click += new System.EventHandler(this.btnDisinstalla_Click);
            // 
            // btnInstalla
            // 
            this.btnInstalla.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnInstalla.Location = new System.Drawing.Point(165, 115);
            this.btnInstalla.Name = "btnInstalla";
            this.btnInstalla.Size = new System.Drawing.Size(123, 23);
            this.btnInstalla.TabIndex = 7;
            this.btnInstalla.Text = "Installa servizio";
            this.btnInstalla.UseVisualStyleBackColor = true;
            this.btnInstalla.Click += new System.EventHandler(this.btnInstalla_Click);
            // 
            // chkDiritti
            // 
            this.chkDiritti.AutoSize = true;
            this.chkDiritti.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkDiritti.Location = new System.Drawing.Point(165, 99);
            this.chkDiritti.Name = "chkDiritti";
            this.chkDiritti.Size = new System.Drawing.Size(123, 17);
            this.chkDiritti.TabIndex = 8;
            this.chkDiritti.Text = "controlla diritti utente";
            this.chkDiritti.UseVisualStyleBackColor = true;
            // 
            // toolTip1
            // 
            this.toolTip1.AutoPopDelay = 10000;
            this.toolTip1.InitialDelay = 100;
            this.toolTip1.IsBalloon = true;
            this.toolTip1.ReshowDelay = 100;
            // 
            // ParameterController_Service
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox);
            this.Name = "ParameterController_Service";
            this.Size = new System.Drawing.Size(300, 150);
            this.Load += new System.EventHandler(this.ParameterController_Service_Load);
            this.groupBox.ResumeLayout(false);
            this.groupBox.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox groupBox;
        private System.Windows.Forms.Button btnDisinstalla;
        private System.Windows.Forms.Button btnInstalla;
        private System.Windows.Forms.RadioButton optAccount;
        private System.Windows.Forms.RadioButton optAccountSistemaLocale;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.TextBox txtUtente;
        private System.Windows.Forms.CheckBox chkDiritti;
        private System.Windows.Forms.ToolTip toolTip1;
    }
}
