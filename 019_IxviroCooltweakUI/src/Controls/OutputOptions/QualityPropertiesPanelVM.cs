/*
 * Edits the compression and file-preservation part of a command's output options. LoadInternal
 * copies an OutputInfo into the panel's fields and builds one EncoderOptionsPanelVM per stored
 * encoder. SaveToInternal writes the fields back, and UpdateStateInternal derives validity and a
 * modification count from an OutputInfo. The compression object read at load time is kept and
 * edited in place on each save. Every setter, and every encoder panel's Change, calls OnChange.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Wpf.ViewModels;

namespace Ixviro.Cooltweak.UI.Controls.OutputOptions
{
    /// <summary>
    /// The quality and properties panel of the output options: how the created files are
    /// compressed, and whether they keep the initial file's attributes, dates and metadata.
    /// </summary>
    public class QualityPropertiesPanelVM : OutputOptionPanelBaseVM
    {
        /// <summary>
        /// Filled once in the constructor with every CompressionOptions value, in declaration
        /// order; nothing removes items later.
        /// </summary>
        private readonly ObservableCollection<FileOutputCompressionInfo.CompressionOptions> compressionOptions = new ObservableCollection<FileOutputCompressionInfo.CompressionOptions>();
        private FileOutputCompressionInfo.CompressionOptions selectedCompressionOption;
        /// <summary>
        /// Only meaningful with the Weight option. UpdateStateInternal treats zero or less as
        /// invalid there.
        /// </summary>
        private long weight;
        private bool isInitialFilePropertiesPreservedChecked;
        private bool isInitialFileDatePreservedChecked;
        private bool isInitialFileMetaPreservedChecked;
        // The loaded compression settings, saved back with the encoders as their panels edit them.
        private FileOutputCompressionInfo loadedCompression;
        private readonly ObservableCollection<EncoderOptionsPanelVM> encoders = new ObservableCollection<EncoderOptionsPanelVM>();

        /// <summary>
        /// The base receives the category this panel stands for in the output options.
        /// </summary>
        public QualityPropertiesPanelVM() : base(MainVM.OutputOptionsCategories.QualityAndProperties)
        {
            foreach (FileOutputCompressionInfo.CompressionOptions option in Enum.GetValues(typeof(FileOutputCompressionInfo.CompressionOptions)))
                compressionOptions.Add(option);
            IsLoading = false;
        }

        public ObservableCollection<FileOutputCompressionInfo.CompressionOptions> CompressionOptions
        {
            get { return compressionOptions; }
        }

        /// <summary> The options of each of the command's encoders, edited under the Manual compression. </summary>
        public ObservableCollection<EncoderOptionsPanelVM> Encoders
        {
            get { return encoders; }
        }

        public bool IsEncoderOptionsVisible
        {
            // The encoder panels are shown only under Manual compression. Encoders are still
            // loaded and saved whatever option is chosen.
            get { return SelectedCompressionOption == FileOutputCompressionInfo.CompressionOptions.Manual; }
        }

        public FileOutputCompressionInfo.CompressionOptions SelectedCompressionOption
        {
            get { return selectedCompressionOption; }
            set
            {
                // There is no equality guard. Every assignment, including those made during
                // loading, raises the notifications and calls OnChange.
                selectedCompressionOption = value;
                OnPropertyChanged("SelectedCompressionOption");
                OnPropertyChanged("IsEncoderOptionsVisible");
                OnPropertyChanged("CompressionSummaryLabel");
                OnChange();
            }
        }

        /// <summary> The size in bytes aimed at with the Weight compression option. </summary>
        public long Weight
        {
            get { return weight; }
            set
            {
                weight = value;
                OnPropertyChanged("Weight");
                OnPropertyChanged("CompressionSummaryLabel");
                OnChange();
            }
        }

        public bool IsInitialFilePropertiesPreservedChecked
        {
            get { return isInitialFilePropertiesPreservedChecked; }
            set { isInitialFilePropertiesPreservedChecked = value; OnPropertyChanged("IsInitialFilePropertiesPreservedChecked"); OnChange(); }
        }

        public bool IsInitialFileDatePreservedChecked
        {
            get { return isInitialFileDatePreservedChecked; }
            set { isInitialFileDatePreservedChecked = value; OnPropertyChanged("IsInitialFileDatePreservedChecked"); OnChange(); }
        }

        public bool IsInitialFileMetaPreservedChecked
        {
            get { return isInitialFileMetaPreservedChecked; }
            set { isInitialFileMetaPreservedChecked = value; OnPropertyChanged("IsInitialFileMetaPreservedChecked"); OnChange(); }
        }

        /// <summary> The chosen compression in words; with Weight, the size aimed at follows. </summary>
        [LocalizableProperty]
        public string CompressionSummaryLabel
        {
            get
            {
                // For example, Weight with Weight set to some byte count gives the translated
                // label, a space, then that count as GetFormatedSize formats it. Any other option
                // gives only the translated label.
                var label = Translator.GetString(SelectedCompressionOption);
                return SelectedCompressionOption == FileOutputCompressionInfo.CompressionOptions.Weight
                    ? label + " " + Ixviro.Core.FormattingExtensions.GetFormatedSize(Weight) : label;
            }
        }

        protected override void LoadInternal(OutputInfo outputOptions)
        {
            // This can be null. The encoders then come from a fresh FileOutputCompressionInfo, and
            // SaveToInternal creates a new object as well.
            loadedCompression = outputOptions.CompressionOptions;
            // Before any setting below saves the panel back into the loaded compression.
            encoders.Clear();
            foreach (var encoder in (loadedCompression ?? new FileOutputCompressionInfo()).Encoders)
            {
                var encoderVM = new EncoderOptionsPanelVM(encoder);
                // Edits inside any encoder panel count as a change of this panel.
                encoderVM.Change += (sender, e) => OnChange();
                encoders.Add(encoderVM);
            }
            // With no stored compression the panel shows Auto and a weight of 0, which is also the
            // state that adds nothing to ModificationCount.
            SelectedCompressionOption = loadedCompression == null ? FileOutputCompressionInfo.CompressionOptions.Auto : loadedCompression.CompressionOption;
            Weight = loadedCompression == null ? 0 : loadedCompression.Weight;
            IsInitialFilePropertiesPreservedChecked = outputOptions.IsFileAttributePreserved;
            IsInitialFileDatePreservedChecked = outputOptions.IsFileDatePreserved;
            IsInitialFileMetaPreservedChecked = outputOptions.IsMetaDataPreserved;
        }

        protected override OutputInfo SaveToInternal(OutputInfo outputOptions)
        {
            // When settings were loaded, this is the same object that was read. The OutputInfo it
            // came from therefore holds the edits too.
            var compression = loadedCompression ?? new FileOutputCompressionInfo();
            compression.CompressionOption = SelectedCompressionOption;
            compression.Weight = Weight;
            // The stored encoder list is rebuilt from the panels in their collection order,
            // replacing whatever it held.
            compression.Encoders.Clear();
            foreach (var encoderVM in encoders)
                compression.Encoders.Add(encoderVM.GetFileCompressionInfo());
            outputOptions.CompressionOptions = compression;
            outputOptions.IsFileAttributePreserved = IsInitialFilePropertiesPreservedChecked;
            outputOptions.IsFileDatePreserved = IsInitialFileDatePreservedChecked;
            outputOptions.IsMetaDataPreserved = IsInitialFileMetaPreservedChecked;
            return outputOptions;
        }

        /// <summary>
        /// A size must be given to compress by weight. The count of modifications is the number of
        /// settings that differ from the defaults (automatic compression, nothing preserved).
        /// </summary>
        protected override void UpdateStateInternal(OutputInfo outputOptions)
        {
            var compression = outputOptions.CompressionOptions;
            // Only Weight with a size of zero or less is invalid. For example, Weight with 0 is
            // invalid and Weight with 500000 is valid. A null compression or any other option is
            // valid.
            IsValid = compression == null || compression.CompressionOption != FileOutputCompressionInfo.CompressionOptions.Weight || compression.Weight > 0;
            WarningMessage = IsValid ? null : Translator.GetString("SingleValidationMessage");

            int count = 0;
            // Each differing setting adds one. For example, Manual compression plus a preserved
            // date gives 2, while a null compression adds nothing.
            if (compression != null && compression.CompressionOption != FileOutputCompressionInfo.CompressionOptions.Auto) count++;
            if (outputOptions.IsFileAttributePreserved) count++;
            if (outputOptions.IsFileDatePreserved) count++;
            if (outputOptions.IsMetaDataPreserved) count++;
            ModificationCount = count;
        }

        protected override void UpdateInternal(CultureInfo culture)
        {
            base.UpdateInternal(culture);
            OnPropertyChanged("CompressionSummaryLabel");
        }
    }
}
