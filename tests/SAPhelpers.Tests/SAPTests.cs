using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace SAPhelpers.Tests
{
    public class SAPTests
    {
        private static InvokeResult Run(SAPConnection connection, string id, string action, params object[] parameters) =>
            connection.InvokeBlock(new SAPBlock { ElementId = id, Action = action, Parameters = parameters, WaitTime = 20 });

        [Fact]
        public void AttachListsConnectionsAndSessions()
        {
            SapGuiFixture.Publish();
            var sap = new ClassSAP();

            var info = (DataTable)sap.GetInfoConnections().Value;
            Assert.Equal(1, sap.GetCountConnection());
            Assert.Single(sap.GetConnections());
            Assert.Equal("/H/sapserver/S/3200", sap.GetSapConnections()[0].ConnectionString);
            Assert.Equal(new object[] { "/app/con[0]", "/H/sapserver/S/3200", "/app/con[0]/ses[0]", "DEV", "100", "TESTER", "MM60" },
                info.Rows[0].ItemArray.Take(7).ToArray());
            var connection = sap.GetSAPConnection(0);
            Assert.Equal(1, connection.GetSessionCount());
            Assert.True(connection.GetSession(0));
            Assert.Equal(1, connection.GetWindowCount());

            SapROTWr.CSapROTWrapper.Register("SAPGUI", null);
            Assert.Null(new ClassSAP().GetInfoConnections());
        }

        [Fact]
        public void RecordedBlockWithThumbnailReplaysItsTextParameters()
        {
            SapGuiFixture.Publish();
            var connection = SapGuiFixture.Connect();
            var table = SapGuiFixture.Element(connection, SapGuiFixture.Table);

            SAPBlock block = SAPBlock.Create(table, "SetCellValue", new object[] { 1, 2, "Renamed" });
            Assert.Equal("SAPTableControl", block.BlockName);
            Assert.Equal(SapGuiFixture.Table, block.ElementId);
            Assert.Equal(new object[] { "1", "2", "Renamed" }, block.Parameters);
            Assert.NotNull(block.ThumbImage);

            Assert.False(connection.InvokeBlock(block).IsError);
            Assert.Equal("Renamed", Run(connection, SapGuiFixture.Table, "GetCellValue", "1", "2").Value);
        }

        [Fact]
        public void ActionParametersAreAskedInTheCellDialog()
        {
            SapGuiFixture.Publish();
            var table = SapGuiFixture.Element(SapGuiFixture.Connect(), SapGuiFixture.Table);
            Func<bool, object[]> ask = ok =>
            {
                var timer = new Timer { Interval = 300 };
                timer.Tick += (s, e) =>
                {
                    var form = Application.OpenForms.OfType<FormCellValue>().FirstOrDefault();
                    if (form == null) return;
                    timer.Stop();
                    form.textColumn.Text = "1";
                    form.textRow.Text = "4";
                    form.textValue.Text = "New";
                    (ok ? form.buttonOK : form.buttonCancel).PerformClick();
                };
                timer.Start();
                return new ClassSAP().GetActionParams(table, "SetCellValue");
            };

            Assert.Equal(new object[] { 1, 4, "New" }, ask(true));
            Assert.Null(ask(false));
            Assert.Empty(new ClassSAP().GetActionParams(table, "RowCount"));
        }

        [Fact]
        public void BlocksFindElementsByIdFiltersAndWildcards()
        {
            var gui = SapGuiFixture.Publish();
            var connection = SapGuiFixture.Connect();

            Assert.Equal("Material 3", Run(connection, "/app/con[0]/ses[*]/wnd[0]/usr/tblMATERIALS", "GetCellValue", 1, 3).Value);
            Assert.Equal("M-*", Run(connection, "wnd[0]/usr/txtMATNR", "GetText").Value);
            var filtered = new SAPBlock { ElementId = SapGuiFixture.Table + "|text=*7|name=Desc*", Action = "GetText", WaitTime = 20 };
            Assert.Equal("Material 7", connection.InvokeBlock(filtered).Value);
            Assert.Equal("Material 7", connection.InvokeBlock(filtered).Value);
            Assert.Equal("M-4", Run(connection, SapGuiFixture.Table + "|id=*txtMaterial[0,4]", "GetText").Value);
            Assert.False(Run(connection, SapGuiFixture.Table + "|Row|3", "Select").IsError);
            Assert.Equal(true, Run(connection, SapGuiFixture.Table + "|Row|3", "State").Value);
            Assert.Equal(10, Run(connection, SapGuiFixture.Table + "|Column|1", "Count").Value);

            Assert.Equal("Element not found", Run(connection, "wnd[0]/usr/tblMISSING", "RowCount").Value);
            Assert.Equal("Element not found", Run(connection, SapGuiFixture.Table + "|text=nothing", "GetText").Value);
            var unknown = Run(connection, SapGuiFixture.Table, "Explode");
            Assert.True(unknown.IsError);
            Assert.Equal("Method 'Explode' not found.", unknown.Value);

            // A session busy for longer than the block's wait: the action waits for it, then runs.
            var session = (SAPFEWSELib.GuiSession)gui.FindById("/app/con[0]/ses[0]");
            session.Busy = true;
            System.Threading.Tasks.Task.Delay(4500).ContinueWith(t => session.Busy = false);
            var typed = connection.InvokeBlock(new SAPBlock { ElementId = "wnd[0]/usr/txtMATNR", Action = "SetText", Parameters = new object[] { "M-1" }, WaitTime = 1 });
            Assert.False(typed.IsError, $"{typed.Value}");
            Assert.Equal("M-1", Run(connection, "wnd[0]/usr/txtMATNR", "GetText").Value);
        }

        [Fact]
        public void ExportReadsEveryPageWithoutRepeatsAndImportWritesItBack()
        {
            var gui = SapGuiFixture.Publish();
            var connection = SapGuiFixture.Connect();

            var export = Run(connection, SapGuiFixture.Table, "ExportTable");
            var table = (DataTable)BinarySerializer.Deserialize((string)export.Value);
            Assert.Equal(new[] { "Material", "Description" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(20, table.Rows.Count);
            Assert.Equal("Material 19", table.GetCellValue(1, 19));

            Assert.False(Run(connection, SapGuiFixture.Target, "ImportTable", export.Value).IsError);
            Assert.Equal("M-19", Run(connection, SapGuiFixture.Target, "GetCellValue", 0, 19).Value);

            // A scrollbar that stops at the last full page: the last page starts above its first new row.
            var window = (SAPFEWSELib.GuiFrameWindow)gui.FindById("/app/con[0]/ses[0]/wnd[0]");
            var lines = Enumerable.Range(0, 25).Select(i => new[] { "L-" + i }).ToList();
            window.AddTable("usr", "tblLINES", new[] { "Line" }, lines, 10, 10, 600).VerticalScrollbar.Maximum = 15;
            var clamped = (DataTable)BinarySerializer.Deserialize((string)Run(connection, "wnd[0]/usr/tblLINES", "ExportTable").Value);
            Assert.Equal(lines.Select(l => l[0]), clamped.Rows.Cast<DataRow>().Select(r => (string)r[0]));
        }

        [Fact]
        public void SelectRowsScrollsToEachRowOfTheRange()
        {
            var gui = SapGuiFixture.Publish();
            var connection = SapGuiFixture.Connect();

            Assert.False(Run(connection, SapGuiFixture.Table, "SelectRows", "1-3,7, 12").IsError);
            var table = (SAPFEWSELib.GuiTableControl)gui.FindById(SapGuiFixture.Table);
            table.VerticalScrollbar.Position = 0;
            var selected = Enumerable.Range(0, 10).Where(r => ((SAPFEWSELib.GuiTableRow)table.Rows.ElementAt(r)).Selected);
            Assert.Equal(new[] { 1, 2, 3, 7 }, selected);
            Assert.Equal(5L, Run(connection, SapGuiFixture.Table, "VScrollDown").Value);
            Assert.Equal(0L, Run(connection, SapGuiFixture.Table, "VScrollUp").Value);
        }

        [Fact]
        public void CloseConnectionRemovesIt()
        {
            SapGuiFixture.Publish();
            var sap = new ClassSAP();
            sap.GetSAPConnection(0).CloseConnection();
            Assert.Equal(0, sap.GetCountConnection());
            Assert.Null(sap.GetSAPConnection(0));
        }

        [Fact]
        public void RangesWildcardsAndHelpers()
        {
            SapGuiFixture.Publish();
            var table = (SAPTableControl)SapGuiFixture.Element(SapGuiFixture.Connect(), SapGuiFixture.Table);
            Assert.Equal(new[] { 1, 2, 3, 7 }, table.ParseSapRange("7, 1-3, 2, a, 1-2-3, -4"));
            Assert.Equal(new[] { 3, 4, 5 }, table.ParseSapRange("5-3"));
            Assert.Empty(table.ParseSapRange(" "));

            Assert.True(ClassWildcard.IsMatch("Material 10", "material 1?", true));
            Assert.False(ClassWildcard.IsMatch("Material 10", "material 1?", false));
            Assert.False(ClassWildcard.IsMatch("Material 100", "Material 1?", true));
            Assert.True(ClassWildcard.IsMatch("a.b(c)", "a.b(*", false));

            var data = new DataTable();
            data.SetCellValue(2, 1, "x");
            Assert.Equal(3, data.Columns.Count);
            Assert.Equal("x", data.GetCellValue(2, 1));
            Assert.Equal("", data.GetCellValue(5, 5));
            var copy = (DataTable)BinarySerializer.Deserialize(BinarySerializer.Serialize(data));
            Assert.Equal("x", copy.GetCellValue(2, 1));
            Assert.Null(BinarySerializer.Deserialize("not base64"));
            Assert.Null(BinarySerializer.Deserialize(BinarySerializer.Serialize(new List<string> { "x" })));
            Assert.Throws<System.Runtime.Serialization.SerializationException>(() => BinarySerializer.Serialize(this));

            dynamic xml = DynamicXml.Parse("<r xmlns='urn:x'><item id='1'>a</item><item>b</item><one k='v'><c>d</c></one></r>");
            Assert.Equal(new List<dynamic> { "a", "b" }, (List<dynamic>)xml.item);
            Assert.Equal("v", (string)xml.one.k);
            Assert.Equal("d", (string)xml.one.c);
        }
    }
}
