/*
 * View model for one metadata field in a grouped live editor, holding its label, value, previous
 * value and tag, each with change notifications and "modified" flags that compare current against
 * previous. Setting MetaValue raises MetaValueChanged and rebuilds AvailableActions, a list of
 * context offers derived from the current value, the per-field CopiedMetaValue and the values of
 * the items in Container. HandleAction takes one of those offers and updates CopiedMetaValue or
 * MetaValue, then rebuilds the list. Container must be set and hold items before any offer
 * appears.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Ixviro.Core;
using Ixviro.Media.Metadata;
using Ixviro.Wpf.ViewModels;
using Ixviro.Cooltweak.Common;

namespace Ixviro.Cooltweak.UI.Controls.LiveEditor
{
    public class MetadataFieldVM : BaseLocalizedVM, INotifyPropertyChanged
    {
        protected CommonMetaFields metaField;
        protected MetaCommonDataTypes metaFieldType;
        /// <summary>
        /// Holds the label as it was before the latest change made through the Label setter;
        /// IsLabelModified compares against it.
        /// </summary>
        protected string previousLabel;
        protected string label;
        protected string metaValue;
        protected string metaPreviousValue;
        protected bool isMetaValueModified;
        protected bool isAdvancedField;

        protected string tag;
        protected string previousTag;

        /// <summary>
        /// Raised from the Label setter before the "Label" property notification.
        /// </summary>
        public event EventHandler LabelChanged;

        public void OnLabelChanged()
        {
            if (LabelChanged != null)
                LabelChanged(this, new EventArgs());
        }

        /// <summary>
        /// Raised only when OnMetaValueValidated is called; the MetaValue setter raises
        /// MetaValueChanged instead.
        /// </summary>
        public event EventHandler MetaValueValidated;

        public void OnMetaValueValidated()
        {
            if (MetaValueValidated != null)
                MetaValueValidated(this, new EventArgs());

        }

        /// <summary>
        /// IsEnabled reads true until something assigns it.
        /// </summary>
        protected bool isEnabled = true;
        public event EventHandler MetaValueChanged;
        public void OnMetaValueChanged()
        {
            if (MetaValueChanged != null)
                MetaValueChanged(this, new EventArgs());
        }
        
        /// <summary>
        /// Goes through the protected setters so MetaField, MetaFieldLabel and MetaFieldType
        /// notifications fire; Label, MetaValue and Container stay null and AvailableActions stays
        /// empty until UpdateAvailableActions runs with a Container.
        /// </summary>
        public MetadataFieldVM(CommonMetaFields meta, MetaCommonDataTypes metaType)
        {
            MetaField = meta;
            MetaFieldType = metaType;
        }

        /// <summary>
        /// Per-field clipboard filled by the RetrieveValueFromItem action; the Apply, Replace,
        /// Duplicate and Unify offers are built from it.
        /// </summary>
        protected string CopiedMetaValue { get; set; }



        /// <summary>
        /// When null, UpdateAvailableActions leaves the list empty; its MetaItems are read when
        /// value-list fields are compared across items.
        /// </summary>
        public MetadataGroupedEditorVM Container { get; set; }

        public CommonMetaFields MetaField
        {
            get { return this.metaField; }
            protected set
            {
                this.metaField = value;
                // MetaFieldLabel is derived from MetaField, so both are announced.
                this.OnPropertyChanged("MetaField");
                this.OnPropertyChanged("MetaFieldLabel");
            }

        }

        [LocalizableProperty]
        public string MetaFieldLabel
        {
            // The resource key is the enum type name followed by the member name, e.g.
            // "CommonMetaFields" + "_" + "<member>".
            get { return Translator.TryGetString(typeof(CommonMetaFields).Name + "_" + MetaField, null); }
        }

        public MetaCommonDataTypes MetaFieldType
        {
            get { return this.metaFieldType; }
            protected set
            {
                this.metaFieldType = value;
                this.OnPropertyChanged("MetaFieldType");
            }
        }

        public string PreviousLabel
        {
            get { return this.previousLabel; }
            set
            {
                // The equality guard keeps repeated assignments of the same text from raising
                // notifications.
                if (previousLabel != value)
                {
                    this.previousLabel = value;
                    this.OnPropertyChanged("PreviousLabel");
                }
            }
        }

        public string Label
        {
            get { return this.label; }
            set
            {
                if (label != value)
                {
                    // Example: Label "A" set to "B" makes PreviousLabel "A" and IsLabelModified
                    // true; setting it back to "A" makes PreviousLabel "B", so it still reads as
                    // modified.
                    this.PreviousLabel = this.Label;
                    this.label = value;
                    OnLabelChanged();
                    this.OnPropertyChanged("Label");
                    this.OnPropertyChanged("IsLabelModified");
                }
            }
        }

        public bool IsLabelModified { get { return this.PreviousLabel != this.Label; } }

        public string MetaValue
        {
            get { return this.metaValue; }
            set
            {
                // Listeners get MetaValueChanged too, and the action list is rebuilt so its offers
                // match the new value.
                if (metaValue != value)
                {
                    this.metaValue = value;
                    OnMetaValueChanged();
                    this.OnPropertyChanged("MetaValue");
                    this.OnPropertyChanged("IsMetaValueModified");
                    this.OnPropertyChanged("MetaValueAsImage");
                    // Runs after the notifications so the offers match the new value; HandleAction
                    // also rebuilds after assigning MetaValue, which covers assignments where the
                    // value was equal and this block was skipped.
                    UpdateAvailableActions();
                }
            }
        }

        public string MetaPreviousValue
        {
            get { return this.metaPreviousValue; }
            set
            {
                // No equality guard, so every assignment notifies, even with the same value.
                this.metaPreviousValue = value;
                this.OnPropertyChanged("MetaPreviousValue");
                this.OnPropertyChanged("MetaValueAsImage");
            }
        }

        /// <summary>
        /// Example: previous "x" and current "x" give false; after ClearAll sets MetaValue to null
        /// this turns true unless the previous value was also null.
        /// </summary>
        public bool IsMetaValueModified { get { return this.MetaValue != this.MetaPreviousValue; } }

        public bool IsAdvancedField
        {
            get { return this.isAdvancedField; }
            set
            {
                this.isAdvancedField = value;
                this.OnPropertyChanged("IsAdvancedField");
            }
        }

        public bool IsEnabled
        {
            get { return this.isEnabled; }
            set
            {
                this.isEnabled = value;
                this.OnPropertyChanged("IsEnabled");
            }
        }

        public string Tag
        {
            get { return this.tag; }
            set
            {
                if (tag != value)
                {
                    // Same previous/current pattern as Label, but no extra event is raised.
                    this.PreviousTag = this.Tag;
                    this.tag = value;
                    this.OnPropertyChanged("Tag");
                    this.OnPropertyChanged("IsTagModified");
                }
            }
        }

        public string PreviousTag
        {
            get { return this.previousTag; }
            set
            {
                this.previousTag = value;
                this.OnPropertyChanged("PreviousTag");
                // The previous tag takes part in IsTagModified, so that flag is announced here
                // too.
                this.OnPropertyChanged("IsTagModified");
            }
        }

        public bool IsTagModified { get { return this.PreviousTag != this.Tag; } }


        /// <summary>
        /// Readonly: the same collection is cleared and refilled, so anything bound to
        /// AvailableActions keeps one instance.
        /// </summary>
        private readonly ObservableCollection<ActionInfo> availableActions = new ObservableCollection<ActionInfo>();

		public ObservableCollection<ActionInfo> AvailableActions { get { return availableActions; } }

        /// <summary>
        /// One offer in the action list; Action is matched against ContextActions constants in
        /// HandleAction, Data carries the joined values for the Replace and Unify offers, and
        /// IsValueUpdateAction marks offers that change the value.
        /// </summary>
        public class ActionInfo
        {
            public string Label { get; set; }
            public string Action { get; set; }
            public MetadataFieldVM Field { get; set; }
            public bool IsValueUpdateAction { get; set; }
            public string Data { get; set; }
        }


        public void UpdateAvailableActions()
        {
            // Cleared first, so with no Container or no items the list ends up empty.
            AvailableActions.Clear();

            if (Container != null)
            {
                if (Container.MetaItems.Count == 0)
                    return;

                if (!String.IsNullOrEmpty(MetaValue))
                {
                    // Copying is offered only when there is a value to copy.
                    AvailableActions.Add(new ActionInfo() { Label = Translator.GetString("RetrieveValueFromItem"), Action = ContextActions.RetrieveValueFromItem, Field = this });
                }

                // Applying is offered only when a copy exists and differs from the current value.
                if (!String.IsNullOrEmpty(CopiedMetaValue) && MetaValue != CopiedMetaValue)
                {
                    AvailableActions.Add(new ActionInfo()
                    {
                        Label = String.Format(Translator.GetString("ApplyValueToAll"), Translator.GetString("Of"), CopiedMetaValue),
                        Action = ContextActions.ApplyValueToAll,
                        Field = this,
                        IsValueUpdateAction = true
                    });

                    if (this.MetaFieldType == MetaCommonDataTypes.ValueList)
                    {
                        // Stays true when Container holds a single item, because the loop below is
                        // skipped.
                        var bMatchingValues = true;

                        if (Container.MetaItems.Count > 1)
                        {
                            // A missing value on an item is parsed as an empty string, so every
                            // item yields a list to compare.
                            var diffValues = MetadataSerializer.ParseStringArray(Container.MetaItems[0].Get(this.MetaField) ?? "");
                            for (int i = 1; i < Container.MetaItems.Count; i++)
                            {

                                var thisValues = MetadataSerializer.ParseStringArray(Container.MetaItems[i].Get(this.MetaField) ?? "");
                                // Example: item 0 holds [a, b] and item 1 holds [b, c]; the
                                // intersection is [b], count 1 against 2, so the values differ.
                                // Item 1 holding [a, b, c] would still match, since only item 0's
                                // values must all appear.
                                if (Enumerable.Count(Enumerable.Intersect(diffValues, thisValues)) != diffValues.Count)
                                {
                                    bMatchingValues = false;
                                    break;
                                }
                            }
                        }

                        if (!bMatchingValues)
                        {
                            // When the items disagree, both offers carry the whole copied string
                            // rather than a per-value difference.
                            AvailableActions.Add(new ActionInfo() { Label = String.Format(Translator.GetString("ReplaceValuesWith"), Translator.GetString("With"), CopiedMetaValue), Action = ContextActions.ReplaceValuesWith, Field = this, IsValueUpdateAction = true });
                            AvailableActions.Add(new ActionInfo() { Label = String.Format(Translator.GetString("DuplicateValue"), Translator.GetString("To_"), CopiedMetaValue), Action = ContextActions.DuplicateValue, Field = this, IsValueUpdateAction = true });
                        }
                        else if (!string.IsNullOrEmpty(MetaValue))
                        {
                            var sCommon = MetadataSerializer.ParseStringArray(MetaValue);
                            var sCopied = MetadataSerializer.ParseStringArray(CopiedMetaValue);
                            // Example: current [a, b] and copied [b, c] give sDiff [c], offered as
                            // ReplaceValuesWith with Data "c"; the intersection below is [b],
                            // offered as UnifyValues with Data "b".
                            var sDiff = sCopied.Except(sCommon, new StringInvariantEqualityComparer()).ToList();

                            if (sDiff.Count > 0)
                            {
                                var sJoin = String.Join(", ", sDiff);
                                AvailableActions.Add(new ActionInfo() { Label = String.Format(Translator.GetString("ReplaceValuesWith"), Translator.GetString("Of"), sJoin), Action = ContextActions.ReplaceValuesWith, Field = this, IsValueUpdateAction = true, Data = sJoin });
                            }

							// Uses the same comparer as the difference above, so both offers treat
							// values alike.
							var matchingSelectedItems =
								Enumerable.ToList(Enumerable.Intersect(sCommon,
								                                       sCopied,
								                                       new StringInvariantEqualityComparer()));

							if (matchingSelectedItems.Count > 0)
							{
								var val = String.Join(", ", matchingSelectedItems);
								AvailableActions.Add(new ActionInfo()
								{
									Label = String.Format(
										Translator.GetString("UnifyValues")
										, Translator.GetString("With"), val),
									Action = ContextActions.UnifyValues,
									Field = this,
									IsValueUpdateAction = true,
									Data = val
								});
							}
                        }
                    }
                }

                // Clearing is offered whenever there is a value, independent of any copy, and is
                // always added last.
                if (!string.IsNullOrEmpty(MetaValue))
                    AvailableActions.Add(new ActionInfo() { Label = Translator.GetString("ClearAll"), Action = ContextActions.ClearAll, Field = this, IsValueUpdateAction = true });
            }

        }



        public void HandleAction(ActionInfo action)
        {
            // A null offer is ignored.
            if (action == null)
                return;

            var Action = action.Action;

            switch (Action)
            {
                case ContextActions.RetrieveValueFromItem:
                    {
                        // MetaValue does not change here, so the setter would not rebuild; the
                        // explicit call makes the Apply offers appear.
                        CopiedMetaValue = MetaValue;
                        UpdateAvailableActions();
                        break;
                    }

                case ContextActions.ApplyValueToAll:
                    {
                        // An empty copy leaves the value unchanged; the Duplicate case below has
                        // no such check, but its offer is only built when the copy is non-empty.
                        if (!string.IsNullOrEmpty(CopiedMetaValue))
                        {
                            MetaValue = CopiedMetaValue;
                            UpdateAvailableActions();
                        }
                        break;
                    }

                case ContextActions.DuplicateValue:
                    {
                        MetaValue = CopiedMetaValue;
                        UpdateAvailableActions();
                        break;
                    }
                case ContextActions.ClearAll:
                    {
                        // Setting null makes IsMetaValueModified true unless the previous value
                        // was null, and the rebuild drops the Retrieve and Clear offers.
                        MetaValue = null;

                        UpdateAvailableActions();
                        break;
                    }
                case ContextActions.UnifyValues:
                    {
                        break;
                    }

                case ContextActions.ReplaceValuesWith:
                    {
                        break;
                    }
            }

        }


        /// <summary>
        /// After the base update for the new culture, MetaFieldLabel is re-announced so its
        /// translated text is read again.
        /// </summary>
        protected override void UpdateInternal(CultureInfo culture)
        {
            base.UpdateInternal(culture);
            this.OnPropertyChanged("MetaFieldLabel");
        }
    }
}
