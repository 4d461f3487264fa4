using AdvancedControl;
using System.Drawing;
using System.Windows.Forms;

#pragma warning disable 1591
namespace RallaVex
{
	public partial class FormMainScreen : Form
	{
		private System.ComponentModel.IContainer components = null;
		private CSimpleButton but_close;
		public CSimpleButton button1;
		public CSimpleButton button2;
		private System.Windows.Forms.Timer timer_initialize;
		private Label label3;
		private Label label_caption;
		private Label label_unattended;
		private Label label_attended;
		private CSimpleButton but_unattended;
		private CSimpleButton but_attended;
		private Label label_caption2;
		private Label label1;
		private Label label_allusers;
		private Label label_currentuser;
		private CSimpleButton but_allusers;
		private CSimpleButton but_currentuser;
		private Panel panel_install;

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
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMainScreen));
			this.timer_initialize = new System.Windows.Forms.Timer(this.components);
			this.label3 = new System.Windows.Forms.Label();
			this.label_caption = new System.Windows.Forms.Label();
			this.label_unattended = new System.Windows.Forms.Label();
			this.label_attended = new System.Windows.Forms.Label();
			this.label_caption2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.label_allusers = new System.Windows.Forms.Label();
			this.label_currentuser = new System.Windows.Forms.Label();
			this.panel_install = new System.Windows.Forms.Panel();
			this.but_attended = new AdvancedControl.CSimpleButton();
			this.but_unattended = new AdvancedControl.CSimpleButton();
			this.but_currentuser = new AdvancedControl.CSimpleButton();
			this.but_allusers = new AdvancedControl.CSimpleButton();
			this.button2 = new AdvancedControl.CSimpleButton();
			this.button1 = new AdvancedControl.CSimpleButton();
			this.but_close = new AdvancedControl.CSimpleButton();
			this.panel_install.SuspendLayout();
			this.SuspendLayout();
			// 
			// timer_initialize
			// 
			this.timer_initialize.Tick += new System.EventHandler(this.timer_initialize_Tick);
			// 
			// label3
			// 
			this.label3.Font = new System.Drawing.Font("Verdana", 36F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.label3.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(165)))), ((int)(((byte)(1)))), ((int)(((byte)(94)))));
			this.label3.Location = new System.Drawing.Point(22, 71);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(444, 160);
			this.label3.TabIndex = 18;
			this.label3.Text = "ProductName";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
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
			this.label_caption.TabIndex = 19;
			// 
			// label_unattended
			// 
			this.label_unattended.AutoSize = true;
			this.label_unattended.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(244)))), ((int)(((byte)(244)))), ((int)(((byte)(244)))));
			this.label_unattended.Cursor = System.Windows.Forms.Cursors.Hand;
			this.label_unattended.Font = new System.Drawing.Font("Verdana", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
			this.label_unattended.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
			this.label_unattended.Location = new System.Drawing.Point(163, 80);
			this.label_unattended.Name = "label_unattended";
			this.label_unattended.Size = new System.Drawing.Size(90, 17);
			this.label_unattended.TabIndex = 24;
			this.label_unattended.Text = "Unattended";
			this.label_unattended.Click += new System.EventHandler(this.but_unattended_Click);
			// 
			// label_attended
			// 
			this.label_attended.AutoSize = true;
			this.label_attended.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(244)))), ((int)(((byte)(244)))), ((int)(((byte)(244)))));
			this.label_attended.Cursor = System.Windows.Forms.Cursors.Hand;
			this.label_attended.Font = new System.Drawing.Font("Verdana", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
			this.label_attended.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
			this.label_attended.Location = new System.Drawing.Point(163, 50);
			this.label_attended.Name = "label_attended";
			this.label_attended.Size = new System.Drawing.Size(73, 17);
			this.label_attended.TabIndex = 23;
			this.label_attended.Text = "Attended";
			this.label_attended.Click += new System.EventHandler(this.but_attended_Click);
			// 
			// label_caption2
			// 
			this.label_caption2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(244)))), ((int)(((byte)(244)))), ((int)(((byte)(244)))));
			this.label_caption2.Font = new System.Drawing.Font("Verdana", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
			this.label_caption2.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
			this.label_caption2.Location = new System.Drawing.Point(130, 10);
			this.label_caption2.Name = "label_caption2";
			this.label_caption2.Size = new System.Drawing.Size(142, 33);
			this.label_caption2.TabIndex = 25;
			this.label_caption2.Text = "Режим робота:";
			// 
			// label1
			// 
			this.label1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(244)))), ((int)(((byte)(244)))), ((int)(((byte)(244)))));
			this.label1.Font = new System.Drawing.Font("Verdana", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
			this.label1.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
			this.label1.Location = new System.Drawing.Point(130, 117);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(142, 33);
			this.label1.TabIndex = 30;
			this.label1.Text = "Установить для:";
			// 
			// label_allusers
			// 
			this.label_allusers.AutoSize = true;
			this.label_allusers.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(244)))), ((int)(((byte)(244)))), ((int)(((byte)(244)))));
			this.label_allusers.Cursor = System.Windows.Forms.Cursors.Hand;
			this.label_allusers.Font = new System.Drawing.Font("Verdana", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
			this.label_allusers.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
			this.label_allusers.Location = new System.Drawing.Point(163, 187);
			this.label_allusers.Name = "label_allusers";
			this.label_allusers.Size = new System.Drawing.Size(156, 17);
			this.label_allusers.TabIndex = 29;
			this.label_allusers.Text = "Всех пользователей";
			this.label_allusers.Click += new System.EventHandler(this.but_allusers_Click);
			// 
			// label_currentuser
			// 
			this.label_currentuser.AutoSize = true;
			this.label_currentuser.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(244)))), ((int)(((byte)(244)))), ((int)(((byte)(244)))));
			this.label_currentuser.Cursor = System.Windows.Forms.Cursors.Hand;
			this.label_currentuser.Font = new System.Drawing.Font("Verdana", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
			this.label_currentuser.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
			this.label_currentuser.Location = new System.Drawing.Point(163, 157);
			this.label_currentuser.Name = "label_currentuser";
			this.label_currentuser.Size = new System.Drawing.Size(181, 17);
			this.label_currentuser.TabIndex = 28;
			this.label_currentuser.Text = "Текущего пользователя";
			this.label_currentuser.Click += new System.EventHandler(this.but_currentuser_Click);
			// 
			// panel_install
			// 
			this.panel_install.Controls.Add(this.label_caption2);
			this.panel_install.Controls.Add(this.but_attended);
			this.panel_install.Controls.Add(this.but_unattended);
			this.panel_install.Controls.Add(this.label_attended);
			this.panel_install.Controls.Add(this.label_unattended);
			this.panel_install.Controls.Add(this.label1);
			this.panel_install.Controls.Add(this.but_currentuser);
			this.panel_install.Controls.Add(this.label_allusers);
			this.panel_install.Controls.Add(this.but_allusers);
			this.panel_install.Controls.Add(this.label_currentuser);
			this.panel_install.Location = new System.Drawing.Point(32, 252);
			this.panel_install.Name = "panel_install";
			this.panel_install.Size = new System.Drawing.Size(424, 214);
			this.panel_install.TabIndex = 43;
			// 
			// but_attended
			// 
			this.but_attended.AutoImageDown = false;
			this.but_attended.AutoImageOver = false;
			this.but_attended.BackColor = System.Drawing.Color.Transparent;
			this.but_attended.Checked = true;
			this.but_attended.Cursor = System.Windows.Forms.Cursors.Default;
			this.but_attended.DialogResult = System.Windows.Forms.DialogResult.None;
			this.but_attended.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.but_attended.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.but_attended.ImageChecked = Resources.radio_on;
			this.but_attended.ImageDown = null;
			this.but_attended.ImageEnable = null;
			this.but_attended.ImageOver = null;
			this.but_attended.ImageUp = Resources.radio_off;
			this.but_attended.Location = new System.Drawing.Point(133, 46);
			this.but_attended.Name = "but_attended";
			this.but_attended.RoundedRectangleColor = System.Drawing.Color.Transparent;
			this.but_attended.Size = new System.Drawing.Size(24, 24);
			this.but_attended.TabIndex = 21;
			this.but_attended.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.but_attended.Transparent = false;
			this.but_attended.Click += new System.EventHandler(this.but_attended_Click);
			// 
			// but_unattended
			// 
			this.but_unattended.AutoImageDown = false;
			this.but_unattended.AutoImageOver = false;
			this.but_unattended.BackColor = System.Drawing.Color.Transparent;
			this.but_unattended.Checked = false;
			this.but_unattended.Cursor = System.Windows.Forms.Cursors.Default;
			this.but_unattended.DialogResult = System.Windows.Forms.DialogResult.None;
			this.but_unattended.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.but_unattended.ImageChecked = Resources.radio_on;
			this.but_unattended.ImageDown = null;
			this.but_unattended.ImageEnable = null;
			this.but_unattended.ImageOver = null;
			this.but_unattended.ImageUp = Resources.radio_off;
			this.but_unattended.Location = new System.Drawing.Point(133, 76);
			this.but_unattended.Name = "but_unattended";
			this.but_unattended.RoundedRectangleColor = System.Drawing.Color.Transparent;
			this.but_unattended.Size = new System.Drawing.Size(24, 24);
			this.but_unattended.TabIndex = 22;
			this.but_unattended.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.but_unattended.Transparent = false;
			this.but_unattended.Click += new System.EventHandler(this.but_unattended_Click);
			// 
			// but_currentuser
			// 
			this.but_currentuser.AutoImageDown = false;
			this.but_currentuser.AutoImageOver = false;
			this.but_currentuser.BackColor = System.Drawing.Color.Transparent;
			this.but_currentuser.Checked = true;
			this.but_currentuser.Cursor = System.Windows.Forms.Cursors.Default;
			this.but_currentuser.DialogResult = System.Windows.Forms.DialogResult.None;
			this.but_currentuser.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.but_currentuser.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.but_currentuser.ImageChecked = Resources.radio_on;
			this.but_currentuser.ImageDown = null;
			this.but_currentuser.ImageEnable = null;
			this.but_currentuser.ImageOver = null;
			this.but_currentuser.ImageUp = Resources.radio_off;
			this.but_currentuser.Location = new System.Drawing.Point(133, 153);
			this.but_currentuser.Name = "but_currentuser";
			this.but_currentuser.RoundedRectangleColor = System.Drawing.Color.Transparent;
			this.but_currentuser.Size = new System.Drawing.Size(24, 24);
			this.but_currentuser.TabIndex = 26;
			this.but_currentuser.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.but_currentuser.Transparent = false;
			this.but_currentuser.Click += new System.EventHandler(this.but_currentuser_Click);
			// 
			// but_allusers
			// 
			this.but_allusers.AutoImageDown = false;
			this.but_allusers.AutoImageOver = false;
			this.but_allusers.BackColor = System.Drawing.Color.Transparent;
			this.but_allusers.Checked = false;
			this.but_allusers.Cursor = System.Windows.Forms.Cursors.Default;
			this.but_allusers.DialogResult = System.Windows.Forms.DialogResult.None;
			this.but_allusers.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.but_allusers.ImageChecked = Resources.radio_on;
			this.but_allusers.ImageDown = null;
			this.but_allusers.ImageEnable = null;
			this.but_allusers.ImageOver = null;
			this.but_allusers.ImageUp = Resources.radio_off;
			this.but_allusers.Location = new System.Drawing.Point(133, 183);
			this.but_allusers.Name = "but_allusers";
			this.but_allusers.RoundedRectangleColor = System.Drawing.Color.Transparent;
			this.but_allusers.Size = new System.Drawing.Size(24, 24);
			this.but_allusers.TabIndex = 27;
			this.but_allusers.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.but_allusers.Transparent = false;
			this.but_allusers.Click += new System.EventHandler(this.but_allusers_Click);
			// 
			// button2
			// 
			this.button2.AutoImageDown = true;
			this.button2.AutoImageOver = false;
			this.button2.BackColor = System.Drawing.Color.Transparent;
			this.button2.Checked = false;
			this.button2.DialogResult = System.Windows.Forms.DialogResult.None;
			this.button2.Font = new System.Drawing.Font("Verdana", 16F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.button2.ForeColor = System.Drawing.Color.White;
			this.button2.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.button2.ImageChecked = null;
			this.button2.ImageDown = null;
			this.button2.ImageEnable = null;
			this.button2.ImageOver = null;
			this.button2.ImageUp = Resources.button2;
			this.button2.Location = new System.Drawing.Point(249, 486);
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
			this.button1.Font = new System.Drawing.Font("Verdana", 16F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.button1.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.button1.ImageChecked = null;
			this.button1.ImageDown = null;
			this.button1.ImageEnable = null;
			this.button1.ImageOver = null;
			this.button1.ImageUp = Resources.button1;
			this.button1.Location = new System.Drawing.Point(105, 486);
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
			this.but_close.ImageUp = Resources.but_close;
			this.but_close.Location = new System.Drawing.Point(440, 31);
			this.but_close.Name = "but_close";
			this.but_close.RoundedRectangleColor = System.Drawing.Color.Transparent;
			this.but_close.Size = new System.Drawing.Size(16, 16);
			this.but_close.TabIndex = 1;
			this.but_close.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.but_close.Transparent = false;
			this.but_close.Click += new System.EventHandler(this.but_close_Click);
			// 
			// FormMainScreen
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(244)))), ((int)(((byte)(244)))), ((int)(((byte)(244)))));
			this.BackgroundImage = Resources.background;
			this.ClientSize = new System.Drawing.Size(486, 586);
			this.ControlBox = false;
			this.Controls.Add(this.panel_install);
			this.Controls.Add(this.label_caption);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.but_close);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormMainScreen";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormMainScreen_FormClosing);
			this.Load += new System.EventHandler(this.FormMain_Load);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.FormMain_MouseDown);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.FormMain_MouseMove);
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.FormMain_MouseUp);
			this.panel_install.ResumeLayout(false);
			this.panel_install.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
}
#pragma warning restore 1591
