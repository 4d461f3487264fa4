/*
 * Shows a message window that closes from its OK button or, for a positive Timeout, after that
 * many seconds on a timer started at load. OnClosed sets IsClosed and stops the timer, and the
 * ShowDialog overload without a parent polls that flag.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.Markup.Xaml;
using System;

namespace Telegram
{
	public partial class WindowMessageInformation : Window
	{
		public bool IsClosed = false;

		public int Timeout = 0;

		public DispatcherTimer TimerClose;

		public WindowMessageInformation() 
		{
			InitializeComponent();

			if (Avalonia.Controls.Design.IsDesignMode)
			{
				return;
			}

			this.Loaded += Window_Loaded;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Timeout is read only here, so it must be set before the window loads; zero or less
			// disables auto-close.
			if (Timeout > 0)
			{
				TimerClose = new DispatcherTimer();
				TimerClose.Interval = TimeSpan.FromSeconds(Timeout);
				TimerClose.Tick += TimerClose_Tick;
				TimerClose.Start();
			}
		}

		private void TimerClose_Tick(object sender, EventArgs e)
		{
			this.Close();
		}

		protected override void OnClosed(EventArgs e)
		{
			IsClosed = true;
			TimerClose?.Stop();

			base.OnClosed(e);
		}

		private void but_ok_Click(object sender, RoutedEventArgs args)
		{
			this.Close();
		}

		internal void ShowDialog(String message)
		{
			text_message.Text = message;
			this.Show();

			// Blocks the caller until the window closes, calling DoEvents on each pass.
			while (!IsClosed)
			{
				DialogsExtensions.DoEvents();
			}
		}

		internal async void ShowDialog(Window parent, String message)
		{
			text_message.Text = message;
			await this.ShowDialog(parent);
		}
	}
}
