/*
 * Base for view models that raise PropertyChanged. SetProperty stores a value and notifies only
 * when it differs from the old one.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MitaVel.UI
{
    class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        protected bool SetProperty<T>(ref T storage, T value,
            [CallerMemberName] String? propertyName = null)
        {
            bool result = false;
            // The same reference, or a non-null value whose Equals is true (such as 5 over 5),
            // counts as no change. A null value over non-null storage is stored.
            if (!ReferenceEquals(storage, value))
            {
                if(!(value != null && value.Equals(storage)))
                {
                    storage = value;
                    this.OnPropertyChanged(propertyName);
                    result = true;
                }
            }
            return result;
        }
    }
}
