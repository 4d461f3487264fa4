// BravaRex example: shows each dialog in turn and prints its Result, then uses the helpers.
using BravaRex;
using System.Data;

var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

var box = new ClassMessageBox { WaitTime = 5 }.Show("Message", "Proceed?\r\nThe box answers Yes by itself after 5 seconds.", "YesNoCancel", "Question");
Console.WriteLine($"MessageBox: {box.Value} (error: {box.IsError} {box.ErrorMessage})");

var input = new ClassInputBox().Show("Input", "Your name:", "Alice");
Console.WriteLine($"InputBox: {input.Value} (cancel: {input.IsCancel})");

var folder = new ClassFolderBrowserDialog().Show("Choose a folder", home);
Console.WriteLine($"FolderBrowser: {folder.Value} (cancel: {folder.IsCancel})");

var open = new ClassOpenFileDialog { DefaultExt = "txt" }.Show("Open a file", "Text files|*.txt|All files|*.*", home);
Console.WriteLine($"OpenFile: {open.Value} (cancel: {open.IsCancel})");

var save = new ClassSaveFileDialog { DefaultExt = "txt" }.Show("Save a file", "Text files|*.txt|All files|*.*", home, "report");
Console.WriteLine($"SaveFile: {save.Value} (cancel: {save.IsCancel})");

var source = new DataTable();
source.Columns.Add("Name");
source.Rows.Add("copied");
var target = new DataTable();
Helper.CloneDataTable(target, source);
Console.WriteLine($"CloneDataTable: {target.Rows[0]["Name"]}");

ClassLog.SaveHtmlPage("example", "<html><body>saved</body></html>", "UTF8");
Console.WriteLine($"SaveHtmlPage: {Path.Combine(AppContext.BaseDirectory, "Temp", "Log", "example.html")}");
