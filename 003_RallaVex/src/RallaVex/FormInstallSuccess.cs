/*
 * Shows a borderless, fixed-size window that tells the user the installation has finished, and
 * hands the next step back to the installer's shared state object. Both close buttons and any
 * close not started by the user set Program.cWork.CurrentState to Exit, so the caller sees Exit
 * whichever way the window ends. The three mouse handlers share dragPoint, dragRect and dragYes to
 * let the user move the window by its top strip, since the form has no system title bar.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RallaVex;
using AdvancedControl;

namespace RallaVex
{
    public class FormInstallSuccess : Form
    {
        /// <summary>
        /// Negated client coordinates of the mouse press, added to the screen cursor position to
        /// get the new window origin.
        /// </summary>
        private Point dragPoint;

        private Rectangle dragRect = new Rectangle();
        private bool dragYes = false;

        public FormInstallSuccess()
        {
            InitializeComponent();
        }

        private void FormMain_Load(object sender, EventArgs e)
        {
            // Only presses within x 12..401 and y 12..61 start a drag; presses elsewhere on the
            // form do nothing.
            dragRect = new Rectangle(12, 12, 390, 50);
            Text = @"Установка " + Const.ProductName;
            label_caption.Text = Program.AppTitle;

            ClassWin32.BringToFront(Handle);

            timer_initialize.Start();
        }

        private void FormMain_MouseDown(object sender, MouseEventArgs e)
        {
            if ((e.Button == MouseButtons.Left) && (dragRect.Contains(e.Location)))
            {
                // Because the form has no border, client coordinates match the offset from the
                // window's top-left corner, so storing them negated lets MouseMove subtract them
                // with one Offset call.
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
                    // Example: press at client (100, 20), cursor now at screen (600, 300), so
                    // Location becomes (500, 280) and the grabbed point stays under the cursor.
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
            // State is set before Close so it is already Exit when FormClosing runs.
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
            // Close() called from code counts as UserClosing, so this only handles closes from
            // outside, such as a system shutdown, and leaves a state set by a button unchanged.
            if (e.CloseReason != CloseReason.UserClosing)
                Program.cWork.CurrentState = ClassWork.StateEnum.Exit;
        }

        private void but_start_Click(object sender, EventArgs e)
        {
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormInstallSuccess));
            this.but_close = new AdvancedControl.CSimpleButton();
            this.timer_initialize = new System.Windows.Forms.Timer(this.components);
            this.button1 = new AdvancedControl.CSimpleButton();
            this.label_caption1 = new System.Windows.Forms.Label();
            this.label_caption2 = new System.Windows.Forms.Label();
            this.label_caption = new System.Windows.Forms.Label();
            this.SuspendLayout();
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
            this.button1.Location = new System.Drawing.Point(177, 486);
            this.button1.Name = "button1";
            this.button1.RoundedRectangleColor = System.Drawing.Color.Transparent;
            this.button1.Size = new System.Drawing.Size(132, 46);
            this.button1.TabIndex = 2;
            this.button1.Text = "Завершить";
            this.button1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.button1.Transparent = false;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // label_caption1
            // 
            this.label_caption1.BackColor = System.Drawing.Color.FromArgb(244, 244, 244);
            this.label_caption1.Font = new System.Drawing.Font("Verdana", 20F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.label_caption1.ForeColor = System.Drawing.Color.Black;
            this.label_caption1.Location = new System.Drawing.Point(25, 73);
            this.label_caption1.Name = "label_caption1";
            this.label_caption1.Size = new System.Drawing.Size(431, 87);
            this.label_caption1.TabIndex = 7;
            this.label_caption1.Text = "Программа успешно установлена на ваш компьютер!";
            // 
            // label_caption2
            // 
            this.label_caption2.BackColor = System.Drawing.Color.FromArgb(244, 244, 244);
            this.label_caption2.Font = new System.Drawing.Font("Verdana", 16F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.label_caption2.ForeColor = System.Drawing.Color.FromArgb(26, 26, 26);
            this.label_caption2.Location = new System.Drawing.Point(30, 174);
            this.label_caption2.Name = "label_caption2";
            this.label_caption2.Size = new System.Drawing.Size(426, 49);
            this.label_caption2.TabIndex = 8;
            this.label_caption2.Text = "Нажмите \"Завершить\", чтобы выйти из программы установки.";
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
            this.label_caption.TabIndex = 20;
            // 
            // FormInstallSuccess
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.FromArgb(244, 244, 244);
            this.BackgroundImage = Resources.background;
            this.ClientSize = new System.Drawing.Size(486, 586);
            this.ControlBox = false;
            this.Controls.Add(this.label_caption);
            this.Controls.Add(this.label_caption2);
            this.Controls.Add(this.label_caption1);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.but_close);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormInstallSuccess";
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
        private System.Windows.Forms.Timer timer_initialize;
        public AdvancedControl.CSimpleButton button1;
        private System.Windows.Forms.Label label_caption1;
        private System.Windows.Forms.Label label_caption2;
        private System.Windows.Forms.Label label_caption;
    }
}
