/*
 * Shortcut message keyed by its MESSAGE constant; Description passes that key to TH.Localise, and
 * Command returns a static ICommand shared by every instance, null until code in the assembly
 * assigns it.
 */
using System.Windows.Input;
using WELNEVEL.Framework.Rawe.Core;
using WELNEVEL.SystemEx.Localization;

namespace WELNEVEL.NAVIS.Plugins.NavigationPlugin.Shortcuts
{
    public class MobMessage : ShortcutMessage
    {
        internal const string MESSAGE = "NAVI_MGR_MOB_EVENT";

        internal static ICommand MyCommand { get; set; }

        public override string Description { get { return TH.Localise(Name); } }

        public override string Name
        {
            get
            {
                return MESSAGE;
            }
        }

        public override ICommand Command
        {
            get { return MyCommand; }
        }
    }
}
