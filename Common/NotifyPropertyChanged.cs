using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Intuit.FenriVex.QBOWinClient.Common
{
    /// <summary>
    /// Base for bindable objects: property change notification, and validation errors per
    /// property kept in _errors by the subclass.
    /// </summary>
    public class NotifyPropertyChanged : INotifyPropertyChanged, INotifyDataErrorInfo
    {
        protected ConcurrentDictionary<string, List<ValidationResult>> _errors = new ConcurrentDictionary<string, List<ValidationResult>>();

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public bool HasErrors
        {
            // A key whose list is null or empty counts as no error, so a property's errors can be
            // cleared by emptying its list or removing its key.
            get { return _errors.Any(entry => entry.Value != null && entry.Value.Count > 0); }
        }

        public IEnumerable GetErrors(string propertyName)
        {
            List<ValidationResult> errors;
            // A null name gives null, not errors of the whole object; so does a property with no
            // entry.
            if (propertyName != null && _errors.TryGetValue(propertyName, out errors))
            {
                return errors;
            }
            return null;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // Read once into a local so the null check and the call see the same delegate.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected void OnErrorsChanged(string propertyName)
        {
            EventHandler<DataErrorsChangedEventArgs> handler = ErrorsChanged;
            if (handler != null)
            {
                handler(this, new DataErrorsChangedEventArgs(propertyName));
            }
        }
    }
}
