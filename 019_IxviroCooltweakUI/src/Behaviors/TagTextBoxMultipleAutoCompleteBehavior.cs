/*
 * Shows a popup of grouped autocomplete suggestions for a TagTextBox and turns the chosen
 * suggestion into a tag. On focus, the popup is placed under the box, and its content is the
 * behavior itself, drawn through EntryTemplate. AutocompleteCallback is then asked for groups,
 * based on the current text and the existing tags. Non-arrow key releases refresh the suggestions,
 * while arrow key presses move SelectedItem across groups and items with wrap-around. Changing the
 * selection swaps its label into the tag list and keeps each group's own SelectedItem in step, and
 * groups report clicks back through SelectedItemChanged.
 */
namespace Ixviro.Cooltweak.UI.Behaviors
{
    using Ixviro.Wpf.Controls;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Interactivity;

    public class TagTextBoxMultipleAutoCompleteBehavior : Behavior<Ixviro.Wpf.Controls.TagTextBox>, INotifyPropertyChanged
    {
        /// <summary>
        /// Created once in the constructor and reused across focus cycles; its Child is rebuilt on
        /// each focus when EntryTemplate is set.
        /// </summary>
        private Popup AutocompletionBox;
        /// <summary>
        /// Set by SelectAutocompletionEntry so that the focus loss caused by clicking inside the
        /// popup refocuses the box instead of closing the popup; LostFocus clears it again.
        /// </summary>
        private bool isAutocompleted;

        public TagTextBoxMultipleAutoCompleteBehavior()
        {
            AutocompletionBox = new Popup();
            // Hooked before any group exists, so Items_CollectionChanged sees every group added
            // later.
            Items.CollectionChanged += new NotifyCollectionChangedEventHandler(Items_CollectionChanged);
            // Persistent by default: losing focus closes the popup but leaves IsActive true.
            this.IsPersistent = true;
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            base.AssociatedObject.GotFocus += new RoutedEventHandler(AssociatedObject_GotFocus);
            base.AssociatedObject.LostFocus += new RoutedEventHandler(AssociatedObject_LostFocus);
            base.AssociatedObject.PreviewKeyDown += new KeyEventHandler(AssociatedObject_PreviewKeyDown);
            base.AssociatedObject.PreviewKeyUp += new KeyEventHandler(AssociatedObject_PreviewKeyUp);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            // Removing a freshly created delegate works because delegate equality compares target
            // and method, not instance.
            base.AssociatedObject.GotFocus -= new RoutedEventHandler(AssociatedObject_GotFocus);
            base.AssociatedObject.LostFocus -= new RoutedEventHandler(AssociatedObject_LostFocus);
            base.AssociatedObject.PreviewKeyDown -= new KeyEventHandler(AssociatedObject_PreviewKeyDown);
            base.AssociatedObject.PreviewKeyUp -= new KeyEventHandler(AssociatedObject_PreviewKeyUp);

            AutocompletionBox = null;
        }

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Unhooks removed groups and hooks added ones, so each group in Items forwards its own
            // selection to ItemGroup_SelectedItemChanged.
            if (e.OldItems != null)
                foreach (MultipleAutoCompleteGroupVM group in e.OldItems)
                {
                    group.SelectedItemChanged -= new EventHandler<Ixviro.Core.Utils.EventArgs<MultipleAutoCompleteItemVM>>(ItemGroup_SelectedItemChanged);
                }

            if (e.NewItems != null)
                foreach (MultipleAutoCompleteGroupVM group in e.NewItems)
                {
                    group.SelectedItemChanged += new EventHandler<Ixviro.Core.Utils.EventArgs<MultipleAutoCompleteItemVM>>(ItemGroup_SelectedItemChanged);
                }

            // Drops a selection that no longer sits in any current group, as happens when
            // UpdateAutocompletion clears Items; because the value is null, the setter leaves the
            // already added tag in place.
            if (SelectedItem != null && GetItemIndex(SelectedItem) < 0)
                SelectedItem = null;
        }

