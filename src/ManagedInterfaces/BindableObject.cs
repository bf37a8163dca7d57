using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;

namespace ManagedInterfaces
{
    /// <summary>
    /// Base of the data models: raises PropertyChanged for the properties it is told about.
    /// </summary>
    public class BindableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void Notify(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises PropertyChanged after the current work of the UI thread, so that a bound control
        /// reads the value again even when the setter refused the new one. Without a WPF
        /// application it is raised at once.
        /// </summary>
        protected void UIDelayedNotify(string propertyName)
        {
            Application application = Application.Current;
            if (application != null)
            {
                application.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => Notify(propertyName)));
            }
            else
            {
                Notify(propertyName);
            }
        }

        /// <summary>
        /// Stores the value and notifies the property that called it, or the one named. Returns
        /// whether the value changed; nothing is raised when it did not.
        /// </summary>
        protected bool SetAndNotify<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            return SetAndNotify(ref field, value, new string[] { propertyName });
        }

        /// <summary>
        /// Stores the value and notifies every named property. Returns whether the value changed;
        /// nothing is raised when it did not.
        /// </summary>
        protected bool SetAndNotify<T>(ref T field, T value, params string[] propertyNames)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            foreach (string propertyName in propertyNames)
            {
                Notify(propertyName);
            }
            return true;
        }
    }
}
