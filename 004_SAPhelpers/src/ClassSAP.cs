/*
 * Locates the running SAP GUI through the Running Object Table, takes its scripting engine as a
 * GuiApplication and exposes its connections, sessions and child components to callers. Initialize
 * fills the guiApplication field that the connection methods read; GetSAPConnection,
 * GetCountConnection and GetInfoConnections call it themselves, while the list methods rely on it
 * having run. CreateConnection starts sapshcut.exe with login arguments and then polls
 * GetSAPConnection from the connection count taken before launch, so the first connection at or
 * past that index is returned as the new one. Failures are mostly caught and turned into null,
 * zero, false, empty or error results rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices.ComTypes;
using SAPFEWSELib;
using SapROTWr;
using SimpleLogger;
using SimpleLogger.Logging.Handlers;

namespace SAPhelpers
{
    public class ClassSAP
    {
        /// <summary>
        /// Scripting engine root set by Initialize; while it is null, the methods that do not call
        /// Initialize themselves fail inside their try blocks and return empty results.
        /// </summary>
        private GuiApplication guiApplication = null;
        /// <summary>
        /// Makes the log handler setup run once per instance, even when no handler was added; only
        /// the engine lookup is repeated on later calls.
        /// </summary>
        Boolean IsLogInitialized = false;

        [STAThread]
        public Boolean Initialize()
        {
            if (!IsLogInitialized)
            {
                // A file log handler is added only when Paths.IsLorrotixTest is true, and any
                // failure while adding it is ignored so logging problems do not stop
                // initialization.
                if (Paths.IsLorrotixTest)
                {
                    try
                    {
                        String pathLog = Paths.PathLog;
                      Logger.LoggerHandlerManager.AddHandler(new FileLoggerHandler("sap.log", pathLog, 3, 20000000));
                        Logger.Log("ClassSAP create");
                    }
                    catch { }
                }
                IsLogInitialized = true;
            }

            try
            {
                // A null SAPGUI entry means no entry was found, so false is returned and
                // guiApplication keeps its previous value.
                CSapROTWrapper sapROTWrapper = new CSapROTWrapper();
                Object rot = sapROTWrapper.GetROTEntry("SAPGUI");
                if (rot == null)
                {
                    Logger.Log("SAPGUI is null");
                    return false;
                }

                object engine = null;
                try
                {
                    // GetScriptingEngine is called late-bound because the ROT entry is a plain
                    // object; the cast below throws if the result is not a GuiApplication, and the
                    // outer handler turns that into false.
                    engine = rot.GetType().InvokeMember("GetScriptingEngine", BindingFlags.InvokeMethod, null, rot, null);
                }
                catch (Exception ex)
                {
                    Logger.Log(ex);
                    return false;
                }
                guiApplication = (GuiApplication)engine;

                return true;
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
                return false;
            }
        }

        /// <summary>
        /// Returns the first sapshcut.exe found anywhere below pth in enumeration order, or an
        /// empty string when there is none; the loop returns on its first item.
        /// </summary>
        private String GetSapExeFl(String pth)
        {
            foreach (String sFl in Directory.EnumerateFiles(pth, "sapshcut.exe", SearchOption.AllDirectories))
            {
                return sFl;
            }
            return "";
        }

        /// <summary>
        /// Backslash-escapes double quotes so a value cannot close its quoted command-line argument
        /// early, for example ab"c becomes ab\"c. Null stays null and is interpolated as empty
        /// text.
        /// </summary>
        private static String EscapeArg(String value)
        {
            return value?.Replace("\"", "\\\"");
        }

        /// <summary>
        /// Launches sapshcut.exe and waits up to timeout seconds for a new connection. The count
        /// taken before launch is the index GetSAPConnection searches from, so connections that
        /// already existed are skipped. Returns null when no executable is found, nothing appears
        /// in time, or anything throws.
        /// </summary>
        public SAPConnection CreateConnection(String server, String sid, String clientid, String user, String password, String language, Int32 timeout, String connectionName = "")
        {
            try
            {
                Int32 ic = GetCountConnection();
                Logger.Log($"WaitConnection: {ic}");
                String pathExe = "";
                String pathSap = "";
                // Takes the first directory named SAP under Program Files (x86) and searches it
                // recursively; only if that yields no executable is the same tried under Program
                // Files.
                foreach (String dir in Directory.EnumerateDirectories(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "SAP"))
                {
                    pathSap = dir;
                    break;
                }
                if (pathSap.Length != 0)
                {
                    pathExe = GetSapExeFl(pathSap);
                }
                if (pathExe.Length == 0)
                {
                    pathSap = "";
                    foreach (String dir in Directory.EnumerateDirectories(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "SAP"))
                    {
                        pathSap = dir;
                        break;
                    }
                }
                if (pathSap.Length != 0)
                {
                    pathExe = GetSapExeFl(pathSap);
                }
                if (pathExe.Length == 0) return null;

                String strParam = "";
                String passwordArg = EscapeArg(password);
                // With no connectionName the server, system and client are passed directly;
                // otherwise the connection is named through -desc and server and system are not
                // passed.
                if (string.IsNullOrWhiteSpace(connectionName))
                {
                    strParam = $"-guiparam=\"{EscapeArg(server)}\" -system=\"{EscapeArg(sid)}\" -client=\"{EscapeArg(clientid)}\" -user=\"{EscapeArg(user)}\" -password=\"{passwordArg}\" -language={language}";
                }
                else
                {
                    strParam = $"-desc=\"{EscapeArg(connectionName)}\" -client=\"{EscapeArg(clientid)}\" -user=\"{EscapeArg(user)}\" -password=\"{passwordArg}\" -language={language}";
                }
                Logger.Log("strProg: " + pathExe.ToBase64());
                // The escaped password is replaced by asterisks before the parameters are logged.
                Logger.Log("strParam: " + strParam.Replace("-password=\"" + passwordArg + "\"", "-password=\"***\"").ToBase64());
                // Only the Process handle is disposed; the started program keeps running.
                Process.Start(pathExe, strParam)?.Dispose();
                // Polls every 3 s. With timeout 10 the budget is 10000 ms, checked with 10000,
                // 7000, 4000 and 1000 ms left, so four checks and 12 s of sleeping before null; a
                // timeout of zero or less makes no check at all.
                timeout *= 1000;
                while (timeout > 0)
                {
                    SAPConnection sapConnection = GetSAPConnection(ic);
                    if (sapConnection != null)
                    {
                        return sapConnection;
                    }
                    System.Threading.Thread.Sleep(3000);
                    timeout -= 3000;
                }
                return null;
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
                return null;
            }
        }


        /// <summary>
        /// Lists the GuiConnection items of the engine's Connections collection, skipping anything
        /// else; on an error the list keeps whatever was added before it.
        /// </summary>
        public List<GuiConnection> GetConnections()
        {
            List<GuiConnection> objs = new List<GuiConnection>();
            try
            {
                for (Int32 i = 0; i < guiApplication.Connections.Count; i++)
                {
                    GuiComponent guiComponent = guiApplication.Connections.ElementAt(i);
                    GuiConnection guiConnection = guiComponent as GuiConnection;

                    if (guiConnection != null)
                    {
                        objs.Add(guiConnection);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
            return objs;
        }


        /// <summary>
        /// Same walk as GetConnections, but wraps each GuiConnection in a new SAPConnection;
        /// GetInfoConnections builds its rows from this list.
        /// </summary>
        public List<SAPConnection> GetSapConnections()
        {
            List<SAPConnection> objs = new List<SAPConnection>();
            try
            {
                for (Int32 i = 0; i < guiApplication.Connections.Count; i++)
                {
                    GuiComponent guiComponent = guiApplication.Connections.ElementAt(i);
                    GuiConnection guiConnection = guiComponent as GuiConnection;

                    if (guiConnection != null)
                    {
                        objs.Add(new SAPConnection(guiConnection));
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
            return objs;
        }

        /// <summary>
        /// Appends to the caller's list instead of returning a new one, so existing entries are
        /// kept; a null list throws on the first add, which is logged.
        /// </summary>
        public void GetConnections(ref List<Object> connections)
        {
            try
            {
                for (Int32 i = 0; i < guiApplication.Connections.Count; i++)
                {
                    GuiComponent guiComponent = guiApplication.Connections.ElementAt(i);
                    GuiConnection guiConnection = guiComponent as GuiConnection;

                    if (guiConnection != null)
                    {
                        connections.Add(guiConnection);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }


        /// <summary>
        /// Reads Children late-bound so any SAP object with that member works, and keeps only items
        /// of type T. Exceptions are swallowed, so a missing Children member or a result that is
        /// not a GuiComponentCollection yields an empty list.
        /// </summary>
        public List<T> GetChildren<T>(Object obj)
        {
            List<T> children = new List<T>();
            try
            {
                GuiComponentCollection gcc = ((dynamic)obj).Children as GuiComponentCollection;
                for (Int32 i = 0; i < gcc.Count; i++)
                {
                    GuiComponent component = gcc.ElementAt(i);
                    if (component is T)
                    {
                        // The cast goes through Object because GuiComponent cannot be converted
                        // directly to an unconstrained T.
                        T child = (T)(Object)component;
                        children.Add(child);
                    }
                }
            }
            catch { }
            return children;
        }

        /// <summary>
        /// Looks on every interface of _base for a method named actionname plus Params, e.g. Click
        /// becomes ClickParams, invokes the first match with no arguments and returns its Object[]
        /// result. When nothing matches or the call fails, an empty array is returned.
        /// </summary>
        public Object[] GetActionParams(SAPBase _base, String actionname)
        {
            try
            {
                actionname += "Params";
                Type[] interfaces = _base.GetType().GetInterfaces();
                foreach (Type i in interfaces)
                {
                    MethodInfo[] ms = i.GetMethods();
                    foreach (MethodInfo method in ms)
                    {
                        if (method.Name == actionname)
                        {
                            Object[] result = (Object[])method.Invoke(_base, new Object[] { });
                            return result;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
            return new Object[] { };
        }

        /// <summary>
        /// Returns the first GuiConnection at or after index, initializing on demand; null when
        /// initialization fails, index is at or past the end, or an error occurs.
        /// </summary>
        public SAPConnection GetSAPConnection(Int32 index)
        {
            if ((guiApplication == null) && (!Initialize())) return null;
            try
            {
                for (Int32 i = index; i < guiApplication.Connections.Count; i++)
                {
                    GuiComponent guiComponent = guiApplication.Connections.ElementAt(i);
                    GuiConnection guiConnection = guiComponent as GuiConnection;

                    if (guiConnection != null)
                    {
                        return new SAPConnection(guiConnection);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
            return null;
        }

        /// <summary>
        /// Returns 0 both when SAP is unavailable and on error, so 0 does not tell an empty
        /// connection list apart from a failure.
        /// </summary>
        public Int32 GetCountConnection()
        {
            if ((guiApplication == null) && (!Initialize())) return 0;
            try
            {
                return guiApplication.Connections.Count;
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
            return 0;
        }

        /// <summary>
        /// Returns a table of information about the current SAP connections and sessions.
        /// </summary>
        public InvokeResult GetInfoConnections()
        {
            try
            {
                DataTable table = null;

                // Initialize runs on every call, refreshing the engine reference; null rather than
                // an error result is returned when it fails or there are no connections.
                if (!Initialize()) return null;
                List<SAPConnection> connections = GetSapConnections();
                
                if (connections.Count == 0)
                {
                    return null;
                }

                // One row per GuiSession; the column order here must match the order of the values
                // passed to Rows.Add below.
                table = new DataTable();
                table.Columns.Add("ConnectionId", typeof(string));
                table.Columns.Add("ConnectionString", typeof(string));

                table.Columns.Add("SessionId", typeof(string));
                table.Columns.Add("SystemName", typeof(string));
                table.Columns.Add("Client", typeof(string));
                table.Columns.Add("User", typeof(string));
                table.Columns.Add("Transaction", typeof(string));
                table.Columns.Add("ApplicationServer", typeof(string));
                table.Columns.Add("SystemSessionId", typeof(string));
                table.Columns.Add("SessionNumber", typeof(string));
                table.Columns.Add("Language", typeof(string));
                table.Columns.Add("Program", typeof(string));
                table.Columns.Add("ScreenNumber", typeof(string));



                foreach (SAPConnection connection in connections)
                {
                    // Sessions are read from the connection's children; a child that is not a
                    // GuiSession is skipped, and an error while reading one session drops only
                    // that row.
                    GuiComponentCollection sessions = ((dynamic)connection.Connection).Children as GuiComponentCollection;
                    for (Int32 i = 0; i < sessions.Count; i++)
                    {
                        try
                        {
                            GuiComponent session = sessions.ElementAt(i);
                            GuiSession guiSession = session as GuiSession;
                            if (guiSession != null)
                            {                         
                                table.Rows.Add(
                                    connection.ConnectionId,
                                    connection.ConnectionString,
                                    guiSession.Id,
                                    guiSession.Info.SystemName,
                                    guiSession.Info.Client,
                                    guiSession.Info.User,
                                    guiSession.Info.Transaction,
                                    guiSession.Info.ApplicationServer,
                                    guiSession.Info.SystemSessionId,
                                    guiSession.Info.SessionNumber.ToString(),
                                    guiSession.Info.Language,
                                    guiSession.Info.Program,
                                    guiSession.Info.ScreenNumber.ToString()
                                    );
                            }
                        }
                        catch { }
                    }
                }
                return new InvokeResult(table);
            }
            catch (Exception ex)
            {
                // Errors outside the per-session try, such as a connection without a usable
                // Children collection, come back as an error result carrying the message.
                return new InvokeResult(ex.Message) { IsError = true };
            }
        }
    }
}
