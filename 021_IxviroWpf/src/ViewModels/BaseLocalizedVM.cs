using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Ixviro.Wpf.ViewModels {
  /// <summary>
  /// View model that supports making localization
  /// </summary>
  public abstract class BaseLocalizedVM : BaseVM, ILocalizable {
    /// <summary>
    /// Indicates whether the view model is performing any cultural updates
    /// </summary>
    protected Boolean IsUpdatingCulture { get; private set; }

    /// <summary>
    /// Localizes the viewmodel and dependent children viewmodels
    /// </summary>
    /// <param name="culture">Culture to use</param>
    public void Update(CultureInfo culture) {
      // Mark the viewmodel as updating culture
      this.IsUpdatingCulture = true;

      // UpdateInternal runs first so that the localizable properties are read after the subclass
      // has applied the culture. Each child ILocalizable is updated before this view model raises
      // the change for that property. Only public instance properties marked with the attribute
      // take part. The finally block clears IsUpdatingCulture even if a child update throws.
      try {
        // Invoke main method
        this.UpdateInternal(culture);

        // Reupdate self-properties marked as localizable
        this.GetType()
          .GetProperties(BindingFlags.Instance | BindingFlags.Public)
          .SelectMany(
            property => property.GetCustomAttributes(typeof(LocalizablePropertyAttribute), true).Cast<LocalizablePropertyAttribute>(),
            (property, attribute) => new { property, attribute })
          .ToList()
          .ForEach(d => {
            // Get the property value and determine whether it implements ILocalizable
            if (d.property.GetValue(this, null) is ILocalizable localizable) {
              // Update the child viewmodel
              localizable.Update(culture);
            }

            // Send property changed notifications
            this.OnPropertyChanged(d.property.Name);
          });
      }
      finally {
        // Mark the viewmodel as updated
        this.IsUpdatingCulture = false;
      }
    }

    /// <summary>
    /// Main method to perform the cultural update
    /// </summary>
    /// <param name="culture">Culture to use</param>
    protected virtual void UpdateInternal(CultureInfo culture) {
    }
  }

  // Attribute(s)

  /// <summary>
  /// Marks a property as localizable to be reloaded on a culture change event
  /// </summary>
  [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
  public sealed class LocalizablePropertyAttribute : Attribute {
  }
}
