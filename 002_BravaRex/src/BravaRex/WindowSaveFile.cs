using Avalonia.Controls;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using System;

namespace BravaRex
{
    /// <summary>
    /// Окно выбора файла для сохранения: как WindowOpenFile, с именем файла по умолчанию и
    /// расширением, которое получает имя без расширения
    /// </summary>
    public partial class WindowSaveFile : Window
    {
        public bool IsClosed;
        private DispatcherTimer TimerLoaded;

        public ClassSaveFileDialog.Result Result = new();
        private string Filter = "";
        private string InitialDirectory = "";
        private string DefaultValue = "";
        private string DefaultExt = "";

        public WindowSaveFile()
        {
            InitializeComponent();

            if (Design.IsDesignMode)
            {
                return;
            }

            Loaded += WindowSaveFile_Loaded;
        }

        private void WindowSaveFile_Loaded(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            TimerLoaded = new DispatcherTimer();
            TimerLoaded.Tick += TimerLoaded_Tick;
            TimerLoaded.Interval = TimeSpan.FromMilliseconds(100);
            TimerLoaded.Start();
        }

        /// <summary>
        /// Blocks the caller by pumping events until the window closes. Read Result afterwards.
        /// </summary>
        internal void ShowDialog(string title, string filter, string initialDirectory, string defaultValue, string defaultExt)
        {
            Title = title;
            Filter = filter;
            InitialDirectory = initialDirectory;
            DefaultValue = defaultValue;
            DefaultExt = defaultExt;

            Show();
            while (!IsClosed)
            {
                DialogsExtensions.DoEvents();
            }
        }

        private async void TimerLoaded_Tick(object sender, EventArgs e)
        {
            try
            {
                TimerLoaded.Stop();

                FilePickerSaveOptions options = new()
                {
                    Title = Title,
                    SuggestedFileName = DefaultValue,
                    DefaultExtension = string.IsNullOrEmpty(DefaultExt) ? null : DefaultExt.TrimStart('.'),
                    FileTypeChoices = WindowOpenFile.ParseFilter(Filter, DefaultExt),
                    SuggestedStartLocation = await WindowOpenFile.StartFolder(StorageProvider, InitialDirectory),
                    ShowOverwritePrompt = true,
                };

                IStorageFile file = await StorageProvider.SaveFilePickerAsync(options);
                if (file == null)
                {
                    Result.IsCancel = true;
                }
                else
                {
                    string path = Uri.UnescapeDataString(file.Path.AbsolutePath);
                    if (!string.IsNullOrEmpty(DefaultExt) && !Path.HasExtension(path)) path += "." + DefaultExt.TrimStart('.');
                    Result.Value = path;
                }
            }
            catch (Exception ex)
            {
                Result.IsError = true;
                Result.ErrorMessage = ex.Message;
            }
            Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            IsClosed = true;
            base.OnClosed(e);
        }
    }
}
