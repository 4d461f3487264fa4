using System;
using System.Windows.Forms;

namespace RallaVex
{
    internal static class Program
    {
        internal static ClassWork cWork = null;
        internal static ClassSetting cSetting { get; set; } = null;
        internal static string AppTitle = "Установка " + Const.ProductName;

        /// <summary>
        /// Reads the switches into cWork, runs a silent install or uninstall without forms, or
        /// shows the form of each state until a form leaves none or the state is Exit.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            ClassCommandLine.Parse(Environment.GetCommandLineArgs());

            cWork = new ClassWork();
            cWork.Initialize();

            if (ClassCommandLine.Current) cWork.IsCurrentUser = true;
            if (ClassCommandLine.All) cWork.IsCurrentUser = false;
            if (ClassCommandLine.Attended) cWork.IsAttended = true;
            if (ClassCommandLine.Unattended) cWork.IsAttended = false;

            if (ClassCommandLine.Silent)
            {
                if (ClassCommandLine.Uninstall)
                {
                    cWork.CurrentState = ClassWork.StateEnum.SilentUninstall;
                    cWork.StartUninstall(null).Wait();
                }
                else
                {
                    cWork.CurrentState = ClassWork.StateEnum.SilentInstall;
                    // Recorded as the main screen records them, so that a later uninstall takes the same scope.
                    cWork.SetLastIsAttended(cWork.IsAttended);
                    cWork.SetLastIsCurrentUser(cWork.IsCurrentUser);
                    cWork.StartInstall(null).Wait();
                }
                return;
            }
            if (ClassCommandLine.Uninstall) cWork.CurrentState = ClassWork.StateEnum.Uninstall;

            Form form;
            while (cWork.CurrentState != ClassWork.StateEnum.Exit && (form = cWork.GetCurrentForm()) != null)
            {
                Application.Run(form);
            }
        }
    }
}
