using System.Diagnostics;

namespace BravaRex.Tests
{
    /// <summary>
    /// The person at the X display: finds a window by its title and clicks or types into it with
    /// xdotool, from another thread, while the dialog under test waits for an answer. Dialog calls
    /// all run on one thread, the one that set Avalonia up.
    /// </summary>
    internal static class User
    {
        private static readonly Thread UiThread;
        private static readonly System.Collections.Concurrent.BlockingCollection<Action> Work = new();

        static User()
        {
            UiThread = new Thread(() => { foreach (var action in Work.GetConsumingEnumerable()) action(); }) { IsBackground = true };
            UiThread.Start();
        }

        /// <summary>Runs a dialog call on the dialog thread while the user's answer runs beside it.</summary>
        internal static T Answer<T>(Func<T> dialog, Action answer)
        {
            var done = new TaskCompletionSource<T>();
            Work.Add(() => { try { done.SetResult(dialog()); } catch (Exception ex) { done.SetException(ex); } });
            var user = Task.Run(answer);
            if (!done.Task.Wait(TimeSpan.FromSeconds(60))) throw new TimeoutException("The dialog did not close.");
            user.Wait(TimeSpan.FromSeconds(10));
            return done.Task.Result;
        }

        internal static string Xdotool(string arguments)
        {
            var info = new ProcessStartInfo("xdotool", arguments) { RedirectStandardOutput = true };
            using var process = Process.Start(info);
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output.Trim();
        }

        /// <summary>
        /// Waits for the visible window with that title, the largest where several share it (a
        /// picker's host window is 1x1); returns its id, left, top, width and height.
        /// </summary>
        internal static (string id, int x, int y, int width, int height) Window(string title)
        {
            Xdotool($"search --sync --onlyvisible --name \"^{title}$\"");
            Thread.Sleep(700);
            return Xdotool($"search --onlyvisible --name \"^{title}$\"").Split('\n').Select(id =>
            {
                var g = Xdotool($"getwindowgeometry --shell {id}").Split('\n').Select(l => l.Split('=')).ToDictionary(p => p[0], p => int.Parse(p[1]));
                return (id, g["X"], g["Y"], g["WIDTH"], g["HEIGHT"]);
            }).OrderByDescending(w => w.Item4 * w.Item5).First();
        }

        /// <summary>Points at the middle of the window, so that keys go to it.</summary>
        private static void Focus(string title)
        {
            var (id, x, y, width, height) = Window(title);
            Xdotool($"mousemove {x + Math.Min(width, 1000) / 2} {y + Math.Min(height, 700) / 2}");
            Xdotool($"windowfocus {id}");
            Thread.Sleep(300);
        }

        internal static void Click(string title, int dx, int dy)
        {
            var (_, x, y, _, _) = Window(title);
            Xdotool($"mousemove {x + dx} {y + dy}");
            Thread.Sleep(200);
            Xdotool("click 1");
        }

        /// <summary>
        /// Types a path into a file picker's location field and accepts it; a folder picker opens
        /// the folder on Return, and its Select button (bottom right) takes it.
        /// </summary>
        internal static void PickPath(string title, string path, bool folder = false)
        {
            Focus(title);
            Xdotool("key ctrl+l");
            Thread.Sleep(300);
            Xdotool($"type --delay 50 \"{path}\"");
            Thread.Sleep(500);
            Xdotool("key Return");
            if (!folder) return;
            Thread.Sleep(800);
            var (_, x, y, width, height) = Window(title);
            Xdotool($"mousemove {x + width - 140} {y + height - 24}");
            Thread.Sleep(200);
            Xdotool("click 1");
        }

        internal static void Escape(string title)
        {
            Focus(title);
            Xdotool("key Escape");
        }
    }
}
