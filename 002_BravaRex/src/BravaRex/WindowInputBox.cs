/*
 * Shows a message with a text field and OK/Cancel buttons, then blocks the caller by pumping
 * events until the window closes. Each button's Tag is copied into DialogResult when it is
 * clicked. OnClosed turns that into Result: only "OK" returns the typed text, and anything else
 * marks a cancel with an empty value. If WaitTime is above zero before ShowDialog, a one-second
 * timer counts down on the OK button's label and accepts by itself when time runs out. Releasing
 * any key in the text field stops the countdown.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using BravaRex.Properties;
using BravaRex.WindowDialogs;
using System;
using System.ComponentModel;
using System.Globalization;

namespace BravaRex
{
    public partial class WindowInputBox : Window, INotifyPropertyChanged
    {
        private DispatcherTimer TimerClose;
        /// <summary>
        /// Once true, the next tick puts back the plain button label and does not restart the
        /// timer, so no auto-accept happens.
        /// </summary>
        private bool TimerCloseStop;
        /// <summary>
        /// Read only inside ShowDialog, so it must be set before that call; zero or less means no
        /// countdown.
        /// </summary>
        public int WaitTime { get; set; }

        public bool IsClosed;

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private Button AcceptButton;
        private Button CancelButton;

        public ClassInputBox.Result Result = new();
        /// <summary>
        /// Starts as "Cancel" so closing the window without a button counts as a cancel.
        /// </summary>
        private string DialogResult = "Cancel";

        public Bitmap MessageImage { get; set; }

        public WindowInputBox()
        {
            InitializeComponent();

            if (Design.IsDesignMode)
            {
                return;
            }

            this.DataContext = this;
        }

        internal void ShowDialog(string title, string message, string defaultValue, bool wordWrap)
        {
            int w = 400;
            int h = 200;

            Title = title;

            // Tabs become four spaces before display.
            message = message.Replace("\t", "    ");
            text_message.Text = message;
            Width = w;
            Height = h;

            button2.Content = Properties.Resources.buttonOK;
            // These Tag strings are what button_Click copies into DialogResult and OnClosed
            // compares with "OK".
            button2.Tag = "OK";
            button3.Content = Properties.Resources.buttonCancel;
            button3.Tag = "Cancel";
            AcceptButton = button2;
            CancelButton = button3;
            MessageImage = ImageHelper.LoadFromResource("avares://BravaRex/Assets/info.png");
            OnPropertyChanged(nameof(MessageImage));

            text_input.Text = defaultValue;
            text_input.KeyUp += Text_input_KeyUp;

            if (WaitTime > 0)
            {
                // Adds one so the first tick shows the full count: with WaitTime 3 the label reads
                // (3), (2), (1), (0), and the fifth tick, at about 5 s, drops it to -1 and
                // accepts.
                WaitTime = WaitTime + 1;
                TimerClose = new DispatcherTimer();
                TimerClose.Tick += TimerClose_Tick;
                TimerClose.Interval = TimeSpan.FromMilliseconds(1000);
                TimerClose.Start();
            }

            Show();
            // Pumps UI events until OnClosed sets IsClosed.
            while (!IsClosed)
            {
                DialogsExtensions.DoEvents();
            }
        }

        private void Text_input_KeyUp(object sender, KeyEventArgs e)
        {
            TimerCloseStop = true;
        }

        private Size MeasureTextSize(string text, FontFamily fontFamily, FontStyle fontStyle, FontWeight fontWeight, FontStretch fontStretch, double fontSize)
        {
            FormattedText formattedText = new(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(fontFamily, fontStyle, fontWeight, fontStretch), fontSize, Brushes.Black);
            return new Size(formattedText.Width, formattedText.Height);
        }

        protected override void OnClosed(EventArgs e)
        {
            // Any value but "OK" cancels, including the initial "Cancel" and an empty Tag.
            if (DialogResult != "OK")
            {
                Result.IsCancel = true;
                Result.Value = "";
            }
            else
            {
                Result.Value = text_input.Text;
            }

            IsClosed = true;
            base.OnClosed(e);
        }

        private void button_Click(object sender, Avalonia.Interactivity.RoutedEventArgs args)
        {
            Button b = sender as Button;
            if (b != null)
            {
                // A null Tag formats to an empty string, which OnClosed treats as cancel.
                DialogResult = $"{b.Tag}";
                Close();
            }
        }

        private void TimerClose_Tick(object sender, EventArgs e)
        {
            try
            {
                // Stopped at entry and restarted only at the end, so each early return leaves the
                // timer stopped for good.
                TimerClose.Stop();
                WaitTime--;
                if (WaitTime < 0)
                {
                    // Running out of time acts like clicking the accept button.
                    DialogResult = $"{AcceptButton.Tag}";
                    Close();
                    return;
                }

                var button = AcceptButton;
                // The timer's Tag keeps the button's original label from the first tick, so the
                // prefix is not stacked: "OK" shows as "(2) OK", never "(2) (3) OK".
                string text = $"{TimerClose.Tag}";
                if (string.IsNullOrEmpty(text))
                {
                    TimerClose.Tag = $"{button.Content}";
                    text = $"{button.Content}";
                }

                if (TimerCloseStop)
                {
                    button.Content = text;
                    return;
                }

                // The timer restarts only after the label is updated, so the next second is
                // counted from here.
                button.Content = $"({WaitTime}) {text}";
                TimerClose.Start();
            }
            catch
            {
            }
        }
    }
}
