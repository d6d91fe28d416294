using Ixviro.Core.Utils;
using Ixviro.Wpf.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;

namespace Ixviro.Cooltweak.UI.Behaviors
{
    /// <summary>
    /// Contains grouped <see cref="MultipleAutoCompleteItemVM"/> objects.
    /// </summary>
    public class MultipleAutoCompleteGroupVM :
        BaseLocalizedVM, INotifyPropertyChanged
    {
        private string id;
        private string label;
        private MultipleAutoCompleteItemVM selectedItem;
        private bool isLastItem;

        /// <summary>
        /// Contains current or last selected <see cref="MultipleAutoCompleteItemVM"/> 
        /// object in group.
        /// </summary>
        public event EventHandler<EventArgs<MultipleAutoCompleteItemVM>> 
                                            SelectedItemChanged;
        /// <summary>
        /// Raises SelectedItemChanged only for a non-null item, so clearing the selection updates
        /// bindings through PropertyChanged but never reaches event handlers.
        /// </summary>
        protected void OnSelectedItemChanged(MultipleAutoCompleteItemVM item)
        {
            if (SelectedItemChanged != null && item != null)
            {
                SelectedItemChanged(this, 
                    new EventArgs<MultipleAutoCompleteItemVM>(item));
            }
        }

        /// <summary>
        /// Contains groped items objects.
        /// </summary>
        private readonly ObservableCollection<MultipleAutoCompleteItemVM> 
                                items = new ObservableCollection<MultipleAutoCompleteItemVM>();

        /// <summary>
        /// Initializes instance.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="label"></param>
        public MultipleAutoCompleteGroupVM(string id, string label)
        {
            Id = id;
            Label = label;

            // Items is readonly and created with the instance, so this handler is attached once
            // and stays for the lifetime of the group.
            Items.CollectionChanged += Items_CollectionChanged;
        }

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // On a Reset, such as Clear(), OldItems is null, so the cleared items keep the old
            // GroupId.
            if(e.OldItems != null)
            {
                foreach (MultipleAutoCompleteItemVM item in e.OldItems)
                {
                    //Remove the group binding
                    item.GroupId = null;
                }
            }

            // Old items are unbound before new ones are bound, so on a Replace the incoming item
            // ends up holding this group's Id.
            if(e.NewItems != null)
            {
                foreach (MultipleAutoCompleteItemVM item in e.NewItems)
                {
                    //Add the group binding
                    item.GroupId = Id;
                }
            }
        }

        /// <summary>
        /// Gets or sets id for the group.
        /// </summary>
        /// <remarks>
        /// It is expected to be unique in order to be identified as group.
        /// </remarks>
        public string Id
        {
            get { return id; }
            set
            {
                // Items already in Items keep the previous Id; only items added after this point
                // get the new value.
                id = value;
                OnPropertyChanged("Id");
            }
        }

        /// <summary>
        /// Gets or sets label for the group.
        /// </summary>
        /// <remarks>
        /// It is displayed to end user.
        /// </remarks>
        public string Label
        {
            get { return label; }
            set
            {
                label = value;
                OnPropertyChanged("Label");
            }
        }

        /// <summary>
        /// Gets items holder which contains multiple auto-complete items.
        /// </summary>
        public ObservableCollection<MultipleAutoCompleteItemVM> Items
        {
            get { return items; }
        }

        /// <summary>
        /// Gets or sets current or last selected item.
        /// </summary>
        public MultipleAutoCompleteItemVM SelectedItem
        {
            get { return selectedItem; }
            set
            {
                selectedItem = value;
                OnPropertyChanged(@"SelectedItem");
                // Passes the property rather than value so handlers receive exactly what the
                // getter returns; setting the same item again still raises both notifications.
                OnSelectedItemChanged(SelectedItem);
            }
        }

        /// <summary>
        /// Gets or sets a flag whether this group is last group loaded.
        /// </summary>
        public bool IsLastItem
        {
            get { return isLastItem; }
            set
            {
                isLastItem = value;
                OnPropertyChanged(@"IsLastItem");
            }
        }
    } // MultipleAutoCompleteGroupVM
}
