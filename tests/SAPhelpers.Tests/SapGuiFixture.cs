using System.Collections.Generic;
using System.Linq;
using SAPFEWSELib;
using SapROTWr;

namespace SAPhelpers.Tests
{
    /// <summary>
    /// A stand-in SAP GUI published as "SAPGUI": one connection, one session, one window with a
    /// text field and a 25-row table of materials showing 10 rows at a time (rows 20 and 21 repeat
    /// row 19), and an empty 30-row table to import into.
    /// </summary>
    internal static class SapGuiFixture
    {
        internal const string Table = "/app/con[0]/ses[0]/wnd[0]/usr/tblMATERIALS";
        internal const string Target = "/app/con[0]/ses[0]/wnd[0]/usr/tblTARGET";

        internal static GuiApplication Publish()
        {
            var gui = new GuiApplication();
            var window = gui.AddConnection("/H/sapserver/S/3200")
                .AddSession(new GuiSessionInfo { SystemName = "DEV", Client = "100", User = "TESTER", Transaction = "MM60", SessionNumber = 1 })
                .AddWindow("Materials");
            window.AddTextField("usr", "txtMATNR", "M-*", 10, 10);
            var rows = Enumerable.Range(0, 25).Select(i => new[] { "M-" + System.Math.Min(i, 19), "Material " + System.Math.Min(i, 19) }).ToList();
            window.AddTable("usr", "tblMATERIALS", new[] { "Material", "Description" }, rows, 10, 10, 40);
            window.AddTable("usr", "tblTARGET", new[] { "Material", "Description" }, Enumerable.Range(0, 30).Select(i => new string[2]).ToList(), 30, 10, 300);
            CSapROTWrapper.Register("SAPGUI", gui);
            return gui;
        }

        internal static SAPConnection Connect()
        {
            var sap = new ClassSAP();
            return sap.GetSAPConnection(0);
        }

        internal static SAPBase Element(SAPConnection connection, string id)
        {
            connection.GetSession(0);
            connection.GetWindow(0);
            return SAPBase.New(connection.Window, connection.Window.FindById(id));
        }
    }
}
