// Stand-in for the host application's helper library (WELNEVEL.SystemEx): only the members the
// plug-in calls, with Coordinate doing real great-circle maths on a sphere.
namespace WELNEVEL.SystemEx
{
    using System;
    using System.Collections.Generic;
    using System.Linq.Expressions;

    public class Singleton<T> where T : new()
    {
        private static readonly Lazy<T> _instance = new Lazy<T>(() => new T());

        public static T Instance
        {
            get { return _instance.Value; }
        }
    }

    public static class Property
    {
        /// <summary>Name of the property that the expression reads, for example x => x.Name.</summary>
        public static string GetPropertyName<T>(Expression<Func<T, object>> property)
        {
            return MemberOf(property.Body).Member.Name;
        }

        internal static MemberExpression MemberOf(Expression body)
        {
            var unary = body as UnaryExpression;
            return (MemberExpression)(unary != null ? unary.Operand : body);
        }
    }

    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }
    }

    /// <summary>
    /// A geographic position in degrees. Distances are in metres on a sphere of the Earth's mean
    /// radius, bearings in degrees clockwise from true north.
    /// </summary>
    public class Coordinate
    {
        private const double EarthRadius = 6371000.0;

        public Coordinate(double longitude, double latitude)
        {
            Longitude = longitude;
            Latitude = latitude;
        }

        public Coordinate(Coordinate other) : this(other.Longitude, other.Latitude)
        {
        }

        public double Longitude { get; private set; }

        public double Latitude { get; private set; }

        /// <summary>Great-circle distance to the other position (haversine).</summary>
        public double Distance(Coordinate other)
        {
            return EarthRadius * AngularDistance(other);
        }

        /// <summary>Initial great-circle bearing towards the other position, from 0 up to 360.</summary>
        public double Bearing(Coordinate other)
        {
            double lat1 = Rad(Latitude), lat2 = Rad(other.Latitude), dLon = Rad(other.Longitude - Longitude);
            double y = Math.Sin(dLon) * Math.Cos(lat2);
            double x = Math.Cos(lat1) * Math.Sin(lat2) - Math.Sin(lat1) * Math.Cos(lat2) * Math.Cos(dLon);
            return (Math.Atan2(y, x) * 180.0 / Math.PI + 360.0) % 360.0;
        }

        /// <summary>
        /// Distance of this position from the great circle through the leg's start and end; positive
        /// to the right of the leg, negative to its left.
        /// </summary>
        public double CrossTrackDistance(Coordinate legStart, Coordinate legEnd)
        {
            double fromStart = legStart.AngularDistance(this);
            double courseDifference = Rad(legStart.Bearing(this) - legStart.Bearing(legEnd));
            return EarthRadius * Math.Asin(Math.Sin(fromStart) * Math.Sin(courseDifference));
        }

        private double AngularDistance(Coordinate other)
        {
            double dLat = Rad(other.Latitude - Latitude), dLon = Rad(other.Longitude - Longitude);
            double a = Math.Pow(Math.Sin(dLat / 2), 2) +
                       Math.Cos(Rad(Latitude)) * Math.Cos(Rad(other.Latitude)) * Math.Pow(Math.Sin(dLon / 2), 2);
            return 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        private static double Rad(double degrees)
        {
            return degrees * Math.PI / 180.0;
        }
    }
}

namespace System.ComponentModel
{
    using System.Linq.Expressions;

    public static class PropertyChangedEventHandlerExtensions
    {
        /// <summary>
        /// Raises PropertyChanged for the property that the expression reads, for example
        /// () => Name, with the object that owns the property as sender.
        /// </summary>
        public static void Raise<T>(this PropertyChangedEventHandler handler, Expression<Func<T>> property)
        {
            if (handler == null)
                return;
            var member = WELNEVEL.SystemEx.Property.MemberOf(property.Body);
            var owner = member.Expression as ConstantExpression;
            object sender = owner != null ? owner.Value : null;
            handler(sender, new PropertyChangedEventArgs(member.Member.Name));
        }
    }
}

namespace WELNEVEL.SystemEx.Localization
{
    using System;
    using System.Reflection;
    using System.Resources;

    public interface ITranslationProvider
    {
        string Translate(string key);
    }

    /// <summary>Translates keys through the ResourceManager of a strongly typed resources class.</summary>
    public class ResxTranslationProvider : ITranslationProvider
    {
        private readonly ResourceManager _resources;

        public ResxTranslationProvider(Type resources)
        {
            _resources = (ResourceManager)resources.GetProperty("ResourceManager",
                BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);
        }

        public string Translate(string key)
        {
            return _resources.GetString(key);
        }
    }

    public abstract class ATranslator<T> where T : ATranslator<T>, new()
    {
        public abstract ITranslationProvider Provider { get; }

        public static string Localise(string key)
        {
            return new T().Provider.Translate(key);
        }
    }
}

namespace WELNEVEL.SystemEx.Localization.XamlMarkupExtension
{
    using System;
    using System.Reflection;

    /// <summary>Bindable translation of one key through a translator type such as TH.</summary>
    public class TranslationData
    {
        private readonly string _key;
        private readonly Type _translatorType;

        public TranslationData(string key, Type translatorType)
        {
            _key = key;
            _translatorType = translatorType;
        }

        public string Value
        {
            get
            {
                var localise = _translatorType.GetMethod("Localise",
                    BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
                return (string)localise.Invoke(null, new object[] { _key });
            }
        }
    }
}

namespace WELNEVEL.SystemEx.WPF
{
    using System;
    using System.Windows.Input;

    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}
