using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace RallaVex.Tests
{
    /// <summary>
    /// The all-users, unattended path: the main screen creates the settings, then the settings
    /// screen, the proxy screen and the extra settings dialog edit and save them. Each form is
    /// driven through its own handlers, as its buttons call them.
    /// </summary>
    public class SettingsTests
    {
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        private static T Field<T>(Form form, string name) => (T)form.GetType().GetField(name, Private).GetValue(form);

        private static void Call(Form form, string handler) => form.GetType().GetMethod(handler, Private).Invoke(form, new object[] { null, EventArgs.Empty });

        private static void StartSettings()
        {
            Machine.Reset(currentUser: false);
            Program.cWork.IsAttended = false;
            Program.cSetting = new ClassSetting();
            Program.cSetting.Initialize();
            ProgramProxy.Setting.Initialize();
        }

        [Fact]
        public void SettingsScreenSavesServerAndRobotForAUser()
        {
            StartSettings();
            string guid = "3f2504e0-4f89-11d3-9a0c-0305e82c3301";
            using (var form = new FormEditSetting())
            {
                Call(form, "timer_initialize_Tick");
                var grid = Field<DataGridView>(form, "data_accounts");
                Assert.Equal("alice", grid.Rows[0].Cells[0].Value);
                grid.Rows[0].Cells[1].Value = guid;
                Field<TextBox>(form, "text_OrkestrServer").Text = "https://orkestr.example:8443";

                Field<TextBox>(form, "text_OrkestrServer").Text = "https://first.example";
                Call(form, "but_saveclose_Click");
                Assert.Equal(Color.LightGreen, grid.Rows[0].DefaultCellStyle.BackColor);
                // Edited after that save: moving on to the licence saves again.
                Field<TextBox>(form, "text_OrkestrServer").Text = "https://orkestr.example:8443";
                Call(form, "button2_Click");
            }

            string folder = Path.Combine(Machine.Profiles, "alice", "AppData", "Roaming", "Zenrato RPA Data", "Setting");
            string setting = File.ReadAllText(Path.Combine(folder, "setting.ini"));
            Assert.Contains("OrkestrServer = " + ClassSystem.ToBase64("https://orkestr.example:8443"), setting);
            Assert.Contains("OrkestrRobotId = " + ClassSystem.ToBase64(guid), setting);
            Assert.Contains("SystemProxy = True", File.ReadAllText(Path.Combine(folder, "proxy.ini")));
            Assert.Equal(guid, ClassHelper.ReadRobotId("alice", out bool access));
            var stored = new ClassSetting();
            stored.Initialize();
            Assert.Equal("https://orkestr.example:8443", stored.OrkestrServer);
        }

        [Fact]
        public void ProxyScreenSavesAManualProxyThatTheHelpersUse()
        {
            StartSettings();
            Program.cWork.CurrentState = ClassWork.StateEnum.EditProxy;
            using (var form = (FormEditProxy)Program.cWork.GetCurrentForm())
            {
                Call(form, "FormEditProxy_Load");
                Field<RadioButton>(form, "radio_manualproxy").Checked = true;
                Field<TextBox>(form, "text_address").Text = "proxy.local";
                Field<TextBox>(form, "text_port").Text = "3128";
                Field<CheckBox>(form, "check_authentication").Checked = true;
                Field<TextBox>(form, "text_username").Text = "user";
                Field<TextBox>(form, "text_password").Text = "secret";
                Call(form, "but_save_Click");
            }

            Assert.Equal(ClassWork.StateEnum.EditSetting, Program.cWork.CurrentState);
            var stored = new ClassSetting();
            stored.Initialize();
            Assert.Equal("proxy.local", stored.Proxy_Address);
            Assert.Equal("secret", stored.Proxy_Password);

            var target = new Uri("http://example.org/");
            var webProxy = (System.Net.WebProxy)ProgramProxy.Setting.GetWebProxy(target);
            Assert.Equal(new Uri("http://proxy.local:3128/"), webProxy.Address);
            var client = (xNet.HttpProxyClient)ProgramProxy.Setting.GetProxyClient(target);
            Assert.Equal("proxy.local:3128 user secret", client.Host + ":" + client.Port + " " + client.Username + " " + client.Password);
        }

        [Fact]
        public void ExtraSettingsDialogSavesWhatClassSettingLoads()
        {
            StartSettings();
            using (var form = new FormSubSetting())
            {
                Call(form, "FormSubSetting_Load");
                Assert.Equal("7", Field<TextBox>(form, "text_autodeletelogsdays").Text);
                Field<TextBox>(form, "text_autodeletelogsdays").Text = "14";
                Field<TextBox>(form, "text_logoutunattendednotjob").Text = "0";
                Field<CheckBox>(form, "check_openportvncserver").Checked = true;
                Call(form, "but_save_Click");
            }

            var stored = new ClassSetting();
            stored.Initialize();
            Assert.Equal("14", stored.AutoDeleteLogsDays);
            Assert.Equal("90", stored.LogoutUnattendedNotJob);
        }
    }
}
