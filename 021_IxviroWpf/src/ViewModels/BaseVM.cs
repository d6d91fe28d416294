using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Threading;

using Ixviro.Core;
using System.Windows;

namespace Ixviro.Wpf.ViewModels {
  /// <summary>
  /// Base model object for view models
  /// </summary>
  public abstract class BaseVM : INotifyPropertyChanged {
    /// <summary>
    /// PropertyChanged event handler
    /// </summary>
    private event PropertyChangedEventHandler propertyChanged;

    /// <summary>
    /// Occurs when a property value changes
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged {
      // The hooks run after every add or remove, even for a null or repeated handler, so overrides
      // can't assume the subscriber count changed.
      add {
        this.propertyChanged += value;

        // Execute when property changed event is attached
        this.OnPropertyChangedAttached();
      }

      remove {
        this.propertyChanged -= value;

        // Execute when property changed event is removed
        this.OnPropertyChangedRemoved();
      }
    }

    /// <summary>
    /// Raises the PropertyChanged event
    /// </summary>
    /// <param name="propertyName">Name of the property</param>
    protected virtual void OnPropertyChanged(string propertyName) {
      if (this.propertyChanged != null) {
        // Null or empty names are dropped, so this can't signal that all properties changed.
        if (!string.IsNullOrEmpty(propertyName)) {
          this.propertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
      }
    }

    protected virtual void OnPropertyChangedAttached() { }
    protected virtual void OnPropertyChangedRemoved() { }

    /// <summary>
    /// Updates a property value in UI thread
    /// </summary>
    /// <typeparam name="T">Type of the parameter</typeparam>
    /// <param name="action">Action to perform on UI thread</param>
    /// <param name="parameter">Action parameter</param>
    protected void UpdatePropertyInUIThread<T>(Action<T> action, T parameter) {
      var app = Application.Current;
      // Without a WPF application, for example in tests, the action runs synchronously on the
      // calling thread.
      if (app == null) {
        action(parameter);
        return;
      }
      var dispatcher = app.Dispatcher;
      if (dispatcher != null) {
        // Off the UI thread, BeginInvoke queues the action and returns at once, so the update
        // happens after this method returns.
        if (!dispatcher.CheckAccess())
          dispatcher.BeginInvoke(action, new object[] { parameter });
        else
          action(parameter);
      }
    }
  }
}
