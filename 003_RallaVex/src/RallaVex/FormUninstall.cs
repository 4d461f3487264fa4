/*
 * Shows a borderless window for an already installed product and offers three choices: reinstall,
 * uninstall, or exit. Each choice ends by writing Program.cWork.CurrentState and closing the
 * window, so the caller reads the next step from that shared object after the window closes.
 * Uninstall runs through Program.cWork.StartUninstall, which receives UninstallCompleted as a
 * callback and may call it from another thread. Dragging by the top strip uses the same three
 * mouse handlers and shared fields as the install-success window.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RallaVex;
using AdvancedControl;

namespace RallaVex
{
    public class FormUninstall : Form
    {
        private Point dragPoint;

        private Rectangle dragRect = new Rectangle();
        private bool dragYes = false;

        public FormUninstall()
        {
            InitializeComponent();
        }

        private void FormMain_Load(object sender, EventArgs e)
        {
            dragRect = new Rectangle(12, 12, 390, 50);
            Text = @"Установка " + Const.ProductName;
            label_caption.Text = Program.AppTitle;

            ClassWin32.BringToFront(Handle);

            // Replaces the "ProductName" placeholder set in InitializeComponent with the real
            // product name.
            label3.Text = Const.ProductName;

            timer_initialize.Start();
        }

        private void FormMain_MouseDown(object sender, MouseEventArgs e)
        {
            if ((e.Button == MouseButtons.Left) && (dragRect.Contains(e.Location)))
            {
                dragPoint = new Point(-e.X, -e.Y);
                dragYes = true;
            }
        }

        private void FormMain_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                if (dragYes)
                {
                    var p = Control.MousePosition;
                    p.Offset(dragPoint.X, dragPoint.Y);
                    Location = p;
                }
            }
        }

        private void FormMain_MouseUp(object sender, MouseEventArgs e)
        {
            if (dragYes)
            {
                dragYes = false;
            }
        }

        private void but_close_Click(object sender, EventArgs e)
        {
            Program.cWork.CurrentState = ClassWork.StateEnum.Exit;
            Close();
        }

        private void timer_initialize_Tick(object sender, EventArgs e)
        {
            timer_initialize.Stop();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            Program.cWork.CurrentState = ClassWork.StateEnum.Exit;
            Close();
        }

        private void FormMainScreen_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Code paths call Close() and so count as UserClosing; this branch forces Exit only
            // for outside closes and does not overwrite MainScreen chosen by reinstall.
            if (e.CloseReason != CloseReason.UserClosing)
                Program.cWork.CurrentState = ClassWork.StateEnum.Exit;
        }

        private void but_reinstall_Click(object sender, EventArgs e)
        {
            // MainScreen sends the caller back to the install screen rather than ending the
            // program.
            Program.cWork.CurrentState = ClassWork.StateEnum.MainScreen;
            Close();
        }

        private void but_delete_Click(object sender, EventArgs e)
        {
            // The reinstall, exit and close buttons are disabled so the user cannot pick another
            // state while uninstall is running.
            but_reinstall.Enabled = false;
            button1.Enabled = false;
            but_close.Enabled = false;
            Program.cWork.StartUninstall(UninstallCompleted);
        }

        /// <summary>
        ///     Действия по завершению деинсталляции
        /// </summary>
        private void UninstallCompleted()
        {
            // The callback can arrive on a thread other than the UI thread; Invoke runs the close
            // on the form's thread, since controls may only be used there.
            if (InvokeRequired)
                Invoke(new Action(() => { UninstallCompletedAsync(); }));
            else
                UninstallCompletedAsync();
        }

        /// <summary>
        ///     Действия по завершению деинсталляции в контексте потока UI
        /// </summary>
        private void UninstallCompletedAsync()
        {
            // This sets the state before Close for the same reason as the buttons: Close counts as
            // UserClosing, so FormClosing leaves the state as set here.
            Program.cWork.CurrentState = ClassWork.StateEnum.Exit;
            Close();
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormUninstall));
            this.button1 = new AdvancedControl.CSimpleButton();
            this.but_close = new AdvancedControl.CSimpleButton();
            this.timer_initialize = new System.Windows.Forms.Timer(this.components);
            this.label_reinstall = new System.Windows.Forms.Label();
            this.but_reinstall = new AdvancedControl.CSimpleButton();
            this.label_caption2 = new System.Windows.Forms.Label();
            this.label_caption3 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label_delete = new System.Windows.Forms.Label();
            this.but_delete = new AdvancedControl.CSimpleButton();
            this.label_caption = new System.Windows.Forms.Label();
            this.SuspendLayout();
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
            this.button1.ImageEnable = Resources.button2_disable;
            this.button1.ImageOver = null;
            this.button1.ImageUp = Resources.button1;
            this.button1.Location = new System.Drawing.Point(177, 486);
            this.button1.Name = "button1";
            this.button1.RoundedRectangleColor = System.Drawing.Color.Transparent;
            this.button1.Size = new System.Drawing.Size(132, 46);
            this.button1.TabIndex = 2;
            this.button1.Text = "Выйти";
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
            // timer_initialize
            // 
            this.timer_initialize.Tick += new System.EventHandler(this.timer_initialize_Tick);
            // 
            // label_reinstall
            // 
            this.label_reinstall.BackColor = System.Drawing.Color.FromArgb(244, 244, 244);
            this.label_reinstall.Font = new System.Drawing.Font("Verdana", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.label_reinstall.ForeColor = System.Drawing.Color.FromArgb(75, 75, 75);
            this.label_reinstall.Location = new System.Drawing.Point(30, 360);
            this.label_reinstall.Name = "label_reinstall";
            this.label_reinstall.Size = new System.Drawing.Size(427, 33);
            this.label_reinstall.TabIndex = 17;
            this.label_reinstall.Text = "Переустановить программу";
            this.label_reinstall.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // but_reinstall
            // 
            this.but_reinstall.AutoImageDown = true;
            this.but_reinstall.AutoImageOver = false;
            this.but_reinstall.BackColor = System.Drawing.Color.Transparent;
            this.but_reinstall.Checked = false;
            this.but_reinstall.DialogResult = System.Windows.Forms.DialogResult.None;
            this.but_reinstall.Font = new System.Drawing.Font("Verdana", 16F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.but_reinstall.ForeColor = System.Drawing.Color.White;
            this.but_reinstall.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.but_reinstall.ImageChecked = null;
            this.but_reinstall.ImageDown = null;
            this.but_reinstall.ImageEnable = Resources.button4_disable;
            this.but_reinstall.ImageOver = null;
            this.but_reinstall.ImageUp = Resources.button4;
            this.but_reinstall.Location = new System.Drawing.Point(108, 311);
            this.but_reinstall.Name = "but_reinstall";
            this.but_reinstall.RoundedRectangleColor = System.Drawing.Color.Transparent;
            this.but_reinstall.Size = new System.Drawing.Size(272, 46);
            this.but_reinstall.TabIndex = 16;
            this.but_reinstall.Text = "Исправить";
            this.but_reinstall.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.but_reinstall.Transparent = false;
            this.but_reinstall.Click += new System.EventHandler(this.but_reinstall_Click);
            // 
            // label_caption2
            // 
            this.label_caption2.BackColor = System.Drawing.Color.FromArgb(244, 244, 244);
            this.label_caption2.Font = new System.Drawing.Font("Verdana", 16F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.label_caption2.ForeColor = System.Drawing.Color.FromArgb(26, 26, 26);
            this.label_caption2.Location = new System.Drawing.Point(31, 232);
            this.label_caption2.Name = "label_caption2";
            this.label_caption2.Size = new System.Drawing.Size(426, 35);
            this.label_caption2.TabIndex = 14;
            this.label_caption2.Text = "Программа уже установлена на ваш компьютер.\r\n";
            this.label_caption2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // label_caption3
            // 
            this.label_caption3.BackColor = System.Drawing.Color.FromArgb(244, 244, 244);
            this.label_caption3.Font = new System.Drawing.Font("Verdana", 15F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.label_caption3.ForeColor = System.Drawing.Color.FromArgb(26, 26, 26);
            this.label_caption3.Location = new System.Drawing.Point(31, 279);
            this.label_caption3.Name = "label_caption3";
            this.label_caption3.Size = new System.Drawing.Size(426, 23);
            this.label_caption3.TabIndex = 19;
            this.label_caption3.Text = "Вы можете:";
            this.label_caption3.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // label3
            // 
            this.label3.Font = new System.Drawing.Font("Verdana", 36F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label3.ForeColor = System.Drawing.Color.FromArgb(165, 1, 94);
            this.label3.Location = new System.Drawing.Point(22, 71);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(444, 160);
            this.label3.TabIndex = 20;
            this.label3.Text = "ProductName";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label_delete
            // 
            this.label_delete.BackColor = System.Drawing.Color.FromArgb(244, 244, 244);
            this.label_delete.Font = new System.Drawing.Font("Verdana", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.label_delete.ForeColor = System.Drawing.Color.FromArgb(75, 75, 75);
            this.label_delete.Location = new System.Drawing.Point(30, 445);
            this.label_delete.Name = "label_delete";
            this.label_delete.Size = new System.Drawing.Size(427, 33);
            this.label_delete.TabIndex = 22;
            this.label_delete.Text = "Удалить программу";
            this.label_delete.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // but_delete
            // 
            this.but_delete.AutoImageDown = true;
            this.but_delete.AutoImageOver = false;
            this.but_delete.BackColor = System.Drawing.Color.Transparent;
            this.but_delete.Checked = false;
            this.but_delete.DialogResult = System.Windows.Forms.DialogResult.None;
            this.but_delete.Font = new System.Drawing.Font("Verdana", 16F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.but_delete.ForeColor = System.Drawing.Color.White;
            this.but_delete.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.but_delete.ImageChecked = null;
            this.but_delete.ImageDown = null;
            this.but_delete.ImageEnable = Resources.button4_disable;
            this.but_delete.ImageOver = null;
            this.but_delete.ImageUp = Resources.button3;
            this.but_delete.Location = new System.Drawing.Point(108, 396);
            this.but_delete.Name = "but_delete";
            this.but_delete.RoundedRectangleColor = System.Drawing.Color.Transparent;
            this.but_delete.Size = new System.Drawing.Size(272, 46);
            this.but_delete.TabIndex = 21;
            this.but_delete.Text = "Удалить";
            this.but_delete.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.but_delete.Transparent = false;
            this.but_delete.Click += new System.EventHandler(this.but_delete_Click);
            // 
            // label_caption
            // 
            this.label_caption.AutoSize = true;
            this.label_caption.BackColor = System.Drawing.Color.FromArgb(244, 244, 244);
            this.label_caption.Cursor = System.Windows.Forms.Cursors.Hand;
            this.label_caption.Font = new System.Drawing.Font("Verdana", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.label_caption.ForeColor = System.Drawing.Color.FromArgb(51, 51, 51);
            this.label_caption.Location = new System.Drawing.Point(29, 31);
            this.label_caption.Name = "label_caption";
            this.label_caption.Size = new System.Drawing.Size(0, 17);
            this.label_caption.TabIndex = 23;
            // 
            // FormUninstall
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.FromArgb(244, 244, 244);
            this.BackgroundImage = Resources.background;
            this.ClientSize = new System.Drawing.Size(486, 586);
            this.ControlBox = false;
            this.Controls.Add(this.label_caption);
            this.Controls.Add(this.label_delete);
            this.Controls.Add(this.but_delete);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label_caption3);
            this.Controls.Add(this.label_reinstall);
            this.Controls.Add(this.but_reinstall);
            this.Controls.Add(this.label_caption2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.but_close);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormUninstall";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormMainScreen_FormClosing);
            this.Load += new System.EventHandler(this.FormMain_Load);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.FormMain_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.FormMain_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.FormMain_MouseUp);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private AdvancedControl.CSimpleButton but_close;
        public AdvancedControl.CSimpleButton button1;
        private System.Windows.Forms.Timer timer_initialize;
        private System.Windows.Forms.Label label_reinstall;
        public AdvancedControl.CSimpleButton but_reinstall;
        private System.Windows.Forms.Label label_caption2;
        private System.Windows.Forms.Label label_caption3;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label_delete;
        public AdvancedControl.CSimpleButton but_delete;
        private System.Windows.Forms.Label label_caption;
    }
}
