/*
 * Installs and uninstalls the program from a windowed wizard. Initialize reads earlier choices
 * from a per-user registry key and picks the first wizard state, and GetCurrentForm turns
 * CurrentState into a form. StartInstall runs the uninstall routine and then the install sequence
 * on one worker thread. That sequence waits for the program to close, backs up, unpacks the
 * embedded archive, restores the backup, and registers the uninstaller, browser extension, file
 * association, logon task, shortcuts and firewall rules. BreakInstall sets IsBreak and swaps the
 * completion callbacks, which the worker reads when it stops, so cancelling turns into a full
 * uninstall.
 */
using Microsoft.Win32;
using Microsoft.Win32.TaskScheduler;
using SimpleLogger;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows.Forms;
using Task = System.Threading.Tasks.Task;

namespace RallaVex
{
    /// <summary>
    /// Forms set the public fields before starting. The worker thread reads IsDesktopShortcut,
    /// IsStartShortcut, IsAttended and IsCurrentUser while it runs, so changing them mid-install
    /// changes the steps that have not yet run.
    /// </summary>
    public class ClassWork
    {
        /// <summary>
        /// The value is 0 for every step message and carries ZipStorer's progress figure only while
        /// files are unpacked.
        /// </summary>
        public delegate void InstallProgressHandler(string text, int value);
        /// <summary>
        /// The first and last messages of StartInstall are raised on the caller's context, and all
        /// others on the worker thread. Whether this event has any handler also decides whether the
        /// worker pauses one second after each step.
        /// </summary>
        public event InstallProgressHandler InstallProgress;

        /// <summary>
        /// Used as the last segment of both extension registry paths, when installing and when
        /// uninstalling.
        /// </summary>
        private const string ChromeExtensionId = "CHROME_EXTENSION_ID";

        /// <summary>
        /// Initialize sets Startup or MainScreen. GetCurrentForm may move ConfirmLicense on to
        /// ProgressInstall. SilentInstall skips the dependency check, and both silent states skip
        /// launching the registration tools.
        /// </summary>
        public StateEnum CurrentState = StateEnum.Startup;
        public bool IsDesktopShortcut = true;
        public bool IsStartShortcut = true;

        /// <summary>
        /// Set by BreakInstall and cleared by StartInstall. The worker polls it only between steps,
        /// so a running step always finishes first.
        /// </summary>
        public bool IsBreak = false;

        /// <summary>
        /// At the end of an install exactly one of the install and break callbacks runs. The
        /// uninstall callback runs at the end of StartUninstallAsync.
        /// </summary>
        public Action doInstallCompleted = null;
        public Action doUninstallCompleted = null;
        public Action doBreakCompleted = null;

        /// <summary>
        /// Created lazily and tagged with whoever created it. StartInstall creates it before the
        /// uninstall routine runs, so both the uninstall and the install use the Install-tagged
        /// instance. Only that tag is disposed when an install ends.
        /// </summary>
        private ClassBackupControl cBackupControl = null;

        /// <summary>
        /// Chooses the argument for the remote client and the logon task. In unattended mode it
        /// also forces the remote-debug firewall rule and skips the first registration tool.
        /// </summary>
        public bool IsAttended = true;
        /// <summary>
        /// True gives a logon task for the running account only; false gives one for the built-in
        /// Users group. The remote client is launched at the end of an install only when this is
        /// true.
        /// </summary>
        public bool IsCurrentUser = true;
        /// <summary>
        /// True when the registry holds a non-empty LastInstallPath.
        /// </summary>
        public bool IsAlreadyInstall = false;

        /// <summary>
        /// Each getter catches its own errors and returns a default. An already installed program
        /// opens on Startup; otherwise the wizard begins at MainScreen.
        /// </summary>
        public void Initialize()
        {
            try
            {
                IsAlreadyInstall = GetIsAlreadyInstall();
                IsAttended = GetLastIsAttended();
                IsCurrentUser = GetLastIsCurrentUser();

                // начальное состояние окна
                if (IsAlreadyInstall) CurrentState = StateEnum.Startup;
                else CurrentState = StateEnum.MainScreen;
            }
            catch { }
        }

