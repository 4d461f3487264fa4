using Avalonia.Controls;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using System;

namespace BravaRex
{
    /// <summary>
    /// Окно выбора файла для открытия: как WindowFolderBrowser, невидимое окно 1x1 открывает
    /// системный диалог и закрывается с его результатом
    /// </summary>
    public partial class WindowOpenFile : Window
    {
        public bool IsClosed;
        private DispatcherTimer TimerLoaded;

        public ClassOpenFileDialog.Result Result = new();
        private string Filter = "";
        private string InitialDirectory = "";
        private string DefaultExt = "";

        public WindowOpenFile()
        {
            InitializeComponent();

            if (Design.IsDesignMode)
            {
                return;
            }

            Loaded += WindowOpenFile_Loaded;
        }

        private void WindowOpenFile_Loaded(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            TimerLoaded = new DispatcherTimer();
            TimerLoaded.Tick += TimerLoaded_Tick;
            TimerLoaded.Interval = TimeSpan.FromMilliseconds(100);
            TimerLoaded.Start();
        }

        /// <summary>
        /// Blocks the caller by pumping events until the window closes. Read Result afterwards.
        /// </summary>
        internal void ShowDialog(string title, string filter, string initialDirectory, string defaultExt)
        {
            Title = title;
            Filter = filter;
            InitialDirectory = initialDirectory;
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

                FilePickerOpenOptions options = new()
                {
                    Title = Title,
                    AllowMultiple = false,
                    FileTypeFilter = ParseFilter(Filter, DefaultExt),
                    SuggestedStartLocation = await StartFolder(StorageProvider, InitialDirectory),
                };

                IReadOnlyList<IStorageFile> files = await StorageProvider.OpenFilePickerAsync(options);
                if (files.Count == 0)
                {
                    Result.IsCancel = true;
                }
                else
                {
                    Result.Value = Uri.UnescapeDataString(files[0].Path.AbsolutePath);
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

        /// <summary>
        /// The folder to open the picker in; none when the path is empty or not a folder.
        /// </summary>
        internal static async Task<IStorageFolder> StartFolder(IStorageProvider provider, string path)
        {
            if (string.IsNullOrWhiteSpace(path) || !Directory.Exists(path)) return null;
            return await provider.TryGetFolderFromPathAsync(path);
        }

        /// <summary>
        /// Turns a filter of the usual "Description|*.ext;*.ext2|..." form into the picker's file
        /// types. The type that holds "*.DefaultExt" comes first, so the picker starts with it. An
        /// empty filter gives no types (every file).
        /// </summary>
        internal static List<FilePickerFileType> ParseFilter(string filter, string defaultExt)
        {
            List<FilePickerFileType> types = new();
            string[] parts = (filter ?? "").Split('|');
            for (int i = 0; i + 1 < parts.Length; i += 2)
            {
                types.Add(new FilePickerFileType(parts[i].Trim())
                {
                    Patterns = parts[i + 1].Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries),
                });
            }

            string pattern = "*." + (defaultExt ?? "").TrimStart('.');
            FilePickerFileType preferred = types.FirstOrDefault(t => t.Patterns.Contains(pattern, StringComparer.OrdinalIgnoreCase));
            if (preferred != null)
            {
                types.Remove(preferred);
                types.Insert(0, preferred);
            }
            return types;
        }
    }
}
