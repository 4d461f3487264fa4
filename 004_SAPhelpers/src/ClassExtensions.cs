using System;
using System.Data;
using System.Linq;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace SAPhelpers
{
    public static class ClassExtensions
    {

        // possible to change the offset
        public const Int32 ThumbImageOffset = 10;

        /// <summary>
        /// Returns the cell value at the specified column and row coordinates, otherwise an empty string if the cell
        /// does not exist.
        /// </summary>
        /// <param name="table">The table containing the cell.</param>
        /// <param name="column">The column number.</param>
        /// <param name="row">The row number.</param>
        public static String GetCellValue(this DataTable table, Int32 column, Int32 row)
        {
            if (column < table.Columns.Count && row < table.Rows.Count) return String.Format("{0}", table.Rows[row][column]); else return "";
        }

        /// <summary>
        /// Sets the cell value at the specified column and row coordinates. Creates columns or rows if necessary.
        /// </summary>
        /// <param name="table">The table containing the cell.</param>
        /// <param name="column">The column number.</param>
        /// <param name="row">The row number.</param>
        /// <param name="value">The value to assign to the cell.</param>
        public static void SetCellValue(this DataTable table, Int32 column, Int32 row, String value)
        {
            while (column >= table.Columns.Count) table.Columns.Add(new DataColumn(String.Format("Column{0}", table.Columns.Count)));
            while (row >= table.Rows.Count) table.Rows.Add(table.NewRow());
            table.Rows[row][column] = value;
        }



        public static InvokeResult InvokeAction(this SAPBase _base, String actionname, Object[] parameters, Int32 waitServerFreeOfRequests = 180000, Object sessionObj = null)
        {
            if (_base == null) return new InvokeResult("SAP element is null") { IsError = true };

            InvokeResult finalResult = null;
            System.Threading.ManualResetEventSlim resultReady = new System.Threading.ManualResetEventSlim(false);

            // Only interactions that can trigger a server roundtrip need the busy-wait.
            // GetText/GetCellValue/Caption are read-only and must skip it: waiting for the
            // session to be idle after each of 100+ reads would add several seconds per read.
            Boolean needsBusyControl = actionname == "Click" || actionname == "PressEnter"
                || actionname == "DoubleClick" || actionname == "PressF4"
                || actionname == "SapEvent" || actionname == "Select"
                || actionname == "SetText" || actionname == "SetCellValue";
            Int32 paramCount = parameters?.Length ?? 0;

            // Pre-wait: how long to wait for any previous request to clear before firing this one.
            // Capped at 10 s regardless of the caller's value: a slow previous action can hold
            // Busy=true for a while, and the thread timeout below still covers the upper bound.
            Int32 preWaitMax = 10000;

            // Execution timeout: how long we allow the actual SAP call to run.
            // Uses the caller's value (default 180 s) so long-running transactions are not killed prematurely.
            Int32 execTimeoutMs = waitServerFreeOfRequests;

            // Post-wait: cap at 10 s regardless of caller's timeout - Busy usually clears quickly.
            Int32 postWaitMax = 10000;

            // Outer (final) timeout = pre-wait + exec timeout + 3 s.
            // It must always be > preWaitMax + execTimeoutMs so the outer wait never preempts the inner ones.
            // Extra +3 000 ms grace: the slept time inside the delegate can slightly
            // overshoot execTimeoutMs (each sleep is 100 ms and the check happens after),
            // so waiting exactly execTimeoutMs on resultReady could lose the race.
            Int32 outerTimeoutMs = preWaitMax + execTimeoutMs + 3000;

            // The worker runs as STA so the COM calls are made from a single-threaded apartment;
            // it is a background thread so a hung call does not keep the process alive after the
            // caller gives up.
            Thread thread = new Thread(() =>
            {
                Object sessionRef = null;
                IAsyncResult asyncResult = null;
                Func<Object> sapInvokeAction = null;
                Boolean resultCalculated = false;
                try
                {
                    MethodInfo targetMethod = null;
                    foreach (Type type in _base.GetType().GetInterfaces())
                    {
                        foreach (MethodInfo m in type.GetMethods())
                        {
                            // The first interface method whose name and parameter count match
                            // wins; overloads with the same count are not told apart by parameter
                            // type.
                            if (m.Name == actionname && m.GetParameters().Length == paramCount) { targetMethod = m; break; }
                        }
                        if (targetMethod != null) break;
                    }
                    if (targetMethod == null) { finalResult = new InvokeResult("Method '" + actionname + "' not found.") { IsError = true }; return; }

                    if (needsBusyControl)
                    {
                        try
                        {
                            // A caller-supplied session takes priority; otherwise it is looked up
                            // through the running-object table from the element's Id.
                            sessionRef = sessionObj ?? GetSapRotSession(_base);
                        }
                        catch (Exception ex)
                        {
                            SimpleLogger.Logger.Log("Warning: Failed to get SAP Session object: " + ex.Message);
                        }
                    }
                    // When no session could be found, the pre-wait and post-wait are skipped
                    // entirely and the action fires immediately.
                    if (needsBusyControl && sessionRef != null)
                    {
                        Int32 preWaited = 0;
                        // Worst case is 100 polls of 100 ms, so a session that stays Busy delays
                        // the action by at most 10 s before it fires anyway.
                        while (preWaited < preWaitMax && SafeBusy(sessionRef))
                        {
                            System.Threading.Thread.Sleep(100);
                            preWaited += 100;
                        }
                    }

                    Object rawResult = null;
                    // BeginInvoke is the only way to cancel on COM blockages without killing the thread.
                    // .NET's Thread.Abort doesn't work on STA COM threads waiting for OS-level COM returns.
                    // So, we run it in ThreadPool and poll with a watchdog.
                    // A recorded block keeps its parameters as text, so each is converted to
                    // the type the action takes.
                    Object[] args = parameters == null ? null : targetMethod.GetParameters().Select((p, i) => Convert.ChangeType(parameters[i], p.ParameterType)).ToArray();
                    sapInvokeAction = () => targetMethod.Invoke(_base, args);
                    asyncResult = sapInvokeAction.BeginInvoke(null, null);

                    Int32 execWaited = 0;
                    Int32 pollInterval = 100;
                    Boolean execTimedOut = false;

                    while (!asyncResult.IsCompleted)
                    {
                        System.Threading.Thread.Sleep(pollInterval);
                        execWaited += pollInterval;

                        // Elapsed time is counted by sleeps, not by a clock, so the real wait can
                        // exceed execTimeoutMs by up to one poll interval plus scheduling delay;
                        // with the default 180000 ms the loop stops after 1800 polls.
                        if (execWaited >= execTimeoutMs)
                        {
                            execTimedOut = true;
                            finalResult = new InvokeResult($"SAP Server execution timeout exceeded ({execTimeoutMs}ms) during '{actionname}'.") { IsError = true };
                            break;
                        }
                    }

                    // The delegate may still be running on the pool here, so EndInvoke must not be
                    // called on this path.
                    if (execTimedOut) return; // Thread exits, the `finally` block will release the main waiter
                    rawResult = sapInvokeAction.EndInvoke(asyncResult);
                    resultCalculated = true;

                    // An IsReloadIds return type always yields a fresh IsReloadIds instance,
                    // ignoring the value actually returned.
                    if (targetMethod.ReturnType == typeof(IsReloadIds)) finalResult = new InvokeResult(new IsReloadIds());
                    else finalResult = targetMethod.ReturnType == typeof(void) ? new InvokeResult(null) : new InvokeResult(rawResult);
                    // The caller is released before the post-wait, so it gets its result without
                    // waiting for Busy to clear; the post-wait only delays this worker.
                    resultReady.Set();

                    // Post-wait: wait for SAP to finish server roundtrip (Busy=false).
                    // Capped at postWaitMax (10 s) to keep the fast path truly fast.
                    if (needsBusyControl && sessionRef != null)
                    {
                        try
                        {
                            // Give SAP a brief moment to set Busy=true after actions like Click/PressEnter.
                            System.Threading.Thread.Sleep(100);
                            Int32 waited = 0;
                            while (waited < postWaitMax && SafeBusy(sessionRef))
                            {
                                System.Threading.Thread.Sleep(100);
                                waited += 100;
                            }
                        }
                        catch (Exception waitEx)
                        {
                            SimpleLogger.Logger.Log("Post-wait error '" + actionname + "': " + waitEx.Message);
                        }
                    }
                }
                catch (System.Reflection.TargetInvocationException tex)
                {
                    // Unwrap the real exception.
                    Exception inner = tex.InnerException ?? tex;
                    // For a COM failure the HRESULT is appended in hex, for example " (HRESULT:
                    // 0x80004005)", so failures with identical messages can be told apart.
                    String innerInfo = inner is COMException cex
                        ? $" (HRESULT: 0x{cex.ErrorCode:X})"
                        : "";
                    finalResult = new InvokeResult(inner.Message + innerInfo) { IsError = true };
                }
                catch (Exception ex)
                {
                    finalResult = new InvokeResult(ex.Message) { IsError = true };
                }
                finally
                {
                    // Channel hygiene on timeout only: if the delegate was left on the pool,
                    // calling EndInvoke would block this STA thread again; we only drain it
                    // once it has finished.
                    if (asyncResult != null && !resultCalculated)
                    {
                        if (asyncResult.IsCompleted)
                        {
                            try { sapInvokeAction.EndInvoke(asyncResult); } catch (Exception ex) { SimpleLogger.Logger.Log("EndInvoke drain error '" + actionname + "': " + ex.Message); }
                        }
                        else
                        {
                            SimpleLogger.Logger.Log("'" + actionname + "' delegate still running after timeout; STA thread released.");
                        }
                    }
                    // Always release the main thread, even on exception/timeout.
                    resultReady.Set();
                }
            });

            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();

            // If this times out, the worker thread is left running and whatever it later writes to
            // finalResult is ignored.
            Boolean resultArrived = resultReady.Wait(outerTimeoutMs);
            if (!resultArrived)
            {
                return new InvokeResult("Thread Timeout: SAP execution hung completely during '" + actionname + "'.") { IsError = true };
            }
            // finalResult stays null only if resultReady was set without any branch assigning it.
            return finalResult ?? new InvokeResult("Unknown error: result flagged ready but is null.") { IsError = true };
        }

        /// <summary>
        /// Any failure reading Busy, including a disconnected session, counts as not busy so the
        /// wait loops end instead of spinning until their cap.
        /// </summary>
        static private Boolean SafeBusy(Object session)
        {
            try
            {
                Object busyObj = session.GetType().InvokeMember("Busy", BindingFlags.GetProperty, null, session, null);
                return Convert.ToBoolean(busyObj);
            }
            catch { return false; }
        }

        static private Object GetSapRotSession(SAPBase _base)
        {
            Object session = null;
            try
            {
                PropertyInfo idProperty = _base.GetType().GetProperty("Id");
                String id = idProperty?.GetValue(_base) as string;

                if (!String.IsNullOrEmpty(id))
                {
                    // The Id is expected to contain "con[n]" before "ses[m]"; for example an Id
                    // containing con[0] and ses[1] selects connection 0, session 1. Ids without
                    // both parts yield no session.
                    Match match = Regex.Match(id, @"con\[(\d+)\].*ses\[(\d+)\]");
                    if (match.Success)
                    {
                        Int32 conIndex = Int32.Parse(match.Groups[1].Value);
                        Int32 sesIndex = Int32.Parse(match.Groups[2].Value);

                        SapROTWr.CSapROTWrapper helper = (SapROTWr.CSapROTWrapper)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("62341062-29BC-4DCE-A87A-DC0CB19BF230")));
                        Object sapGui = helper.GetROTEntry("SAPGUI");
                        if (sapGui != null)
                        {
                            Object engine = sapGui.GetType().InvokeMember("GetScriptingEngine", BindingFlags.InvokeMethod, null, sapGui, null);
                            if (engine != null)
                            {
                                Object connections = engine.GetType().InvokeMember("Connections", BindingFlags.GetProperty, null, engine, null);
                                // Item is called with the index taken from the Id text, so a
                                // connection closed or renumbered since the Id was read can return
                                // a different or missing session.
                                Object connection = connections.GetType().InvokeMember("Item", BindingFlags.InvokeMethod, null, connections, new Object[] { conIndex });
                                Object sessions = connection.GetType().InvokeMember("Sessions", BindingFlags.GetProperty, null, connection, null);
                                session = sessions.GetType().InvokeMember("Item", BindingFlags.InvokeMethod, null, sessions, new Object[] { sesIndex });
                                return session;
                            }
                        }
                    }
                }
                return session;
            }
            catch (Exception ex)
            {
                SimpleLogger.Logger.Log("Warning: Failed to get SAP Session object: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// The rectangle grows by offset on every side: offset 10 on a 100x20 element gives 120x40
        /// shifted 10 px up and left. Non-visual components and COM errors give Rectangle.Empty.
        /// </summary>
        public static Rectangle ScreenRectangle(this SAPFEWSELib.GuiComponent component, Int32 offset)
        {
            try
            {
                var vComponent = component as SAPFEWSELib.GuiVComponent;
                if (vComponent == null) return Rectangle.Empty;

                return new Rectangle(
                    vComponent.ScreenLeft - offset,
                    vComponent.ScreenTop - offset,
                    vComponent.Width + (offset * 2),
                    vComponent.Height + (offset * 2)
                );
            }
            catch { return Rectangle.Empty; }
        }

        /// <summary>
        /// Uses Left and Top rather than ScreenLeft and ScreenTop, so the position is not in screen
        /// coordinates.
        /// </summary>
        public static Rectangle ClientRectangle(this SAPFEWSELib.GuiComponent component)
        {
            try
            {
                var vComponent = component as SAPFEWSELib.GuiVComponent;
                if (vComponent == null) return Rectangle.Empty;

                return new Rectangle(
                    vComponent.Left,
                    vComponent.Top,
                    vComponent.Width,
                    vComponent.Height
                );
            }
            catch { return Rectangle.Empty; }
        }

    }
}
