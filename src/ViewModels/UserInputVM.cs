using SelraNia.Mvvm;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace SelraNia.ViewModels
{
    /// <summary>
    /// Marks a property to be validated with its data annotations each time it raises
    /// PropertyChanged.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class ValidateOnPropertyChangedAttribute : Attribute
    {
        public ValidateOnPropertyChangedAttribute()
        {
        }
    }

    public class UserInputVM : ValidatableObject, IObjectValidator<UserInputVM>
    {
        #region Constants

        private const BindingFlags PublicPropertyBindingFlags = BindingFlags.Instance | BindingFlags.Public;

        #endregion

        #region Fields

        /// <summary>
        /// Filled once, during construction, by scanning through reflection; properties are never
        /// added or removed afterwards.
        /// </summary>
        private readonly HashSet<string> _markedPropertiesForValidation = new HashSet<string>();
        /// <summary>
        /// Holds the names of properties being validated right now, so a validation does not start
        /// again while one for the same property is still running.
        /// </summary>
        private readonly HashSet<string> _propertiesWithPendingValidation = new HashSet<string>();
        private readonly object _pendingValidationLock = new object();

        #endregion

        #region Constructors

        /// <summary> Create an instance of the <see cref="UserInputVM"/> and binds hooks for validation on property changes. </summary>
        public UserInputVM()
        {
            // Discover any properties marked for validation
            ScanForValidationAttributes();

            // Validates on every change notification, including a null name raised for all
            // properties; a null name matches no marked property, so nothing is validated.
            PropertyChanged += (o, e) =>
            {
                OnPropertyChanged(e.PropertyName);
            };
        }

        #endregion

        #region Public Methods
        /// <summary> Validates all properties synchronously. </summary>
        public void Validate()
        {
            ((IObjectValidator<UserInputVM>)this).Validate(this);
        }

        void IObjectValidator<UserInputVM>.Validate(UserInputVM instance)
        {
            // Clears first so properties that are no longer marked or no longer failing do not
            // keep old errors.
            ClearAllErrors();

            // At this point, only the properties marked with attributes are hold validation results
            // We will only validate those properties

            foreach (var propertyName in _markedPropertiesForValidation)
            {
                ((IObjectValidator<UserInputVM>)this).ValidateProperty(this, propertyName);
            }
        }

        void IObjectValidator<UserInputVM>.ValidateProperty(UserInputVM instance, string propertyName)
        {
            // Lock on the property so we do not allow multiple, parallel validation
            lock (_pendingValidationLock)
            {
                // A second request while one is running is dropped, not queued, so it can finish
                // against an older value.
                if (_propertiesWithPendingValidation.Contains(propertyName))
                    return;

                _propertiesWithPendingValidation.Add(propertyName);
            }

            // The property is looked up by name on the runtime type; this throws
            // NullReferenceException if no public property has that name.
            var value = instance.GetType().GetProperty(propertyName).GetValue(instance, null);

            // Validate value
            var results = new List<ValidationResult>();
            var context = new ValidationContext(instance, null, null) { MemberName = propertyName };

            // Only attributes on that member are checked; the returned bool is ignored and the
            // result list is used instead.
            Validator.TryValidateProperty(value, context, results);

            // Old errors are replaced as a whole so a fixed value clears its message.
            ClearErrors(propertyName);
            AddErrors(propertyName, results.Select(x => x.ErrorMessage));

            lock (_pendingValidationLock)
            {
                _propertiesWithPendingValidation.Remove(propertyName);
            }
        }

        Task IObjectValidator<UserInputVM>.ValidateAsync(UserInputVM instance)
        {
            // Store validation tasks for each property that we are going to asynchronously validate
            var validationTasks = new List<Task>();

            // This call finishes before any property task starts, so callers never see errors left
            // over from an earlier run.
            ClearAllErrors();   // Synchronously clear all errors in all properties so by the time 
            // the method returns, all errors are correctly purged

            // At this point, only the properties marked with attributes are hold validation results
            // We will only validate those properties
            foreach (var propertyName in _markedPropertiesForValidation)
            {
                validationTasks.Add(((IObjectValidator<UserInputVM>)this).ValidatePropertyAsync(this, propertyName));
            }

            return Task.WhenAll(validationTasks);
        }

        Task IObjectValidator<UserInputVM>.ValidatePropertyAsync(UserInputVM instance, string propertyName)
        {
            // Runs on a thread-pool thread, so ClearErrors and AddErrors, and the error
            // notifications they may raise, happen off the UI thread.
            return Task.Run(() =>
            {
                ((IObjectValidator<UserInputVM>)this).ValidateProperty(instance, propertyName);
            });
        }

        #endregion

        #region Private Methods
        /// <summary> Scans the current instance for properties with a <see cref="ValidateOnPropertyChangedAttribute"/>. </summary>
        private void ScanForValidationAttributes()
        {
            // Inherited attributes are included (Attribute.IsDefined, as PropertyInfo ignores the
            // inherit flag) and the scan uses the runtime type, so subclasses' marked public
            // properties are found.
            var marked = (from prop in GetType().GetProperties(PublicPropertyBindingFlags)
                          where Attribute.IsDefined(prop, typeof(ValidateOnPropertyChangedAttribute), true)
                          select prop.Name);

            foreach (var prop in marked)
                _markedPropertiesForValidation.Add(prop);
        }

        /// <summary> Synchronously validates a property if it has an attribute. </summary>
        /// <param name="propertyName">Name of the property to validate.</param>
        private void OnPropertyChanged(string propertyName)
        {
            if (_markedPropertiesForValidation.Contains(propertyName))
                ((IObjectValidator<UserInputVM>)this).ValidateProperty(this, propertyName);
        }

        #endregion
    }
}
