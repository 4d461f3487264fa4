// Stand-in for Windows UI Automation through the FlaUI variant the agent uses (AutomationElement
// with Selector and GetLastBoundingRectangle, FlaUI.Core.FindElementEnum), which no served FlaUI
// has. It is backed by the X display: the desktop is the screen, an element is an X window found
// by its selector (the titled window it belongs to and its place in it), and its rectangles are the
// windows' geometry read with xwininfo. Compiled into ProcessAgent, whose UISelector it carries.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using FlaUI.Core.AutomationElements.Infrastructure;

namespace FlaUI.Core
{
    public enum FindElementEnum { Default, IsForeground }

    /// <summary>The automation of the X display.</summary>
    public class UIA3Automation
    {
        private class XWindow
        {
            public string Name;
            public Rectangle Rect;
            public XWindow Titled;
        }

        /// <summary>Every window of the display with its absolute rectangle and its nearest titled ancestor.</summary>
        private static List<XWindow> Windows()
        {
            var info = new ProcessStartInfo("xwininfo", "-root -tree") { UseShellExecute = false, RedirectStandardOutput = true };
            string text;
            using (var process = Process.Start(info)) { text = process.StandardOutput.ReadToEnd(); process.WaitForExit(); }
            var line = new Regex(@"^(\s*)0x[0-9a-f]+ (?:\(has no name\)|""(.*)""):.*?(\d+)x(\d+)[+-]-?\d+[+-]-?\d+\s+\+(-?\d+)\+(-?\d+)");
            var list = new List<XWindow>();
            var stack = new List<(int depth, XWindow window)>();
            foreach (string row in text.Split('\n'))
            {
                var m = line.Match(row);
                if (!m.Success) continue;
                int depth = m.Groups[1].Value.Length;
                stack.RemoveAll(s => s.depth >= depth);
                var window = new XWindow
                {
                    Name = m.Groups[2].Success ? m.Groups[2].Value : null,
                    Rect = new Rectangle(int.Parse(m.Groups[5].Value), int.Parse(m.Groups[6].Value), int.Parse(m.Groups[3].Value), int.Parse(m.Groups[4].Value)),
                };
                window.Titled = !string.IsNullOrEmpty(window.Name) ? window : stack.Select(s => s.window.Titled).LastOrDefault(t => t != null);
                stack.Add((depth, window));
                list.Add(window);
            }
            return list;
        }

        public AutomationElement GetDesktop()
        {
            var screen = Windows().FirstOrDefault()?.Rect ?? Rectangle.Empty;
            return new AutomationElement("", screen, screen, this);
        }

        /// <summary>The smallest window under the point that belongs to a titled window; null over the bare desktop.</summary>
        public AutomationElement FromPoint(Point point)
        {
            var window = Windows().Where(w => w.Titled != null && w.Rect.Width > 1 && w.Rect.Height > 1 && w.Rect.Contains(point))
                .OrderBy(w => w.Rect.Width * w.Rect.Height).FirstOrDefault();
            return window == null ? null : new AutomationElement(window.Titled.Name, window.Titled.Rect, window.Rect, this);
        }

        /// <summary>The element of a selector: its titled window's place now plus its offset there; null when the window is not shown.</summary>
        public AutomationElement Find(ProcessAgent.UISelector selector)
        {
            var titled = Windows().Where(w => w.Name == selector.WindowName && w.Rect.Width > 1).OrderByDescending(w => w.Rect.Width * w.Rect.Height).FirstOrDefault();
            if (titled == null) return null;
            var rect = selector.ElementRect;
            rect.Offset(titled.Rect.Location);
            return new AutomationElement(selector.WindowName, titled.Rect, rect, this);
        }
    }
}

namespace FlaUI.Core.AutomationElements.Infrastructure
{
    public class AutomationElement
    {
        private readonly Rectangle windowRect;

        internal AutomationElement(string windowName, Rectangle windowRect, Rectangle rect, UIA3Automation automation)
        {
            this.windowRect = windowRect;
            BoundingRectangle = rect;
            Automation = automation;
            var relative = rect;
            relative.Offset(-windowRect.X, -windowRect.Y);
            Selector = ProcessAgent.UISelector.ForWindow(windowName, relative);
        }

        public UIA3Automation Automation { get; }
        public Rectangle BoundingRectangle { get; }
        public ProcessAgent.UISelector Selector { get; }

        /// <summary>The rectangle of the window the element belongs to, as last read.</summary>
        public Rectangle GetLastBoundingRectangle() => windowRect;

        public Point GetClickablePoint() => new Point(BoundingRectangle.X + BoundingRectangle.Width / 2, BoundingRectangle.Y + BoundingRectangle.Height / 2);
    }
}
