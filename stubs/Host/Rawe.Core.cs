// Stand-in for the host application's plug-in framework (WELNEVEL.Framework.Rawe.Core): only the
// members the plug-in calls. The event manager really delivers each raised event to the plug-ins
// registered for its name.
namespace WELNEVEL.Framework.Rawe.Core
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using WELNEVEL.NAVIS.Commons;

    public interface IPluginInfo
    {
    }

    public abstract class SinglePlugin : IPluginInfo, IPartImportsSatisfiedNotification, IDisposable
    {
        [Import]
        protected EventManager _eventManager = null;

        public abstract string Title { get; }

        public virtual void OnImportsSatisfied()
        {
        }

        public abstract void NotifyEvent(IPluginInfo sender, PluginEvent e);

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    /// <summary>
    /// Delivers each raised event, on the raising thread, to every plug-in registered for its name.
    /// </summary>
    [Export]
    public class EventManager
    {
        private readonly Dictionary<string, List<SinglePlugin>> _handlers = new Dictionary<string, List<SinglePlugin>>();

        public void RegisterEvent(SinglePlugin plugin, string name)
        {
            lock (_handlers)
            {
                if (!_handlers.ContainsKey(name))
                    _handlers[name] = new List<SinglePlugin>();
                _handlers[name].Add(plugin);
            }
        }

        public void RaiseEvent(IPluginInfo sender, PluginEvent evt)
        {
            List<SinglePlugin> plugins;
            lock (_handlers)
            {
                if (!_handlers.TryGetValue(evt.Name, out plugins))
                    return;
                plugins = plugins.ToList();
            }
            foreach (var plugin in plugins)
                plugin.NotifyEvent(sender, evt);
        }

        public void ReleaseEventHandler(SinglePlugin plugin)
        {
            lock (_handlers)
            {
                foreach (var plugins in _handlers.Values)
                    plugins.Remove(plugin);
            }
        }
    }

    public class PluginEvent
    {
        public PluginEvent(string name)
        {
            Name = name;
            Data = new Dictionary<string, object>();
        }

        public string Name { get; private set; }

        public Dictionary<string, object> Data { get; private set; }
    }

    public class PluginEventException : Exception
    {
        public PluginEventException(string message) : base(message)
        {
        }
    }

    public enum MenuControlType
    {
        Toolbar,
        Ribbon
    }

    public class MenuControlRegistration
    {
        public string Path { get; set; }
        public int Index { get; set; }
        public MenuControlType MenuType { get; set; }
    }

    /// <summary>
    /// One instance per type, created on the first request. The control is built on its first read,
    /// so the host can satisfy the instance's imports before that.
    /// </summary>
    public abstract class MenuControl : FrameworkElement
    {
        private static readonly Dictionary<Type, MenuControl> _instances = new Dictionary<Type, MenuControl>();
        private FrameworkElement _control;

        public static MenuControl GetMenuControl(Type type)
        {
            lock (_instances)
            {
                MenuControl instance;
                if (!_instances.TryGetValue(type, out instance))
                {
                    instance = (MenuControl)Activator.CreateInstance(type);
                    _instances[type] = instance;
                }
                return instance;
            }
        }

        public FrameworkElement Control
        {
            get { return _control ?? (_control = GetRegistrationControl()); }
        }

        public MenuControlRegistration Registration
        {
            get { return GetRegistration(); }
        }

        protected abstract MenuControlRegistration GetRegistration();

        protected abstract FrameworkElement GetRegistrationControl();
    }

    public abstract class ShortcutMessage
    {
        public abstract string Name { get; }
        public abstract string Description { get; }
        public abstract ICommand Command { get; }
    }

    public interface IControlManager
    {
        void ChangeWindowVisibility(IPluginWindow window, bool show);
    }
}
