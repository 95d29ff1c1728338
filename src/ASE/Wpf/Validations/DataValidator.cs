/*
 * Runs DataAnnotations validation for one target object and stores failures per property name in
 * an ErrorsContainer that reports changes through the owner's callback. ValidateProperty checks
 * one value against its member's attributes, then sets or clears that property's errors.
 * ValidateProperties repeats this for each property returned by GetProperties, reading current
 * values by reflection. ValidateAllObjects runs object-level validation only while the target,
 * cast to INotifyDataErrorInfo, reports no errors. Dispose clears all stored errors.
 */
using Prism.Mvvm;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;

namespace ASE.Wpf.Validations
{
    public class DataValidator : BindableBase, IDisposable
    {
        public readonly ErrorsContainer<string> Errors;
        private readonly object _targetInstance;

        public DataValidator(object targetInstance, Action<string> onErrorChanged)
        {
            _targetInstance = targetInstance;
            Errors = new ErrorsContainer<string>(onErrorChanged);
        }

        public void ValidateProperties()
        {
            var properties = _targetInstance.GetType().GetProperties();
            foreach (var property in properties)
            {
                ValidateProperty(property.GetValue(_targetInstance), property.Name);
            }
        }

        /// <summary>
        /// The name defaults to the calling member, so a property setter can pass only its new
        /// value; a failing result replaces that property's earlier errors.
        /// </summary>
        public void ValidateProperty(object value, [CallerMemberName] string propertyName = null)
        {
            var context = new ValidationContext(_targetInstance)
            {
                MemberName = propertyName
            };

            var validationResults = new List<ValidationResult>();
            if (Validator.TryValidateProperty(value, context, validationResults) == false)
            {
                Errors.SetErrors(propertyName, validationResults.Select(error => error.ErrorMessage));
            }
            else
            {
                Errors.ClearErrors(propertyName);
            }
        }

        internal bool ValidateAllObjects()
        {
            // The cast throws if the target does not implement INotifyDataErrorInfo.
            if (((INotifyDataErrorInfo)_targetInstance).HasErrors == false)
            {
                var context = new ValidationContext(_targetInstance);
                var validationResults = new List<ValidationResult>();
                // Without validateAllProperties set to true, this overload checks only Required on
                // properties, plus type-level attributes and IValidatableObject.
                if (Validator.TryValidateObject(_targetInstance, context, validationResults) == false)
                {
                    // Results naming no member are dropped, and a result naming several members is
                    // filed only under its first.
                    foreach (var result in validationResults.Where(d => d.MemberNames.Any()).GroupBy(d => d.MemberNames.First()))
                    {
                        Errors.SetErrors(result.Key, result.Select(d => d.ErrorMessage));
                    }

                    return false;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return false; //there are already errors do not proceed.
            }
        }

        public IEnumerable GetAllErrors()
        {
            // Each property yields one string, e.g. errors "Required" and "Too long" become
            // "Required, Too long".
            return Errors.GetErrors().Select(d => string.Join(", ", d.Value));
        }

        public void Dispose()
        {
            Errors.ClearErrors();
        }
    }
}
