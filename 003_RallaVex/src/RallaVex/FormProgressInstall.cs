/*
 * Runs the installation and shows its progress, then reports the outcome through
 * Program.cWork.CurrentState and closes. Load subscribes to cWork.InstallProgress and starts a
 * timer whose first tick starts the install with InstallCompleted as its callback, and FormClosing
 * removes the subscription again. Progress and completion callbacks may come from another thread,
 * so each one marshals to the UI thread before touching controls. Cancelling asks for
 * confirmation, then asks cWork to break the install, and the form closes only when that break
 * calls back.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RallaVex
{
    public class FormProgressInstall : Form
    {
        #region Form Variables
        private System.Drawing.Point dragPoint;
        private Rectangle dragRect = new Rectangle();
        private bool dragYes = false;
        #endregion

        //
        // Дерево компонентов
        //
        System.ComponentModel.IContainer components = null;

        public FormProgressInstall()
        {
            InitializeComponent();
        }
        #region Form Events
        private void FormMain_Load(object sender, EventArgs e)
        {
            // Paired with the unsubscribe in FormClosing, so a closed form no longer receives
            // progress updates.
            Program.cWork.InstallProgress += CWork_InstallProgress;

            dragRect = new Rectangle(12, 12, 390, 50);
            Text = "Установка " + Const.ProductName;
            label_caption.Text = Program.AppTitle;

            label_progress.Text = "";
            mainprogress.Value = 0;
            ClassWin32.BringToFront(Handle);
            // The install starts from the timer rather than here, so Load returns and the form can
            // be shown first.
            timer_initialize.Start();
        }
        private void FormMain_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                if (this.dragRect.Contains(e.Location))
                {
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
            // The install runs while this screen is open, so closing cancels it as the cancel
            // button does; BreakInstallCompleted then sets Exit and closes the form.
            button1_Click(sender, e);
        }
        private void timer_initialize_Tick(object sender, EventArgs e)
        {
            // Stopping first makes the tick fire once, so StartInstall is called a single time.
            timer_initialize.Stop();
            Program.cWork.StartInstall(InstallCompleted);
        }
        private void button1_Click(object sender, EventArgs e)
        {
            // Any answer other than Yes leaves the install running.
            if (ClassSystem.MessageQuestion("Вы хотите прервать установку программы?") != DialogResult.Yes) return;

            // The form stays open until BreakInstall calls BreakInstallCompleted.
            Program.cWork.BreakInstall(BreakInstallCompleted);
        }
        #endregion

        private void FormMainScreen_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason != CloseReason.UserClosing)
            {
                Program.cWork.CurrentState = ClassWork.StateEnum.Exit;
            }
            Program.cWork.InstallProgress -= CWork_InstallProgress;
        }

        #region Form Events
        private void CWork_InstallProgress(string text, int value)
        {
            // When raised off the UI thread, Invoke runs the update on the UI thread and blocks
            // the caller until it finishes.
            if (InvokeRequired)
            {
                Invoke(new Action(() => { CWork_InstallProgressAsync(text, value); }));
            }
            else
            {
                CWork_InstallProgressAsync(text, value);
            }
        }

        private void CWork_InstallProgressAsync(string text, int value)
        {
            label_progress.Text = text;
            // The value goes to the progress bar unchanged.
            mainprogress.Value = value;
        }

        private void InstallCompleted()
        {
            if (InvokeRequired)
            {
                Invoke(new Action(() => { InstallCompletedAsync(); }));
            }
            else
            {
                InstallCompletedAsync();
            }
        }

        private void InstallCompletedAsync()
        {
            // Set before Close so FormClosing, which may also write Exit for a close not started
            // by the user, sees the outcome.
            Program.cWork.CurrentState = ClassWork.StateEnum.InstallSuccess;
            Close();
        }

        private void BreakInstallCompleted()
        {
            if (InvokeRequired)
            {
                Invoke(new Action(() => { BreakInstallCompletedAsync(); }));
            }
            else
            {
                BreakInstallCompletedAsync();
            }
        }
        private void BreakInstallCompletedAsync()
        {
            Program.cWork.CurrentState = ClassWork.StateEnum.Exit;
            Close();
        }
        #endregion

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormProgressInstall));
            this.button1 = new AdvancedControl.CSimpleButton();
            this.but_close = new AdvancedControl.CSimpleButton();
            this.timer_initialize = new System.Windows.Forms.Timer(this.components);
            this.label_caption1 = new System.Windows.Forms.Label();
            this.label_caption2 = new System.Windows.Forms.Label();
            this.label_progress = new System.Windows.Forms.Label();
            this.mainprogress = new AdvancedControl.CProgressBar();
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
            this.button1.ImageEnable = null;
            this.button1.ImageOver = null;
            this.button1.ImageUp = global::RallaVex.Resources.button1;
            this.button1.Location = new System.Drawing.Point(177, 486);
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
            // timer_initialize
            // 
            this.timer_initialize.Tick += new System.EventHandler(this.timer_initialize_Tick);
            // 
            // label_caption1
            // 
            this.label_caption1.AutoSize = true;
            this.label_caption1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(244)))), ((int)(((byte)(244)))), ((int)(((byte)(244)))));
            this.label_caption1.Font = new System.Drawing.Font("Verdana", 20F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.label_caption1.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
            this.label_caption1.Location = new System.Drawing.Point(25, 93);
            this.label_caption1.Name = "label_caption1";
            this.label_caption1.Size = new System.Drawing.Size(139, 25);
            this.label_caption1.TabIndex = 6;
            this.label_caption1.Text = "Установка...";
            // 
            // label_caption2
            // 
            this.label_caption2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(244)))), ((int)(((byte)(244)))), ((int)(((byte)(244)))));
            this.label_caption2.Font = new System.Drawing.Font("Verdana", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.label_caption2.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
            this.label_caption2.Location = new System.Drawing.Point(30, 153);
            this.label_caption2.Name = "label_caption2";
            this.label_caption2.Size = new System.Drawing.Size(426, 61);
            this.label_caption2.TabIndex = 7;
            this.label_caption2.Text = "Пожалуйста, подождите, пока программа установится на ваш компьютер.";
            // 
            // label_progress
            // 
            this.label_progress.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(244)))), ((int)(((byte)(244)))), ((int)(((byte)(244)))));
            this.label_progress.Font = new System.Drawing.Font("Verdana", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.label_progress.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
            this.label_progress.Location = new System.Drawing.Point(29, 237);
            this.label_progress.Name = "label_progress";
            this.label_progress.Size = new System.Drawing.Size(427, 40);
            this.label_progress.TabIndex = 8;
            this.label_progress.Text = "label_progress";
            // 
            // mainprogress
            // 
            this.mainprogress.BackColor = System.Drawing.Color.White;
            this.mainprogress.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(75)))), ((int)(((byte)(75)))), ((int)(((byte)(75)))));
            this.mainprogress.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F);
            this.mainprogress.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(100)))), ((int)(((byte)(151)))));
            this.mainprogress.Location = new System.Drawing.Point(30, 280);
            this.mainprogress.Name = "mainprogress";
            this.mainprogress.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.mainprogress.Size = new System.Drawing.Size(427, 27);
            this.mainprogress.TabIndex = 9;
            this.mainprogress.TextStyle = AdvancedControl.CProgressBar.TextStyleType.None;
            this.mainprogress.Value = 0;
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
            this.label_caption.TabIndex = 20;
            // 
            // FormProgressInstall
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(244)))), ((int)(((byte)(244)))), ((int)(((byte)(244)))));
            this.BackgroundImage = global::RallaVex.Resources.background;
            this.ClientSize = new System.Drawing.Size(486, 586);
            this.ControlBox = false;
            this.Controls.Add(this.label_caption);
            this.Controls.Add(this.mainprogress);
            this.Controls.Add(this.label_progress);
            this.Controls.Add(this.label_caption2);
            this.Controls.Add(this.label_caption1);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.but_close);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormProgressInstall";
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
        System.Windows.Forms.Timer timer_initialize;
        System.Windows.Forms.Label label_caption1;
        System.Windows.Forms.Label label_caption2;
        System.Windows.Forms.Label label_progress;
        AdvancedControl.CProgressBar mainprogress;
        System.Windows.Forms.Label label_caption;
    }
}
