using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Styling;
using Avalonia.Themes.Fluent;

namespace BravaRex
{
    /// <summary>
    /// Класс для инициализации Avalonia
    /// </summary>
    public class Program
    {
        private static bool IsInitialized = false;

        /// <summary>
        /// Запуск окружения Avalonia
        /// </summary>
        public static void AvaloniaInitialize()
        {
            // An Avalonia application that is already running, as when the host has its own GUI,
            // is reused and never set up a second time.
            if (Application.Current != null) // Не ReleaseResources - может быть GUI основного кода
            {
                return;
            }

            if (IsInitialized)
            {
                return;
            }

            // Sets up the platform without starting a main loop; dialogs then bring their own
            // loop.
            BuildAvaloniaApp().SetupWithoutStarting();
            IsInitialized = true;
        }

        // Initialization code. Don't use any Avalonia, third-party APIs or any
        // SynchronizationContext-reliant code before AppMain is called: things aren't initialized
        // yet and stuff might break.
        public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect();
    }
}
