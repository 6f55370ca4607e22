/*
 * Desktop alert that shows a message and binds to itself. Setting Message raises PropertyChanged
 * so the shown text updates. Closing fades the alert out and stops sound playback.
 */
namespace WELNEVEL.NAVIS.Plugins.NavigationPlugin
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Input;
    using SystemEx;
    using NAVIS.Commons;
    using DesktopAlert;


    public partial class SimpleAlert : DesktopAlertBase, INotifyPropertyChanged
    {
        public SimpleAlert()
        {
            this.InitializeComponent();

            //make this class available to the XAML parser
            //for binding
            this.DataContext = this;
        }

        private string _message;
        /// <summary>
        /// Plain auto-property that does not raise PropertyChanged, so it must be set before
        /// bindings read it.
        /// </summary>
        public ICommand AcceptAlarmCommand { get; set; }
        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                this.PropertyChanged.Raise(() => Message);
            }
        }

        /// <summary>
        /// Fades the alert out and stops whatever the shared sound player is playing.
        /// </summary>
        public void closeButton_Click(object sender, RoutedEventArgs e)
        {
            this.FadeOut();
            SoundFilePlayer.Instance.Stop();
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
