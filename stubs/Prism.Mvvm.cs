// Stand-in for Prism (Prism.Core), which the NuGet registry here does not serve: the Prism.Mvvm
// members that ASE.Wpf calls, doing their real work.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Prism.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Stores a changed value and raises PropertyChanged for it; returns whether it changed.
        /// </summary>
        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;
            storage = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }

    /// <summary>
    /// Each property's error list; every change to a property's errors is reported through the
    /// action handed in.
    /// </summary>
    public class ErrorsContainer<T>
    {
        private readonly Dictionary<string, List<T>> _errors = new Dictionary<string, List<T>>();
        private readonly Action<string> _raiseErrorsChanged;

        public ErrorsContainer(Action<string> raiseErrorsChanged)
        {
            _raiseErrorsChanged = raiseErrorsChanged;
        }

        public bool HasErrors => _errors.Count > 0;

        public IEnumerable<T> GetErrors(string propertyName)
        {
            List<T> errors;
            return _errors.TryGetValue(propertyName ?? string.Empty, out errors) ? errors : new List<T>();
        }

        public Dictionary<string, List<T>> GetErrors()
        {
            return new Dictionary<string, List<T>>(_errors);
        }

        public void SetErrors(string propertyName, IEnumerable<T> newErrors)
        {
            string key = propertyName ?? string.Empty;
            List<T> errors = newErrors?.ToList() ?? new List<T>();
            if (errors.Count == 0 && !_errors.ContainsKey(key))
                return;
            if (errors.Count == 0)
                _errors.Remove(key);
            else
                _errors[key] = errors;
            _raiseErrorsChanged(propertyName);
        }

        public void ClearErrors(string propertyName)
        {
            SetErrors(propertyName, null);
        }

        public void ClearErrors()
        {
            foreach (string propertyName in _errors.Keys.ToList())
                ClearErrors(propertyName);
        }
    }
}
