using System;
using System.Collections.Generic;
using System.IO;
using FlaUI.Core;
using ProcessAgent.ClassTools;

namespace ProcessAgent
{
    /// <summary>The agent's work context: the UI automation of the display.</summary>
    internal class ClassWork
    {
        internal UIA3Automation UIAutomation { get; } = new UIA3Automation();
    }

    /// <summary>The data of the command being run.</summary>
    internal class ClassData
    {
        internal string ThisCommand { get; set; } = "";
    }

    /// <summary>The process log: a line each into the log folder's process.log.</summary>
    internal class ClassLog
    {
        internal void WriteProcessLog(string text) =>
            File.AppendAllText(Path.Combine(MainHelpers.Paths.PathLog, "process.log"), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {text}{Environment.NewLine}");

        /// <summary>The grid the computer-vision tool built on an image: a cell a line.</summary>
        internal void WriteProcessLog(string imageFile, List<ClassCollectDataCV.Coordinate<CaptureCVRect>> grid)
        {
            WriteProcessLog("Grid of " + imageFile);
            foreach (var cell in grid) WriteProcessLog($"  [{cell.X},{cell.Y}] {cell.Item.Rect}");
        }
    }

    /// <summary>A hint for the user while a tool waits: written to the console's error stream, apart from the tool's output.</summary>
    internal class TextOverlay
    {
        internal void Show(string text, bool persistent) => Console.Error.WriteLine(text);
    }
}
