using System;
using System.Drawing;
using System.Windows.Forms;

namespace RallaVex
{
    /// <summary>
    /// Proxy settings screen, reached from FormEditSetting. It edits ProgramProxy.Setting and
    /// saves through it; either button goes back to the settings screen.
    /// </summary>
    public class FormEditProxy : Form
    {
        public FormEditProxy()
        {
            InitializeComponent();
        }

        private void FormEditProxy_Load(object sender, EventArgs e)
        {
            Text = "Настройка прокси " + Const.ProductName;
            ClassWin32.BringToFront(Handle);

            ProgramProxy.Setting.Initialize();
            radio_noproxy.Checked = ProgramProxy.Setting.NoProxy;
            radio_systemproxy.Checked = ProgramProxy.Setting.SystemProxy;
            radio_manualproxy.Checked = ProgramProxy.Setting.ManualProxy;
            text_address.Text = ProgramProxy.Setting.Address;
            text_port.Text = ProgramProxy.Setting.Port.ToString();
            combo_type.SelectedIndex = Math.Max(0, Math.Min(combo_type.Items.Count - 1, ProgramProxy.Setting.Type));
            check_authentication.Checked = ProgramProxy.Setting.Authentication;
            text_username.Text = ProgramProxy.Setting.Username;
            text_password.Text = ProgramProxy.Setting.Password;
        }

        private void but_save_Click(object sender, EventArgs e)
        {
            ProgramProxy.Setting.NoProxy = radio_noproxy.Checked;
            ProgramProxy.Setting.SystemProxy = radio_systemproxy.Checked;
            ProgramProxy.Setting.ManualProxy = radio_manualproxy.Checked;
            ProgramProxy.Setting.Address = text_address.Text.Trim();
            ProgramProxy.Setting.Port = Math.Max(0, ClassSystem.ToInt32(text_port.Text.Trim()));
            ProgramProxy.Setting.Type = combo_type.SelectedIndex;
            ProgramProxy.Setting.Authentication = check_authentication.Checked;
            ProgramProxy.Setting.Username = text_username.Text;
            ProgramProxy.Setting.Password = text_password.Text;
            ProgramProxy.Setting.SaveSetting();

            Program.cWork.CurrentState = ClassWork.StateEnum.EditSetting;
            Close();
        }

        private void but_cancel_Click(object sender, EventArgs e)
        {
            Program.cWork.CurrentState = ClassWork.StateEnum.EditSetting;
            Close();
        }

        /// <summary>
        /// Closing by the title bar goes back to the settings screen, like Cancel; any other close
        /// ends the installer.
        /// </summary>
        private void FormEditProxy_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason != CloseReason.UserClosing)
                Program.cWork.CurrentState = ClassWork.StateEnum.Exit;
            else if (Program.cWork.CurrentState == ClassWork.StateEnum.EditProxy)
                Program.cWork.CurrentState = ClassWork.StateEnum.EditSetting;
        }

        private void InitializeComponent()
        {
            this.radio_noproxy = new RadioButton { Text = "Без прокси", Location = new Point(20, 15), AutoSize = true };
            this.radio_systemproxy = new RadioButton { Text = "Системный прокси", Location = new Point(20, 40), AutoSize = true };
            this.radio_manualproxy = new RadioButton { Text = "Ручная настройка", Location = new Point(20, 65), AutoSize = true };
            this.text_address = new TextBox { Name = "text_address", Location = new Point(140, 95), Width = 200 };
            this.text_port = new TextBox { Name = "text_port", Location = new Point(140, 125), Width = 80 };
            this.combo_type = new ComboBox { Location = new Point(140, 155), Width = 120, DropDownStyle = ComboBoxStyle.DropDownList };
            this.combo_type.Items.AddRange(new object[] { "HTTP", "SOCKS4", "SOCKS4a", "SOCKS5" });
            this.check_authentication = new CheckBox { Text = "Авторизация", Location = new Point(20, 185), AutoSize = true };
            this.text_username = new TextBox { Name = "text_username", Location = new Point(140, 215), Width = 200 };
            this.text_password = new TextBox { Name = "text_password", Location = new Point(140, 245), Width = 200, UseSystemPasswordChar = true };
            this.but_save = new AdvancedControl.CSimpleButton { Text = "Сохранить", ImageUp = Resources.button6, ForeColor = Color.White, Location = new Point(40, 290), Size = new Size(132, 46) };
            this.but_cancel = new AdvancedControl.CSimpleButton { Text = "Отмена", ImageUp = Resources.button1, Location = new Point(190, 290), Size = new Size(132, 46) };
            this.but_save.Click += new EventHandler(this.but_save_Click);
            this.but_cancel.Click += new EventHandler(this.but_cancel_Click);
            this.SuspendLayout();
            this.Controls.AddRange(new Control[] {
                radio_noproxy, radio_systemproxy, radio_manualproxy,
                new Label { Text = "Адрес", Location = new Point(40, 98), AutoSize = true }, text_address,
                new Label { Text = "Порт", Location = new Point(40, 128), AutoSize = true }, text_port,
                new Label { Text = "Тип", Location = new Point(40, 158), AutoSize = true }, combo_type,
                check_authentication,
                new Label { Text = "Пользователь", Location = new Point(40, 218), AutoSize = true }, text_username,
                new Label { Text = "Пароль", Location = new Point(40, 248), AutoSize = true }, text_password,
                but_save, but_cancel });
            this.BackColor = Color.FromArgb(244, 244, 244);
            this.ClientSize = new Size(370, 350);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormEditProxy";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.FormClosing += new FormClosingEventHandler(this.FormEditProxy_FormClosing);
            this.Load += new EventHandler(this.FormEditProxy_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private RadioButton radio_noproxy;
        private RadioButton radio_systemproxy;
        private RadioButton radio_manualproxy;
        private TextBox text_address;
        private TextBox text_port;
        private ComboBox combo_type;
        private CheckBox check_authentication;
        private TextBox text_username;
        private TextBox text_password;
        private AdvancedControl.CSimpleButton but_save;
        private AdvancedControl.CSimpleButton but_cancel;
    }
}
