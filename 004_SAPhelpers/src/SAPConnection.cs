/*
 * SAPConnection wraps one SAP GUI scripting connection and keeps a current session and window
 * selected, which GetSession and GetWindow change and cache by index. InvokeBlock is the entry
 * point: it splits a block's id into a path and optional text, name or id filters, searches
 * sessions and windows for the path until the block's wait time passes, narrows the hit by walking
 * its children against the filters, and then runs the block's action on the result. Session,
 * Window and their indexes are shared state that GetSAPElement moves while it searches.
 */
using SimpleLogger;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;

namespace SAPhelpers
{
    public class SAPConnection
    {
        /// <summary>
        /// The id and trimmed connection string are read once here and served from these copies
        /// afterwards.
        /// </summary>
        public SAPConnection(SAPFEWSELib.GuiConnection c)
        {
            Connection = c;
            _connectionId = c.Id;
            _connectionString = c.ConnectionString.Trim();
        }

        /// <summary>
        /// Current selection, replaced by GetSession and GetWindow; Session and Window stay null
        /// until one of them succeeds.
        /// </summary>
        public SAPFEWSELib.GuiConnection Connection = null;
        public SAPFEWSELib.GuiSession Session = null;
        public SAPFEWSELib.GuiFrameWindow Window = null;

        public string ConnectionId
        {
            get { return _connectionId; }
        }

        public string ConnectionString
        {
            get { return _connectionString; }
        }

        /// <summary>
        /// Positions of the selected session and window among their parents' children, with -1
        /// meaning none; they let GetSession and GetWindow return at once when asked for the index
        /// already selected.
        /// </summary>
        private int SessionIndex = -1;
        private int WindowIndex = -1;

        private string _connectionId = "";
        private string _connectionString = "";

        /// <summary>
        /// Depth limit for RecursivFndEl: starting at level 0 with the check indRec &lt; 8,
        /// children down to nine levels below the found element are compared.
        /// </summary>
        const int chldElsGlubina = 8;

        private readonly object searchLock = new object();

