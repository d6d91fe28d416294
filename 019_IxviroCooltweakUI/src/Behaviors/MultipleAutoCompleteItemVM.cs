using Ixviro.Cooltweak.Common.MetaRepository;
using Ixviro.Wpf.ViewModels;
using System;
using System.ComponentModel;

namespace Ixviro.Cooltweak.UI.Behaviors
{
    /// <summary>
    /// Contains auto complete item data.
    /// </summary>
    public class MultipleAutoCompleteItemVM : 
        BaseLocalizedVM, IEquatable<MultipleAutoCompleteItemVM>, INotifyPropertyChanged
    {
        private string groupId;
        private string id;
        private string label;

        /// <summary>
        /// Contains group id if exists.
        /// </summary>
        public string GroupId
        {
            get { return groupId; }
            set
            {
                groupId = value;
                OnPropertyChanged(@"GroupId");
            }
        }

        /// <summary>
        /// Gets or sets id of the auto-complete item.
        /// </summary>
        public string Id
        {
            get { return id; }
            set
            {
                id = value;
                OnPropertyChanged(@"Id");
            }
        }

        /// <summary>
        /// Gets or sets label of the auto-complete item.
        /// </summary>
        public string Label
        {
            get { return label; }
            set
            {
                label = value;
                OnPropertyChanged(@"Label");
            }
        }

        /// <summary>
        /// Initializes instance.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="label"></param>
        public MultipleAutoCompleteItemVM(string id, string label)
        {
            Id = id;
            Label = label;
        }

        /// <summary>
        /// Initializes instance with <see cref="DbMetaValue"/>.
        /// </summary>
        /// <param name="metaValue"></param>
        public MultipleAutoCompleteItemVM(DbMetaValue metaValue)
        {
            // With a null metaValue, Id and Label stay null, and such an item can only equal
            // another by a null Label.
            if(metaValue == null)
            {
                return;
            }

            // Equals matches by Id when both sides have one, so the string form of metaValue.Id is
            // what identifies the item.
            Id = metaValue.Id.ToString();
            Label = metaValue.Label;
        }

        public bool Equals(MultipleAutoCompleteItemVM other)
        {
            if(other == null)
            {
                return false;
            }

            // Id wins only when both items have a non-empty Id; for example "7"/"Red" and
            // "7"/"Blue" are equal, while "7"/"Red" and ""/"Red" fall back to Label and are equal
            // too.
            if(!string.IsNullOrEmpty(Id) &&
                !string.IsNullOrEmpty(other.Id))
            {
                return Id == other.Id;
            }

            // Equals is overridden without GetHashCode, so hash-based collections will not use
            // this rule, while IndexOf and Contains on the generic collections will.
            return Label == other.Label;
        }
    }
}
