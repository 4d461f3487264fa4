/*
 * Shows the licence text and lets the user accept or decline it on a borderless window that can be
 * dragged by its top strip. The choice is reported by setting Program.cWork.CurrentState and
 * closing the form: Exit for cancel, close or a close not started by the user, and ProgressInstall
 * for "Дальше". Two image buttons act as a radio pair, each clickable through its label, and the
 * accept choice is the only thing that enables the next button.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RallaVex
{
    public class FormConfirmLicense : Form
    {
        #region Form Variables
        /// <summary>
        /// Negated client coordinates of the press point; adding it to the screen cursor position
        /// gives the form's new top-left corner, so the grabbed point stays under the cursor.
        /// </summary>
        private System.Drawing.Point dragPoint;
        /// <summary>
        /// Only presses inside this strip start a drag; set in Load to (12,12,390,50), so a press
        /// at (100,20) qualifies and one at (100,70) does not.
        /// </summary>
        private Rectangle dragRect = new Rectangle();
        /// <summary>
        /// True from a qualifying left press until the next mouse up; MouseMove moves the form only
        /// while it is set.
        /// </summary>
        private bool dragYes = false;
        #endregion

        //
        // Дерево компонентов
        //
        System.ComponentModel.IContainer components = null;

        public FormConfirmLicense()
        {
            InitializeComponent();
        }
        #region Form Events
        private void FormMain_Load(object sender, EventArgs e)
        {
            dragRect = new Rectangle(12, 12, 390, 50);
            Text = "Установка " + Const.ProductName;
            label_caption.Text = Program.AppTitle;

            ClassWin32.BringToFront(Handle);
            text_license.Text = Resources.filelicense;
            text_license.SelectionStart = 0;
            text_license.SelectionLength = 0;
            timer_initialize.Start();
        }
        private void FormMain_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                if (this.dragRect.Contains(e.Location))
                {
                    // A press at client (100,20) stores (-100,-20).
                    this.dragPoint = new System.Drawing.Point(-e.X, -e.Y);

                    dragYes = true;
                }
            }
        }

        private void FormMain_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                if (dragYes)
                {
                    System.Drawing.Point point = Control.MousePosition;
                    // With the cursor at screen (600,320) and dragPoint (-100,-20), the form moves
                    // to (500,300).
                    point.Offset(this.dragPoint.X, this.dragPoint.Y);
                    this.Location = point;
                }
            }
        }

        private void FormMain_MouseUp(object sender, MouseEventArgs e)
        {
            if (dragYes)
            {
                this.dragYes = false;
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
        #endregion

        private void FormMainScreen_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closes such as a system shutdown still set Exit; on a user close the state chosen by
            // the clicked button is kept.
            if (e.CloseReason != CloseReason.UserClosing)
            {
                Program.cWork.CurrentState = ClassWork.StateEnum.Exit;
            }
        }

        private void button2_Click(object sender, EventArgs e)
        {
            // Reachable only after acceptance, since button2 starts disabled and only the accept
            // handler enables it.
            Program.cWork.CurrentState = ClassWork.StateEnum.ProgressInstall;
            Close();
        }

        private void but_yeslicense_Click(object sender, EventArgs e)
        {
            but_yeslicense.Checked = true;
            but_nolicense.Checked = false;
            // Runs for both the radio image and its label, so the pair always has exactly one
            // checked and the next button follows the accept state.
            button2.Enabled = but_yeslicense.Checked;
        }

        private void but_nolicense_Click(object sender, EventArgs e)
        {
            but_nolicense.Checked = true;
            but_yeslicense.Checked = false;
            button2.Enabled = but_yeslicense.Checked;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        //
        // Метод InitializeComponent формы
        //
        void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormConfirmLicense));
            this.button1 = new AdvancedControl.CSimpleButton();
            this.but_close = new AdvancedControl.CSimpleButton();
            this.button2 = new AdvancedControl.CSimpleButton();
            this.timer_initialize = new System.Windows.Forms.Timer(this.components);
            this.label_caption1 = new System.Windows.Forms.Label();
            this.label_caption2 = new System.Windows.Forms.Label();
            this.label_nolicense = new System.Windows.Forms.Label();
            this.label_yeslicense = new System.Windows.Forms.Label();
            this.but_nolicense = new AdvancedControl.CSimpleButton();
            this.but_yeslicense = new AdvancedControl.CSimpleButton();
            this.text_license = new System.Windows.Forms.TextBox();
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
            this.button1.Font = new System.Drawing.Font("Verdana", 16F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.button1.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.button1.ImageChecked = null;
            this.button1.ImageDown = null;
            this.button1.ImageEnable = null;
            this.button1.ImageOver = null;
            this.button1.ImageUp = global::RallaVex.Resources.button1;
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
            // button2
            // 
            this.button2.AutoImageDown = true;
            this.button2.AutoImageOver = false;
            this.button2.BackColor = System.Drawing.Color.Transparent;
            this.button2.Checked = false;
            this.button2.DialogResult = System.Windows.Forms.DialogResult.None;
            this.button2.Enabled = false;
            this.button2.Font = new System.Drawing.Font("Verdana", 16F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.button2.ForeColor = System.Drawing.Color.White;
            this.button2.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.button2.ImageChecked = null;
            this.button2.ImageDown = null;
            this.button2.ImageEnable = global::RallaVex.Resources.button2_disable;
            this.button2.ImageOver = null;
            this.button2.ImageUp = global::RallaVex.Resources.button2;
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
            this.label_caption1.Size = new System.Drawing.Size(294, 25);
            this.label_caption1.TabIndex = 4;
            this.label_caption1.Text = "Лицензионное соглашение";
            // 
            // label_caption2
            // 
            this.label_caption2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(244)))), ((int)(((byte)(244)))), ((int)(((byte)(244)))));
            this.label_caption2.Font = new System.Drawing.Font("Verdana", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.label_caption2.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
            this.label_caption2.Location = new System.Drawing.Point(30, 153);
            this.label_caption2.Name = "label_caption2";
            this.label_caption2.Size = new System.Drawing.Size(426, 60);
            this.label_caption2.TabIndex = 5;
            this.label_caption2.Text = "Пожалуйста, прочтите следующее Лицензионное Соглашение. Вы должны принять условия" +
    " данного соглашения перед тем, как продолжить.";
            // 
            // label_nolicense
            // 
            this.label_nolicense.AutoSize = true;
            this.label_nolicense.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(244)))), ((int)(((byte)(244)))), ((int)(((byte)(244)))));
            this.label_nolicense.Cursor = System.Windows.Forms.Cursors.Hand;
            this.label_nolicense.Font = new System.Drawing.Font("Verdana", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.label_nolicense.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
            this.label_nolicense.Location = new System.Drawing.Point(63, 425);
            this.label_nolicense.Name = "label_nolicense";
            this.label_nolicense.Size = new System.Drawing.Size(275, 17);
            this.label_nolicense.TabIndex = 20;
            this.label_nolicense.Text = "Я не принимаю условия соглашения";
            this.label_nolicense.Click += new System.EventHandler(this.but_nolicense_Click);
            // 
            // label_yeslicense
            // 
            this.label_yeslicense.AutoSize = true;
            this.label_yeslicense.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(244)))), ((int)(((byte)(244)))), ((int)(((byte)(244)))));
            this.label_yeslicense.Cursor = System.Windows.Forms.Cursors.Hand;
            this.label_yeslicense.Font = new System.Drawing.Font("Verdana", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.label_yeslicense.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
            this.label_yeslicense.Location = new System.Drawing.Point(63, 395);
            this.label_yeslicense.Name = "label_yeslicense";
            this.label_yeslicense.Size = new System.Drawing.Size(253, 17);
            this.label_yeslicense.TabIndex = 19;
            this.label_yeslicense.Text = "Я принимаю условия соглашения";
            this.label_yeslicense.Click += new System.EventHandler(this.but_yeslicense_Click);
            // 
            // but_nolicense
            // 
            this.but_nolicense.AutoImageDown = false;
            this.but_nolicense.AutoImageOver = false;
            this.but_nolicense.BackColor = System.Drawing.Color.Transparent;
            this.but_nolicense.Checked = true;
            this.but_nolicense.Cursor = System.Windows.Forms.Cursors.Default;
            this.but_nolicense.DialogResult = System.Windows.Forms.DialogResult.None;
            this.but_nolicense.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.but_nolicense.ImageChecked = global::RallaVex.Resources.radio_on;
            this.but_nolicense.ImageDown = null;
            this.but_nolicense.ImageEnable = null;
            this.but_nolicense.ImageOver = null;
            this.but_nolicense.ImageUp = global::RallaVex.Resources.radio_off;
            this.but_nolicense.Location = new System.Drawing.Point(33, 421);
            this.but_nolicense.Name = "but_nolicense";
            this.but_nolicense.RoundedRectangleColor = System.Drawing.Color.Transparent;
            this.but_nolicense.Size = new System.Drawing.Size(24, 24);
            this.but_nolicense.TabIndex = 18;
            this.but_nolicense.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.but_nolicense.Transparent = false;
            this.but_nolicense.Click += new System.EventHandler(this.but_nolicense_Click);
            // 
            // but_yeslicense
            // 
            this.but_yeslicense.AutoImageDown = false;
            this.but_yeslicense.AutoImageOver = false;
            this.but_yeslicense.BackColor = System.Drawing.Color.Transparent;
            this.but_yeslicense.Checked = false;
            this.but_yeslicense.Cursor = System.Windows.Forms.Cursors.Default;
            this.but_yeslicense.DialogResult = System.Windows.Forms.DialogResult.None;
            this.but_yeslicense.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.but_yeslicense.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.but_yeslicense.ImageChecked = global::RallaVex.Resources.radio_on;
            this.but_yeslicense.ImageDown = null;
            this.but_yeslicense.ImageEnable = null;
            this.but_yeslicense.ImageOver = null;
            this.but_yeslicense.ImageUp = global::RallaVex.Resources.radio_off;
            this.but_yeslicense.Location = new System.Drawing.Point(33, 391);
            this.but_yeslicense.Name = "but_yeslicense";
            this.but_yeslicense.RoundedRectangleColor = System.Drawing.Color.Transparent;
            this.but_yeslicense.Size = new System.Drawing.Size(24, 24);
            this.but_yeslicense.TabIndex = 17;
            this.but_yeslicense.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.but_yeslicense.Transparent = false;
            this.but_yeslicense.Click += new System.EventHandler(this.but_yeslicense_Click);
            // 
            // text_license
            // 
            this.text_license.BackColor = System.Drawing.Color.White;
            this.text_license.Font = new System.Drawing.Font("Verdana", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.text_license.Location = new System.Drawing.Point(33, 220);
            this.text_license.Multiline = true;
            this.text_license.Name = "text_license";
            this.text_license.ReadOnly = true;
            this.text_license.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.text_license.Size = new System.Drawing.Size(423, 150);
            this.text_license.TabIndex = 21;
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
            // FormConfirmLicense
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(244)))), ((int)(((byte)(244)))), ((int)(((byte)(244)))));
            this.BackgroundImage = global::RallaVex.Resources.background;
            this.ClientSize = new System.Drawing.Size(486, 586);
            this.ControlBox = false;
            this.Controls.Add(this.label_caption);
            this.Controls.Add(this.text_license);
            this.Controls.Add(this.label_nolicense);
            this.Controls.Add(this.label_yeslicense);
            this.Controls.Add(this.but_nolicense);
            this.Controls.Add(this.but_yeslicense);
            this.Controls.Add(this.label_caption2);
            this.Controls.Add(this.label_caption1);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.but_close);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormConfirmLicense";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormMainScreen_FormClosing);
            this.Load += new System.EventHandler(this.FormMain_Load);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.FormMain_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.FormMain_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.FormMain_MouseUp);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        //
        // объявление подключаемых контролов
        //
        AdvancedControl.CSimpleButton but_close;
        public AdvancedControl.CSimpleButton button1;
        public AdvancedControl.CSimpleButton button2;
        System.Windows.Forms.Timer timer_initialize;
        System.Windows.Forms.Label label_caption1;
        System.Windows.Forms.Label label_caption2;
        System.Windows.Forms.Label label_nolicense;
        System.Windows.Forms.Label label_yeslicense;
        AdvancedControl.CSimpleButton but_nolicense;
        AdvancedControl.CSimpleButton but_yeslicense;
        System.Windows.Forms.TextBox text_license;
        System.Windows.Forms.Label label_caption;
    }
}
