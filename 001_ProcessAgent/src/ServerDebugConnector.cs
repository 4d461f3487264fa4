/*
 * Hosts a server debug connector for the current interactive session and blocks until it is told
 * to stop. Ctrl+C, process exit or a signal on the per-session control handle all cancel one
 * shared token, which ConnectorHost.Run watches. While the connector runs, it calls Heartbeat with
 * a status code to report this machine, its license and its version to the server.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using MainHelpers;
using Rest;
using Sherpa.RemoteDebug;

namespace ProcessAgent
{
    internal static class ServerDebugConnector
    {
        internal static int Run(ConnectorProfile profile)
        {
            // Session 0 and below is the non-interactive services session, so the method exits
            // with 2, the same code used when another instance is already running.
            if (System.Diagnostics.Process.GetCurrentProcess().SessionId <= 0)
                return 2;

            bool created;
            // The mutex name includes Program.ThisSID, so only one connector runs per SID. When
            // created is false, another holder exists and the method returns 2 without starting
            // anything.
            using (var single = new Mutex(true, "SherpaServerDebugConnector" + Program.ThisSID, out created))
            {
                if (!created)
                    return 2;

                Program.cSetting = new ClassSetting();
                Program.cSetting.LoadRobotSetting();

                using (var stopSource = new CancellationTokenSource())
                using (var control = ConnectorControl.Create(Program.ThisSID, Program.ThisPID))
                using (var connector = new ConnectorHost(
                    profile,
                    MainHelpers.Paths.FileRobot,
                    ClassRegister.VerifyExistingLocalLicense,
                    status => Heartbeat(profile, status)))
                {
                    ConsoleCancelEventHandler onCancel = (sender, args) =>
                    {
                        // Setting Cancel keeps Ctrl+C from killing the process. Run can then
                        // return normally through the finally block and the using disposals.
                        args.Cancel = true;
                        stopSource.Cancel();
                    };
                    EventHandler onExit = (sender, args) =>
                    {
                        stopSource.Cancel();
                        // On process exit the handler disposes the connector directly instead of
                        // waiting for Run to return.
                        connector.Dispose();
                    };
                    Console.CancelKeyPress += onCancel;
                    AppDomain.CurrentDomain.ProcessExit += onExit;
                    // Waits once, with no timeout, for the control handle to be signalled and then
                    // cancels the token. The callback may fire after stopSource has been disposed,
                    // which is why ObjectDisposedException is swallowed.
                    var registration = ThreadPool.RegisterWaitForSingleObject(
                        control,
                        (state, timedOut) =>
                        {
                            try { stopSource.Cancel(); }
                            catch (ObjectDisposedException) { }
                        },
                        null,
                        Timeout.Infinite,
                        true);
                    try
                    {
                        return connector.Run(stopSource.Token);
                    }
                    finally
                    {
                        // The wait registration and the event handlers are removed before the
                        // using blocks dispose stopSource, control and the connector.
                        registration.Unregister(null);
                        Console.CancelKeyPress -= onCancel;
                        AppDomain.CurrentDomain.ProcessExit -= onExit;
                    }
                }
            }
        }

        /// <summary>
        /// Sends a synchronous form POST with 5-second timeouts, no redirects and strict
        /// certificate checking. Authorization is Basic with only the Base64 of the robot GUID. The
        /// JSON reply comes back as a dictionary.
        /// </summary>
        private static Dictionary<string, object> Heartbeat(ConnectorProfile profile, int status)
        {
            using (var req = new HttpRequest())
            {
                req.AllowInvalidServerCertificate = false;
                req.FollowRedirects = false;
                req.Timeout = 5000;
                req.ConnectTimeout = 5000;
                req.ReadWriteTimeout = 5000;
                req.Authorization = "Basic " + ClassSystem.ToBase64(profile.RobotGuid);
                req.AddParam("RobotGUID", profile.RobotGuid);
                req.AddParam("Machine", Environment.MachineName);
                req.AddParam("IP", ClassSystem.GetIP());
                req.AddParam("MAC", ClassSystem.GetMAC());
                req.AddParam("Timezone", ClassSystem.GetTimezone());
                req.AddParam("Status", status);
                req.AddParam("JobGUID", "");
                req.AddParam("JobName", "");
                req.AddParam("JobType", 0);
                req.AddParam("CInfo", ClassRegister.ExistingComputerInfo);
                req.AddParam("LicenseString", ClassRegister.ExistingLicensePrefix);
                // A DateTime of unspecified kind is treated as local time when converted to Unix
                // seconds.
                req.AddParam("LicenseExpiration", new DateTimeOffset(ClassRegister.Expiring).ToUnixTimeSeconds().ToString());
                req.AddParam("RuntimeV", Program.GetFullVersion());
                // The flag is 0 when status equals StatusStarting or 0, and 1 for any other
                // status; for example, status 0 sends 0.
                req.AddParam(
                    "ServerDebugProtocol",
                    status == ConnectorHost.StatusStarting || status == 0 ? 0 : 1);
                // Trimming the trailing slash ensures a server URI ending in "/" gives exactly one
                // slash before api/robot/heartbeat.
                var response = req.Post(profile.Server.AbsoluteUri.TrimEnd('/') + "/api/robot/heartbeat").ToString();
                return Protocol.Json().Deserialize<Dictionary<string, object>>(response);
            }
        }
    }
}