        /// <summary>
        /// A selection made inside one group becomes the behavior-wide selection; the setter then
        /// clears the other groups.
        /// </summary>
        private void ItemGroup_SelectedItemChanged(object sender, Ixviro.Core.Utils.EventArgs<MultipleAutoCompleteItemVM> e)
        {
            this.SelectedItem = e.Value;
        }

        private void AssociatedObject_GotFocus(object sender, RoutedEventArgs e)
        {
            this.IsActive = true;
            // IsOpen is decided from the items left over from the previous refresh, before
            // UpdateAutocompletion runs below.
            AutocompletionBox.MinHeight = 100;
            if (Items.Count > 0)
                AutocompletionBox.IsOpen = true;
            else
                AutocompletionBox.IsOpen = false;

            AutocompletionBox.Placement = PlacementMode.Bottom;
            AutocompletionBox.PlacementTarget = AssociatedObject;
            // Content is the behavior itself so the template can bind to Items, SelectedItem and
            // SelectAutocompletionEntry; without a template the popup keeps its current child.
            if (EntryTemplate != null)
            {
                var popup = AutocompletionBox;
                var contentPresenter = new ContentPresenter();
                contentPresenter.Content = this;
                contentPresenter.ContentTemplate = this.EntryTemplate;
                popup.Child = contentPresenter;
            }
            this.UpdateAutocompletion();
        }

        private void AssociatedObject_LostFocus(object sender, RoutedEventArgs e)
        {
            // Non-persistent mode deactivates fully; persistent mode only closes the popup, unless
            // the focus loss came from picking an entry.
            if (!this.IsPersistent)
            {
                this.IsActive = false;
                AutocompletionBox.IsOpen = false;
            }
            else
            {
                if (isAutocompleted)
                {
                    isAutocompleted = false;
                    this.AssociatedObject.Focus(); // regains focus after clicking an autocompletion item
                }
                else
                {
                    AutocompletionBox.IsOpen = false;
                }
            }
        }

