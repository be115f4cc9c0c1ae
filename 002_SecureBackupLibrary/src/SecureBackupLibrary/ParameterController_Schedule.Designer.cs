namespace SecureBackupLibrary
{
    partial class ParameterController_Schedule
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

        private void InitializeComponent()
        {
            this.lblTitle = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.optMinutes_Selected = new System.Windows.Forms.RadioButton();
            this.optMinutes_All = new System.Windows.Forms.RadioButton();
            this.lstMinutes = new System.Windows.Forms.ListBox();
            this.lstHours = new System.Windows.Forms.ListBox();
            this.lstDays = new System.Windows.Forms.ListBox();
            this.lstMonths = new System.Windows.Forms.ListBox();
            this.lstWeekdays = new System.Windows.Forms.ListBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.optHours_Selected = new System.Windows.Forms.RadioButton();
            this.optHours_All = new System.Windows.Forms.RadioButton();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.optDays_Selected = new System.Windows.Forms.RadioButton();
            this.optDays_All = new System.Windows.Forms.RadioButton();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.optMonths_Selected = new System.Windows.Forms.RadioButton();
            this.optMonths_All = new System.Windows.Forms.RadioButton();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.optWeekdays_Selected = new System.Windows.Forms.RadioButton();
            this.optWeekdays_All = new System.Windows.Forms.RadioButton();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.Location = new System.Drawing.Point(4, 4);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(35, 13);
            this.lblTitle.TabIndex = 2;
            this.lblTitle.Text = "label1";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.optMinutes_Selected);
            this.groupBox1.Controls.Add(this.optMinutes_All);
            this.groupBox1.Controls.Add(this.lstMinutes);
            this.groupBox1.Location = new System.Drawing.Point(7, 21);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(180, 176);
            this.groupBox1.TabIndex = 3;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Minuti";
            // 
            // optMinutes_Selected
            // 
            this.optMinutes_Selected.AutoSize = true;
            this.optMinutes_Selected.Location = new System.Drawing.Point(6, 39);
            this.optMinutes_Selected.Name = "optMinutes_Selected";
            this.optMinutes_Selected.Size = new System.Drawing.Size(85, 17);
            this.optMinutes_Selected.TabIndex = 2;
            this.optMinutes_Selected.Text = "Selezionati...";
            this.optMinutes_Selected.UseVisualStyleBackColor = true;
            this.optMinutes_Selected.CheckedChanged += new System.EventHandler(this.opt_CheckedChanged);
            // 
            // optMinutes_All
            // 
            this.optMinutes_All.AutoSize = true;
            this.optMinutes_All.Checked = true;
            this.optMinutes_All.Location = new System.Drawing.Point(6, 16);
            this.optMinutes_All.Name = "optMinutes_All";
            this.optMinutes_All.Size = new System.Drawing.Size(46, 17);
            this.optMinutes_All.TabIndex = 1;
            this.optMinutes_All.TabStop = true;
            this.optMinutes_All.Text = "Tutti";
            this.optMinutes_All.UseVisualStyleBackColor = true;
            this.optMinutes_All.CheckedChanged += new System.EventHandler(this.opt_CheckedChanged);
            // 
            // lstMinutes
            // 
            this.lstMinutes.ColumnWidth = 20;
            this.lstMinutes.Enabled = false;
            this.lstMinutes.FormattingEnabled = true;
            this.lstMinutes.Items.AddRange(new object[] {
            "0", "1", "2", "3", "4", "5", "6", "7", "8", "9",
            "10", "11", "12", "13", "14", "15", "16", "17", "18", "19",
            "20", "21", "22", "23", "24", "25", "26", "27", "28", "29",
            "30", "31", "32", "33", "34", "35", "36", "37", "38", "39",
            "40", "41", "42", "43", "44", "45", "46", "47", "48", "49",
            "50", "51", "52", "53", "54", "55", "56", "57", "58", "59"});
            this.lstMinutes.Location = new System.Drawing.Point(6, 62);
            this.lstMinutes.MultiColumn = true;
            this.lstMinutes.Name = "lstMinutes";
            this.lstMinutes.SelectionMode = System.Windows.Forms.SelectionMode.MultiSimple;
            this.lstMinutes.Size = new System.Drawing.Size(166, 108);
            this.lstMinutes.TabIndex = 0;
            this.lstMinutes.SelectedIndexChanged += new System.EventHandler(this.ctr_Changed);
            // 
            // lstHours
            // 
            this.lstHours.ColumnWidth = 20;
            this.lstHours.Enabled = false;
            this.lstHours.FormattingEnabled = true;
            this.lstHours.Items.AddRange(new object[] {
            "0", "1", "2", "3", "4", "5", "6", "7", "8", "9",
            "10", "11", "12", "13", "14", "15", "16", "17", "18", "19",
            "20", "21", "22", "23"});
            this.lstHours.Location = new System.Drawing.Point(6, 62);
            this.lstHours.MultiColumn = true;
            this.lstHours.Name = "lstHours";
            this.lstHours.SelectionMode = System.Windows.Forms.SelectionMode.MultiSimple;
            this.lstHours.Size = new System.Drawing.Size(83, 108);
            this.lstHours.TabIndex = 4;
            this.lstHours.SelectedIndexChanged += new System.EventHandler(this.ctr_Changed);
            // 
            // lstDays
            // 
            this.lstDays.ColumnWidth = 20;
            this.lstDays.Enabled = false;
            this.lstDays.FormattingEnabled = true;
            this.lstDays.Items.AddRange(new object[] {
            "1", "2", "3", "4", "5", "6", "7", "8", "9", "10",
            "11", "12", "13", "14", "15", "16", "17", "18", "19", "20",
            "21", "22", "23", "24", "25", "26", "27", "28", "29", "30",
            "31"});
            this.lstDays.Location = new System.Drawing.Point(6, 62);
            this.lstDays.MultiColumn = true;
            this.lstDays.Name = "lstDays";
            this.lstDays.SelectionMode = System.Windows.Forms.SelectionMode.MultiSimple;
            this.lstDays.Size = new System.Drawing.Size(91, 108);
            this.lstDays.TabIndex = 5;
            this.lstDays.SelectedIndexChanged += new System.EventHandler(this.ctr_Changed);
            // 
            // lstMonths
            // 
            this.lstMonths.ColumnWidth = 30;
            this.lstMonths.Enabled = false;
            this.lstMonths.FormattingEnabled = true;
            this.lstMonths.Items.AddRange(new object[] {
            "Gen", "Feb", "Mar", "Apr", "Mag", "Giu",
            "Lug", "Ago", "Set", "Ott", "Nov", "Dic"});
            this.lstMonths.Location = new System.Drawing.Point(6, 62);
            this.lstMonths.MultiColumn = true;
            this.lstMonths.Name = "lstMonths";
            this.lstMonths.SelectionMode = System.Windows.Forms.SelectionMode.MultiSimple;
            this.lstMonths.Size = new System.Drawing.Size(91, 82);
            this.lstMonths.TabIndex = 6;
            this.lstMonths.SelectedIndexChanged += new System.EventHandler(this.ctr_Changed);
            // 
            // lstWeekdays
            // 
            this.lstWeekdays.Enabled = false;
            this.lstWeekdays.FormattingEnabled = true;
            this.lstWeekdays.Items.AddRange(new object[] {
            "Lunedì", "Martedì", "Mercoledì", "Giovedì",
            "Venerdì", "Sabato", "Domenica"});
            this.lstWeekdays.Location = new System.Drawing.Point(6, 62);
            this.lstWeekdays.MultiColumn = true;
            this.lstWeekdays.Name = "lstWeekdays";
            this.lstWeekdays.SelectionMode = System.Windows.Forms.SelectionMode.MultiSimple;
            this.lstWeekdays.Size = new System.Drawing.Size(92, 95);
            this.lstWeekdays.TabIndex = 7;
            this.lstWeekdays.SelectedIndexChanged += new System.EventHandler(this.ctr_Changed);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.optHours_Selected);
            this.groupBox2.Controls.Add(this.optHours_All);
            this.groupBox2.Controls.Add(this.lstHours);
            this.groupBox2.Location = new System.Drawing.Point(184, 21);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(104, 176);
            this.groupBox2.TabIndex = 8;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Ore";
            // 
            // optHours_Selected
            // 
            this.optHours_Selected.AutoSize = true;
            this.optHours_Selected.Location = new System.Drawing.Point(6, 42);
            this.optHours_Selected.Name = "optHours_Selected";
            this.optHours_Selected.Size = new System.Drawing.Size(83, 17);
            this.optHours_Selected.TabIndex = 6;
            this.optHours_Selected.Text = "Selezione ...";
            this.optHours_Selected.UseVisualStyleBackColor = true;
            this.optHours_Selected.CheckedChanged += new System.EventHandler(this.opt_CheckedChanged);
            // 
            // optHours_All
            // 
            this.optHours_All.AutoSize = true;
            this.optHours_All.Checked = true;
            this.optHours_All.Location = new System.Drawing.Point(6, 19);
            this.optHours_All.Name = "optHours_All";
            this.optHours_All.Size = new System.Drawing.Size(50, 17);
            this.optHours_All.TabIndex = 5;
            this.optHours_All.TabStop = true;
            this.optHours_All.Text = "Tutte";
            this.optHours_All.UseVisualStyleBackColor = true;
            this.optHours_All.CheckedChanged += new System.EventHandler(this.opt_CheckedChanged);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.optDays_Selected);
            this.groupBox3.Controls.Add(this.optDays_All);
            this.groupBox3.Controls.Add(this.lstDays);
            this.groupBox3.Location = new System.Drawing.Point(278, 21);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(104, 176);
            this.groupBox3.TabIndex = 9;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Giorni";
            // 
            // optDays_Selected
            // 
            this.optDays_Selected.AutoSize = true;
            this.optDays_Selected.Location = new System.Drawing.Point(6, 42);
            this.optDays_Selected.Name = "optDays_Selected";
            this.optDays_Selected.Size = new System.Drawing.Size(83, 17);
            this.optDays_Selected.TabIndex = 8;
            this.optDays_Selected.Text = "Selezione ...";
            this.optDays_Selected.UseVisualStyleBackColor = true;
            this.optDays_Selected.CheckedChanged += new System.EventHandler(this.opt_CheckedChanged);
            // 
            // optDays_All
            // 
            this.optDays_All.AutoSize = true;
            this.optDays_All.Checked = true;
            this.optDays_All.Location = new System.Drawing.Point(6, 19);
            this.optDays_All.Name = "optDays_All";
            this.optDays_All.Size = new System.Drawing.Size(46, 17);
            this.optDays_All.TabIndex = 7;
            this.optDays_All.TabStop = true;
            this.optDays_All.Text = "Tutti";
            this.optDays_All.UseVisualStyleBackColor = true;
            this.optDays_All.CheckedChanged += new System.EventHandler(this.opt_CheckedChanged);
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.optMonths_Selected);
            this.groupBox4.Controls.Add(this.optMonths_All);
            this.groupBox4.Controls.Add(this.lstMonths);
            this.groupBox4.Location = new System.Drawing.Point(380, 21);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(104, 176);
            this.groupBox4.TabIndex = 10;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Mesi";
            // 
            // optMonths_Selected
            // 
            this.optMonths_Selected.AutoSize = true;
            this.optMonths_Selected.Location = new System.Drawing.Point(6, 42);
            this.optMonths_Selected.Name = "optMonths_Selected";
            this.optMonths_Selected.Size = new System.Drawing.Size(83, 17);
            this.optMonths_Selected.TabIndex = 8;
            this.optMonths_Selected.Text = "Selezione ...";
            this.optMonths_Selected.UseVisualStyleBackColor = true;
            this.optMonths_Selected.CheckedChanged += new System.EventHandler(this.opt_CheckedChanged);
            // 
            // optMonths_All
            // 
            this.optMonths_All.AutoSize = true;
            this.optMonths_All.Checked = true;
            this.optMonths_All.Location = new System.Drawing.Point(6, 19);
            this.optMonths_All.Name = "optMonths_All";
            this.optMonths_All.Size = new System.Drawing.Size(46, 17);
            this.optMonths_All.TabIndex = 7;
            this.optMonths_All.TabStop = true;
            this.optMonths_All.Text = "Tutti";
            this.optMonths_All.UseVisualStyleBackColor = true;
            this.optMonths_All.CheckedChanged += new System.EventHandler(this.opt_CheckedChanged);
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.optWeekdays_Selected);
            this.groupBox5.Controls.Add(this.optWeekdays_All);
            this.groupBox5.Controls.Add(this.lstWeekdays);
            this.groupBox5.Location = new System.Drawing.Point(482, 21);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size(104, 176);
            this.groupBox5.TabIndex = 11;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "Giorni";
            // 
            // optWeekdays_Selected
            // 
            this.optWeekdays_Selected.AutoSize = true;
            this.optWeekdays_Selected.Location = new System.Drawing.Point(6, 42);
            this.optWeekdays_Selected.Name = "optWeekdays_Selected";
            this.optWeekdays_Selected.Size = new System.Drawing.Size(83, 17);
            this.optWeekdays_Selected.TabIndex = 9;
            this.optWeekdays_Selected.Text = "Selezione ...";
            this.optWeekdays_Selected.UseVisualStyleBackColor = true;
            this.optWeekdays_Selected.CheckedChanged += new System.EventHandler(this.opt_CheckedChanged);
            // 
            // optWeekdays_All
            // 
            this.optWeekdays_All.AutoSize = true;
            this.optWeekdays_All.Checked = true;
            this.optWeekdays_All.Location = new System.Drawing.Point(6, 19);
            this.optWeekdays_All.Name = "optWeekdays_All";
            this.optWeekdays_All.Size = new System.Drawing.Size(46, 17);
            this.optWeekdays_All.TabIndex = 8;
            this.optWeekdays_All.TabStop = true;
            this.optWeekdays_All.Text = "Tutti";
            this.optWeekdays_All.UseVisualStyleBackColor = true;
            this.optWeekdays_All.CheckedChanged += new System.EventHandler(this.opt_CheckedChanged);
            // 
            // ParameterController_Schedule
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox5);
            this.Controls.Add(this.groupBox4);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.lblTitle);
            this.Name = "ParameterController_Schedule";
            this.Size = new System.Drawing.Size(600, 200);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ListBox lstMinutes;
        private System.Windows.Forms.ListBox lstHours;
        private System.Windows.Forms.ListBox lstDays;
        private System.Windows.Forms.ListBox lstMonths;
        private System.Windows.Forms.ListBox lstWeekdays;
        private System.Windows.Forms.RadioButton optMinutes_Selected;
        private System.Windows.Forms.RadioButton optMinutes_All;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.RadioButton optHours_Selected;
        private System.Windows.Forms.RadioButton optHours_All;
        private System.Windows.Forms.RadioButton optDays_Selected;
        private System.Windows.Forms.RadioButton optDays_All;
        private System.Windows.Forms.RadioButton optMonths_Selected;
        private System.Windows.Forms.RadioButton optMonths_All;
        private System.Windows.Forms.RadioButton optWeekdays_Selected;
        private System.Windows.Forms.RadioButton optWeekdays_All;
    }
}
