/*
 * Collects one login input for a TdLib-based Telegram client: a phone number, a confirmation code
 * or a two-factor password. The caller optionally sets Timeout, then calls one of the three
 * ShowDialog methods. Each one disables the controls for the other two steps, focuses its own text
 * box, shows the window and pumps events until the window closes. The caller then reads
 * DialogResult and the matching field: user_phone, auth_code or auth_password.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using System;
using Newtonsoft.Json;
using TdLib;

namespace Telegram
{
    public partial class WindowUserAuthorized : Window
    {
        public string user_phone = "";
        public string auth_code = "";
        public string auth_password = "";
        /// <summary>
        /// Starts as "Cancel", so closing the window from its frame without pressing a button still
        /// reports a cancel.
        /// </summary>
        public string DialogResult = "Cancel";
        /// <summary>
        /// Set only in OnClosed; the ShowDialog loops poll it to know when to return.
        /// </summary>
        public bool IsClosed;
        /// <summary>
        /// Seconds before the window closes itself as cancelled; zero or less starts no timer, and
        /// it must be set before the window loads.
        /// </summary>
        public int Timeout;
        public DispatcherTimer TimerClose;
        public WindowUserAuthorized()
        {
            InitializeComponent();
            if (Design.IsDesignMode)
                return;

            // Timer setup waits for Loaded so that a Timeout assigned after construction is still
            // used.
            Loaded += Window_Loaded;
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (Timeout>0)
            {
                TimerClose = new DispatcherTimer();
                TimerClose.Interval = TimeSpan.FromSeconds(Timeout);
                TimerClose.Tick += TimerClose_Tick;
                TimerClose.Start();
            }
        }
        private void TimerClose_Tick(object sender, EventArgs e)
        {
            DialogResult = "Cancel";
            Close();
        }
        protected override void OnClosed(EventArgs e)
        {
            IsClosed = true;
            // The timer is null when Timeout was not positive; stopping it keeps Tick from firing
            // on a closed window.
            TimerClose?.Stop();
            base.OnClosed(e);
        }
        private void but_cancel_Click(object sender, RoutedEventArgs args)
        {
            DialogResult = "Cancel";
            Close();
        }
        private void but_sendcode_Click(object sender, RoutedEventArgs args)
        {
            // An empty formatted number shows a message and keeps the window open for another try.
            user_phone = text_phone.Text.ToFormatPhoneNumber();
            if (user_phone.Length == 0)
            {
                var window = new WindowMessageInformation();
                window.ShowDialog(this, "Enter your phone number");

                return;
            }
            DialogResult = "OK";
            Close();
        }
        private void but_auth_Click(object sender, RoutedEventArgs args)
        {
            auth_code = text_code.Text ?? "";
            // An empty code or password just leaves the window open, with no message.
            if (auth_code.Length == 0)
            {
                return;
            }
            DialogResult = "OK";
            Close();
        }
        private void but_2factorauth_Click(object sender, RoutedEventArgs args)
        {
            auth_password = text_password.Text ?? "";
            if (auth_password.Length == 0)
            {
                return;
            }
            DialogResult = "OK";
            Close();
        }

        internal void ShowDialogPhone()
        {
            text_code.IsEnabled = false;
            but_auth.IsEnabled = false;
            text_password.IsEnabled = false;
            but_2factorauth.IsEnabled = false;
            var hostTb = this.FindControl<TextBox>("text_phone");
            if (hostTb != null)
            {
                // Focus is requested once the box joins the visual tree, since before that it
                // cannot take focus.
                hostTb.AttachedToVisualTree += (s, e) =>
                {
                    hostTb.Focus();
                };
            }
            // Show is non-modal; the loop below blocks the caller until close, acting as a
            // synchronous dialog.
            Show();
            while (!IsClosed)
            {
                DialogsExtensions.DoEvents();
            }
        }
        internal void ShowDialogCode()
        {
            text_phone.IsEnabled = false;
            but_sendcode.IsEnabled = false;
            text_password.IsEnabled = false;
            but_2factorauth.IsEnabled = false;
            var hostTb = this.FindControl<TextBox>("text_code");
            if (hostTb != null)
            {
                hostTb.AttachedToVisualTree += (s, e) =>
                {
                    hostTb.Focus();
                };
            }
            Show();
            while (!IsClosed)
            {
                DialogsExtensions.DoEvents();
            }
        }
        internal void ShowDialogPassword()
        {
            text_phone.IsEnabled = false;
            but_sendcode.IsEnabled = false;
            text_code.IsEnabled = false;
            but_auth.IsEnabled = false;
            var hostTb = this.FindControl<TextBox>("text_password");
            if (hostTb != null)
            {
                hostTb.AttachedToVisualTree += (s, e) =>
                {
                    hostTb.Focus();
                };
            }
            Show();
            while (!IsClosed)
            {
                DialogsExtensions.DoEvents();
            }
        }

    }
}
