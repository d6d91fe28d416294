/*
 * Attaches a suggestion popup to a TextBox, filled from AutocompleteCallback with a context built
 * from the box's current text. Suggestions go into the observable Items list. The popup shows the
 * behavior itself through EntryTemplate, so the template can bind to Items and SelectedItem. Key
 * releases other than Up and Down refresh the list, then open or close the popup depending on
 * whether it has entries. Up and Down presses step SelectedItem through the list, and its setter
 * copies the choice into the text box, all gated by IsActive.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interactivity;

#endregion

namespace Ixviro.Cooltweak.UI.Behaviors
{
    public class TextBoxAutoCompleteBehavior : Behavior<TextBox>, INotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// Without a template, GotFocus returns before filling the list or giving the popup any
        /// content.
        /// </summary>
        public static readonly DependencyProperty EntryTemplateProperty =
          DependencyProperty.Register("EntryTemplate", typeof(DataTemplate), typeof(TextBoxAutoCompleteBehavior));

        /// <summary>
        /// True from GotFocus until LostFocus or Escape; while false both key handlers return at
        /// once, so after Escape the popup stays closed until focus returns.
        /// </summary>
        public bool IsActive { get; set; }

        public DataTemplate EntryTemplate
        {
            get { return (DataTemplate)GetValue(EntryTemplateProperty); }
            set { SetValue(EntryTemplateProperty, value); }
        }

        /// <summary>
        /// Called on each refresh; when null the list stays empty and the popup stays closed.
        /// </summary>
        public Func<TextBoxAutoCompletionContext, IList<string>> AutocompleteCallback { get; set; }

        public ObservableCollection<string> Items
        {
            get { return items; }
        }

        public string SelectedItem
        {
            get { return selectedItem; }
            // Notification comes before the text change so template bindings update; null or empty
            // values clear the selection but leave the typed text alone.
            set
            {
                selectedItem = value;
                OnPropertyChanged("SelectedItem");
                if (string.IsNullOrEmpty(SelectedItem)) return;
                AssociatedObject.Text = SelectedItem;
            }
        }

        #endregion //Properties

        #region Members

        /// <summary>
        /// Cleared and refilled in place rather than replaced, so template bindings keep observing
        /// the same collection.
        /// </summary>
        private readonly ObservableCollection<string> items = new ObservableCollection<string>();
        private Popup AutocompletionBox;
        private string selectedItem;

        #endregion //Members

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            var h = PropertyChanged;
            if (h != null)
            {
                // Empty names are dropped, so no all-properties notification is ever raised.
                if (!string.IsNullOrEmpty(propertyName))
                    h(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion //Events

        #region Constructor

        public TextBoxAutoCompleteBehavior()
        {
            AutocompletionBox = new Popup();
        }

        #endregion //Constructor

        #region exposed Methods

        /// <summary>
        /// Preview events let the behavior see arrow and Escape keys before the TextBox handles
        /// them.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.GotFocus += AssociatedObject_GotFocus;
            AssociatedObject.LostFocus += AssociatedObject_LostFocus;
            AssociatedObject.PreviewKeyDown += AssociatedObject_PreviewKeyDown;
            AssociatedObject.PreviewKeyUp += AssociatedObject_PreviewKeyUp;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.GotFocus -= AssociatedObject_GotFocus;
            AssociatedObject.LostFocus -= AssociatedObject_LostFocus;
            AssociatedObject.PreviewKeyDown -= AssociatedObject_PreviewKeyDown;
            AssociatedObject.PreviewKeyUp -= AssociatedObject_PreviewKeyUp;
            AutocompletionBox = null;
        }

        private void AssociatedObject_GotFocus(object sender, RoutedEventArgs e)
        {
            IsActive = true;
            // Size and placement are reapplied on every focus so the popup matches the box's
            // current width; it starts closed until the list is known.
            AutocompletionBox.Width = AssociatedObject.ActualWidth;
            AutocompletionBox.MinHeight = 100;
            AutocompletionBox.PlacementTarget = AssociatedObject;
            AutocompletionBox.Placement = PlacementMode.Bottom;
            AutocompletionBox.IsOpen = false;

            if (EntryTemplate == null)
                return;

            UpdateAutocompletion();

            // The behavior is the content, so the template binds to Items and SelectedItem on this
            // instance.
            AutocompletionBox.Child = new ContentPresenter
            {
                Content = this,
                ContentTemplate = EntryTemplate
            };

            AutocompletionBox.IsOpen = (Items.Count > 0);
        }

        private void AssociatedObject_LostFocus(object sender, RoutedEventArgs e)
        {
            IsActive = false;
            AutocompletionBox.IsOpen = false;
        }

        private void AssociatedObject_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!IsActive) return;

            // With no entries there is nothing to step through, and Escape is ignored too.
            if (Items.Count == 0)
                return;

            int selectedIndex = -1;
            int currentIndex;

            if (e.Key == Key.Down)
            {
                if (!string.IsNullOrEmpty(SelectedItem))
                {
                    currentIndex = 0;
                    // Linear search; if the selection is not in the list, currentIndex ends at
                    // Items.Count.
                    while (currentIndex < Items.Count)
                    {
                        if (Items[currentIndex] == SelectedItem)
                            break;
                        currentIndex++;
                    }
                    // Wraps around: with 3 items and the selection at index 2, (2 + 1) % 3 = 0
                    // picks the first.
                    selectedIndex = (currentIndex + 1) % Items.Count;
                }
                else
                {
                    // With nothing selected, Down starts at the last entry.
                    selectedIndex = Items.Count - 1;
                }
            }
            else if (e.Key == Key.Up)
            {
                if (!string.IsNullOrEmpty(SelectedItem))
                {
                    currentIndex = 0;
                    while (currentIndex < Items.Count)
                    {
                        if (Items[currentIndex] == SelectedItem)
                            break;
                        currentIndex++;
                    }
                    // With 3 items and the selection at index 0, Up wraps to 2; a selection not in
                    // the list leaves currentIndex at 3, so Up also picks 2.
                    selectedIndex = currentIndex - 1 >= 0 ? (currentIndex - 1) : (Items.Count - 1);
                }
                else
                {
                    selectedIndex = 0;
                }
            }
            else if (e.Key == Key.Escape)
            {
                IsActive = false;
                AutocompletionBox.IsOpen = false;
                return;
            }

            if (selectedIndex > -1)
                SelectedItem = Items[selectedIndex];
        }

        private void AssociatedObject_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (!IsActive) return;

            // Arrow keys skip the refresh because the setter has just written the chosen entry
            // into the text, and a refresh would replace the list with matches for that entry.
            if (!(e.Key == Key.Down || e.Key == Key.Up))
                UpdateAutocompletion();

            AutocompletionBox.IsOpen = (Items.Count > 0);
        }

        public void SelectAutocompletionEntry(string text)
        {
            // Focusing the box afterwards means that, if focus had moved to the popup, GotFocus
            // rebuilds and reopens it for the new text.
            AssociatedObject.Text = text;
            AssociatedObject.Focus();
        }

        #endregion //Methods

        #region non exposed Methods

        private void UpdateAutocompletion()
        {
            // Clearing first means a callback returning no strings leaves Items empty, so the next
            // check closes the popup.
            Items.Clear();
            IList<string> strings = new List<string>();

            if (AutocompleteCallback != null)
            {
                var ctx = new TagTextBoxAutoCompletionContext(AssociatedObject.Text);
                strings = this.AutocompleteCallback(ctx);
            }

            foreach (string s in strings)
                Items.Add(s);
        }

        #endregion //non exposed Methods
    }


    /// <summary>
    /// Carries the text handed to AutocompleteCallback; Word is set by the constructor and can be
    /// changed only by subclasses.
    /// </summary>
    public class TextBoxAutoCompletionContext
    {
        public string Word
        {
            get;
            protected set;
        }

        public TextBoxAutoCompletionContext(string word)
        {
            Word = word;
        }
    }
}