        /// <summary>
        /// Scans forward from index and selects the first child that is a GuiSession, so the
        /// selected index can be larger than the one asked for; selecting a session resets
        /// WindowIndex so that the next GetWindow chooses a window again.
        /// </summary>
        public bool GetSession(int index)
        {
            int i;

            try
            {
                if (SessionIndex == index) return true;

                SAPFEWSELib.GuiComponentCollection coll = ((dynamic)Connection).Children as SAPFEWSELib.GuiComponentCollection;
                for (i = index; i < coll.Count; i++)
                {
                    // An error on one child is swallowed so that the scan goes on to the next
                    // index.
                    try
                    {
                        SAPFEWSELib.GuiComponent c = coll.ElementAt(i);
                        if (c is SAPFEWSELib.GuiSession session)
                        {
                            Session = session;
                            SessionIndex = i;
                            WindowIndex = -1;
                            return true;
                        }
                    }
                    catch { }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
            return false;
        }

        /// <summary>
        /// Counts every child of the connection, not only sessions, and gives 0 when the children
        /// cannot be read.
        /// </summary>
        public int GetSessionCount()
        {
            try
            {
                SAPFEWSELib.GuiComponentCollection coll = ((dynamic)Connection).Children as SAPFEWSELib.GuiComponentCollection;
                return coll.Count;
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
            return 0;
        }

        /// <summary>
        /// Works like GetSession over the selected session's children and returns false with no
        /// session; here an error on one child ends the whole scan.
        /// </summary>
        public bool GetWindow(int index)
        {
            int i;

            try
            {
                if (Session == null) return false;

                if (WindowIndex == index) return true;

                SAPFEWSELib.GuiComponentCollection coll = ((dynamic)Session).Children as SAPFEWSELib.GuiComponentCollection;
                for (i = index; i < coll.Count; i++)
                {
                    SAPFEWSELib.GuiComponent c = coll.ElementAt(i);
                    if (c is SAPFEWSELib.GuiFrameWindow window)
                    {
                        Window = window;
                        WindowIndex = i;
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
            return false;
        }

        /// <summary>
        /// With no session selected, the failed access is caught and logged, and 0 is returned.
        /// </summary>
        public int GetWindowCount()
        {
            try
            {
                SAPFEWSELib.GuiComponentCollection coll = ((dynamic)Session).Children as SAPFEWSELib.GuiComponentCollection;
                return coll.Count;
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
            return 0;
        }

        /// <summary>
        /// Any failure while closing is ignored.
        /// </summary>
        public void CloseConnection()
        {
            try
            {
                Connection.CloseConnection();
            }
            catch { }
        }


        /// <summary>
        /// Failures come back as an InvokeResult with IsError set and the message as Value;
        /// exceptions are turned into such results, not thrown.
        /// </summary>
        public InvokeResult InvokeBlock(SAPBlock block)
        {
            // for Similar element:
            string[] actual_params={ "text=", "name=", "id="};

            // For "wnd[0]/usr/b|text=OK*|name=b1" the path is "wnd[0]/usr/b" and the filters are
            // text and name.
            Dictionary<string, string> params_el_id = GetParamsElementId(block.ElementId, out string elementId, actual_params);

            // With no filters the whole id is used, bars included, so later parts reach
            // GetSAPElement as further ids.
            if (params_el_id == null) elementId = block.ElementId;

            try
            {
                // stime is taken before the clamp, so a WaitTime of 0 still searches for one
                // second but passes 0 ms to the action; a WaitTime of 3 gives a search of about 3
                // s and 3000 ms.
                int wait = block.WaitTime;
                int stime = wait * 1000;
                if (wait <= 0) wait = 1;

                SAPBase sapElement = null;
                Stopwatch stopwatch = Stopwatch.StartNew();
                // Each pass starts a search on a pool thread and polls it; once the deadline
                // passes the search is left running and the loop ends, and a search that finishes
                // empty while time remains is started again.
                while (true)
                {
                    // A search abandoned by an earlier timeout may still be running; the lock
                    // keeps it and this one from changing Session and Window at the same time.
                    Task waitTask = Task.Run(() => { lock (searchLock) sapElement = GetSAPElement(elementId); });
                    bool waitIsCompleted = false;
                    while (!waitIsCompleted)
                    {
                        // Wait returns within one second, so the deadline is checked at least that
                        // often even when a search is stuck.
                        waitIsCompleted = waitTask.Wait(1000);
                        if (stopwatch.Elapsed.TotalSeconds > wait)
                        {
                            break;
                        }
                    }
                    if (sapElement != null) break;
                    if (stopwatch.Elapsed.TotalSeconds > wait) break;
                }
                stopwatch.Stop();

                if (sapElement == null)
                {
                    return new InvokeResult("Element not found") { IsError = true };
                }
                else
                {
                    if (params_el_id != null)
                    {
                        int cnt = 0;
                        // With filters, the element found by path is only a starting point: its
                        // descendants are searched depth-first for the first one matching every
                        // filter, and the action runs on that descendant, never on the starting
                        // element itself.
                        sapElement = RecursivFndEl(sapElement, null, params_el_id, 0, ref cnt, SAPConnection.chldElsGlubina);

                        if (sapElement == null)
                        {
                            return new InvokeResult("Element not found") { IsError = true };
                        }
                    }

                    // ElementExists runs no action; finding the element is the whole check,
                    // reported as success with an empty value.
                    if (block.Action == "ElementExists")
                    {
                        return new InvokeResult("") { IsError = false };
                    }

                    InvokeResult result = sapElement.InvokeAction(block.Action, block.Parameters, stime, Session);

                    // An ErrorMessage left on the element by the action replaces the action's own
                    // result.
                    if (sapElement.ErrorMessage.Length > 0)
                    {
                        return new InvokeResult(sapElement.ErrorMessage) { IsError = true };
                    }

                    return result;
                }
            }
            catch (Exception ex)
            {
                return new InvokeResult(ex.Message) { IsError = true };
            }
        }

        /// <summary>
        /// Prefixes are matched on trimmed, lower-cased text, and the values keep their case:
        /// "a/b|Text=Save*| id=x" gives path "a/b" with text "Save*" and id "x". A repeated prefix
        /// makes Add throw, and the catch then reports no filters and the whole input as the id.
        /// </summary>
        Dictionary<string, string> GetParamsElementId(string inputStr, out string elementId, string[] actual_params)
        {
            elementId = "";
            Dictionary<string, string> retDic = new Dictionary<string, string>();
            try
            {
                string[] prms = inputStr.Split('|');
                elementId = prms[0];
                for (int i = 1; i < prms.Length; i++)
                {
                    string tstr = prms[i].Trim();
                    for (int n = 0; n < actual_params.Length; n++)
                    {
                        if (tstr.ToLower().StartsWith(actual_params[n]))
                        {
                            retDic.Add(actual_params[n].Replace("=", ""), tstr.Substring(actual_params[n].Length));
                        }
                    }
                }
                // Null rather than an empty dictionary tells InvokeBlock that no filters were
                // given.
                if (retDic.Count > 0) return retDic; else return null;
            }
            catch
            {
                elementId = inputStr;
                return null;
            }
        }

        /// <summary>
        /// Depth-first search: each child is tested against every filter with ClassWildcard.IsMatch
        /// and is returned when all of them match; otherwise its own children are searched before
        /// the next sibling. CntTruePrms counts matches for the child under test and is reset
        /// before descending, so it is 0 again when a subtree returns null.
        /// </summary>
        SAPBase RecursivFndEl(SAPBase SapParenEl, List<SAPBase> SapChldsEls, Dictionary<string,string> paramsElementId, int indRec, ref int CntTruePrms, int glubina)
        {
            List<SAPBase> chlds;
            SAPBase SapFinalEl=null;
            if (SapChldsEls == null)
            {
                // Only the first call fetches children here; recursive calls receive the list
                // their caller already read.
                chlds = SapParenEl.GetChildrens(SapParenEl.Id, SapParenEl.Type);
            }
            else
            {
                chlds = SapChldsEls;
            }
            if (chlds.Count > 0)
            {
                foreach (SAPBase chld in chlds)
                {
                    if (paramsElementId.ContainsKey("text"))
                    {
                        if (ClassWildcard.IsMatch(chld.Text, paramsElementId["text"], true))
                        {
                            CntTruePrms++;
                        }
                    }
                    if (paramsElementId.ContainsKey("name"))
                    {
                        if (ClassWildcard.IsMatch(chld.Name, paramsElementId["name"], true))
                        {
                            CntTruePrms++;
                        }
                    }
                    if (paramsElementId.ContainsKey("id"))
                    {
                        if (ClassWildcard.IsMatch(chld.Id, paramsElementId["id"], true))
                        {
                            CntTruePrms++;
                        }
                    }
                    
                    // With filters text and name, a child matching text but not name reaches 1 of
                    // 2 and is not returned.
                    if (CntTruePrms == paramsElementId.Count)
                    {
                        return chld;
                    }
                    CntTruePrms = 0;
                    List<SAPBase> chlds2 = chld.GetChildrens(chld.Id, chld.Type);
                    // Children are read for every non-matching child, but searched only while
                    // indRec is below glubina.
                    if (chlds2.Count > 0  && indRec < glubina)
                    {
                        SapFinalEl=RecursivFndEl(chld, chlds2, paramsElementId, indRec + 1, ref CntTruePrms, glubina);
                        if (SapFinalEl != null)
                            return SapFinalEl;
                    }
                }
            }
            return null;
        }



        /// <summary>
        /// The first bar-separated part is a path with ses[...] and wnd[...] used to find a
        /// component; the other parts are then applied through FromId. A number in the brackets
        /// pins that index, while any other text, such as "*", makes the search try every session
        /// or window from 0. Any exception gives null.
        /// </summary>
        SAPBase GetSAPElement(string elementId)
        {
            try
            {
                List<string> id_strs = new List<string>();
                id_strs.AddRange(elementId.Split('|'));
                
                string mainid = id_strs[0];
                id_strs.RemoveAt(0);

                string ses_index = "";
                string wnd_index = "";

                // Without a wnd[...] segment the search cannot start, so null is returned.
                if (!GetEnvironment(mainid, out ses_index, out wnd_index))
                {
                    return null;
                }

                int val_ses, val_wnd;

                int indSesS = 0, indSesE = 0, indWndS = 0, indWndE = 0;

                bool anySession = true, anyWindow = true;

                if (int.TryParse(ses_index, out val_ses))
                {
                    indSesS = val_ses;
                    anySession = false;
                }

                if (int.TryParse(wnd_index, out val_wnd))
                {
                    indWndS = val_wnd;
                    anyWindow = false;
                }
                    

                int count_ses = GetSessionCount();
                SAPFEWSELib.GuiComponent component = null;

                // "ses[*]/wnd[0]/usr" tries window 0 of sessions 0, 1, 2 and on until a lookup
                // succeeds; "ses[1]/wnd[*]/usr" tries each window of session 1 only.
                for (indSesE = indSesS; indSesE < count_ses; indSesE++)
                {
                    if (GetSession(indSesE))
                    {
                        if (anyWindow) indWndS = 0;

                        int count_wnd = GetWindowCount();
                        for (indWndE = indWndS; indWndE < count_wnd; indWndE++)
                        {
                            if (GetWindow(indWndE))
                            {
                                try
                                {
                                    // The path gets the session and window indexes being tried in
                                    // place of its wildcards; a failing lookup is ignored so that
                                    // the next candidate is tried.
                                    string correctedId = CorrectId(mainid, indSesE, indWndE);
                                    component = Window.FindById(correctedId, System.Type.Missing);
                                }
                                catch { }
                            }
                            
                            if (component != null) break;

                            if (!anyWindow) break;
                        }
                    }

                    if (component != null) break;
                    if (!anySession) break;
                }

                if (component == null) return null;
                
                // Later id parts get the same indexes, so their wildcards point at the session and
                // window where the path was found.
                for (int i = 0; i < id_strs.Count; i++)
                {
                    id_strs[i] = CorrectId(id_strs[i], indSesE, indWndE);
                }

                // Window is still the window where the component was found, because the loops stop
                // on a hit.
                SAPBase sapElement = SAPBase.New(Window, component);

                if (id_strs.Count > 0)
                    sapElement = sapElement.FromId(id_strs.ToArray());
                return sapElement;
            }
            catch { return null; }
        }


        /// <summary>
        /// Only the literal forms ses[*] and wnd[*] are replaced, so "ses[*]/wnd[*]/usr" with 2 and
        /// 0 becomes "ses[2]/wnd[0]/usr".
        /// </summary>
        string CorrectId(string id, int ses_index, int wnd_index)
        {
            try
            {
                id = id.Replace("ses[*]", string.Format("ses[{0}]", ses_index));
                id = id.Replace("wnd[*]", string.Format("wnd[{0}]", wnd_index));
                return id;
            }
            catch { return id; }
        }

        /// <summary>
        /// Takes the text inside ses[...] and wnd[...] from the slash-separated path, compared in
        /// lower case, and reads at most the first six segments. "/app/con[0]/ses[*]/wnd[1]/usr"
        /// gives ses "*" and wnd "1"; a missing session becomes "0", while a missing window returns
        /// false.
        /// </summary>
        bool GetEnvironment(string mainid, out string ses_index, out string wnd_index)
        {
            ses_index = "";
            wnd_index = "";

            try
            {
                // A path with only ses[ passes this check but fails later for want of a window.
                if (!mainid.Contains("ses[") && !mainid.Contains("wnd[")) return false;

                int maxcount = 0;

                string[] props = mainid.Split('/');
                foreach (string p in props)
                {
                    string v = p.Trim().ToLower();

                    if (v.StartsWith("ses[") && v.EndsWith("]"))
                    {
                        int count = "ses[".Length;
                        int index = v.IndexOf("]", count);
                        ses_index = v.Substring(count, index - count);
                    }
                    else if (v.StartsWith("wnd[") && v.EndsWith("]"))
                    {
                        int count = "wnd[".Length;
                        int index = v.IndexOf("]", count);
                        wnd_index = v.Substring(count, index - count);
                    }

                    maxcount++;
                    if (maxcount > 5)
                    {
                        break;
                    }
                }

                if (string.IsNullOrEmpty(ses_index)) ses_index = "0";
                if (string.IsNullOrEmpty(wnd_index)) return false;

                return true;
            }
            catch(Exception ex)
            {
                SimpleLogger.Logger.Log(ex);
                return false;
            }
        }


        /// <summary>
        /// Selects the session and window named by numeric ses[...] and wnd[...] segments of a
        /// path, logging any index it cannot parse and any selection that fails; with neither
        /// marker present, nothing is selected.
        /// </summary>
        void CorrectEnvironment(string mainid)
        {
            try
            {
                if (!mainid.Contains("ses[") && !mainid.Contains("wnd[")) return;

                int maxcount = 0;

                int ses_index=-1;
                int wnd_index = -1;

                string[] props = mainid.Split('/');
                foreach (string p in props)
                {
                    string v = p.Trim().ToLower();

                    if (v.StartsWith("ses[") && v.EndsWith("]"))
                    {
                        int count = "ses[".Length;
                        int index = v.IndexOf("]", count);
                        if (!int.TryParse(v.Substring(count, index - count), out ses_index))
                        {
                            SimpleLogger.Logger.Log(string.Format("Error parse index ses: {0}, {1}, {2}", v, count, index - count));
                            continue;
                        }
                    }
                    else if (v.StartsWith("wnd[") && v.EndsWith("]"))
                    {
                        int count = "wnd[".Length;
                        int index = v.IndexOf("]", count);
                        if (!int.TryParse(v.Substring(count, index - count), out wnd_index))
                        {
                            SimpleLogger.Logger.Log(string.Format("Error parse index wnd: {0}, {1}, {2}", v, count, index - count));
                            continue;
                        }
                    }

                    maxcount++;
                    if (maxcount > 5)
                    {
                        break;
                    }
                }

                // The session is chosen before the window because GetWindow searches the selected
                // session, and a changed session resets the window index so that the window is
                // looked up again.
                if (ses_index >= 0)
                {
                    if(!GetSession(ses_index))
                        SimpleLogger.Logger.Log(string.Format("Error get session: {0}", ses_index));
                }
                
                if (wnd_index >= 0)
                {
                    if(!GetWindow(wnd_index))
                        SimpleLogger.Logger.Log(string.Format("Error get window: {0}", wnd_index));
                }
            }
            catch
            {

            }
        }


    }
}
