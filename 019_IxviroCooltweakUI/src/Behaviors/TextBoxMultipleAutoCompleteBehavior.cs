/*
 * A WPF behavior for a TextBox that shows grouped autocomplete suggestions in a popup below it and
 * lets arrow keys move a selection through them. When the box gains focus, and on each key release
 * other than an arrow, it passes the current text to AutocompleteCallback and refills Items with
 * the groups that come back. The selection syncs both ways: setting SelectedItem copies its label
 * into the text box and marks it in its own group, and each group's SelectedItemChanged event
 * writes back into SelectedItem. The popup shows a ContentPresenter whose content is the behavior
 * itself, drawn with EntryTemplate.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Ixviro.Cooltweak.UI.Behaviors
{
    public class TextBoxMultipleAutoCompleteBehavior : System.Windows.Interactivity.Behavior<TextBox>, INotifyPropertyChanged
    {
        #region Implementation of INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when there are subscribers and the name is non-empty, so a
        /// null or empty name is dropped rather than signalling that every property changed.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                if (!string.IsNullOrEmpty(propertyName))
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        /// <summary>
        /// Created once in the constructor and reused on every focus; its Child is replaced each
        /// time the text box gains focus.
        /// </summary>
        private Popup AutocompletionBox;

        /// <summary>
        /// True from GotFocus until LostFocus or Escape; both key handlers do nothing while it is
        /// false, so after Escape typing no longer refreshes suggestions until focus is gained
        /// again.
        /// </summary>
        public bool IsActive { get; set; }

        #region EntryTemplate Property
        public static readonly DependencyProperty EntryTemplateProperty =
            DependencyProperty.Register("EntryTemplate", typeof(DataTemplate), typeof(TextBoxMultipleAutoCompleteBehavior),
            null);

        public DataTemplate EntryTemplate
        {
            get { return (DataTemplate)GetValue(EntryTemplateProperty); }
            set { SetValue(EntryTemplateProperty, value); }
        }
        #endregion

        #region AutocompleteCallback Property
        /// <summary>
        /// Receives a context holding this behavior and the current text, and returns the groups to
        /// show; when it is null, Items ends up empty and the popup stays closed.
        /// </summary>
        public Func<TextBoxMultipleAutoCompletionContext, IList<MultipleAutoCompleteGroupVM>> AutocompleteCallback { get; set; }
        #endregion

        #region Items Property
        /// <summary>
        /// The instance never changes, so the constructor's single CollectionChanged subscription
        /// stays valid; UpdateAutocompletion clears and refills it in place.
        /// </summary>
        private readonly ObservableCollection<MultipleAutoCompleteGroupVM> items = new ObservableCollection<MultipleAutoCompleteGroupVM>();
        public ObservableCollection<MultipleAutoCompleteGroupVM> Items
        {
            get
            {
                return items;
            }
        }
        #endregion

        #region SelectedItem
        private MultipleAutoCompleteItemVM selectedItem;
        public MultipleAutoCompleteItemVM SelectedItem
        {
            get { return selectedItem; }
            // Order is store, notify, copy the label into the text box, then sync the groups.
            // Groups whose Id differs from the item's GroupId are cleared, and the owning group is
            // assigned only when it does not already hold the item.
            protected set
            {
                selectedItem = value;
                OnPropertyChanged("SelectedItem");

                // A null selection or an empty label leaves the text unchanged rather than
                // clearing it.
                if (SelectedItem != null && !string.IsNullOrEmpty(SelectedItem.Label))
                    AssociatedObject.Text = SelectedItem.Label;

                foreach (var group in Items)
                {
                    if (SelectedItem == null || SelectedItem.GroupId != group.Id)
                        group.SelectedItem = null;
                    else if (group.SelectedItem != SelectedItem)
                        group.SelectedItem = SelectedItem;
                }
            }
        }
        #endregion

        public TextBoxMultipleAutoCompleteBehavior()
        {
            AutocompletionBox = new Popup();
            // Subscribing here means every group added later, including by UpdateAutocompletion,
            // gets its SelectedItemChanged handler attached.
            Items.CollectionChanged += Items_CollectionChanged;
        }

        #region Event Handlers
        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.GotFocus += AssociatedObject_GotFocus;
            AssociatedObject.LostFocus += AssociatedObject_LostFocus;
            AssociatedObject.PreviewKeyDown += AssociatedObject_PreviewKeyDown;
            AssociatedObject.PreviewKeyUp += AssociatedObject_PreviewKeyUp;
        }

        /// <summary>
        /// Removes the same four handlers that OnAttached added.
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.GotFocus -= AssociatedObject_GotFocus;
            AssociatedObject.LostFocus -= AssociatedObject_LostFocus;
            AssociatedObject.PreviewKeyDown -= AssociatedObject_PreviewKeyDown;
            AssociatedObject.PreviewKeyUp -= AssociatedObject_PreviewKeyUp;
            AutocompletionBox = null;
        }
        #endregion

        #region Events
        private void Items_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Moves the SelectedItemChanged subscription from removed groups to added ones, as far
            // as the event args list them.
            if (e.OldItems != null)
            {
                foreach (MultipleAutoCompleteGroupVM item in e.OldItems)
                    item.SelectedItemChanged -= ItemGroup_SelectedItemChanged;
            }

            if (e.NewItems != null)
            {
                foreach (MultipleAutoCompleteGroupVM item in e.NewItems)
                    item.SelectedItemChanged += ItemGroup_SelectedItemChanged;
            }

            // After a change, a selection that can no longer be found in its group is reset to
            // null; for example, Items.Clear in UpdateAutocompletion leaves no groups, so
            // GetItemIndex returns -1 and the selection is dropped.
            if (SelectedItem != null && GetItemIndex(SelectedItem) < 0)
                SelectedItem = null;
        }

        private void ItemGroup_SelectedItemChanged(object sender, Ixviro.Core.Utils.EventArgs<MultipleAutoCompleteItemVM> e)
        {
            // A selection made inside a group, for example from the template, becomes the
            // behavior's selection and so also updates the text.
            SelectedItem = e.Value;
        }

        private void AssociatedObject_GotFocus(object sender, RoutedEventArgs e)
        {
            IsActive = true;

            AutocompletionBox.MinHeight = 100;
            AutocompletionBox.PlacementTarget = AssociatedObject;
            AutocompletionBox.Placement = PlacementMode.Bottom;
            // The popup starts closed on each focus; without an EntryTemplate it stays closed and
            // no suggestions are fetched.
            AutocompletionBox.IsOpen = false;

            if (EntryTemplate == null)
                return;

            UpdateAutocompletion();

            ContentPresenter content = new ContentPresenter();
            content.Content = this;
            content.ContentTemplate = EntryTemplate;


            AutocompletionBox.Child = content;

            // The popup opens only when at least one non-empty group came back.
            if (Items.Count > 0)
                AutocompletionBox.IsOpen = true;
        }

        private void AssociatedObject_LostFocus(object sender, RoutedEventArgs e)
        {
            IsActive = false;
            AutocompletionBox.IsOpen = false;
        }

        //Set selected item (keyboard only)
        private void AssociatedObject_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Each arrow branch computes a target groupIndex and itemIndex; e.Handled is never
            // set, so the TextBox still receives the key.
            if (!IsActive)
                return;

            if (Items.Count == 0)
                return;

            // These -1 values mean no move; Left or Right with no selection, or with a selection
            // that cannot be found, leave them negative.
            int groupIndex = -1;
            int itemIndex = -1;

            int currentItemIndex;
            MultipleAutoCompleteGroupVM group;

            switch (e.Key)
            {
                // Right moves to the next group at the same row, wrapping, and clamped to that
                // group's last item. With group sizes [3, 1] and item 2 of group 0 selected,
                // groupIndex is (0 + 1) % 2 = 1, and since 2 >= 1 itemIndex becomes 0.
                case Key.Right:
                    if (SelectedItem != null)
                    {
                        currentItemIndex = GetItemIndex(SelectedItem);
                        if (currentItemIndex >= 0)
                        {
                            // GetItemIndex already found this group by the same Id, so group is
                            // not null here.
                            group = Items.Where(g => g.Id == SelectedItem.GroupId).FirstOrDefault();
                            groupIndex = (GetGroupIndex(group.Id) + 1) % Items.Count;

                            if (currentItemIndex >= Items[groupIndex].Items.Count)
                                itemIndex = Items[groupIndex].Items.Count - 1;
                            else
                                itemIndex = currentItemIndex;
                        }
                    }
                    break;
                case Key.Left:
                    if (SelectedItem != null)
                    {
                        currentItemIndex = GetItemIndex(SelectedItem);
                        if (currentItemIndex >= 0)
                        {
                            group = Items.Where(g => g.Id == SelectedItem.GroupId).FirstOrDefault();
                            // Left wraps from the first group to the last one, using the same row
                            // clamping as Right.
                            groupIndex = GetGroupIndex(group.Id) - 1;

                            if (groupIndex < 0)
                                groupIndex = Items.Count - 1;

                            if (currentItemIndex >= Items[groupIndex].Items.Count)
                                itemIndex = Items[groupIndex].Items.Count - 1;
                            else
                                itemIndex = currentItemIndex;
                        }
                    }

                    break;
                // Down with no selection picks the first item of the first group. With sizes [2,
                // 3], item 1 of group 0 gives itemIndex 2 >= 2, so the selection moves to item 0
                // of group 1; after the last item of the last group it wraps to 0, 0.
                case Key.Down:
                    if (SelectedItem == null)
                    {
                        groupIndex = 0;
                        itemIndex = 0;
                    }
                    else
                    {
                        currentItemIndex = GetItemIndex(SelectedItem);
                        if (currentItemIndex >= 0)
                        {
                            group = Items.Where(g => g.Id == SelectedItem.GroupId).FirstOrDefault();
                            groupIndex = GetGroupIndex(group.Id);
                            itemIndex = currentItemIndex + 1;

                            if (itemIndex >= group.Items.Count)
                            {
                                groupIndex++;
                                itemIndex = 0;

                                if (groupIndex >= Items.Count)
                                    groupIndex = 0;
                            }
                        }
                        else
                        {
                            // A selection not found in Items restarts at the first item.
                            groupIndex = 0;
                            itemIndex = 0;
                        }
                    }
                    break;
                // Up with no selection picks the last item of the last group, with sizes [2, 3]
                // item 2 of group 1; from item 0 of group 1 it goes to item 1 of group 0.
                // UpdateAutocompletion adds only non-empty groups, so Count - 1 is a valid index
                // for them.
                case Key.Up:
                    if (SelectedItem == null)
                    {
                        groupIndex = Items.Count - 1;
                        itemIndex = Items[groupIndex].Items.Count - 1;
                    }
                    else
                    {
                        currentItemIndex = GetItemIndex(SelectedItem);
                        if (currentItemIndex >= 0)
                        {
                            group = Items.Where(g => g.Id == SelectedItem.GroupId).FirstOrDefault();
                            groupIndex = GetGroupIndex(group.Id);
                            itemIndex = currentItemIndex - 1;

                            if (itemIndex < 0)
                            {
                                groupIndex--;
                                if (groupIndex < 0)
                                {
                                    //Last group
                                    groupIndex = Items.Count - 1;
                                }

                                //Last item in group
                                itemIndex = Items[groupIndex].Items.Count - 1;
                            }
                        }
                        else
                        {
                            groupIndex = 0;
                            itemIndex = 0;
                        }
                    }
                    break;
                case Key.Escape:
                    // Escape closes the popup and deactivates the key handlers until the next
                    // GotFocus.
                    IsActive = false;
                    AutocompletionBox.IsOpen = false;
                    return;
                default:
                    return;
            }

            if (groupIndex < 0 || itemIndex < 0)
                return;

            // Going through the setter also writes the item's label into the text box.
            SelectedItem = Items[groupIndex].Items[itemIndex];
        }

        //Update autocompletion
        private void AssociatedObject_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (IsActive)
            {
                // Arrow keys are skipped so that moving through suggestions does not rebuild
                // Items, which would clear the selection through Items_CollectionChanged.
                if (e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Up || e.Key == Key.Down)
                    return;

                UpdateAutocompletion();
                AutocompletionBox.IsOpen = (Items.Count > 0);
            }
        }
        #endregion

        //Only to be used by the OnKeyDown-Method
        private int GetGroupIndex(string groupId)
        {
            if (String.IsNullOrEmpty(groupId))
                return -1;

            int i = 0;
            foreach (MultipleAutoCompleteGroupVM group in Items)
            {
                if (groupId != group.Id)
                {
                    i++;
                    continue;
                }

                return i;
            }
            return -1;
        }

        //Only to be used by the OnKeyDown-Method
        private int GetItemIndex(MultipleAutoCompleteItemVM item)
        {
            if (item == null || String.IsNullOrEmpty(item.GroupId))
                return -1;

            MultipleAutoCompleteGroupVM group = Items.Where(g => g.Id == item.GroupId).FirstOrDefault();
            if(group != null)
            {
                for (int i = 0; i < group.Items.Count; i++)
                {
                    if (group.Items[i] != item) continue;
                    return i;
                }
            }

            return -1;
        }

        #region Other Methods
        /// <summary>
        /// Replaces the text and focuses the box; if focus had moved elsewhere, for example into
        /// the popup, GotFocus runs again and refreshes the suggestions for the new text.
        /// </summary>
        public void SelectAutocompletionEntry(string text)
        {
            AssociatedObject.Text = text;
            AssociatedObject.Focus();
        }

        /// <summary>
        /// Starts from an empty list so that, without a callback, Items is simply cleared.
        /// </summary>
        private void UpdateAutocompletion()
        {
            IList<MultipleAutoCompleteGroupVM> list = new List<MultipleAutoCompleteGroupVM>();
            if (AutocompleteCallback != null)
            {
                TextBoxMultipleAutoCompletionContext context = new TextBoxMultipleAutoCompletionContext(this, AssociatedObject.Text);
                list = AutocompleteCallback(context);
            }

            // Clearing raises CollectionChanged, which drops a selection that is no longer found.
            Items.Clear();

            foreach (var group in list)
            {
                if (group == null)
                    continue;

                // Null and empty groups are skipped, which keeps the Count - 1 indexing in the Up
                // and Left branches valid for these groups.
                if (group.Items.Count == 0)
                    continue;

                Items.Add(group);
            }
        }
        #endregion
    }
}
