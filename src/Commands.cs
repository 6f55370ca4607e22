/*
 * Keeps the create-MOB command in a shared singleton. Assigning the command raises
 * PropertyChanged, so a control bound to it, such as the MOB toolbar button, receives a command
 * that is set after the control was built.
 */
namespace WELNEVEL.NAVIS.Plugins.NavigationPlugin
{
    using System.ComponentModel;
    using System.Windows.Input;
    using SystemEx;

    public class Commands : Singleton<Commands>, INotifyPropertyChanged
    {
        public ICommand CreateMobCommand
        {
            get => _createMobCommand;
            internal set
            {
                _createMobCommand = value;
                PropertyChanged.Raise(() => CreateMobCommand);
            }
        }

        private ICommand _createMobCommand = null;


        public event PropertyChangedEventHandler PropertyChanged;
    }
}
