using Avalonia;
using Avalonia.Markup.Xaml;

namespace BravaRex
{
    /// <summary>
    /// Приложение Avalonia для диалогов (тема Fluent)
    /// </summary>
    public partial class App : Application
    {
        public override void Initialize()
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
