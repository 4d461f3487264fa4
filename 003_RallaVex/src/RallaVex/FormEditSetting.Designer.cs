namespace RallaVex
{
    partial class FormEditSetting
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormEditSetting));
            this.timer_initialize = new System.Windows.Forms.Timer(this.components);
            this.label_caption1 = new System.Windows.Forms.Label();
            this.label_caption = new System.Windows.Forms.Label();
            this.text_OrkestrServer = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.data_accounts = new System.Windows.Forms.DataGridView();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.link_subsetting = new System.Windows.Forms.LinkLabel();
            this.but_editproxy = new AdvancedControl.CSimpleButton();
            this.but_saveclose = new AdvancedControl.CSimpleButton();
            this.button2 = new AdvancedControl.CSimpleButton();
            this.button1 = new AdvancedControl.CSimpleButton();
            this.but_close = new AdvancedControl.CSimpleButton();
            this.Column1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.data_accounts)).BeginInit();
            this.SuspendLayout();
            // 
            // timer_initialize
            // 
            this.timer_initialize.Tick += new System.EventHandler(this.timer_initialize_Tick);
            // 
            // label_caption1
            // 
            this.label_caption1.AutoSize = true;
            this.label_caption1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(244)))), ((int)(((byte)(244)))), ((int)(((byte)(244)))));
            this.label_caption1.Font = new System.Drawing.Font("Verdana", 20F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.label_caption1.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
            this.label_caption1.Location = new System.Drawing.Point(25, 93);
            this.label_caption1.Name = "label_caption1";
            this.label_caption1.Size = new System.Drawing.Size(122, 25);
            this.label_caption1.TabIndex = 4;
            this.label_caption1.Text = "Настройки";
            // 
            // label_caption
            // 
            this.label_caption.AutoSize = true;
            this.label_caption.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(244)))), ((int)(((byte)(244)))), ((int)(((byte)(244)))));
            this.label_caption.Cursor = System.Windows.Forms.Cursors.Hand;
            this.label_caption.Font = new System.Drawing.Font("Verdana", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.label_caption.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
            this.label_caption.Location = new System.Drawing.Point(29, 31);
            this.label_caption.Name = "label_caption";
            this.label_caption.Size = new System.Drawing.Size(0, 17);
            this.label_caption.TabIndex = 22;
            // 
            // text_OrkestrServer
            // 
            this.text_OrkestrServer.Font = new System.Drawing.Font("Verdana", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.text_OrkestrServer.Location = new System.Drawing.Point(33, 150);
            this.text_OrkestrServer.Name = "text_OrkestrServer";
            this.text_OrkestrServer.Size = new System.Drawing.Size(423, 22);
            this.text_OrkestrServer.TabIndex = 27;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(244)))), ((int)(((byte)(244)))), ((int)(((byte)(244)))));
            this.label2.Font = new System.Drawing.Font("Verdana", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.label2.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
            this.label2.Location = new System.Drawing.Point(30, 129);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(270, 18);
            this.label2.TabIndex = 26;
            this.label2.Text = "Оркестратор. Домен сервера / IP:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(244)))), ((int)(((byte)(244)))), ((int)(((byte)(244)))));
            this.label1.Font = new System.Drawing.Font("Verdana", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.label1.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
            this.label1.Location = new System.Drawing.Point(30, 175);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(374, 18);
            this.label1.TabIndex = 28;
            this.label1.Text = "Сопоставление учетной записи и GUID робота:";
            // 
            // data_accounts
            // 
            this.data_accounts.AllowUserToAddRows = false;
            this.data_accounts.AllowUserToDeleteRows = false;
            this.data_accounts.AllowUserToResizeRows = false;
            this.data_accounts.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.data_accounts.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.data_accounts.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Column1,
            this.Column2});
            this.data_accounts.Location = new System.Drawing.Point(33, 196);
            this.data_accounts.MultiSelect = false;
            this.data_accounts.Name = "data_accounts";
            this.data_accounts.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
            this.data_accounts.RowHeadersVisible = false;
            this.data_accounts.Size = new System.Drawing.Size(423, 231);
            this.data_accounts.TabIndex = 29;
            // 
            // openFileDialog
            // 
            this.openFileDialog.Filter = "Поддерживаемые файлы (*.txt;*.csv)|*.txt;*.csv|Все файлы (*.*)|*.*";
            // 
            // link_subsetting
            // 
            this.link_subsetting.AutoSize = true;
            this.link_subsetting.Font = new System.Drawing.Font("Verdana", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.link_subsetting.Location = new System.Drawing.Point(233, 433);
            this.link_subsetting.Name = "link_subsetting";
            this.link_subsetting.Size = new System.Drawing.Size(223, 18);
            this.link_subsetting.TabIndex = 31;
            this.link_subsetting.TabStop = true;
            this.link_subsetting.Text = "Дополнительные настройки";
            this.link_subsetting.VisitedLinkColor = System.Drawing.Color.Blue;
            this.link_subsetting.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.link_subsetting_LinkClicked);
            // 
            // but_editproxy
            // 
            this.but_editproxy.AutoImageDown = true;
            this.but_editproxy.AutoImageOver = false;
            this.but_editproxy.BackColor = System.Drawing.Color.Transparent;
            this.but_editproxy.Checked = false;
            this.but_editproxy.DialogResult = System.Windows.Forms.DialogResult.None;
            this.but_editproxy.Font = new System.Drawing.Font("Verdana", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.but_editproxy.ForeColor = System.Drawing.Color.Black;
            this.but_editproxy.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.but_editproxy.ImageChecked = null;
            this.but_editproxy.ImageDown = null;
            this.but_editproxy.ImageEnable = null;
            this.but_editproxy.ImageOver = null;
            this.but_editproxy.ImageUp = global::RallaVex.Resources.button7;
            this.but_editproxy.Location = new System.Drawing.Point(296, 93);
            this.but_editproxy.Name = "but_editproxy";
            this.but_editproxy.RoundedRectangleColor = System.Drawing.Color.Transparent;
            this.but_editproxy.Size = new System.Drawing.Size(160, 27);
            this.but_editproxy.TabIndex = 3;
            this.but_editproxy.Text = "Настройки прокси";
            this.but_editproxy.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.but_editproxy.Transparent = false;
            this.but_editproxy.Click += new System.EventHandler(this.but_editproxy_Click);
            // 
            // but_saveclose
            // 
            this.but_saveclose.AutoImageDown = true;
            this.but_saveclose.AutoImageOver = false;
            this.but_saveclose.BackColor = System.Drawing.Color.Transparent;
            this.but_saveclose.Checked = false;
            this.but_saveclose.DialogResult = System.Windows.Forms.DialogResult.None;
            this.but_saveclose.Font = new System.Drawing.Font("Verdana", 16F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.but_saveclose.ForeColor = System.Drawing.Color.White;
            this.but_saveclose.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.but_saveclose.ImageChecked = null;
            this.but_saveclose.ImageDown = null;
            this.but_saveclose.ImageEnable = global::RallaVex.Resources.button2_disable;
            this.but_saveclose.ImageOver = null;
            this.but_saveclose.ImageUp = global::RallaVex.Resources.button6;
            this.but_saveclose.Location = new System.Drawing.Point(179, 486);
            this.but_saveclose.Name = "but_saveclose";
            this.but_saveclose.RoundedRectangleColor = System.Drawing.Color.Transparent;
            this.but_saveclose.Size = new System.Drawing.Size(132, 46);
            this.but_saveclose.TabIndex = 23;
            this.but_saveclose.Text = "Сохранить";
            this.but_saveclose.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.but_saveclose.Transparent = false;
            this.but_saveclose.Click += new System.EventHandler(this.but_saveclose_Click);
            // 
            // button2
            // 
            this.button2.AutoImageDown = true;
            this.button2.AutoImageOver = false;
            this.button2.BackColor = System.Drawing.Color.Transparent;
            this.button2.Checked = false;
            this.button2.DialogResult = System.Windows.Forms.DialogResult.None;
            this.button2.Font = new System.Drawing.Font("Verdana", 16F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.button2.ForeColor = System.Drawing.Color.White;
            this.button2.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.button2.ImageChecked = null;
            this.button2.ImageDown = null;
            this.button2.ImageEnable = global::RallaVex.Resources.button2_disable;
            this.button2.ImageOver = null;
            this.button2.ImageUp = global::RallaVex.Resources.button2;
            this.button2.Location = new System.Drawing.Point(324, 486);
            this.button2.Name = "button2";
            this.button2.RoundedRectangleColor = System.Drawing.Color.Transparent;
            this.button2.Size = new System.Drawing.Size(132, 46);
            this.button2.TabIndex = 3;
            this.button2.Text = "Дальше";
            this.button2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.button2.Transparent = false;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // button1
            // 
            this.button1.AutoImageDown = true;
            this.button1.AutoImageOver = false;
            this.button1.BackColor = System.Drawing.Color.Transparent;
            this.button1.Checked = false;
            this.button1.DialogResult = System.Windows.Forms.DialogResult.None;
            this.button1.Font = new System.Drawing.Font("Verdana", 16F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.button1.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.button1.ImageChecked = null;
            this.button1.ImageDown = null;
            this.button1.ImageEnable = null;
            this.button1.ImageOver = null;
            this.button1.ImageUp = global::RallaVex.Resources.button1;
            this.button1.Location = new System.Drawing.Point(33, 486);
            this.button1.Name = "button1";
            this.button1.RoundedRectangleColor = System.Drawing.Color.Transparent;
            this.button1.Size = new System.Drawing.Size(132, 46);
            this.button1.TabIndex = 2;
            this.button1.Text = "Отмена";
            this.button1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.button1.Transparent = false;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // but_close
            // 
            this.but_close.AutoImageDown = true;
            this.but_close.AutoImageOver = false;
            this.but_close.BackColor = System.Drawing.Color.Transparent;
            this.but_close.Checked = false;
            this.but_close.DialogResult = System.Windows.Forms.DialogResult.None;
            this.but_close.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.but_close.ImageChecked = null;
            this.but_close.ImageDown = null;
            this.but_close.ImageEnable = null;
            this.but_close.ImageOver = null;
            this.but_close.ImageUp = global::RallaVex.Resources.but_close;
            this.but_close.Location = new System.Drawing.Point(440, 31);
            this.but_close.Name = "but_close";
            this.but_close.RoundedRectangleColor = System.Drawing.Color.Transparent;
            this.but_close.Size = new System.Drawing.Size(16, 16);
            this.but_close.TabIndex = 1;
            this.but_close.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.but_close.Transparent = false;
            this.but_close.Click += new System.EventHandler(this.but_close_Click);
            // 
            // Column1
            // 
            this.Column1.FillWeight = 62F;
            this.Column1.HeaderText = "Учетная запись";
            this.Column1.Name = "Column1";
            this.Column1.ReadOnly = true;
            // 
            // Column2
            // 
            this.Column2.HeaderText = "GUID робота";
            this.Column2.Name = "Column2";
            // 
            // FormEditSetting
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(244)))), ((int)(((byte)(244)))), ((int)(((byte)(244)))));
            this.BackgroundImage = global::RallaVex.Resources.background;
            this.ClientSize = new System.Drawing.Size(486, 586);
            this.ControlBox = false;
            this.Controls.Add(this.link_subsetting);
            this.Controls.Add(this.data_accounts);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.text_OrkestrServer);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.but_editproxy);
            this.Controls.Add(this.but_saveclose);
            this.Controls.Add(this.label_caption);
            this.Controls.Add(this.label_caption1);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.but_close);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormEditSetting";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormMainScreen_FormClosing);
            this.Load += new System.EventHandler(this.FormMain_Load);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.FormMain_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.FormMain_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.FormMain_MouseUp);
            ((System.ComponentModel.ISupportInitialize)(this.data_accounts)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private AdvancedControl.CSimpleButton but_close;
        public AdvancedControl.CSimpleButton button1;
        public AdvancedControl.CSimpleButton button2;
        private System.Windows.Forms.Timer timer_initialize;
        private System.Windows.Forms.Label label_caption1;
        private System.Windows.Forms.Label label_caption;
        public AdvancedControl.CSimpleButton but_saveclose;
        private System.Windows.Forms.TextBox text_OrkestrServer;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.DataGridView data_accounts;
        private System.Windows.Forms.OpenFileDialog openFileDialog;
        private System.Windows.Forms.LinkLabel link_subsetting;
        public AdvancedControl.CSimpleButton but_editproxy;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column1;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column2;
    }
}
