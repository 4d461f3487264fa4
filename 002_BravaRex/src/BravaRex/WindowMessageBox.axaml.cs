/*
 * A message box window that shows a title, text, up to three buttons and an optional icon, and
 * blocks the caller until it closes. ShowDialog sets the text, calls SetButtons and
 * SetMessageImage, optionally starts a one-second countdown timer, shows the window, and then
 * calls DialogsExtensions.DoEvents in a loop. A button click or the end of the countdown stores a
 * tag string in DialogResult and closes the window. OnClosed copies that string into Result and
 * sets IsClosed, which ends the loop.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Interactivity;
using System;
using System.ComponentModel;
using System.Globalization;
using Avalonia.Media.Imaging;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;

namespace BravaRex
{
    public partial class WindowMessageBox : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Created only when WaitTime is above zero. Each tick stops it and restarts it, and its
        /// Tag holds the accept button's original caption.
        /// </summary>
        private DispatcherTimer TimerClose;
        /// <summary>
        /// Set by OnClosed. The loop in ShowDialog spins until this is true.
        /// </summary>
        public bool IsClosed;
        /// <summary>
        /// Countdown in seconds before the accept button is chosen automatically. It must be set
        /// before ShowDialog, and zero or less means no timer.
        /// </summary>
        public int WaitTime { get; set; }
        /// <summary>
        /// Assigned by SetButtons. The timer reads its Tag for the result and rewrites its Content
        /// with the countdown.
        /// </summary>
        private Button AcceptButton;
        private Button CancelButton;
        public event PropertyChangedEventHandler? PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public Bitmap? MessageImage { get; set; }
        public ClassMessageBox.Result Result = new ClassMessageBox.Result();
        /// <summary>
        /// Stays "Cancel" when the window is closed without a button or the timer, for example from
        /// the title bar.
        /// </summary>
        private string DialogResult = "Cancel";
        public WindowMessageBox()
        {
            InitializeComponent();
            if (Design.IsDesignMode)
                return;
            // Lets XAML bindings such as the one for MessageImage resolve against this window.
            DataContext = this;
        }
        internal void ShowDialog(string title, string message, string buttons, string messageImage, bool wordWrap)
        {
            int width = 400;
            int height = 200;

            this.Title = title;
            // Each tab in the message becomes four spaces.
            message = message.Replace("\t", "    ");
            text_message.Text = message;

            this.Width = width;
            this.Height = height;

            SetButtons(buttons);
            SetMessageImage(messageImage);

            if (WaitTime > 0)
            {
                // The extra second shifts the display. With WaitTime 3 it becomes 4, and the ticks
                // show (3), (2), (1), (0). The fifth tick drives it to -1 and closes the window,
                // about five seconds after it is shown.
                WaitTime += 1;
                TimerClose = new DispatcherTimer();
                TimerClose.Tick += TimerClose_Tick;
                TimerClose.Interval = TimeSpan.FromMilliseconds(1000);
                TimerClose.Start();
            }

            // Show is not modal. The loop below is what keeps the caller waiting until OnClosed
            // runs.
            this.Show();
            while (!IsClosed)
            {
                DialogsExtensions.DoEvents();
            }
        }
        /// <summary>
        /// Maps a button-set name to captions and result tags. A name that matches no branch leaves
        /// the buttons as declared in XAML and AcceptButton unset.
        /// </summary>
        private void SetButtons(string buttons)
        {
            if (buttons == "OK")
            {
                button1.IsVisible = false;
                button2.IsVisible = false;
                button3.Content = Properties.Resources.buttonOK;
                button3.Tag = "OK";
                AcceptButton = button3;
            }
            else if (buttons == "OKCancel")
            {
                button1.IsVisible = false;
                button2.Content = Properties.Resources.buttonOK;
                button2.Tag = "OK";
                button3.Content = Properties.Resources.buttonCancel;
                button3.Tag = "Cancel";
                AcceptButton = button2;
                CancelButton = button3;
            }
            else if (buttons == "YesNo")
            {
                button1.IsVisible = false;
                button2.Content = Properties.Resources.buttonYes;
                button2.Tag = "Yes";
                button3.Content = Properties.Resources.buttonNo;
                button3.Tag = "No";
                AcceptButton = button2;
                CancelButton = button3;
            }
            else if (buttons == "YesNoCancel")
            {
                button1.Content = Properties.Resources.buttonYes;
                button1.Tag = "Yes";
                button2.Content = Properties.Resources.buttonNo;
                button2.Tag = "No";
                button3.Content = Properties.Resources.buttonCancel;
                button3.Tag = "Cancel";
                AcceptButton = button1;
                CancelButton = button3;
            }
        }
        /// <summary>
        /// Maps an icon name to an embedded asset. Hand and Stop share one image, and so do Warning
        /// and Asterisk. An unmatched name leaves MessageImage as it was.
        /// </summary>
        private void SetMessageImage(string messageImage)
        {
            if (messageImage == "None")
            {
                MessageImage = null;
            }
            else if (messageImage == "Error")
            {
                MessageImage = WindowDialogs.ImageHelper.LoadFromResource("avares://BravaRex/Assets/error.png");
            }
            else if (messageImage == "Exclamation")
            {
                MessageImage = WindowDialogs.ImageHelper.LoadFromResource("avares://BravaRex/Assets/forbidden.png");
            }
            else if (messageImage == "Hand")
            {
                MessageImage = WindowDialogs.ImageHelper.LoadFromResource("avares://BravaRex/Assets/stop.png");
            }
            else if (messageImage == "Information")
            {
                MessageImage = WindowDialogs.ImageHelper.LoadFromResource("avares://BravaRex/Assets/info.png");
            }
            else if (messageImage == "Question")
            {
                MessageImage = WindowDialogs.ImageHelper.LoadFromResource("avares://BravaRex/Assets/question.png");
            }
            else if (messageImage == "Warning")
            {
                MessageImage = WindowDialogs.ImageHelper.LoadFromResource("avares://BravaRex/Assets/warning.png");
            }
            else if (messageImage == "Stop")
            {
                MessageImage = WindowDialogs.ImageHelper.LoadFromResource("avares://BravaRex/Assets/stop.png");
            }
            else if (messageImage == "Asterisk")
            {
                MessageImage = WindowDialogs.ImageHelper.LoadFromResource("avares://BravaRex/Assets/warning.png");
            }
            // MessageImage is a plain auto-property, so the binding refreshes only through this
            // explicit notification.
            OnPropertyChanged(nameof(MessageImage));
        }

        private Avalonia.Size MeasureTextSize(string text, Avalonia.Media.FontFamily fontFamily, Avalonia.Media.FontStyle fontStyle, Avalonia.Media.FontWeight fontWeight, Avalonia.Media.FontStretch fontStretch, double fontSize)
        {
            var formattedText = new Avalonia.Media.FormattedText(
                text,
                System.Globalization.CultureInfo.CurrentCulture,
                Avalonia.Media.FlowDirection.LeftToRight,
                new Avalonia.Media.Typeface(fontFamily, fontStyle, fontWeight, fontStretch),
                fontSize,
                Avalonia.Media.Brushes.Black
            );

            return new Avalonia.Size(formattedText.Width, formattedText.Height);
        }

        protected override void OnClosed(EventArgs e)
        {
            // The result is stored before IsClosed is set, so the waiting loop in ShowDialog sees
            // the final value when it exits.
            Result.Value = DialogResult;
            IsClosed = true;
            base.OnClosed(e);
        }
        private void button_Click(object sender, RoutedEventArgs args)
        {
            Button button = sender as Button;
            if (button != null)
            {
                // Interpolation turns the button's Tag into the result string, and a null Tag
                // gives an empty string.
                DialogResult = $"{button.Tag}";
                this.Close();
            }
        }
        private void TimerClose_Tick(object? sender, EventArgs e)
        {
            try
            {
                // The timer stays stopped while the tick is handled and is restarted only when the
                // countdown continues.
                TimerClose.Stop();
                WaitTime -= 1;
                if (WaitTime < 0)
                {
                    // On timeout the result is the accept button's tag, as if that button had been
                    // clicked.
                    DialogResult = $"{AcceptButton.Tag}";
                    this.Close();
                }
                else
                {
                    Button buttonC = AcceptButton;
                    // The first tick caches the accept button's unprefixed caption in the timer's
                    // Tag. Later ticks build "(n) caption" from that copy rather than from text
                    // already prefixed.
                    string tagStr = $"{TimerClose.Tag}";
                    if (string.IsNullOrEmpty(tagStr))
                    {
                        TimerClose.Tag = $"{buttonC.Content}";
                        tagStr = $"{buttonC.Content}";
                    }
                    buttonC.Content = $"({WaitTime}) {tagStr}";
                    TimerClose.Start();
                }
            }
            catch { }
        }
    }
}
