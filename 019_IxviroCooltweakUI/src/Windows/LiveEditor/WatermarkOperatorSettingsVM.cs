/*
 * Keeps an ordered, observable list of watermark entries, each wrapping an OperatorWatermarkVM,
 * and tracks at most one selected entry. Changing the selection unhooks the Change,
 * InvalidSelectedImage and GroupedUpdateEnd handlers from the old entry and hooks them on the new
 * one, so only the selected entry's edits drive validation, label refreshes and preview
 * notifications. Every add or remove in the list recomputes deletability, list positions and the
 * summary. Operations are built by asking each entry's OperatorWatermarkVM for its OperationInfo.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using Ixviro.Core.Utils;
using Ixviro.Wpf.ViewModels;
using System.Collections.Specialized;
using Ixviro.Cooltweak.UI.Controls;
using System.IO;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.UI.Controls.Operators;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.UI;

namespace Ixviro.Cooltweak.UI.Windows.LiveEditor
{
    public class WatermarkOperatorSettingsVM : OperatorSettingsVM
    {
        /// <summary>
        /// The collection is never replaced, so the CollectionChanged subscription made in the
        /// constructor stays valid for the object's lifetime.
        /// </summary>
        private readonly ObservableCollection<WatermarkItemOptionVM> watermarkSettings = new ObservableCollection<WatermarkItemOptionVM>();
        public ObservableCollection<WatermarkItemOptionVM> WatermarkSettings { get { return watermarkSettings; } }
        public event EventHandler<EventArgs<WatermarkItemOptionVM>> SelectedItemChanged;
        public event EventHandler<EventArgs<WatermarkItemOptionVM>> WatermarkPreviewChanged;

        private WatermarkItemOptionVM selectedWatermarkSettings;

        public WatermarkItemOptionVM SelectedWatermarkSettings
        {
            get { return selectedWatermarkSettings; }
            set
            {
                // Assigning the current item again is skipped entirely, so handlers are not
                // attached twice and no duplicate notifications are raised.
                if (SelectedWatermarkSettings != value)
                {
                    // Unbind reads SelectedWatermarkSettings, so it must run before the field
                    // changes; otherwise it would detach from the new item and leave the old one
                    // subscribed.
                    UnbindSelectedWatermarkSettings();
                    selectedWatermarkSettings = value;

                    OnPropertyChanged("SelectedWatermarkSettings");
                    OnPropertyChanged("PanelLabel");

                    // Listeners receive the new item before BindSelectedWatermarkSettings runs, so
                    // at this point its IsSelected is still false.
                    OnSelectedItemChanged();

                    BindSelectedWatermarkSettings();

                    ValidateOperationState();
                }
            }
        }


        protected void OnSelectedItemChanged()
        {
            if (SelectedItemChanged != null)
            {
                SelectedItemChanged(this, new EventArgs<WatermarkItemOptionVM>(SelectedWatermarkSettings));
            }
        }

        /// <summary>
        /// A null watermark raises nothing, so subscribers never get an event carrying null.
        /// </summary>
        public void OnWatermarkPreviewChanged(WatermarkItemOptionVM watermark)
        {
            if (WatermarkPreviewChanged != null && watermark != null)
            {
                WatermarkPreviewChanged(this, new EventArgs<WatermarkItemOptionVM>(watermark));
            }
        }

        public override MainWindowVM.OperationTypeGroups OperationTypeGroup
        {
            get { return MainWindowVM.OperationTypeGroups.Watermark; }
        }

        [LocalizableProperty]
        public override string PanelLabel
        {
            // With no selection, the label part is empty, so the result is the localized prefix
            // followed by ": ". Uppercasing uses the invariant culture, so culture-specific casing
            // rules do not apply.
            get { return String.Format("{0}: {1}", "WATERMARK".S(), SelectedWatermarkSettings != null ? SelectedWatermarkSettings.Label : "").ToUpperInvariant(); }
        }

        public override bool IsSummaryVisible
        {
            get { return IsChecked || IsSelected; }
        }

        public WatermarkOperatorSettingsVM()
        {
            // The handler is attached before the first Add, so the initial entry already gets
            // IsDeletable, IndexInList and the summary computed. IsLoaded is still false, so
            // IsChecked is not set.
            WatermarkSettings.CollectionChanged += new NotifyCollectionChangedEventHandler(WatermarkSettings_CollectionChanged);
            WatermarkSettings.Add(GetEmptyWatermark());
            // Going through the property binds the first entry's events and marks it selected.
            SelectedWatermarkSettings = WatermarkSettings.First();
            Label = "WATERMARK_CATEGORY_LABEL";
            
            // IsLoaded is set last, so the setup add and selection above do not mark the operator
            // as checked; both change handlers test this flag.
            IsLoaded = true;
        }

        /// <summary>
        /// Each call returns a new entry with its own Guid and its own operation info.
        /// </summary>
        public static WatermarkItemOptionVM GetEmptyWatermark()
        {
            return new WatermarkItemOptionVM(OperationInfo.GetEmptyOperationInfo(OperationTypes.Watermark) as WatermarkOperationInfo);
        }

        public class WatermarkItemOptionVM : BaseLocalizedVM, System.ComponentModel.INotifyPropertyChanged
        {
            /// <summary>
            /// Generated per instance, so two entries with identical settings still have different
            /// ids.
            /// </summary>
            private readonly Guid id = Guid.NewGuid();
            public Guid Id { get { return id; } }

            /// <summary>
            /// Default wrapper, replaced in the constructor when an operation is supplied.
            /// </summary>
            private readonly OperatorWatermarkVM watermarkSettings = new OperatorWatermarkVM(new WatermarkOperationInfo());
            public OperatorWatermarkVM WatermarkSettings { get { return watermarkSettings; } }

            private bool isDeletable = true;
            public bool IsDeletable { get { return isDeletable; } set { isDeletable = value; OnPropertyChanged("IsDeletable"); } }

            private bool isSelected;

            public bool IsSelected
            {
                get { return isSelected; }
                set { isSelected = value; OnPropertyChanged("IsSelected"); }
            }

            private int indexInList;

            public int IndexInList
            {
                get { return indexInList; }
                set { indexInList = value; OnPropertyChanged("IndexInList"); }
            }




            /// <summary>
            /// Delegates with null, which keeps the default wrapper created by the field
            /// initializer.
            /// </summary>
            public WatermarkItemOptionVM() : this(null) { }

            public WatermarkItemOptionVM(WatermarkOperationInfo operation)
            {
                if (operation != null)
                {
                    watermarkSettings = new OperatorWatermarkVM(operation);
                }

                // Subscribes after any replacement above, so the handler sits on the wrapper that
                // is actually kept.
                WatermarkSettings.Change += new EventHandler(WatermarkSettings_Change);
            }

            /// <summary>
            /// Label and SummaryLabel are computed from the wrapped settings, so any settings
            /// change must re-announce both.
            /// </summary>
            private void WatermarkSettings_Change(object sender, EventArgs e)
            {
                OnPropertyChanged("Label");
                OnPropertyChanged("SummaryLabel");
            }

            [LocalizableProperty]
            public string Label
            {
                get
                {
                    string label = null;

                    var source = WatermarkSettings.SelectedSource;

                    if (source == WatermarkOperationInfo.WatermarkSources.Bitmap)
                    {
                        label = "WATERMARK".S();
                    }
                    else if(source == WatermarkOperationInfo.WatermarkSources.Text)
                    {
                        label = "TEXT_WATERMARK".S();
                    }
                    else
                    {
                        // Sources other than Bitmap or Text return this raw key without passing it
                        // through S().
                        label = "XX_EMPTY_WATERMARK";
                    }

                    return label;
                }
            }

            [LocalizableProperty]
            public string SummaryLabel
            {
                get
                {
                    string label = null;

                    var source = WatermarkSettings.SelectedSource;

                    if (source == WatermarkOperationInfo.WatermarkSources.Text)
                    {
                        // Empty text falls back to a localized prompt rather than an empty
                        // summary.
                        label = !String.IsNullOrEmpty(WatermarkSettings.Text) ? WatermarkSettings.Text : "ADD_TEXT_WATERMARK_ON_TOP_OF_THE_IMAGE".S();
                    }
                    else if (source == WatermarkOperationInfo.WatermarkSources.Bitmap)
                    {
                        if (!String.IsNullOrEmpty(WatermarkSettings.BitmapFilePath))
                        {
                            // Path.GetFileName can throw on malformed paths; the exception is
                            // swallowed and the generic label below is used. For example,
                            // "C:\img\logo.png" yields "logo.png".
                            try
                            {
                                label = Path.GetFileName(WatermarkSettings.BitmapFilePath);
                            }
                            catch
                            {
                            }
                        }

                        if (String.IsNullOrEmpty(label))
                        {
                            label = "WATERMARK_IS_USED".S();
                        }
                    }
                    else
                    {
                        label = "XX_EMPTY_WATERMARK";
                    }

                    return label;
                }
            }

            /// <summary>
            /// Culture changes are passed on to the wrapped operator so its own localized texts
            /// refresh.
            /// </summary>
            protected override void UpdateInternal(CultureInfo culture)
            {
                base.UpdateInternal(culture);
                WatermarkSettings.Update(culture);
            }
        }

        protected override void UpdateInternal(CultureInfo culture)
        {
            base.UpdateInternal(culture);
            
            // Every entry is updated, not only the selected one, so switching selection shows
            // already-localized labels.
            foreach (var watermark in WatermarkSettings)
            {
                watermark.Update(culture);
            }
        }

        /// <summary>
        /// Builds a single summary line from the entry count. For example, three entries give "3x"
        /// followed by the WATERMARKS key; one entry gives "1x" and WATERMARK.
        /// </summary>
        protected override void UpdateSummaryContents()
        {
            var lines = new List<SummaryTokenVM>();

            // Cleared first so that repeated calls replace the line instead of piling up.
            Summary.Lines.Clear();

            lines.Add(new SummaryTokenVM(String.Concat(WatermarkSettings.Count, "x"), true));

            lines.Add(new SummaryTokenVM((watermarkSettings.Count == 1 ? "WATERMARK" : "WATERMARKS").S(), false));

            Summary.Lines.Add(lines);
        }

        void WatermarkSettings_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A lone entry is marked not deletable, while with two or more entries every entry
            // becomes deletable.
            bool isMultipleWatermarks = WatermarkSettings.Count > 1;

            foreach (var wm in WatermarkSettings)
            {
                wm.IsDeletable = isMultipleWatermarks;
            }

            UpdateSummaryContents();
            ValidateGroupState();

            // Positions are rewritten after every change because inserts and removals shift them.
            // For example, removing index 0 of three entries turns the former 1 and 2 into 0 and
            // 1.
            for (int i = 0; i < WatermarkSettings.Count; i++)
            {
                WatermarkSettings[i].IndexInList = i;
            }

            // Once loaded, any list change turns the operator on.
            if (IsLoaded)
            {
                IsChecked = true;
            }
        }

        protected override OperationInfo GetSelectedOperation()
        {
            // Returns null when nothing is selected.
            return SelectedWatermarkSettings == null ? null : SelectedWatermarkSettings.WatermarkSettings.GetOperation();
        }

        protected override IList<OperationInfo> GetOperations()
        {
            // Yields one OperationInfo per entry, in list order.
            return WatermarkSettings.Select(w => w.WatermarkSettings.GetOperation()).ToList();
        }

        protected override OperatorBaseVM GetOperatorAt(int index)
        {
            // Out-of-range indexes return null instead of throwing.
            if (index >= 0 && index < WatermarkSettings.Count)
            {
                return WatermarkSettings[index].WatermarkSettings;
            }

            return null;
        }

        private void BindSelectedWatermarkSettings()
        {
            if (SelectedWatermarkSettings != null)
            {
                SelectedWatermarkSettings.IsSelected = true;
                // Handlers are attached only to the selected entry;
                // UnbindSelectedWatermarkSettings removes the same three handlers.
                SelectedWatermarkSettings.WatermarkSettings.Change += new EventHandler(SelectedWatermarkSettings_Change);
                SelectedWatermarkSettings.WatermarkSettings.InvalidSelectedImage += new EventHandler<EventArgs<string>>(SelectedWatermarkSettings_InvalidSelectedImage);
                SelectedWatermarkSettings.WatermarkSettings.GroupedUpdateEnd += new EventHandler(SelectedWatermarkSettings_GroupedUpdateEnd);
            }
        }

        /// <summary>
        /// Runs once a batch of grouped changes finishes. The Change handler skips the preview
        /// while a grouped update is in progress, so the batch's preview is sent from here, and
        /// only if the state is valid.
        /// </summary>
        private void SelectedWatermarkSettings_GroupedUpdateEnd(object sender, EventArgs e)
        {
            ValidateOperationState();
            ValidateGroupState();
            OnPropertyChanged("IsValid");

            if (IsValid)
            {
                OnWatermarkPreviewChanged(SelectedWatermarkSettings);
            }
        }

        private void SelectedWatermarkSettings_Change(object sender, EventArgs e)
        {
            ValidateOperationState();
            ValidateGroupState();
            OnPropertyChanged("Label");
            OnPropertyChanged("PanelLabel");

            if (IsLoaded)
            {
                IsChecked = true;
            }

            // No preview is sent for invalid settings or in the middle of a grouped update.
            // Validation and labels above still refresh on every change.
            if (!IsValid || SelectedWatermarkSettings.WatermarkSettings == null || SelectedWatermarkSettings.WatermarkSettings.IsGroupedUpdate)
            {
                return;
            }

            OnWatermarkPreviewChanged(SelectedWatermarkSettings);
        }

        private void SelectedWatermarkSettings_InvalidSelectedImage(object sender, EventArgs<string> e)
        {
            if (!String.IsNullOrEmpty(e.Value))
            {
                // Shows a message box only when there is a non-empty message.
                MessageBox.Show(e.Value);
            }
        }

        private void UnbindSelectedWatermarkSettings()
        {
            if (SelectedWatermarkSettings != null)
            {
                SelectedWatermarkSettings.IsSelected = false;
                // Removing with a new delegate instance works because delegates compare equal when
                // their target and method match.
                SelectedWatermarkSettings.WatermarkSettings.Change -= new EventHandler(SelectedWatermarkSettings_Change);
                SelectedWatermarkSettings.WatermarkSettings.InvalidSelectedImage -= new EventHandler<EventArgs<string>>(SelectedWatermarkSettings_InvalidSelectedImage);
                SelectedWatermarkSettings.WatermarkSettings.GroupedUpdateEnd -= new EventHandler(SelectedWatermarkSettings_GroupedUpdateEnd);
            }
        }
    }
}
