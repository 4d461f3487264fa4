/*
 * Edits the orchestrator server address and maps local user account folders to robot GUIDs, then
 * writes both into each account's own INI files. Loading is started from Load through a one-shot
 * timer: it fills the text box from Program.cSetting and lists the account folders for which
 * ClassHelper.ReadRobotId succeeds. Saving stores the server in Program.cSetting and then rewrites
 * setting.ini and proxy.ini for each valid grid row. The old files are backed up first, and each
 * row is colored by the result. Navigation buttons set Program.cWork.CurrentState to the next
 * screen and close the form, and the borderless window is dragged by hand through mouse events.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Web.Security;
using SimpleLogger;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.IO;
using System.Runtime.Versioning;
using IniParser;

namespace RallaVex
{
    public partial class FormEditSetting : Form
    {
        /// <summary>
        /// Only a left press inside this area starts a drag. FormMain_Load sets it to (12, 12, 390,
        /// 50), the top strip of the form, which has no border or control box.
        /// </summary>
        private Rectangle dragRect = new Rectangle();
        /// <summary>
        /// Holds the negated press offset within the form, so adding it to the screen cursor
        /// position gives the new form Location.
        /// </summary>
        Point dragPoint;
        bool dragYes = false;

        public FormEditSetting()
        {
            InitializeComponent();
        }

        private void FormMain_Load(object sender, EventArgs e)
        {
            dragRect = new Rectangle(12, 12, 390, 50);
            Text = "Настройка " + Const.ProductName;
            label_caption.Text = Program.AppTitle;
            ClassWin32.BringToFront(Handle);
            // Data loading runs on the timer's first tick, after Load returns, rather than inside
            // Load.
            this.timer_initialize.Start();
        }

        private void FormMain_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && dragRect.Contains(e.Location))
            {
                // Example: a press at (100, 20) stores (-100, -20). With the cursor later at
                // screen (600, 320), the form moves to (500, 300), keeping the grabbed point under
                // the cursor.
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
                    // Control.MousePosition is in screen coordinates, the same space as Location,
                    // unlike e.X/e.Y, which are relative to the form.
                    Point p = Control.MousePosition;
                    p.Offset(dragPoint.X, dragPoint.Y);
                    this.Location = p;
                }
            }
        }

        private void FormMain_MouseUp(object sender, MouseEventArgs e)
        {
            if (dragYes == true)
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
            // Stopping first makes the tick run once. Any exception is swallowed, so the form
            // stays open with whatever was filled before it.
            timer_initialize.Stop();
            try
            {
                text_OrkestrServer.Text = Program.cSetting.OrkestrServer;
                LoadRobotSettingUsers();
            }
            catch
            {
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            Program.cWork.CurrentState = ClassWork.StateEnum.MainScreen;
            Close();
        }

        private void FormMainScreen_FormClosing(object sender, FormClosingEventArgs e)
        {
            // User closes keep the state chosen by the clicked button, because Close() called from
            // these handlers reports UserClosing. Closes for any other reason, such as a Windows
            // shutdown, force Exit.
            if (e.CloseReason != CloseReason.UserClosing)
                Program.cWork.CurrentState = ClassWork.StateEnum.Exit;
        }

        /// <summary>
        /// Saves first, even when a save has already run on this form, so moving on to license
        /// confirmation never loses edits made since.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            this.but_saveclose_Click(sender, e);
            Program.cWork.CurrentState = ClassWork.StateEnum.ConfirmLicense;
            Close();
        }

        private void but_saveclose_Click(object sender, EventArgs e)
        {
            // SaveSetting must run first: it puts the text box value into Program.cSetting, and
            // SetRobotSetting copies that value into every account's setting.ini.
            SaveSetting();
            SetRobotSettingUsers();
        }

        private void SaveSetting()
        {
            Program.cSetting.OrkestrServer = text_OrkestrServer.Text;
            Program.cSetting.SaveSetting();
        }

        private void LoadRobotSettingUsers()
        {
            try
            {
                // Clearing first keeps a reload from duplicating rows. Hidden folders and "Public"
                // are skipped, and so is any account where ReadRobotId reports failure, so only
                // listed accounts can be written later.
                data_accounts.Rows.Clear();
                DirectoryInfo dir = new DirectoryInfo(ClassHelper.GetFolderUsers(""));
                DirectoryInfo[] listDirs = dir.GetDirectories();
                foreach (DirectoryInfo d in listDirs)
                {
                    if (d.Attributes.HasFlag(FileAttributes.Hidden)) continue;
                    string user_account = d.Name;
                    if (user_account == "Public") continue;
                    bool success;
                    string user_userid = ClassHelper.ReadRobotId(user_account, out success);
                    if (!success) continue;
                    // Column 0 holds the account and is read-only. Column 1 holds the GUID and is
                    // the one the user edits.
                    data_accounts.Rows.Add(user_account, user_userid);
                }
            }
            catch
            {
            }
        }

        private void SetRobotSettingUsers()
        {
            try
            {
                for (int i = 0; i < data_accounts.Rows.Count; i++)
                {
                    // string.Format turns a null cell value into an empty string, so Trim never
                    // sees null.
                    string user_account = string.Format("{0}", data_accounts.Rows[i].Cells[0].Value).Trim();
                    string user_userid = string.Format("{0}", data_accounts.Rows[i].Cells[1].Value).Trim();

                    // A row with an empty account or text that Guid.TryParse rejects, such as
                    // "abc", is skipped. It keeps its color, and nothing is written for it.
                    if (user_account.Length > 0 && Guid.TryParse(user_userid, out _))
                    {
                        bool success = SetRobotSetting(user_account, user_userid);

                        if (success)
                            data_accounts.Rows[i].DefaultCellStyle.BackColor = System.Drawing.Color.LightGreen;
                        else
                            data_accounts.Rows[i].DefaultCellStyle.BackColor = System.Drawing.Color.Red;
                    }
                }
            }
            catch
            {
            }
        }

        private bool SetRobotSetting(string account, string guid)
        {
            try
            {
                // Both INI files live in the same Setting folder under the account's
                // AppData\Roaming, so the single CreateDirectory below also covers proxy.ini.
                string appdata = ClassHelper.GetFolderUsers(account);
                appdata = Path.Combine(appdata, "AppData", "Roaming");
                string settingpath = Path.Combine(appdata, "Zenrato RPA Data", "Setting", "setting.ini");
                string proxypath = Path.Combine(appdata, "Zenrato RPA Data", "Setting", "proxy.ini");

                Directory.CreateDirectory(Path.GetDirectoryName(settingpath));

                var parser = new FileIniDataParser();
                IniParser.Model.IniData ini_setting = new IniParser.Model.IniData();
                IniParser.Model.IniData ini_proxy = new IniParser.Model.IniData();

                // Existing values are read first so that keys not overwritten below survive into
                // the new file. If the file cannot be parsed, empty data is used and its other
                // keys are dropped.
                if (File.Exists(settingpath))
                {
                    try
                    {
                        ini_setting = parser.ReadFile(settingpath, Encoding.Default);
                    }
                    catch
                    {
                        ini_setting = new IniParser.Model.IniData();
                    }
                    // The old file is copied aside by SaveBackup, then deleted, so a later step
                    // that throws leaves the account its settings in the backup copy.
                    SaveBackup(settingpath);
                    File.Delete(settingpath);
                }
                if (File.Exists(proxypath))
                {
                    try
                    {
                        ini_proxy = parser.ReadFile(proxypath, Encoding.Default);
                    }
                    catch
                    {
                        ini_proxy = new IniParser.Model.IniData();
                    }
                    SaveBackup(proxypath);
                    File.Delete(proxypath);
                }

                // Only these four keys in section Main are replaced. The server and GUID pass
                // through ClassSystem.ToBase64, while the other two are copied from
                // Program.cSetting unchanged.
                ini_setting["Main"]["OrkestrServer"] = ClassSystem.ToBase64(Program.cSetting.OrkestrServer);
                ini_setting["Main"]["OrkestrRobotId"] = ClassSystem.ToBase64(guid);
                ini_setting["Main"]["AutoDeleteLogsDays"] = Program.cSetting.AutoDeleteLogsDays;
                ini_setting["Main"]["LogoutUnattendedNotJob"] = Program.cSetting.LogoutUnattendedNotJob;

                parser.WriteFile(settingpath, ini_setting, Encoding.Default);

                // The proxy values come from the shared Program.cSetting, so every account gets
                // the same proxy configuration.
                ini_proxy["Main"]["NoProxy"] = Program.cSetting.Proxy_NoProxy;
                ini_proxy["Main"]["SystemProxy"] = Program.cSetting.Proxy_SystemProxy;
                ini_proxy["Main"]["ManualProxy"] = Program.cSetting.Proxy_ManualProxy;
                ini_proxy["Main"]["Address"] = Program.cSetting.Proxy_Address;
                ini_proxy["Main"]["Port"] = Program.cSetting.Proxy_Port;
                ini_proxy["Main"]["Type"] = Program.cSetting.Proxy_Type;
                ini_proxy["Main"]["Authentication"] = Program.cSetting.Proxy_Authentication;
                ini_proxy["Main"]["Username"] = Program.cSetting.Proxy_Username;
                ini_proxy["Main"]["Password"] = Program.cSetting.Proxy_Password;

                parser.WriteFile(proxypath, ini_proxy, Encoding.Default);

                // True means both files were written. Any exception from creating the folder,
                // deleting a file or writing is logged, and the caller then marks the row red.
                return true;
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
                return false;
            }
        }

        private void SaveBackup(string file)
        {
            try
            {
                if (!File.Exists(file)) return;

                // Example: if "setting_backup 1.ini" and "setting_backup 2.ini" already exist, the
                // loop stops at c = 3 and copies to "setting_backup 3.ini". Earlier backups are
                // kept.
                int c = 1;
                string new_file = Path.Combine(Path.GetDirectoryName(file), Path.GetFileNameWithoutExtension(file) + string.Format("_backup {0}.ini", c));
                while (File.Exists(new_file))
                {
                    c++;
                    new_file = Path.Combine(Path.GetDirectoryName(file), Path.GetFileNameWithoutExtension(file) + string.Format("_backup {0}.ini", c));
                }

                File.Copy(file, new_file, true);
            }
            catch
            {
            }

        }

        private void but_editproxy_Click(object sender, EventArgs e)
        {
            // Proxy editing is a separate screen reached through the state change and closing this
            // form. The link below instead opens its dialog on top of this form.
            Program.cWork.CurrentState = ClassWork.StateEnum.EditProxy;
            Close();
        }

        private void link_subsetting_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // ShowDialog blocks until FormSubSetting closes. This form stays open, and its state
            // is not changed.
            FormSubSetting f = new FormSubSetting();
            f.ShowDialog();
        }
    }
}
