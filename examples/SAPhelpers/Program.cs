// SAPhelpers example: fills the stand-in SAP GUI (stubs/SapGui) with one connection whose window
// holds a table of materials, attaches with ClassSAP, replays a few blocks and prints the results.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SAPFEWSELib;
using SAPhelpers;
using SapROTWr;

class Program
{
    static void Main()
    {
        var gui = new GuiApplication();
        var session = gui.AddConnection("/H/sapserver/S/3200").AddSession(new GuiSessionInfo { SystemName = "DEV", Client = "100", User = "DEMO", Transaction = "MM60", Language = "EN" });
        var window = session.AddWindow("Materials List");
        window.AddTextField("usr", "txtMATNR-LOW", "M-*", 10, 10);
        var rows = Enumerable.Range(1, 25).Select(i => new[] { "M-" + i.ToString("000"), "Material " + i, (i * 10).ToString() }).ToList();
        window.AddTable("usr", "tblSAPLMATLIST", new[] { "Material", "Description", "Quantity" }, rows, 10, 10, 40);
        CSapROTWrapper.Register("SAPGUI", gui);

        var sap = new ClassSAP();
        Console.WriteLine("Initialize: " + sap.Initialize());
        var info = (DataTable)sap.GetInfoConnections().Value;
        foreach (DataRow row in info.Rows)
            Console.WriteLine($"Session {row["SessionId"]}: system {row["SystemName"]}, client {row["Client"]}, user {row["User"]}, transaction {row["Transaction"]}");

        SAPConnection connection = sap.GetSAPConnection(0);
        string table = "/app/con[0]/ses[*]/wnd[0]/usr/tblSAPLMATLIST";
        Run(connection, "Read cell (1, 2)", new SAPBlock { ElementId = table, Action = "GetCellValue", Parameters = new object[] { "1", "2" } });
        Run(connection, "Write cell (2, 2)", new SAPBlock { ElementId = table, Action = "SetCellValue", Parameters = new object[] { "2", "2", "999" } });
        Run(connection, "Read cell (2, 2)", new SAPBlock { ElementId = table, Action = "GetCellValue", Parameters = new object[] { "2", "2" } });
        Run(connection, "Cell found by |text=Material 1?", new SAPBlock { ElementId = table + "|text=Material 1?", Action = "GetText", Parameters = new object[0] });
        Run(connection, "Select rows 1-3,7", new SAPBlock { ElementId = table, Action = "SelectRows", Parameters = new object[] { "1-3,7" } });
        Run(connection, "Row 2 selected", new SAPBlock { ElementId = table + "|Row|2", Action = "State", Parameters = new object[0] });
        Run(connection, "Row count", new SAPBlock { ElementId = table, Action = "RowCount", Parameters = new object[0] });
        var export = connection.InvokeBlock(new SAPBlock { ElementId = table, Action = "ExportTable", Parameters = new object[0], WaitTime = 30 });
        var exported = (DataTable)BinarySerializer.Deserialize((string)export.Value);
        Console.WriteLine($"Export: {exported.Rows.Count} rows, last row: {string.Join(" | ", exported.Rows[exported.Rows.Count - 1].ItemArray)}");
        Run(connection, "Missing element", new SAPBlock { ElementId = "wnd[0]/usr/tblNOTHERE", Action = "RowCount", Parameters = new object[0] });

        connection.CloseConnection();
        Console.WriteLine("Connections after close: " + sap.GetCountConnection());
    }

    static void Run(SAPConnection connection, string title, SAPBlock block)
    {
        InvokeResult result = connection.InvokeBlock(block);
        Console.WriteLine($"{title}: {(result.IsError ? "error " : "")}{result.Value}");
    }
}
