using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Ixviro.Cooltweak.Common;
using Ixviro.Core;
using Ixviro.Core.Utils;
using Ixviro.Wpf.ViewModels;

namespace Ixviro.Cooltweak.UI.Controls.LiveEditor
{
    /// <summary>
    /// View model of the one-by-one file editor: one selected file shown large, with its
    /// properties or its metadata in the side panel and the watermark previews laid over it. The
    /// file list, the sort and the metadata editor are shared with the multiple-file editor
    /// through the base editor.
    /// </summary>
    public class FileEditorSingleVM : BaseLocalizedVM, INotifyPropertyChanged
    {
        #region Enums and nested classes

        /// <summary> What the side panel shows. </summary>
        public enum DataPanelOptions
        {
            None,
            FileProperties,
            MetaDataEditor
        }

        /// <summary> The zoom panel's choices (no choice is offered yet). </summary>
        public enum ZoomPanelOptions
        {
            None
        }

        /// <summary> The tools panel's choices (no choice is offered yet). </summary>
        public enum ToolsPanelOptions
        {
            None
        }

        /// <summary> One rendered watermark laid over the shown file, identified by its watermark's id. </summary>
        public class WatermarkPreviewLayerVM
        {
            public Guid Id { get; private set; }
            public ImageSource Preview { get; set; }

            public WatermarkPreviewLayerVM(Guid id, ImageSource preview)
            {
                Id = id;
                Preview = preview;
            }

            /// <summary> Drops the rendered bitmap of a layer that is no longer shown. </summary>
            public void Clear()
            {
                Preview = null;
            }
        }

        /// <summary> One line of the file properties panel; a line with a link opens it on click. </summary>
        public class FilePropertyVM
        {
            private readonly Action link;

            public string Label { get; private set; }
            public string Value { get; private set; }
            public bool HasLink { get { return link != null; } }

            public FilePropertyVM(string label, string value, Action link = null)
            {
                Label = label;
                Value = value;
                this.link = link;
            }

            public void Link()
            {
                if (link != null) link();
            }
        }

        #endregion

        #region Events

        public event EventHandler<EventArgs<FilePreviewVM>> SelectedFileChanged;
        public event EventHandler<EventArgs<KeyValuePair<CommonMetaFields, string>>> SelectedFileMetaValueChanged;
        public event EventHandler BeforeSwitchToFileEditionMode;

        #endregion

        #region Fields

        private FilePreviewVM selectedFile;
        private bool wasActive;
        private DataPanelOptions selectedDataPanelOption = DataPanelOptions.MetaDataEditor;
        private ZoomImageBoxVM imageBox = new ZoomImageBoxVM();
        private int filePreviewHeight = 100;
        private double rightPanelHeight;
        private Thickness rightPanelMargin;
        private Thickness zoomPanelMargin;
        private int zoomPanelAnimationDuration;
        private bool isLoaderVisible;
        private bool isWatermarkPreviewVisible;
        private readonly ObservableCollection<WatermarkPreviewLayerVM> watermarkPreviewLayers = new ObservableCollection<WatermarkPreviewLayerVM>();
        private readonly ObservableCollection<FilePropertyVM> fileProperties = new ObservableCollection<FilePropertyVM>();

        #endregion

        public FileEditorSingleVM(FileEditorCommonVM baseEditor)
        {
            BaseEditor = baseEditor;
            wasActive = IsActive;
            BaseEditor.FileEditionModeChanged += BaseEditor_FileEditionModeChanged;
            BaseEditor.SelectionChanged += BaseEditor_SelectionChanged;
        }

        #region Properties

        public FileEditorCommonVM BaseEditor { get; private set; }

        public bool IsActive
        {
            get { return BaseEditor.FileEditionMode == FileEditorCommonVM.FileEditionModes.OneByOne; }
        }

        /// <summary>
        /// The shown file. It becomes the only selected file and, while this editor is active, the
        /// only document of the metadata editor.
        /// </summary>
        public FilePreviewVM SelectedFile
        {
            get { return selectedFile; }
            set
            {
                if (selectedFile == value) return;

                if (selectedFile != null) selectedFile.MetaValueChanged -= SelectedFile_MetaValueChanged;
                selectedFile = value;

                if (selectedFile != null)
                {
                    selectedFile.MetaValueChanged += SelectedFile_MetaValueChanged;
                    foreach (var file in BaseEditor.Files)
                        file.IsSelected = file == selectedFile;
                }

                if (IsActive && BaseEditor.MetadataGroupEditor != null)
                {
                    BaseEditor.MetadataGroupEditor.MetaItems.Clear();
                    if (selectedFile != null) BaseEditor.MetadataGroupEditor.MetaItems.Add(selectedFile);
                }

                UpdateFileProperties();
                OnPropertyChanged("SelectedFile");
                if (SelectedFileChanged != null) SelectedFileChanged(this, new EventArgs<FilePreviewVM>(selectedFile));
            }
        }

