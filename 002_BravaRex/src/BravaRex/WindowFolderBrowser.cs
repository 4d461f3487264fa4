/*
 * Lets the user pick one folder through the platform's folder picker and hands back its path.
 * ShowDialog stores the title and start folder, shows the window, then pumps events until OnClosed
 * sets IsClosed, so the caller blocks until Result is filled. Once the window has loaded, a short
 * timer opens the picker. The chosen path, or a cancel flag, goes into Result, and then the window
 * closes itself.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web;

namespace BravaRex
{
    public partial class WindowFolderBrowser : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Set only in OnClosed; ShowDialog's wait loop spins until it turns true.
        /// </summary>
        public bool IsClosed;
        private DispatcherTimer TimerLoaded;

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public ClassFolderBrowserDialog.Result Result = new();
        private string InitialDirectory = "";

        public WindowFolderBrowser()
        {
            InitializeComponent();

            if (Design.IsDesignMode)
            {
                return;
            }

            this.DataContext = this;

            Loaded += WindowOpenFile_Loaded;
        }


        private void WindowOpenFile_Loaded(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            // The picker opens from a timer tick 100 ms after Loaded, not from Loaded itself; by
            // then ShowDialog has already set InitialDirectory.
            TimerLoaded = new DispatcherTimer();
            TimerLoaded.Tick += TimerLoaded_Tick;
            TimerLoaded.Interval = TimeSpan.FromMilliseconds(100);
            TimerLoaded.Start();
        }

        internal void ShowDialog(string title, string initialDirectory)
        {
            Title = title;
            InitialDirectory = initialDirectory;

            Show();
            // Pumps pending UI events so the window stays responsive while the caller waits here.
            while (!IsClosed)
            {
                DialogsExtensions.DoEvents();
            }
        }

        private async void TimerLoaded_Tick(object sender, EventArgs e)
        {
            try
            {
                // Stopped on the first tick so the picker opens only once.
                TimerLoaded.Stop();

                FolderPickerOpenOptions folderPickerOpenOptions1 = new()
                {
                    Title = Title,
                    AllowMultiple = false,
                    SuggestedStartLocation = await WindowOpenFile.StartFolder(StorageProvider, InitialDirectory),
                };

                IReadOnlyList<Avalonia.Platform.Storage.IStorageFolder> f = await StorageProvider.OpenFolderPickerAsync(folderPickerOpenOptions1);

                // An empty list means the picker was dismissed without a choice.
                if (f.Count == 0)
                {
                    Result.IsCancel = true;
                    Result.Value = "";
                }
                else
                    Result.Value = Uri.UnescapeDataString(f[0].Path.AbsolutePath);
            }
            catch
            {
            }
            // Runs whether or not the picker threw, since the catch above swallows errors; Result
            // then keeps whatever it already held.
            Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            // Must be set so the loop in ShowDialog can return.
            IsClosed = true;
            base.OnClosed(e);
        }
    }
}
