/*
 * View-model state for a read-only map display: visibility and interaction flags, a starting zoom,
 * a coordinate pair and a display name. Each property setter returns early when the new value
 * equals the stored one; otherwise it stores the value and passes the property's name to BaseVM's
 * OnPropertyChanged. A Close event is kept in a hand-managed delegate field and raised through
 * OnClose. No call order is required between members.
 */
using Ixviro.Wpf.ViewModels;
using System;
using System.Collections.Generic;

namespace Ixviro.Cooltweak.UI.Controls.Map
{
    public class ReadOnlyMapVM : BaseVM
    {
        #region Privates
        /// <summary>
        /// Backing multicast delegate for Close; it is null while no handler is subscribed.
        /// </summary>
        private EventHandler _Close;
        private bool isVisible;
        private bool isEnabled;
        private bool isMarkerVisible;
        private bool isLoaderVisible;
        private bool isCloseButtonVisible;
        private bool isMovable;
        private bool isZoomable;

        private double latitude;
        private double longitude;
        
        private string displayName;
        #endregion

        public event EventHandler Close
        {
            // Delegate.Combine with a null _Close returns the added handler itself, and
            // Delegate.Remove returns null once the last handler is taken off, which keeps the
            // null check in OnClose meaningful.
            add { _Close = (EventHandler)System.Delegate.Combine(_Close, value); }
            remove { _Close = (EventHandler)System.Delegate.Remove(_Close, value); }
        }

        public void OnClose()
        {
            // Without this check, raising Close with no subscribers would throw a
            // NullReferenceException.
            if (_Close != null)
            {
                // Handlers receive null rather than EventArgs.Empty as their second argument, so
                // they must not dereference it.
                _Close(this, null);
            }
        }

        #region Properties
        public bool IsVisible
        {
            get
            {
                return isVisible;
            }
            set
            {
                // The equality guard keeps repeated assignments of the same value from producing a
                // notification; every setter below follows this pattern.
                if (isVisible == value)
                    return;
                isVisible = value;
                // The literal must match the property name exactly, so renaming the property
                // without updating this string sends the notification under the old name.
                OnPropertyChanged("IsVisible");
            }
        }
        public bool IsEnabled
        {
            get
            {
                return isEnabled;
            }
            set
            {
                if (isEnabled == value)
                    return;
                isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }
        public bool IsMarkerVisible
        {
            get
            {
                return isMarkerVisible;
            }
            set
            {
                if (isMarkerVisible == value)
                    return;
                isMarkerVisible = value;
                OnPropertyChanged("IsMarkerVisible");
            }
        }
        public bool IsLoaderVisible
        {
            get
            {
                return isLoaderVisible;
            }
            set
            {
                if (isLoaderVisible == value)
                    return;
                isLoaderVisible = value;
                OnPropertyChanged("IsLoaderVisible");
            }
        }
        public bool IsCloseButtonVisible
        {
            get
            {
                return isCloseButtonVisible;
            }
            set
            {
                if (isCloseButtonVisible == value)
                    return;
                isCloseButtonVisible = value;
                OnPropertyChanged("IsCloseButtonVisible");
            }
        }

        public bool IsMovable
        {
            get
            {
                return isMovable;
            }
            set
            {
                if (isMovable == value)
                    return;
                isMovable = value;
                OnPropertyChanged("IsMovable");
            }
        }

        public bool IsZoomable
        {
            get
            {
                return isZoomable;
            }
            set
            {
                if (isZoomable == value)
                    return;
                isZoomable = value;
                OnPropertyChanged("IsZoomable");
            }
        }
        /// <summary>
        /// Unlike the other fields, which start at false, 0 or null, the zoom level starts at 3
        /// until a caller assigns it.
        /// </summary>
        private int initialZoomLevel = 3;
        public int InitialZoomLevel
        {
            get
            {
                return initialZoomLevel;
            }
            set
            {
                if (initialZoomLevel == value)
                    return;
                initialZoomLevel = value;
                OnPropertyChanged("InitialZoomLevel");
            }
        }
        public double Latitude
        {
            get
            {
                return latitude;
            }
            set
            {
                // Doubles compare exactly here; because NaN never equals itself, assigning NaN
                // while latitude is already NaN still stores it and notifies every time.
                if (latitude == value)
                    return;
                latitude = value;
                OnPropertyChanged("Latitude");
            }
        }
        public double Longitude
        {
            get
            {
                return longitude;
            }
            set
            {
                if (longitude == value)
                    return;
                longitude = value;
                OnPropertyChanged("Longitude");
            }
        }
        public string DisplayName
        {
            get
            {
                return displayName;
            }
            set
            {
                // String == compares contents, so a different instance with the same characters
                // skips the notification, and assigning null over null does too.
                if (displayName == value)
                    return;
                displayName = value;
                OnPropertyChanged("DisplayName");
            }
        }
        #endregion
    }
}
