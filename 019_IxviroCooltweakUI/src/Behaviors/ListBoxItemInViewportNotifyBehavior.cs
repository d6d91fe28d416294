/*
 * Tracks which item indices of a ListBox fall inside its ScrollViewer's viewport and raises an
 * event for each index that enters or leaves it. Once the ListBox is loaded, the behavior finds
 * the ScrollViewer in its template and listens for scroll and size changes. On each change it
 * recomputes a list of indices from the scroll offset and viewport size. SetVisibleItemList diffs
 * that list against an observable collection, and that collection's change notifications raise
 * ItemViewportVisibilityChanged, resolving each index to its container's DataContext. A
 * DataContext change empties the collection and binds to the ScrollViewer again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using Ixviro.Core.Exceptions;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Wpf;
using Ixviro.Core.Utils;

namespace Ixviro.Cooltweak.UI.Behaviors
{
    public class ListBoxItemInViewportNotifyBehavior : Behavior<ListBox>
    {
        /// <summary>
        /// Event payload holding the index, its new visibility and the DataContext of the index's
        /// container at the moment of the change.
        /// </summary>
        public class ItemViewportVisibilityChangeInfo
        {
            public object ItemDataContext
            {
                get;
                private set;
            }
            public int ItemIndex
            {
                get;
                private set;
            }
            public bool IsVisibleInViewport
            {
                get;
                private set;
            }
            public ItemViewportVisibilityChangeInfo(int index, bool isVisible, object dataContext)
            {
                this.ItemIndex = index;
                this.IsVisibleInViewport = isVisible;
                this.ItemDataContext = dataContext;
            }
        }

        /// <summary>
        /// Indices currently counted as visible. Every Add or RemoveAt here raises the public event
        /// through the handler attached in the constructor, so this collection is the only source
        /// of notifications.
        /// </summary>
        private readonly ObservableCollection<int> visibleListItems = new ObservableCollection<int>();

        public event EventHandler<EventArgs<ItemViewportVisibilityChangeInfo>> ItemViewportVisibilityChanged;
        /// <summary>
        /// Nothing is raised without subscribers or when the index has no generated container, so
        /// indices past the end of the list or not realized produce no event.
        /// </summary>
        protected void OnItemViewportVisibilityChanged(int itemIndex, bool isVisible)
        {
            if (this.ItemViewportVisibilityChanged == null)
            {
                return;
            }

            FrameworkElement container = this.GetListItemAt(itemIndex);
            if (container == null)
            {
                return;
            }

            var info = new ItemViewportVisibilityChangeInfo(itemIndex, isVisible, container.DataContext);

            this.ItemViewportVisibilityChanged(this, new EventArgs<ItemViewportVisibilityChangeInfo>(info));
        }

        public enum ContentDispositions
        {
            Horizontal,
            Vertical,
            Wrapped
        }
        private ContentDispositions contentDisposition = ContentDispositions.Horizontal;
        /// <summary>
        /// Setting this recomputes the visible items at once; before a ScrollViewer is found, that
        /// recompute returns without doing anything.
        /// </summary>
        public ContentDispositions ContentDisposition
        {
            get { return this.contentDisposition; }
            set
            {
                this.contentDisposition = value;
                this.UpdateVisibleItems();
            }
        }

        public ListBoxItemInViewportNotifyBehavior()
        {
            this.VisibleListItems.CollectionChanged += new NotifyCollectionChangedEventHandler(this.VisibleListBoxItems_CollectionChanged);
        }

        protected ObservableCollection<int> VisibleListItems
        {
            get { return this.visibleListItems; }
        }

        protected ScrollViewer Scroll
        {
            get;
            private set;
        }

        /// <summary>
        /// If the ListBox is not loaded yet, RebindScroll defers the lookup to the Loaded event.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();

            this.RebindScroll();
            this.AssociatedObject.DataContextChanged += this.AssociatedObject_DataContextChanged;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            this.UnbindScrollViewer();
            this.Scroll = null;

            this.AssociatedObject.DataContextChanged -= this.AssociatedObject_DataContextChanged;
            // Removed here because a behavior attached before load and detached before Loaded
            // fired would otherwise keep its handler.
            this.AssociatedObject.Loaded -= this.AssociatedObject_Loaded;
        }

        void AssociatedObject_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // ObservableCollection.Clear raises a Reset with no OldItems, so no "left viewport"
            // events fire for the old indices; the next update adds them back and reports each as
            // visible.
            this.visibleListItems.Clear();
            this.RebindScroll();
        }
        void AssociatedObject_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only becoming visible triggers a recompute; hiding the ListBox leaves the collection
            // unchanged.
            if ((bool)e.NewValue)
            {
                this.UpdateVisibleItems();
            }
        }
        /// <summary>
        /// Within one change, removals are reported before additions. SetVisibleItemList uses
        /// single Add and RemoveAt calls, so each change carries one index.
        /// </summary>
        void VisibleListBoxItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (int i in e.OldItems)
                {
                    this.OnItemViewportVisibilityChanged(i, false);
                }
            }
            if (e.NewItems != null)
            {
                foreach (int i in e.NewItems)
                {
                    this.OnItemViewportVisibilityChanged(i, true);
                }
            }
        }

        void Scroll_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            this.UpdateVisibleItems();
        }
        void Scroll_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.UpdateVisibleItems();
        }
        void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            this.AssociatedObject.Loaded -= this.AssociatedObject_Loaded;
            this.RebindScroll();
        }
        /// <summary>
        /// The index arithmetic treats the offset and viewport size as item counts. For example,
        /// Vertical with VerticalOffset 3.6 and ViewportHeight 4.5 gives an offset of 3 and loop
        /// values 0 to 4, which yields indices 3 to 7.
        /// </summary>
        protected virtual void UpdateVisibleItems()
        {
            if (this.Scroll == null)
            {
                return;
            }

            var newVisibleItems = new List<int>();
            switch (this.ContentDisposition)
            {
                case ContentDispositions.Horizontal:
                    {
                        var horizontalOffset = (int)this.Scroll.HorizontalOffset;

                        for (int horizontalIndex = 0; horizontalIndex < this.Scroll.ViewportWidth; horizontalIndex++)
                        {
                            newVisibleItems.Add(horizontalOffset + horizontalIndex);
                        }
                    }
                    break;
                case ContentDispositions.Vertical:
                    {
                        var verticalOffset = (int)this.Scroll.VerticalOffset;
                            
                        for (int verticalIndex = 0; verticalIndex < this.Scroll.ViewportHeight; verticalIndex++)
                        {
                            newVisibleItems.Add(verticalOffset + verticalIndex);
                        }
                    }
                    break;
                case ContentDispositions.Wrapped:
                    throw new Core.Exceptions.InvalidOperationException("Wrapped not implemented", "Not implemented yet");
            }

            this.SetVisibleItemList(newVisibleItems);
        }
        /// <summary>
        /// Duplicates are dropped first. New indices are added before stale ones are removed, so
        /// entering items are reported before leaving ones. Null or empty input clears the
        /// collection, which raises no per-item events.
        /// </summary>
        protected virtual void SetVisibleItemList(IList<int> visibleItems)
        {
            if (visibleItems == null || visibleItems.Count == 0)
            {
                this.VisibleListItems.Clear();
                return;
            }

            List<int> newItems = visibleItems.Distinct().ToList();

            foreach (int listItemId in newItems)
            {
                if (!this.VisibleListItems.Contains(listItemId))
                {
                    this.VisibleListItems.Add(listItemId);
                }
            }

            // Iterating backwards keeps RemoveAt from shifting positions that have not been
            // checked yet.
            for (int index = this.VisibleListItems.Count - 1; index >= 0; index--)
            {
                if (!newItems.Contains(this.VisibleListItems[index]))
                {
                    this.VisibleListItems.RemoveAt(index);
                }
            }
        }
        /// <summary>
        /// Any exception from the generator becomes null, so callers treat a failure like an
        /// unrealized container.
        /// </summary>
        protected virtual FrameworkElement GetListItemAt(int index)
        {
            try
            {
                return this.AssociatedObject.ItemContainerGenerator.ContainerFromIndex(index) as FrameworkElement;
            }
            catch
            {
                return null;
            }
        }

        private void BindScrollViewer()
        {
            // Subscribed even when no ScrollViewer is found, so a later change to visible still
            // calls UpdateVisibleItems, which then returns early.
            this.AssociatedObject.IsVisibleChanged += this.AssociatedObject_IsVisibleChanged;

            if (this.Scroll == null)
            {
                return;
            }

            this.Scroll.ScrollChanged += this.Scroll_ScrollChanged;
            this.Scroll.SizeChanged += this.Scroll_SizeChanged;
        }
        private void UnbindScrollViewer()
        {
            // Removing a handler that was never added has no effect on a .NET event, so this is
            // harmless before the first bind.
            this.AssociatedObject.IsVisibleChanged -= this.AssociatedObject_IsVisibleChanged;

            if (this.Scroll == null)
            {
                return;
            }

            this.Scroll.ScrollChanged -= this.Scroll_ScrollChanged;
            this.Scroll.SizeChanged -= this.Scroll_SizeChanged;
        }

        private void RebindScroll()
        {
            // Until the ListBox is loaded, the work is deferred to a Loaded handler that removes
            // itself before calling back here.
            if (!this.AssociatedObject.IsLoaded)
            {
                this.AssociatedObject.Loaded += this.AssociatedObject_Loaded;
                return;
            }

            // Unbinding first prevents handlers from staying attached to a previously found
            // ScrollViewer.
            this.UnbindScrollViewer();

            this.Scroll = this.AssociatedObject.GetFirstChildOfType<ScrollViewer>();
            if (this.Scroll == null)
            {
                // The template may not be applied yet, so it is forced and the search repeated. A
                // failure is only logged at informational level.
                try
                {
                    this.AssociatedObject.ApplyTemplate();
                }
                catch (Exception x)
                {
                    ErrorManager.TraceErrorAsync(x, "Cooltweak.Behaviors", "behaviors.exceptions$ApplyTemplateFail", Core.Enums.ErrorGravities.Info);
                }
                this.Scroll = this.AssociatedObject.GetFirstChildOfType<ScrollViewer>();

                if (this.Scroll == null)
                {
                    Tracer.Info("behaviors.exceptions$IsVisibleResetDispositionNoScrollFound");
                }
            }

            // Runs even with a null Scroll, so the IsVisibleChanged subscription still exists.
            this.BindScrollViewer();
        }
    }
}
