using System;
using System.Drawing;
using System.Windows.Forms;

namespace RallaVex
{
    /// <summary>
    /// First screen when a previous install was recorded. It checks for the uninstall entry and
    /// moves on: to FormUninstall (repair or remove) when the entry is there, else to the main
    /// screen for a fresh install.
    /// </summary>
    public class FormStartup : Form
    {
        public FormStartup()
        {
            InitializeComponent();
        }

        private void FormStartup_Load(object sender, EventArgs e)
        {
            Text = "Установка " + Const.ProductName;
            label_caption.Text = Program.AppTitle;
            ClassWin32.BringToFront(Handle);
            timer_initialize.Start();
        }

        private void timer_initialize_Tick(object sender, EventArgs e)
        {
            timer_initialize.Stop();
            Program.cWork.CurrentState = ClassHelper.NeedUninstall() ? ClassWork.StateEnum.Uninstall : ClassWork.StateEnum.MainScreen;
            Close();
        }

        private void FormStartup_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason != CloseReason.UserClosing)
                Program.cWork.CurrentState = ClassWork.StateEnum.Exit;
        }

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
            this.components = new System.ComponentModel.Container();
            this.timer_initialize = new System.Windows.Forms.Timer(this.components);
            this.label_caption = new System.Windows.Forms.Label();
            this.label_status = new System.Windows.Forms.Label();
            this.SuspendLayout();
            this.timer_initialize.Interval = 1000;
            this.timer_initialize.Tick += new System.EventHandler(this.timer_initialize_Tick);
            this.label_caption.AutoSize = true;
            this.label_caption.BackColor = System.Drawing.Color.FromArgb(244, 244, 244);
            this.label_caption.Font = new System.Drawing.Font("Verdana", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.label_caption.ForeColor = System.Drawing.Color.FromArgb(51, 51, 51);
            this.label_caption.Location = new System.Drawing.Point(29, 31);
            this.label_caption.Name = "label_caption";
            this.label_status.BackColor = System.Drawing.Color.FromArgb(244, 244, 244);
            this.label_status.Font = new System.Drawing.Font("Verdana", 16F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.label_status.ForeColor = System.Drawing.Color.FromArgb(26, 26, 26);
            this.label_status.Location = new System.Drawing.Point(30, 232);
            this.label_status.Name = "label_status";
            this.label_status.Size = new System.Drawing.Size(427, 60);
            this.label_status.Text = "Проверка установленной версии...";
            this.label_status.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.BackColor = System.Drawing.Color.FromArgb(244, 244, 244);
            this.BackgroundImage = Resources.background;
            this.ClientSize = new System.Drawing.Size(486, 586);
            this.ControlBox = false;
            this.Controls.Add(this.label_caption);
            this.Controls.Add(this.label_status);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "FormStartup";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormStartup_FormClosing);
            this.Load += new System.EventHandler(this.FormStartup_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Timer timer_initialize;
        private System.Windows.Forms.Label label_caption;
        private System.Windows.Forms.Label label_status;
    }
}