        public DataPanelOptions SelectedDataPanelOption
        {
            get { return selectedDataPanelOption; }
            set { selectedDataPanelOption = value; OnPropertyChanged("SelectedDataPanelOption"); }
        }

        /// <summary> The zoomable view of the shown file; the view hands in its own once loaded. </summary>
        public ZoomImageBoxVM ImageBox
        {
            get { return imageBox; }
            set { imageBox = value; OnPropertyChanged("ImageBox"); }
        }

        public int FilePreviewHeight
        {
            get { return filePreviewHeight; }
            set { filePreviewHeight = value; OnPropertyChanged("FilePreviewHeight"); }
        }

        public double RightPanelHeight
        {
            get { return rightPanelHeight; }
            set { rightPanelHeight = value; OnPropertyChanged("RightPanelHeight"); }
        }

        public Thickness RightPanelMargin
        {
            get { return rightPanelMargin; }
            set { rightPanelMargin = value; OnPropertyChanged("RightPanelMargin"); }
        }

        public Thickness ZoomPanelMargin
        {
            get { return zoomPanelMargin; }
            set { zoomPanelMargin = value; OnPropertyChanged("ZoomPanelMargin"); }
        }

        /// <summary> Length in milliseconds of the next zoom panel animation (a rotation, say). </summary>
        public int ZoomPanelAnimationDuration
        {
            get { return zoomPanelAnimationDuration; }
            set { zoomPanelAnimationDuration = value; OnPropertyChanged("ZoomPanelAnimationDuration"); }
        }

        public bool IsLoaderVisible
        {
            get { return isLoaderVisible; }
            set { isLoaderVisible = value; OnPropertyChanged("IsLoaderVisible"); }
        }

        public bool IsWatermarkPreviewVisible
        {
            get { return isWatermarkPreviewVisible; }
            set { isWatermarkPreviewVisible = value; OnPropertyChanged("IsWatermarkPreviewVisible"); }
        }

        public ObservableCollection<WatermarkPreviewLayerVM> WatermarkPreviewLayers
        {
            get { return watermarkPreviewLayers; }
        }

        [LocalizableProperty]
        public ObservableCollection<FilePropertyVM> FileProperties
        {
            get { return fileProperties; }
        }

        #endregion

        #region Methods

        public void Clear()
        {
            SelectedFile = null;
            WatermarkPreviewLayers.Clear();
        }

        protected override void UpdateInternal(CultureInfo culture)
        {
            base.UpdateInternal(culture);
            UpdateFileProperties();
        }

        private void UpdateFileProperties()
        {
            FileProperties.Clear();
            var file = SelectedFile;
            if (file == null) return;

            var path = file.FilePath;
            FileProperties.Add(new FilePropertyVM(Translator.GetString("FileName"), file.FileNameWithExtension));
            // The folder opens in the explorer with the file selected.
            FileProperties.Add(new FilePropertyVM(Translator.GetString("Folder"), Path.GetDirectoryName(path),
                () => Process.Start("explorer.exe", "/select,\"" + path + "\"")));
            FileProperties.Add(new FilePropertyVM(Translator.GetString("FileSize"), file.FileWeight.GetFormatedSize()));
            if (file.FileSize.Width > 0 && file.FileSize.Height > 0)
                FileProperties.Add(new FilePropertyVM(Translator.GetString("Dimensions"), String.Format("{0} x {1}", file.FileSize.Width, file.FileSize.Height)));
            FileProperties.Add(new FilePropertyVM(Translator.GetString("CreationDate"), file.CreationDate.ToString()));
            FileProperties.Add(new FilePropertyVM(Translator.GetString("ModificationDate"), file.ModificationDate.ToString()));
        }

        #endregion

        #region Event handlers

        private void SelectedFile_MetaValueChanged(object sender, EventArgs<KeyValuePair<CommonMetaFields, string>> e)
        {
            if (SelectedFileMetaValueChanged != null) SelectedFileMetaValueChanged(this, e);
        }

        /// <summary>
        /// Leaving this editor for another mode is announced, so the view can drop the focus of a
        /// field still being edited before the other editor takes the files.
        /// </summary>
        private void BaseEditor_FileEditionModeChanged(object sender, EventArgs<FileEditorCommonVM.FileEditionModes> e)
        {
            if (wasActive && !IsActive && BeforeSwitchToFileEditionMode != null)
                BeforeSwitchToFileEditionMode(this, EventArgs.Empty);
            wasActive = IsActive;
            OnPropertyChanged("IsActive");
        }

        /// <summary>
        /// A file selected while none is shown (the first one whose metadata loads) is shown.
        /// </summary>
        private void BaseEditor_SelectionChanged(object sender, EventArgs e)
        {
            if (IsActive && SelectedFile == null)
                SelectedFile = BaseEditor.Files.FirstOrDefault(f => f.IsSelected);
        }

        #endregion
    }
}
