/*
 * Base class for bindable models that adds opt-in dirty tracking and validation errors exposed
 * through INotifyDataErrorInfo. Nothing is tracked until UseValidateAndDirtyFlag is called. From
 * then on, each PropertyChanged the base raises marks that property dirty, and DirtyProperty sets
 * a flag by hand. Teardown of the tracking is queued in CompositeDisposable and runs on Dispose.
 */
using ASE.Core;
using ASE.Wpf.Validations;
using Prism.Mvvm;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;

namespace ASE.Wpf.Models
{
    public class BaseModel : BindableBase, IBaseModel, INotifyDataErrorInfo, IDisposable
    {
        /// <summary>
        /// Counts calls to UseValidateAndDirtyFlag. Only the call that brings it to 1 sets up
        /// tracking, and it is never reset, so calls after Dispose set nothing up again.
        /// </summary>
        private int _usedValidateAndDirtyFlag = 0;

        public DataValidator Validator { get; protected set; } // validate

        /// <summary>
        /// dirty
        /// </summary>
        public Dictionary<string, bool> DirtyProperties { get; protected set; }

        /// <summary>
        /// True while some property is marked dirty; a property marked false by DirtyProperty
        /// does not count.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                return DirtyProperties?.ContainsValue(true) == true;
            }
        }

        public CompositeDisposable CompositeDisposable { get; } = new CompositeDisposable();


        #region Constructor
        public BaseModel() { }
        #endregion Constructor

        #region validate & dirty

        public void UseValidateAndDirtyFlag(object instance)
        {
            if (Interlocked.Increment(ref _usedValidateAndDirtyFlag) == 1)
            {
                this.Validator = new DataValidator(instance, OnErrorsChanged);
                this.DirtyProperties = new Dictionary<string, bool>();

                PropertyChangedEventHandler handler = null;
                // Each raised property name is added or set to true; only DirectProperty-style
                // calls to DirtyProperty or ClearDirtyProperties make it clean again.
                handler = (s, e) =>
                {
                    if (DirtyProperties.ContainsKey(e.PropertyName))
                    {
                        DirtyProperties[e.PropertyName] = true;
                        return;
                    }
                    DirtyProperties.Add(e.PropertyName, true);
                };
                base.PropertyChanged += handler;
                // This teardown runs when CompositeDisposable is disposed, which Dispose does.
                CompositeDisposable.Add(() =>
                {
                    Validator.Dispose();
                    DirtyProperties.Clear();
                    base.PropertyChanged -= handler;
                });
            }
        }

        public void DirtyProperty<T>(ref T storage, bool isDirty, [CallerMemberName] string propertyName = null)
        {
            // Requires UseValidateAndDirtyFlag first. For example, calling DirtyProperty(ref
            // _name, false) inside Name stores false for Name, so IsDirty ignores it.
            if (DirtyProperties == null)
                throw new NullReferenceException("DirtyProperties");

            if (DirtyProperties.ContainsKey(propertyName))
            {
                DirtyProperties[propertyName] = isDirty;
                return;
            }
            DirtyProperties.Add(propertyName, isDirty);
        }

        public void ClearDirtyProperties()
        {
            // Also needs UseValidateAndDirtyFlag to have run first, since DirtyProperties is null
            // until then.
            DirtyProperties.Clear();
        }


        public void OnErrorsChanged([CallerMemberName] string propertyName = null)
        {
            // Handed to DataValidator when tracking starts; it can also be called directly to make
            // the view re-read one property's errors.
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public IEnumerable GetErrors(string propertyName)
        {
            // Null when validation was never turned on.
            return Validator?.Errors.GetErrors(propertyName);
        }

        public bool HasErrors => Validator?.Errors.HasErrors ?? false;

        #endregion

        #region Implement IDisposable
        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            // Runs every teardown registered in CompositeDisposable, including the one from
            // UseValidateAndDirtyFlag.
            CompositeDisposable.Dispose();
        }
        #endregion Implement IDisposable
    }
}
