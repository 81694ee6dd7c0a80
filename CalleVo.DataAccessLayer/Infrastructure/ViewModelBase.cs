using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CalleVo.DataAccessLayer.Infrastructure
{
    /// <summary>
    /// Base of the bindable models: raises PropertyChanged for the properties set through SetMonitoredProperty,
    /// and re-raises the changes of the objects a model wraps.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no name given, the calling member's name is used.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        // Returns true when the value changed (and the change was signalled)
        protected bool SetMonitoredProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Setting an equal value leaves the field and raises nothing.
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// This raises a change by name, for example for a property computed from others.
        /// </summary>
        protected void PropertyChangedHandler(string propertyName)
        {
            OnPropertyChanged(propertyName);
        }

        // Re-raises the change of a wrapped object under the same name
        protected void PropertyChangedHandler(object sender, PropertyChangedEventArgs args)
        {
            // The signature matches PropertyChangedEventHandler, so it can be subscribed directly
            // to a wrapped object.
            OnPropertyChanged(args.PropertyName);
        }

        // Re-raises the change of a wrapped object, plus the properties of this model that depend on it
        protected void PropertyChangedHandler(object sender, PropertyChangedEventArgs args, List<string> extraProperties)
        {
            OnPropertyChanged(args.PropertyName);
            // A null list raises only the incoming name. A listed name equal to it is skipped, so
            // each name is raised once.
            if (extraProperties != null)
            {
                foreach (var name in extraProperties)
                {
                    if (name != args.PropertyName)
                        OnPropertyChanged(name);
                }
            }
        }
    }
}
