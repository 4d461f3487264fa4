using System;
using System.Collections.Generic;
using System.Threading;

namespace Sherpa.RemoteDebug
{
    /// <summary>
    /// The orchestrator that a connector reports to, and the robot it reports as.
    /// </summary>
    public class ConnectorProfile
    {
        public ConnectorProfile(string server, string robotGuid)
        {
            Server = new Uri(server);
            RobotGuid = robotGuid;
        }

        public Uri Server { get; }
        public string RobotGuid { get; }
    }

    /// <summary>
    /// The event another process of the same user sets to stop that user's connector.
    /// </summary>
    public static class ConnectorControl
    {
        public static string Name(string sid, int pid) => "SherpaServerDebugConnectorStop" + sid + "_" + pid;

        public static EventWaitHandle Create(string sid, int pid) => new EventWaitHandle(false, EventResetMode.ManualReset, Name(sid, pid));
    }

    /// <summary>
    /// Runs the connector: checks the licence through the delegate it is given, then sends the
    /// heartbeat through the callback every Period until stopped. Run returns 0 when stopped and
    /// LicenseRefused when the licence check fails, before any heartbeat.
    /// </summary>
    public class ConnectorHost : IDisposable
    {
        public const int LicenseRefused = 3;
        /// <summary>The first heartbeat reports that the connector starts; later ones that it waits for a debugger.</summary>
        public const int StatusStarting = 1, StatusWaiting = 2;

        private readonly ConnectorProfile profile;
        private readonly string fileRobot;
        private readonly Func<string, bool> verifyLicense;
        private readonly Func<int, Dictionary<string, object>> heartbeat;
        private readonly ManualResetEventSlim stopped = new ManualResetEventSlim(false);
        private int disposed;

        public ConnectorHost(ConnectorProfile profile, string fileRobot, Func<string, bool> verifyLicense, Func<int, Dictionary<string, object>> heartbeat)
        {
            this.profile = profile;
            this.fileRobot = fileRobot;
            this.verifyLicense = verifyLicense;
            this.heartbeat = heartbeat;
        }

        public TimeSpan Period { get; set; } = TimeSpan.FromSeconds(30);

        public int Run(CancellationToken token)
        {
            if (!verifyLicense(fileRobot))
                return LicenseRefused;

            int status = StatusStarting;
            using (token.Register(() => stopped.Set()))
            {
                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        heartbeat(status);
                        status = StatusWaiting;
                    }
                    catch (Exception ex)
                    {
                        // An unreachable server is tried again on the next beat.
                        SimpleLogger.Logger.Log("Heartbeat to " + profile.Server + ": " + ex.Message);
                    }
                    stopped.Wait(Period);
                }
            }
            return 0;
        }

        public void Dispose()
        {
            if (Interlocked.Exchange(ref disposed, 1) == 1) return;
            stopped.Set();
            stopped.Dispose();
        }
    }
}
