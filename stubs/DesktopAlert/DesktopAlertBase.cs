// Stand-in for the host's DesktopAlert library: an alert window that closes by itself after a delay.
// It hides instead of closing, also when its title-bar button closes it, so the same alert can be
// shown again; only the application's shutdown really closes it.
namespace DesktopAlert
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Threading;

    public class DesktopAlertBase : Window
    {
        private DispatcherTimer _delayTimer;

        public bool IsOpen
        {
            get { return IsVisible; }
        }

        /// <summary>Shows the alert and starts the delay after which it closes by itself.</summary>
        public void BeginAlert()
        {
            RemoveDelayTimer();
            Show();
            _delayTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(30) };
            _delayTimer.Tick += (sender, e) => FadeOut();
            _delayTimer.Start();
        }

        public void RemoveDelayTimer()
        {
            if (_delayTimer != null)
            {
                _delayTimer.Stop();
                _delayTimer = null;
            }
        }

        public void FadeOut()
        {
            CloseWindow();
        }

        public void CloseWindow()
        {
            RemoveDelayTimer();
            Hide();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            e.Cancel = true;
            CloseWindow();
        }
    }
}
