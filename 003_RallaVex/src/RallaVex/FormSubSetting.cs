using System;
using System.Drawing;
using System.Windows.Forms;

namespace RallaVex
{
    /// <summary>
    /// Extra settings, opened modally from FormEditSetting: the ClassSetting values that no other
    /// screen edits. Save writes them through Program.cSetting.SaveSetting.
    /// </summary>
    public class FormSubSetting : Form
    {
        public FormSubSetting()
        {
            InitializeComponent();
        }

        private void FormSubSetting_Load(object sender, EventArgs e)
        {
            Text = "Дополнительные настройки " + Const.ProductName;
            ClassWin32.BringToFront(Handle);

            text_autodeletelogsdays.Text = Program.cSetting.AutoDeleteLogsDays;
            text_logoutunattendednotjob.Text = Program.cSetting.LogoutUnattendedNotJob;
            check_openportremotedebug.Checked = Program.cSetting.OpenPortRemoteDebug;
            check_openportvncserver.Checked = Program.cSetting.OpenPortVNCServer;
        }

        private void but_save_Click(object sender, EventArgs e)
        {
            Program.cSetting.AutoDeleteLogsDays = text_autodeletelogsdays.Text.Trim();
            Program.cSetting.LogoutUnattendedNotJob = text_logoutunattendednotjob.Text.Trim();
            Program.cSetting.OpenPortRemoteDebug = check_openportremotedebug.Checked;
            Program.cSetting.OpenPortVNCServer = check_openportvncserver.Checked;
            Program.cSetting.SaveSetting();
            DialogResult = DialogResult.OK;
            Close();
        }

        private void InitializeComponent()
        {
            this.text_autodeletelogsdays = new TextBox { Name = "text_autodeletelogsdays", Location = new Point(300, 17), Width = 60 };
            this.text_logoutunattendednotjob = new TextBox { Name = "text_logoutunattendednotjob", Location = new Point(300, 47), Width = 60 };
            this.check_openportremotedebug = new CheckBox { Text = "Открыть порт удалённой отладки", Location = new Point(20, 80), AutoSize = true };
            this.check_openportvncserver = new CheckBox { Text = "Открыть порт VNC сервера", Location = new Point(20, 105), AutoSize = true };
            this.but_save = new AdvancedControl.CSimpleButton { Text = "Сохранить", ImageUp = Resources.button6, ForeColor = Color.White, Location = new Point(40, 145), Size = new Size(132, 46) };
            this.but_cancel = new AdvancedControl.CSimpleButton { Text = "Отмена", ImageUp = Resources.button1, Location = new Point(190, 145), Size = new Size(132, 46), DialogResult = DialogResult.Cancel };
            this.but_save.Click += new EventHandler(this.but_save_Click);
            this.but_cancel.Click += (s, e) => Close();
            this.SuspendLayout();
            this.Controls.AddRange(new Control[] {
                new Label { Text = "Удалять журналы старше (дней)", Location = new Point(20, 20), AutoSize = true }, text_autodeletelogsdays,
                new Label { Text = "Выход без заданий через (минут)", Location = new Point(20, 50), AutoSize = true }, text_logoutunattendednotjob,
                check_openportremotedebug, check_openportvncserver, but_save, but_cancel });
            this.BackColor = Color.FromArgb(244, 244, 244);
            this.ClientSize = new Size(380, 205);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormSubSetting";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Load += new EventHandler(this.FormSubSetting_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private TextBox text_autodeletelogsdays;
        private TextBox text_logoutunattendednotjob;
        private CheckBox check_openportremotedebug;
        private CheckBox check_openportvncserver;
        private AdvancedControl.CSimpleButton but_save;
        private AdvancedControl.CSimpleButton but_cancel;
    }
}