        /// <summary>
        /// Returns a new form on each call. SilentInstall, SilentUninstall and Exit have no form
        /// and give null.
        /// </summary>
        internal Form GetCurrentForm()
        {
            if (CurrentState == StateEnum.Startup)
                return new FormStartup();
            else if (CurrentState == StateEnum.MainScreen)
                return new FormMainScreen();
            else if (CurrentState == StateEnum.EditSetting)
                return new FormEditSetting();
            else if (CurrentState == StateEnum.EditProxy)
                return new FormEditProxy();
            else
            {
                // This is a separate if, not an else-if. When the license screen is disabled,
                // CurrentState is rewritten to ProgressInstall, and the check below then returns
                // the progress form for this call and every later one.
                if (CurrentState == StateEnum.ConfirmLicense)
                {
                    if (Const.EnableConfirmLicense) return new FormConfirmLicense();
                    else CurrentState = StateEnum.ProgressInstall;
                }

                if (CurrentState == StateEnum.ProgressInstall)
                    return new FormProgressInstall();
                else if (CurrentState == StateEnum.InstallSuccess)
                    return new FormInstallSuccess();
                else if (CurrentState == StateEnum.Uninstall)
                    return new FormUninstall();
                else return null;
            }
        }

        /// <summary>
        /// Resets IsBreak and all three callbacks, so a callback left over from an earlier run or
        /// break cannot fire.
        /// </summary>
        internal async Task StartInstall(Action installCompleted)
        {
            IsBreak = false;
            doInstallCompleted = installCompleted;
            doUninstallCompleted = null;
            doBreakCompleted = null;

            if (cBackupControl == null)
                cBackupControl = new ClassBackupControl(ClassBackupControl.BackupCreatorEnum.Install);

            InstallProgress?.Invoke("Подготовка...", 0);

            // The uninstall routine and the install run one after the other on a single pool
            // thread. The uninstall clears LastInstallPath, which is written back below only if
            // the install was not cancelled.
            await Task.Run(() =>
            {
                StartUninstallAsync(UninstallFlags.NoUninstallPluginRDP | UninstallFlags.NoUninstallPlugin);
                StartInstallAsync();
            });

            // A cancelled install has been rolled back, so it records nothing.
            if (!IsBreak)
            {
                // After this, GetIsAlreadyInstall returns true, so the next launch of the wizard
                // opens on Startup.
                SetLastInstallPath(Const.InstallPath);
                SetDefaultLanguage(Const.DefaultLanguage);
            }

            // Sent whether or not the install was cancelled.
            InstallProgress?.Invoke("Установка завершена...", 0);
        }
        /// <summary>
        /// The loop body runs once. Each break leaves the sequence early and goes straight to the
        /// finally block. Each step follows the same pattern: send a progress message, do the work,
        /// pause only if a handler is listening, then check IsBreak.
        /// </summary>
        private void StartInstallAsync()
        {
            try
            {
                while (true)
                {
                    InstallProgress?.Invoke("Ожидаем завершения программы...", 0);
                    ClassHelper.WaitCloseProgram();
                    // With no progress handler, as in a run without a window, the steps run back
                    // to back without the one-second pauses.
                    if (InstallProgress != null) System.Threading.Thread.Sleep(1000);
                    if (IsBreak) break;

                    if (CurrentState != StateEnum.SilentInstall) // для Silent всё сделано до вызова
                    {
                        InstallProgress?.Invoke("Проверка зависимостей...", 0);
                        ClassHelper.CheckingDependencies();
                        if (InstallProgress != null) System.Threading.Thread.Sleep(1000);
                        if (IsBreak) break;
                    }

                    // Read once here and used for the directory and for unpacking. The later steps
                    // each read the path again themselves.
                    string installPath = ClassHelper.GetInstallPath();

                    InstallProgress?.Invoke("Сохраняем предыдущее состояние...", 0);
                    // The state saved here is put back after unpacking, over the freshly extracted
                    // files.
                    cBackupControl.Backup();
                    if (InstallProgress != null) System.Threading.Thread.Sleep(1000);
                    if (IsBreak) break;

                    try { Directory.CreateDirectory(installPath); }
                    catch (Exception ex) { Logger.Log(ex); }

                    InstallProgress?.Invoke("Распаковка файлов...", 0);
                    // The embedded archive is copied into memory, and ZipStorer unpacks it into
                    // installPath. Its progress callback is forwarded as the event value.
                    MemoryStream msData = new MemoryStream();
                    try
                    {
                        msData.Write(Resources.Data, 0, Resources.Data.Length);
                        ZipStorer.ExtractZip(
                            msData,
                            installPath,
                            (value) =>
                            {
                                InstallProgress?.Invoke("Распаковка файлов...", value);
                            }
                        );
                    }
                    catch (Exception ex)
                    {
                        // A failed unpack puts the user's files back and is rolled back as a
                        // cancel is, so it is neither recorded nor reported as completed.
                        Logger.Log(ex);
                        cBackupControl.Restore();
                        BreakInstall();
                        break;
                    }
                    finally
                    {
                        msData.Close();
                        msData.Dispose();
                    }
                    // Checked again after unpacking, since a cancel during extraction is only seen
                    // here.
                    if (IsBreak) break;

                    InstallProgress?.Invoke("Восстанавливаем предыдущее состояние...", 0);
                    cBackupControl.Restore();
                    if (InstallProgress != null) System.Threading.Thread.Sleep(1000);
                    if (IsBreak) break;

                    InstallProgress?.Invoke("Записываем информацию для удаления программы...", 0);
                    // Registers the uninstaller entry. Uninstall calls CreateUninstaller(false) to
                    // remove it.
                    ClassHelper.SaveMy();
                    ClassHelper.CreateUninstaller(true);
                    if (InstallProgress != null) System.Threading.Thread.Sleep(1000);
                    if (IsBreak) break;

                    InstallProgress?.Invoke("Установка плагина Chrome...", 0);
                    // The browser, association and RDP steps are each wrapped so that a failure is
                    // only logged. SaveMy, CreateUninstaller and the shortcut step are not
                    // wrapped. An exception there skips all later steps, yet the finally still
                    // reports a completed install because IsBreak stays false.
                    try { InstallPluginChrome(); }
                    catch (Exception ex) { Logger.Log(ex); }
                    if (InstallProgress != null) System.Threading.Thread.Sleep(1000);
                    if (IsBreak) break;

                    InstallProgress?.Invoke("Создаем ассоциации...", 0);
                    try { InstallFileAssociation(); }
                    catch (Exception ex) { Logger.Log(ex); }
                    if (InstallProgress != null) System.Threading.Thread.Sleep(1000);
                    if (IsBreak) break;

                    InstallProgress?.Invoke("Регистрация RDP клиента...", 0);
                    try { InstallPluginRDP(); }
                    catch (Exception ex) { Logger.Log(ex); }
                    if (InstallProgress != null) System.Threading.Thread.Sleep(1000);
                    if (IsBreak) break;

                    InstallProgress?.Invoke("Создаем ярлыки к программе...", 0);
                    // Each returned shortcut path is added to or removed from the desktop and the
                    // Start menu according to the two flags.
                    string[] filePaths = ClassHelper.CreateShortcut(true);
                    if (filePaths != null)
                    {
                        foreach (string filePath in filePaths)
                        {
                            ClassHelper.ShortcutDesktop(filePath, IsDesktopShortcut);
                            ClassHelper.ShortcutStartMenu(filePath, IsStartShortcut);
                        }
                    }
                    if (InstallProgress != null) System.Threading.Thread.Sleep(1000);
                    if (IsBreak) break;

                    // These last actions have no IsBreak check after them. The remote-debug rule
                    // opens when the setting is on or the install is unattended. Without
                    // Program.cSetting no firewall rule is touched.
                    if (IsCurrentUser) StartRemote();
                    if (Program.cSetting != null)
                    {
                        if (Program.cSetting.OpenPortRemoteDebug || !IsAttended)
                        {
                            StartOpenPortRemoteDebug();
                        }
                        if (Program.cSetting.OpenPortVNCServer)
                        {
                            StartOpenPortVNCServer();
                        }
                    }
                    // Ends the single pass normally.
                    break;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
            finally
            {
                // Exactly one of these callbacks runs. BreakInstall swaps in a callback that runs
                // a full uninstall on this worker thread, with the backup control still alive.
                if (doInstallCompleted != null && !IsBreak) doInstallCompleted();
                if (doBreakCompleted != null && IsBreak) doBreakCompleted();

                // An Uninstall-tagged backup control is kept for later uninstall calls.
                if (cBackupControl.BackupCreator == ClassBackupControl.BackupCreatorEnum.Install)
                {
                    cBackupControl.Dispose();
                    cBackupControl = null;
                }
            }
        }
        /// <summary>
        /// Maps the .robot extension to the executable and icon in the install folder. Exceptions
        /// reach the caller, which logs them and carries on.
        /// </summary>
        private void InstallFileAssociation()
        {
            string installPath = ClassHelper.GetInstallPath();
            string iconpath = Path.Combine(installPath, Const.MainIcon2);
            string filepath = Path.Combine(installPath, Const.MainFile3);

            FileAssociations.FileAssociation robotFileAssociation = new FileAssociations.FileAssociation
            {
                Extension = ".robot",
                ProgId = "ZenratoRPA_Robot_File",
                FileTypeDescription = "Zenrato RPA Robot File",
                ExecutableFilePath = filepath,
                IconFilePath = iconpath
            };
            FileAssociations.EnsureAssociationsSet(robotFileAssociation);
        }
        /// <summary>
        /// Starts the remote client right away, and only inside a terminal-server session. It uses
        /// the same argument the logon task gets, so the current session need not wait for the next
        /// logon. The process is not waited for.
        /// </summary>
        private void StartRemote()
        {
            try
            {
                string installPath = ClassHelper.GetInstallPath();
                string exeFilePath = Path.Combine(installPath, Const.RDPRemote);

                if (SystemInformation.TerminalServerSession)
                {
                    string arguments;
                    if (IsAttended)
                    {
                        arguments = "-startrdpclient";
                    }
                    else
                    {
                        arguments = "-startunattended";
                    }

                    Process.Start(exeFilePath, arguments);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }
        /// <summary>
        /// Deletes and re-adds a named firewall rule through a helper executable in the install
        /// folder, passing two port numbers. Every failure, including a missing executable, is
        /// swallowed.
        /// </summary>
        private void StartOpenPortVNCServer()
        {
            string installPath = ClassHelper.GetInstallPath();
            string exeFilePath = Path.Combine(installPath, Const.FirewallManagement);
            try
            {
                try
                {
                    // The existing rule is deleted first so repeated installs do not stack
                    // duplicate rules. The delete is waited for, so it can't remove the new rule.
                    string arguments = "-delete ZenratoVNCServer";
                    // Process.Start can return null, which the null-conditional call skips instead
                    // of waiting.
                    Process.Start(exeFilePath, arguments)?.WaitForExit();
                }
                catch { }
                try
                {
                    string arguments = string.Format("-add ZenratoVNCServer {0} {1}", 5907, 5908);
                    // The add is started and not waited for, so the install can finish before the
                    // rule exists.
                    Process.Start(exeFilePath, arguments);
                }
                catch { }
            }
            catch { }
        }
        /// <summary>
        /// Same delete-then-add pattern as the VNC rule, with its own rule name and ports.
        /// </summary>
        private void StartOpenPortRemoteDebug()
        {
            string installPath = ClassHelper.GetInstallPath();
            string exeFilePath = Path.Combine(installPath, Const.FirewallManagement);
            try
            {
                try
                {
                    string arguments = "-delete ZenratoRemoteDebug";
                    Process.Start(exeFilePath, arguments)?.WaitForExit();
                }
                catch { }
                try
                {
                    string arguments = string.Format("-add ZenratoRemoteDebug {0} {1}", 18930, 18931);
                    Process.Start(exeFilePath, arguments);
                }
                catch { }
            }
            catch { }
        }

        /// <summary>
        /// The task registration, the first registration tool and the elevated-only tool are each
        /// in their own try, so one failing does not stop the others. The older logout task is
        /// removed first.
        /// </summary>
        private void InstallPluginRDP()
        {
            UninstallPluginRDPUnused();

            string installPath = ClassHelper.GetInstallPath();
            string exeFilePath = Path.Combine(installPath, Const.RDPRemote);
            string serviceActivatePath = Path.Combine(installPath, Const.RDPRemoteRegister);
            string exeFileRegister = Path.Combine(installPath, Const.CitrixRegister);

            try
            {
                // The account name as Windows reports it, for example with a domain prefix. It is
                // the user both triggers and the principal refer to.
                string auto = WindowsIdentity.GetCurrent().Name;
                // The task name keeps the account text as TrimAll gives it, for example
                // "ZenratoRPALogonUsers" for the group install.
                string users = IsCurrentUser ? auto : "Users";
                string name = "ZenratoRPALogon" + ClassSystem.TrimAll(users);

                using (TaskService ts = TaskService.Instance)
                {
                    using (TaskDefinition td = ts.NewTask())
                    {
                        // Per-user mode runs with that account's interactive token. It triggers
                        // both on a remote connect to its session and on its logon.
                        if (IsCurrentUser)
                        {
                            td.Principal.UserId = auto;
                            td.Principal.LogonType = TaskLogonType.InteractiveToken;
                            td.Principal.RunLevel = TaskRunLevel.LUA;  // работает только так (без прав администратора), это нужно чтобы компоненты могли работать

                            td.Principal.ProcessTokenSidType = TaskProcessTokenSidType.Default; // этот режим должен работать, так как он требует минимально прав

                            td.Triggers.Add(new SessionStateChangeTrigger()
                            {
                                StateChange = TaskSessionStateChangeType.RemoteConnect,
                                UserId = auto
                            }); // через веб приходится запускать после присоединения, так как к этому типу сессии ничего не присоединяется
                            td.Triggers.Add(new LogonTrigger()
                            {
                                UserId = auto
                            });
                        }
                        else
                        {
                            // Group mode uses the SID string of the built-in Users group. Its
                            // triggers carry no user, so they fire for any member.
                            SecurityIdentifier sid = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
                            td.Principal.GroupId = sid.Value;
                            td.Principal.LogonType = TaskLogonType.Group; // также не работает в HTML5 Escape (но не каждому пользователю, только localUser)
                            td.Principal.RunLevel = TaskRunLevel.LUA;  // работает только так (без прав администратора), это нужно чтобы компоненты могли работать

                            td.Principal.ProcessTokenSidType = TaskProcessTokenSidType.Default; // этот режим должен работать, так как он требует минимально прав

                            td.Triggers.Add(new SessionStateChangeTrigger()
                            {
                                StateChange = TaskSessionStateChangeType.RemoteConnect,
                                UserId = null
                            }); // через веб приходится запускать после присоединения, так как к этому типу сессии ничего не присоединяется
                            td.Triggers.Add(new LogonTrigger());
                        }


                        if (IsAttended)
                        {
                            // The argument matches the one StartRemote uses for the same
                            // IsAttended value.
                            td.Actions.Add(new ExecAction(exeFilePath, @"-startrdpclient", null));
                        }
                        else
                        {
                            td.Actions.Add(new ExecAction(exeFilePath, @"-startunattended", null));
                        }


                        // Removes battery limits and the run-time limit. Parallel lets a second
                        // session start its own copy while an earlier one is still running.
                        td.Settings.DisallowStartIfOnBatteries = false;
                        td.Settings.StopIfGoingOnBatteries = false;
                        td.Settings.DeleteExpiredTaskAfter = TimeSpan.Zero;
                        td.Settings.ExecutionTimeLimit = TimeSpan.Zero;
                        td.Settings.MultipleInstances = TaskInstancesPolicy.Parallel;


                        td.Settings.IdleSettings.StopOnIdleEnd = false;

                        // CreateOrUpdate replaces a task of the same name, so installing again
                        // updates the existing task instead of failing. No password is stored.
                        ts.RootFolder.RegisterTaskDefinition(name, td, TaskCreation.CreateOrUpdate,
                            IsCurrentUser ? td.Principal.UserId : td.Principal.GroupId,
                            null,
                            td.Principal.LogonType,
                            null);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }

            try
            {
                // Not run in silent modes, and not in unattended mode.
                if (
                    (CurrentState != StateEnum.SilentInstall && CurrentState != StateEnum.SilentUninstall)
                    && IsAttended
                )
                {
                    Process.Start(serviceActivatePath);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }

            try
            {
                // This tool starts only when the installer process itself is elevated.
                if (UacHelper.IsProcessElevated)
                {
                    Process.Start(exeFileRegister);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }
        /// <summary>
        /// Deletes only the per-user task with the "ZenratoRPALogout" prefix. If it is missing,
        /// nothing happens.
        /// </summary>
        private void UninstallPluginRDPUnused()
        {
            try
            {
                string auto = WindowsIdentity.GetCurrent().Name;
                string name = "ZenratoRPALogout" + ClassSystem.TrimAll(auto);
                using (TaskService ts = TaskService.Instance)
                {
                    using (Microsoft.Win32.TaskScheduler.Task tsk = ts.GetTask(name))
                    {
                        if (tsk != null)
                        {
                            ts.RootFolder.DeleteTask(name, false);
                        }
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// Writes the extension entries under two HKCU paths in the 64-bit view, one of them under
        /// Wow6432Node. Each holds the packed extension path, version and update URL. Then it
        /// registers a native messaging host. Each extension path fails on its own; a failure in
        /// the native host write ends the method.
        /// </summary>
        private void InstallPluginChrome()
        {
            string installPath = ClassHelper.GetInstallPath();
            string pathPluginChrome = Path.Combine(installPath, "Robot", "Chrome", "plugin.crx");
            string pathNativeChrome = Path.Combine(installPath, "Robot", "Chrome", "processagentsherparpa_chrome.json");

            try
            {
                RegistryKey sub = null;
                RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);

                try
                {
                    sub = localKey.CreateSubKey(@"SOFTWARE\Wow6432Node\Google\Chrome\Extensions\" + ChromeExtensionId, RegistryKeyPermissionCheck.ReadWriteSubTree);
                    sub.SetValue("path", pathPluginChrome, RegistryValueKind.String);
                    sub.SetValue("version", Const.PluginVersion, RegistryValueKind.String);
                    sub.SetValue("update_url", "https://clients2.google.com/service/update2/crx", RegistryValueKind.String);
                    sub.Dispose();
                }
                catch { }

                try
                {
                    sub = localKey.CreateSubKey(@"SOFTWARE\Google\Chrome\Extensions\" + ChromeExtensionId, RegistryKeyPermissionCheck.ReadWriteSubTree);
                    sub.SetValue("path", pathPluginChrome, RegistryValueKind.String);
                    sub.SetValue("version", Const.PluginVersion, RegistryValueKind.String);
                    sub.SetValue("update_url", "https://clients2.google.com/service/update2/crx", RegistryValueKind.String);
                    sub.Dispose();
                }
                catch { }

                RegistryKey currenUserKey;
                currenUserKey = Registry.CurrentUser;
                sub = currenUserKey.CreateSubKey(@"Software\Google\Chrome\NativeMessagingHosts\processagent.sherparpa", RegistryKeyPermissionCheck.ReadWriteSubTree);
                // The default value of the host key holds the path of the host's JSON manifest.
                sub.SetValue(null, pathNativeChrome, RegistryValueKind.String);
                sub.Dispose();

                localKey.Dispose();
            }
            catch { }
        }

        /// <summary>
        /// Leaves only the uninstall callback set. It creates an Uninstall-tagged backup control
        /// unless one still exists from an install in progress.
        /// </summary>
        internal async Task StartUninstall(Action uninstallCompleted)
        {
            doInstallCompleted = null;
            doUninstallCompleted = uninstallCompleted;
            doBreakCompleted = null;

            if (cBackupControl == null)
                cBackupControl = new ClassBackupControl(ClassBackupControl.BackupCreatorEnum.Uninstall);

            await Task.Run(() =>
            {
                StartUninstallAsync(UninstallFlags.Default);
            });
        }
        /// <summary>
        /// The whole removal is in one try, so a failure skips the rest silently. The completion
        /// callback below still runs.
        /// </summary>
        private void StartUninstallAsync(UninstallFlags flag)
        {
            try
            {
                ClassHelper.WaitCloseProgram();

                string installPath = GetLastInstallPath();
                // GetLastInstallPath returns an empty string both when nothing is stored and when
                // reading fails. In either case the current install path is used.
                if (installPath.Length == 0) installPath = ClassHelper.GetInstallPath();

                // Backup and Restore wrap the clearing of the folder. ClearDirectory gets the
                // three folder names given after the path.
                cBackupControl.Backup();

                try
                {
                    // Images, My Robots, Projects
                    ClassSystem.ClearDirectory(installPath, "Images", "MyRobots", "Projects");
                }
                catch { }

                cBackupControl.Restore();

                // CreateShortcut(false) supplies the paths, and each is removed from both the
                // desktop and the Start menu.
                string[] filePaths = ClassHelper.CreateShortcut(false);
                if (filePaths != null)
                {
                    foreach (string filePath in filePaths)
                    {
                        ClassHelper.ShortcutDesktop(filePath, false);
                        ClassHelper.ShortcutStartMenu(filePath, false);
                    }
                }

                ClassHelper.CreateUninstaller(false);
                UninstallPlugin();
                UninstallPluginRDP();

                // With an empty path, GetIsAlreadyInstall returns false next time.
                SetLastInstallPath("");
            }
            catch { }

            // Outside the try, so it runs even after a failed removal. On the break path this is
            // the action that was given to BreakInstall.
            if (doUninstallCompleted != null) doUninstallCompleted();
        }
        /// <summary>
        /// Removes both possible logon task names, since an install may have created the per-user
        /// task or the group task. It then asks the registration tool to deregister, except in
        /// silent modes.
        /// </summary>
        private void UninstallPluginRDP()
        {
            UninstallPluginRDPUnused();

            string installPath = ClassHelper.GetInstallPath();
            string serviceActivatePath = Path.Combine(installPath, Const.RDPRemoteRegister);

            try
            {
                string auto = WindowsIdentity.GetCurrent().Name;
                // Built the same way as the per-user name at install, so it is found only when
                // uninstalling under the same account that installed.
                string name = "ZenratoRPALogon" + ClassSystem.TrimAll(auto);
                using (TaskService ts = TaskService.Instance)
                {
                    using (Microsoft.Win32.TaskScheduler.Task tsk = ts.GetTask(name))
                    {
                        if (tsk != null)
                        {
                            ts.RootFolder.DeleteTask(name, false);
                        }
                    }
                }
            }
            catch { }
            try
            {
                string users = "Users";
                string name = "ZenratoRPALogon" + ClassSystem.TrimAll(users);
                using (TaskService ts = TaskService.Instance)
                {
                    using (Microsoft.Win32.TaskScheduler.Task tsk = ts.GetTask(name))
                    {
                        if (tsk != null)
                        {
                            ts.RootFolder.DeleteTask(name, false);
                        }
                    }
                }
            }
            catch { }
            try
            {
                if (
                    CurrentState != StateEnum.SilentInstall &&
                    CurrentState != StateEnum.SilentUninstall
                )
                {
                    Process.Start(serviceActivatePath, " -delete");
                }
            }
            catch { }
        }
        /// <summary>
        /// DeleteSubKey throws when a key is missing. Each delete has its own catch, so a missing
        /// key does not block the next one.
        /// </summary>
        private void UninstallPlugin()
        {
            try
            {
                RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
                try { localKey.DeleteSubKey(@"SOFTWARE\Wow6432Node\Google\Chrome\Extensions\" + ChromeExtensionId); }
                catch { }
                try { localKey.DeleteSubKey(@"SOFTWARE\Google\Chrome\Extensions\" + ChromeExtensionId); }
                catch { }
            }
            catch { }
            try
            {
                RegistryKey currenUserKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
                currenUserKey.DeleteSubKey(@"Software\Google\Chrome\NativeMessagingHosts\processagent.sherparpa");
                currenUserKey.Dispose();
            }
            catch { }
        }
        /// <summary>
        /// Swaps the callbacks before raising IsBreak. When the worker reaches its next checkpoint,
        /// its finally runs the break callback, which runs a full uninstall, and that uninstall
        /// ends by calling breakCompleted.
        /// </summary>
        internal void BreakInstall(Action breakCompleted)
        {
            doInstallCompleted = null;
            doUninstallCompleted = breakCompleted;
            doBreakCompleted = () => {
                StartUninstallAsync(UninstallFlags.Default);
            };

            IsBreak = true;
        }
        /// <summary>
        /// The default cancel rolls back and then exits the application.
        /// </summary>
        internal void BreakInstall()
        {
            BreakInstall(BreakInstallCompleted);
        }
        private void BreakInstallCompleted()
        {
            Application.Exit();
        }

        /// <summary>
        /// CreateSubKey opens the key, or creates it if missing. Formatting with "{0}" turns the
        /// stored object into a string.
        /// </summary>
        private string GetLastInstallPath()
        {
            try
            {
                using (RegistryKey rk = Registry.CurrentUser)
                {
                    using (RegistryKey subkey = rk.CreateSubKey(@"SOFTWARE\RallaVex", RegistryKeyPermissionCheck.ReadWriteSubTree))
                    {
                        object value = subkey.GetValue("LastInstallPath", "");
                        return string.Format("{0}", value);
                    }
                }
            }
            catch
            {
                return "";
            }
        }
        /// <summary>
        /// An empty string marks the program as not installed.
        /// </summary>
        private void SetLastInstallPath(string path)
        {
            try
            {
                using (RegistryKey rk = Registry.CurrentUser)
                {
                    using (RegistryKey subkey = rk.CreateSubKey(@"SOFTWARE\RallaVex", RegistryKeyPermissionCheck.ReadWriteSubTree))
                    {
                        subkey.SetValue("LastInstallPath", path);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Writes the language under the product key in both HKCU and HKLM; writing HKLM usually
        /// needs elevation, and any failure is swallowed. It then replaces every en-US and ru-RU in
        /// settings.json with lang. With lang "ru-RU", en-US becomes ru-RU and the second replace
        /// changes nothing. A missing file throws and is ignored.
        /// </summary>
        private void SetDefaultLanguage(string lang)
        {
            try
            {
                using (RegistryKey rk = Registry.CurrentUser)
                {
                    using (RegistryKey subkey = rk.CreateSubKey(@"SOFTWARE\ZenratoRPA", RegistryKeyPermissionCheck.ReadWriteSubTree))
                    {
                        subkey.SetValue("DefaultLanguage", lang);
                    }
                }
            }
            catch { }
            try
            {
                using (RegistryKey hklm = Registry.LocalMachine)
                {
                    using (RegistryKey subkey = hklm.CreateSubKey(@"SOFTWARE\ZenratoRPA", RegistryKeyPermissionCheck.ReadWriteSubTree))
                    {
                        subkey.SetValue("DefaultLanguage", lang);
                    }
                }
            }
            catch { }
            try
            {
                string appDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Zenrato RPA Data");
                string settingDir = Path.Combine(appDir, "SettingDesigner");
                string settingFile = Path.Combine(settingDir, "settings.json");
                string settingData = File.ReadAllText(settingFile, System.Text.Encoding.UTF8);
                settingData = settingData.Replace("en-US", lang);
                settingData = settingData.Replace("ru-RU", lang);
                File.WriteAllText(settingFile, settingData, System.Text.Encoding.UTF8);
            }
            catch { }
        }

        /// <summary>
        /// When nothing is stored, the default "True" is used, and any error also gives true.
        /// </summary>
        private bool GetLastIsAttended()
        {
            try
            {
                using (RegistryKey rk = Registry.CurrentUser)
                {
                    using (RegistryKey subkey = rk.CreateSubKey(@"SOFTWARE\RallaVex", RegistryKeyPermissionCheck.ReadWriteSubTree))
                    {
                        object value = subkey.GetValue("LastIsAttended", "True");
                        return ClassSystem.ToBoolean(value);
                    }
                }
            }
            catch
            {
                return true;
            }
        }
        public void SetLastIsAttended(bool value)
        {
            try
            {
                using (RegistryKey rk = Registry.CurrentUser)
                {
                    using (RegistryKey subkey = rk.CreateSubKey(@"SOFTWARE\RallaVex", RegistryKeyPermissionCheck.ReadWriteSubTree))
                    {
                        // Stored as bool.ToString(), that is "True" or "False", the same form as
                        // the default read above.
                        subkey.SetValue("LastIsAttended", value.ToString());
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// Same pattern as GetLastIsAttended, under its own value name.
        /// </summary>
        private bool GetLastIsCurrentUser()
        {
            try
            {
                using (RegistryKey rk = Registry.CurrentUser)
                {
                    using (RegistryKey subkey = rk.CreateSubKey(@"SOFTWARE\RallaVex", RegistryKeyPermissionCheck.ReadWriteSubTree))
                    {
                        object value = subkey.GetValue("LastIsCurrentUser", "True");
                        return ClassSystem.ToBoolean(value);
                    }
                }
            }
            catch
            {
                return true;
            }
        }
        public void SetLastIsCurrentUser(bool value)
        {
            try
            {
                using (RegistryKey rk = Registry.CurrentUser)
                {
                    using (RegistryKey subkey = rk.CreateSubKey(@"SOFTWARE\RallaVex", RegistryKeyPermissionCheck.ReadWriteSubTree))
                    {
                        subkey.SetValue("LastIsCurrentUser", value.ToString());
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// Uses OpenSubKey, so checking never creates the key. A missing key gives false.
        /// </summary>
        public bool GetIsAlreadyInstall()
        {
            try
            {
                using (RegistryKey rk = Registry.CurrentUser)
                {
                    using (RegistryKey subkey = rk.OpenSubKey(@"SOFTWARE\RallaVex", RegistryKeyPermissionCheck.ReadSubTree))
                    {
                        if (subkey == null) return false;
                        object value = subkey.GetValue("LastInstallPath", "");
                        return !string.IsNullOrEmpty(string.Format("{0}", value));
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Forms are chosen by GetCurrentForm from this value. The silent states have no form and
        /// only change which install steps run.
        /// </summary>
        public enum StateEnum
        {
            Startup,
            MainScreen,
            EditSetting,
            EditProxy,
            ConfirmLicense,
            ProgressInstall,
            InstallSuccess,
            Uninstall,
            SilentInstall,
            SilentUninstall,
            Exit
        }

        /// <summary>
        /// StartInstall combines both bits, giving 3. StartUninstall and the break path pass
        /// Default.
        /// </summary>
        [Flags]
        public enum UninstallFlags
        {
            Default = 0,
            NoUninstallPluginRDP = 1,
            NoUninstallPlugin = 2
        }
    }
}