        private void AssociatedObject_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (IsActive)
            {
                // With no groups there is nothing to navigate, and Return and Escape are ignored
                // as well.
                if (Items.Count == 0)
                    return;

                int groupIndex = -1, itemIndex = -1;
                Key key = e.Key;

                // Refreshes the suggestions against the newly selected tag; the key is not marked
                // handled, so the text box still receives it.
                if (key == Key.Return)
                {
                    if (SelectedItem != null)
                        UpdateAutocompletion();
                    return;
                }

                if (key == Key.Escape)
                {
                    IsActive = false;
                    AutocompletionBox.IsOpen = false;
                    return;
                }

                // Each arrow case computes a target (groupIndex, itemIndex); both stay -1 when
                // nothing applies, leaving the selection unchanged. Any other key returns at once.
                switch (key)
                {
                    // Moves to the previous group, wrapping from the first to the last, and keeps
                    // the same position clamped to that group's size. Example: item 3 in group 0
                    // of three groups, where group 2 holds two items, gives group 2, item 1.
                    case Key.Left:
                        if (SelectedItem != null)
                        {
                            int index = GetItemIndex(SelectedItem);
                            if (index < 0)
                                break;

                            var group = Items.FirstOrDefault(g => g.Id == SelectedItem.GroupId);
                            groupIndex = GetGroupIndex(group.Id) - 1;
                            if (groupIndex < 0)
                                groupIndex = Items.Count - 1;

                            if (index >= Items[groupIndex].Items.Count)
                                itemIndex = Items[groupIndex].Items.Count - 1;
                            else
                                itemIndex = index;
                        }
                        break;
                    // Moves to the next group with modulo wrap-around: group 2 of 3 gives (2 + 1)
                    // % 3 = 0, and the position is clamped as in Left.
                    case Key.Right:
                        if (SelectedItem != null)
                        {
                            int index = GetItemIndex(SelectedItem);
                            if (index < 0)
                                break;

                            var group = Items.FirstOrDefault(g => g.Id == SelectedItem.GroupId);
                            groupIndex = (GetGroupIndex(group.Id) + 1) % Items.Count;

                            if (index < Items[groupIndex].Items.Count)
                                itemIndex = index;
                            else
                                itemIndex = Items[groupIndex].Items.Count - 1;
                        }
                        break;
                    // Without a selection this starts at the last item of the last group.
                    // Otherwise it steps back one item, and from index 0 moves to the previous
                    // group's last item, wrapping from the first group to the last.
                    case Key.Up:
                        if (SelectedItem == null)
                        {
                            groupIndex = Items.Count - 1;
                            itemIndex = Items.Last().Items.Count - 1;
                        }
                        else
                        {
                            int index = GetItemIndex(SelectedItem);
                            if (index < 0)
                            {
                                groupIndex = 0;
                                itemIndex = 0;
                            }
                            else
                            {
                                var group = Items.FirstOrDefault(g => g.Id == SelectedItem.GroupId);
                                groupIndex = GetGroupIndex(group.Id);
                                itemIndex = index - 1;
                                if (itemIndex < 0)
                                {
                                    groupIndex--;
                                    if (groupIndex < 0)
                                        groupIndex = Items.Count - 1;
                                    itemIndex = Items[groupIndex].Items.Count - 1;
                                }
                            }
                        }
                        break;
                    // Mirror of Up: without a selection it starts at group 0, item 0. From a
                    // group's last item it moves to the next group's first item, wrapping from the
                    // last group to group 0.
                    case Key.Down:
                        if (SelectedItem == null)
                        {
                            groupIndex = 0;
                            itemIndex = 0;
                        }
                        else
                        {
                            int index = GetItemIndex(SelectedItem);
                            if (index < 0)
                            {
                                groupIndex = 0;
                                itemIndex = 0;
                            }
                            else
                            {
                                var group = Items.FirstOrDefault(g => g.Id == SelectedItem.GroupId);
                                groupIndex = GetGroupIndex(group.Id);
                                itemIndex = index + 1;
                                if (itemIndex >= group.Items.Count)
                                {
                                    groupIndex++;
                                    if (groupIndex >= Items.Count)
                                        groupIndex = 0;
                                    itemIndex = 0;
                                }
                            }
                        }
                        break;
                    default:
                        return;
                }

                // Only a fully computed target changes the selection.
                if (groupIndex >= 0 && itemIndex >= 0)
                    SelectedItem = Items[groupIndex].Items[itemIndex];
            }
        }

        private void AssociatedObject_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (IsActive)
            {
                // Arrow keys are excluded because a refresh clears Items, which in turn drops the
                // selection just made by navigation.
                if (e.Key != Key.Down && e.Key != Key.Up && e.Key != Key.Left && e.Key != Key.Right)
                {
                    UpdateAutocompletion();
                    AutocompletionBox.IsOpen = Items.Count > 0;
                }
            }
        }

        /// <summary>
        /// Linear search by Id that returns the first matching position, or -1 for a null or empty
        /// id or no match.
        /// </summary>
        private int GetGroupIndex(string groupId)
        {
            if (!string.IsNullOrEmpty(groupId))
            {
                if (Items.Count > 0)
                {
                    int index = 0;
                    foreach (var g in Items)
                    {
                        if (groupId == g.Id)
                        {
                            return index;
                        }
                        index++;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the item's position inside its own group, compared with ==, or -1 when the item
        /// is null, has no GroupId, its group is not in Items, or it is absent from that group.
        /// </summary>
        private int GetItemIndex(MultipleAutoCompleteItemVM item)
        {
            if (item != null)
            {
                if (string.IsNullOrEmpty(item.GroupId)) return -1;

                var group = this.Items.FirstOrDefault(g => g.Id == item.GroupId);
                if (group == null) return -1;

                if (group.Items.Count > 0)
                {
                    for (int i = 0; i < group.Items.Count; i++)
                        if (group.Items[i] == item) return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Called from the popup content: adds the text as a tag and flags the coming LostFocus as
        /// caused by the popup.
        /// </summary>
        public void SelectAutocompletionEntry(string text)
        {
            AssociatedObject.AddTag(text);
            isAutocompleted = true;
        }

        /// <summary>
        /// Builds a context from the current text and the existing tags, treating a null tag list
        /// as empty. Without a callback, the suggestions are simply cleared.
        /// </summary>
        private void UpdateAutocompletion()
        {
            IList<MultipleAutoCompleteGroupVM> suggestions;
            if (AutocompleteCallback != null)
            {
                var context = new TagTextBoxMultipleAutoCompletionContext(this, AssociatedObject.GetCurrentText());

                foreach (string word in AssociatedObject.GetTagList(false) ?? new List<string>())
                    context.Words.Add(word);

                suggestions = AutocompleteCallback(context);
            }
            else
            {
                Items.Clear();
                return;
            }

            // Rebuilds the list in callback order, skipping null and empty groups, so the groups
            // added here always have at least one item for the index arithmetic in key navigation.
            Items.Clear();
            foreach (var g in suggestions)
            {
                if (g == null) continue;
                if (g.Items.Count == 0) continue;
                Items.Add(g);
            }
        }

        public bool IsActive { get; set; }

        public bool IsPersistent { get; set; }

        /// <summary>
        /// Registered as a dependency property so the template can be set or bound in XAML.
        /// </summary>
        public static readonly DependencyProperty EntryTemplateProperty = DependencyProperty.Register("EntryTemplate",
            typeof(DataTemplate),
            typeof(TagTextBoxMultipleAutoCompleteBehavior));

        public DataTemplate EntryTemplate
        {
            get { return (DataTemplate)GetValue(EntryTemplateProperty); }
            set { SetValue(EntryTemplateProperty, value); }
        }

        /// <summary>
        /// Receives the current text and tag words and returns the suggestion groups to show; it is
        /// called on every refresh.
        /// </summary>
        public Func<TagTextBoxMultipleAutoCompletionContext, IList<MultipleAutoCompleteGroupVM>> AutocompleteCallback { get; set; }

        private readonly ObservableCollection<MultipleAutoCompleteGroupVM> items = new ObservableCollection<MultipleAutoCompleteGroupVM>();
        public ObservableCollection<MultipleAutoCompleteGroupVM> Items {
            get { return items; }
        }

        MultipleAutoCompleteItemVM selectedItem;
        public MultipleAutoCompleteItemVM SelectedItem
        {
            get
            {
                return selectedItem;
            }
            // When a non-null selection replaces another, the old label's tag is removed before
            // the new one is added, so navigating from "red" to "blue" leaves only "blue" as a
            // tag. Setting null keeps the current tag.
            protected set
            {
                if (SelectedItem != null && !string.IsNullOrEmpty(SelectedItem.Label) && value != null)
                    AssociatedObject.RemoveTag(SelectedItem.Label);

                selectedItem = value;
                OnPropertyChanged("SelectedItem");

                if (SelectedItem != null && !string.IsNullOrEmpty(SelectedItem.Label))
                    AssociatedObject.AddTag(SelectedItem.Label);

                // Pushes the selection into the owning group and clears it in every other group.
                // When the change came from that group's own event, the group already holds the
                // item and is not assigned again.
                foreach (var group in this.Items)
                {
                    if (SelectedItem != null && SelectedItem.GroupId == group.Id)
                    {
                        if (group.SelectedItem != SelectedItem)
                            group.SelectedItem = SelectedItem;
                    }
                    else
                    {
                        group.SelectedItem = null;
                    }
                }
            }
        }

        #region Event handling

        /// <summary>
        /// Raises PropertyChanged only when there are subscribers and the name is not empty.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null && !string.IsNullOrEmpty(propertyName))
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
