using Avalonia.Threading;

namespace BravaRex
{
    /// <summary>
    /// Расширения для диалогов
    /// </summary>
    public static class DialogsExtensions
    {
        /// <summary>
        /// Корректировка оставления строки на новой строке
        /// </summary>
        /// <param name="content"></param>
        public static string CorrectNewLineRN(this string content)
        {
            // Turns "\r\n" and lone "\r" into "\n", then folds every run of line breaks into one,
            // so blank lines are always lost.
            content = content.Replace("\r", "\n");
            while (content.Contains("\n\n"))
            {
                content = content.Replace("\n\n", "\n");
            }

            content = content.Replace("\n", Environment.NewLine);
            return content;
        }

        /// <summary>
        /// Вызов событийного окружения
        /// </summary>
        public static void DoEvents()
        {
            // Runs the UI loop for about 10 ms so pending dispatcher work gets processed, then
            // returns once the timer cancels the token.
            using var cts = new System.Threading.CancellationTokenSource();
            DispatcherTimer.RunOnce(() => cts.Cancel(), TimeSpan.FromMilliseconds(10), default(DispatcherPriority));
            Dispatcher.UIThread.MainLoop(cts.Token);
        }
    }
}
