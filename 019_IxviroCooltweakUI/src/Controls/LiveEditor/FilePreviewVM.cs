/*
 * Backs one file entry in the live editor: its thumbnail, preview path, file details, colour
 * palette, rotation and an editable copy of its common metadata fields. Assigning the path resets
 * the thumbnail and builds a fresh FileMetaInfo; the load runs only when IsInViewport becomes true
 * or LoadDataAsync is called. LoadFileAsync hands LoadFile to AsyncManager and applies its
 * FileLoadResults in a callback: it fills both metadata dictionaries, the details and the palette,
 * picks the thumbnail, and then raises MetaContextLoaded. Edits go through Set, which changes
 * Metadata and flags the field in updatedMetaValues. IsModifiedMeta compares against the
 * InitalMetadata snapshot from the load, and GetNativeMetaData writes only the flagged fields back
 * into fileInfo.MetaData.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Core;
using Ixviro.Cooltweak.Common;
using Ixviro.Wpf.ViewModels;
using Ixviro.Media;
using Ixviro.Media.Metadata;
using Ixviro.Media.Metadata.Exif;
using Ixviro.Media.Metadata.Gps;
using System.Collections.ObjectModel;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using Ixviro.Core.Enums;
using Ixviro.Core.Utils;
using Ixviro.Cooltweak.Common.Engine.Operators;
using System.IO;
using System.Threading;
using Ixviro.Wpf.Tools;
using Ixviro.Medias.Tools;
using Ixviro.Cooltweak.Web.Requests.V3;
using Ixviro.Cooltweak.Common.Engine;
using Ixviro.Cooltweak.Common.Features;
using System.Windows;

namespace Ixviro.Cooltweak.UI.Controls.LiveEditor
{
    public class FilePreviewVM : BaseLocalizedVM, IEquatable<FilePreviewVM>, INotifyPropertyChanged, IMetaContainer, IFileMetaContainer, IImageMetaContainer
    {
        #region Events
        public event EventHandler MetaContextLoaded;
        /// <summary>
        /// Raises the event at most once per instance. IsMetaContextLoaded has a private setter and
        /// is only ever set to true here, so a later reload after a path change does not raise it
        /// again.
        /// </summary>
        protected void OnMetaContextLoaded()
        {
            if (IsMetaContextLoaded) { return; }

            IsMetaContextLoaded = true;

            if (MetaContextLoaded != null)
            {
                MetaContextLoaded(this, new EventArgs());
            }
        }

        public event EventHandler<EventArgs<KeyValuePair<CommonMetaFields, string>>> MetaValueChanged;
        /// <summary>
        /// Called from Set on every call, including when the value equals the one already stored.
        /// </summary>
        protected void OnMetaValueChanged(CommonMetaFields meta, string value)
        {
            if (MetaValueChanged != null)
            {
                MetaValueChanged(this, new EventArgs<KeyValuePair<CommonMetaFields, string>>(new KeyValuePair<CommonMetaFields, string>(meta, value)));
            }
        }

        public event EventHandler IsSelectedChanged;
        /// <summary>
        /// Raised from the IsSelected setter only when the value actually changes, and before the
        /// matching PropertyChanged.
        /// </summary>
        protected void OnIsSelectedChanged()
        {
            if (IsSelectedChanged != null)
            {
                IsSelectedChanged(this, new EventArgs());
            }
        }

        public event EventHandler FileThumbChanged;
        /// <summary>
        /// Raised by SetFileThumb only when the effective thumb path changes.
        /// </summary>
        protected void OnFileThumbChanged()
        {
            if (FileThumbChanged != null)
            {
                FileThumbChanged(this, new EventArgs());
            }
        }
        #endregion

        #region Properties
        private bool hasEditableMeta = false;
        /// <summary>
        /// Computed in the load callback from whether the file format, or its encoder fallback
        /// format, supports Exif markup.
        /// </summary>
        public bool HasEditableMeta
        {
            get { return hasEditableMeta; }
            set
            {
                hasEditableMeta = value;
                this.OnPropertyChanged("HasEditableMeta");
            }
        }

        public bool IsMetaContextLoaded { get; private set; }

        public bool IsMetaContextInStore { get; set; }

        /// <summary>
        /// Replaced in two places: the FilePath setter builds one from the path, and a successful
        /// load swaps in the FileMetaInfo returned by FileManager.LoadFileWithMeta. FileWeight, the
        /// dates and FileSize read it, and GetNativeMetaData writes into its MetaData.
        /// </summary>
        private FileMetaInfo fileInfo { get; set; }

        private string filePath;
        public string FilePath
        {
            get { return filePath; }
            // Besides storing the path, this resets the entry to an unloaded state: loading icon,
            // preview falling back to the path, and IsLoaded false. A new load starts only on the
            // next IsInViewport = true or LoadDataAsync. Metadata, details and palette are left as
            // they were until that load clears them.
            protected set
            {
                filePath = value;

                SetFileThumb("/Ixviro.Cooltweak.UI;component/Resources/Icons/General/ImageLoading.png", 96);
                FilePreviewPath = null;
                this.OnPropertyChanged("FilePreviewPath");
                this.OnPropertyChanged("Id");
                this.OnPropertyChanged("IsModified");
                this.OnPropertyChanged("ModifiedIconTooltip");
                IsLoaded = false;

                fileInfo = new FileMetaInfo(filePath);
            }
        }

        private string fileThumbPath;
        public string FileThumbPath
        {
            // With no thumb set, the file itself is the thumbnail. SetFileThumb compares against
            // this effective value, not the raw field.
            get { return !string.IsNullOrEmpty(fileThumbPath) ? fileThumbPath : FilePath; }
            protected set
            {
                fileThumbPath = value;
                this.OnPropertyChanged("FileThumbPath");
            }
        }

        private double fileThumbHeight;
        public double FileThumbHeight
        {
            get { return fileThumbHeight; }
            protected set
            {
                // Non-positive heights are stored as 1; for example, an image whose metadata
                // reports Height 0 gets a thumb height of 1.
                fileThumbHeight = value > 0 ? value : 1;
                this.OnPropertyChanged("FileThumbHeight");
            }
        }

        private double fileThumbMinWidth = 100;
        public double FileThumbMinWidth
        {
            get { return fileThumbMinWidth; }
            protected set
            {
                // NaN also lands here as 1, because NaN > 0 is false.
                fileThumbMinWidth = value > 0 ? value : 1;
                this.OnPropertyChanged("FileThumbMinWidth");
            }
        }

        private string filePreviewPath;
        public string FilePreviewPath
        {
            // Assigning null restores the fallback to FilePath, which the load callback does on
            // success.
            get { return !string.IsNullOrEmpty(filePreviewPath) ? filePreviewPath : FilePath; }
            protected set
            {
                filePreviewPath = value;
                this.OnPropertyChanged("FilePreviewPath");
            }
        }

        public string Id
        {
            // Identity is the path, matching Equals.
            get { return FilePath; }
        }

        public string FileName
        {
            get { return Path.GetFileNameWithoutExtension(FilePath); }
        }

        public string FileNameWithExtension
        {
            get { return Path.GetFileName(FilePath); }
        }

        private ObservableCollection<string> fileDetails = new ObservableCollection<string>();
        public ObservableCollection<string> FileDetails
        {
            get { return fileDetails; }
        }

        public long FileWeight
        {
            // Reads the length from whichever FileMetaInfo is current, so before loading it comes
            // from the one built in the FilePath setter.
            get { return fileInfo.File.Length; }
        }

        public Size FileSize
        {
            get
            {
                // Any non-image metadata gives a 0 x 0 size.
                var imgMeta = fileInfo.MetaData as ImageFileMetaData;
                return new Size(imgMeta != null ? imgMeta.Width : 0, imgMeta != null ? imgMeta.Height : 0);
            }
        }

        private bool isSelected = false;
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                // Returning early keeps IsSelectedChanged from firing for repeated assignments of
                // the same value.
                if (IsSelected == value) { return; }

                isSelected = value;

                OnIsSelectedChanged();
                this.OnPropertyChanged("IsSelected");
            }
        }

        private bool isThumbMouseOver = false;
        public bool IsThumbMouseOver
        {
            get { return isThumbMouseOver; }
            set
            {
                if (isThumbMouseOver == value) { return; }
                isThumbMouseOver = value;
                this.OnPropertyChanged("IsThumbMouseOver");
            }
        }

        private bool isStretchable = false;
        public bool IsStretchable
        {
            get { return isStretchable; }
            set
            {
                isStretchable = value;
                this.OnPropertyChanged("IsStretchable");
            }
        }

        private int indexInList;
        public int IndexInList
        {
            get { return indexInList; }
            set
            {
                indexInList = value;
                this.OnPropertyChanged("IndexInList");
            }
        }

        public System.DateTime CreationDate
        {
            get { return fileInfo.File.CreationTime; }
        }

        public System.DateTime ModificationDate
        {
            get { return fileInfo.File.LastWriteTime; }
        }

        private ObservableCollection<Color> imagePalette = new ObservableCollection<Color>();
        /// <summary>
        /// Filled only by the load callback, from the colours LoadFile computes on a copy of the
        /// image shrunk to at most 64 px per side.
        /// </summary>
        public ObservableCollection<Color> ImagePalette
        {
            get { return imagePalette; }
        }

        private bool isSupportedFile = false;
        public bool IsSupportedFile
        {
            get { return isSupportedFile; }
            set
            {
                isSupportedFile = value;
                this.OnPropertyChanged("IsSupportedFile");
            }
        }

        private bool isLoaded = false;
        /// <summary>
        /// The load callback sets this to true even when loading fails, so a failed file is not
        /// retried by viewport changes until the path is assigned again.
        /// </summary>
        public bool IsLoaded
        {
            get { return isLoaded; }
            set
            {
                isLoaded = value;
                this.OnPropertyChanged("IsLoaded");
            }
        }

        private bool isLoading = false;
        public bool IsLoading
        {
            get { return isLoading; }
            set
            {
                isLoading = value;

                this.OnPropertyChanged("IsLoading");

                // Only the switch to true changes the visuals; setting it back to false leaves
                // whatever thumb the load callback chose.
                if (IsLoading)
                {
                    SetFileThumb("/Ixviro.Cooltweak.UI;component/Resources/Icons/General/Loading.png", 96);
                    // Set again because SetFileThumb returns early without touching the height
                    // when the loading icon is already the current thumb.
                    FileThumbHeight = 96;
                    FilePreviewPath = "/Ixviro.Cooltweak.UI;component/Resources/Icons/General/Loading.png";
                }
            }
        }

        private bool isInViewport = false;
        public bool IsInViewport
        {
            get { return isInViewport; }
            set
            {
                isInViewport = value;
                this.OnPropertyChanged("IsInViewport");

                // This is the lazy-load trigger. It fires on every assignment of true, but the
                // IsLoaded and IsLoading checks stop a second load while one is pending or after
                // one has finished.
                if (IsInViewport && IsLoaded == false && IsLoading == false)
                {
                    LoadDataAsync();
                }
            }
        }

        public bool IsModified
        {
            // Each read rebuilds the modified-values dictionary through GetModifiedValues.
            get { return IsMetadataModified; }
        }

        public bool IsMetadataModified
        {
            get { return GetModifiedValues().Count > 0; }
        }

        [LocalizableProperty]
        public string ModifiedIconTooltip
        {
            get
            {
                // Recomputed on every read: a translated header line, then one "- " line per field
                // whose current value differs from its loaded value.
                var sb = new StringBuilder();
                sb.AppendLine(Translator.GetString("ModifiedInfo_Message"));

                foreach (var item in GetModifiedValues())
                {
                    sb.AppendLine("- " + Translator.GetString(item.Key));
                }

                return sb.ToString();
            }
        }

        public double RotationAngle
        {
            // Both parts are already reduced modulo 360, so the sum lies between -720 and 720. For
            // example, 270 + 180 = 450 gives 90. C# % keeps the sign, so -90 + 0 stays -90.
            get { return (ExifRotationAngle + UserRotationAngle) % 360; }
        }

        private double userRotationAngle;
        public double UserRotationAngle
        {
            get { return userRotationAngle; }
            set
            {
                // Stored modulo 360: 450 becomes 90 and -450 becomes -90.
                userRotationAngle = value % 360;
                this.OnPropertyChanged("UserRotationAngle");
                this.OnPropertyChanged("RotationAngle");
            }
        }

        private double exifRotationAngle;
        public double ExifRotationAngle
        {
            get { return exifRotationAngle; }
            set
            {
                // Set by the load callback from the image metadata's DisplayRotationAngle.
                exifRotationAngle = value % 360;
                this.OnPropertyChanged("ExifRotationAngle");
                this.OnPropertyChanged("RotationAngle");
            }
        }

        /// <summary>
        /// Dirty flags, one per CommonMetaFields value, filled in the constructor. Set marks a
        /// field true. GetNativeMetaData clears a flag once it has written that field, and a load
        /// resets all flags.
        /// </summary>
        private readonly IDictionary<CommonMetaFields, bool> updatedMetaValues = new Dictionary<CommonMetaFields, bool>();
        #endregion

        #region Constructor
        public FilePreviewVM(string path)
        {
            // Fills the flags before the path is assigned, so every enum value has an entry when
            // GetNativeMetaData later reads them by index.
            foreach (var item in Enum.GetValues(typeof(CommonMetaFields)))
            {
                CommonMetaFields field = (CommonMetaFields)item;
                updatedMetaValues.Add(field, false);
            }

            FilePath = path;
        }
        #endregion

        #region INotifyPropertyChanged Members
        /// <summary>
        /// Explicit interface implementation that forwards subscriptions to the base class event.
        /// Listeners attached through INotifyPropertyChanged therefore receive the notifications
        /// raised by OnPropertyChanged.
        /// </summary>
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { base.PropertyChanged += value; }
            remove { base.PropertyChanged -= value; }
        }
        #endregion

        #region IEquatable<FilePreviewVM> Members
        public bool Equals(FilePreviewVM other)
        {
            if (other == null) { return false; }

            // Uses ordinal, case-sensitive string equality, so two paths that differ only in
            // letter case count as different entries.
            return other.FilePath == FilePath;
        }
        #endregion

        #region Public Methods
        public void LoadDataAsync()
        {
            // No completion callback. The call does nothing while a load is running or after one
            // has finished.
            LoadFileAsync(FilePath, null);
        }

        /// <summary>
        /// Walks every field and skips those not flagged by Set. For a flagged field it reads the
        /// current string: GPS goes through SetGpsLocation, and other fields are converted and
        /// written to every native definition returned for the field's property. A field written
        /// successfully, or one whose write threw and was logged, has its flag cleared. A field
        /// with no native definition hits the continue below and stays flagged, so it is tried
        /// again on the next call.
        /// </summary>
        public FileMetaData GetNativeMetaData()
        {
            foreach (var metaField in Enum.GetValues(typeof(CommonMetaFields)))
            {
                CommonMetaFields csField = (CommonMetaFields)metaField;

                if (updatedMetaValues[csField] == false) { continue; }

                try
                {
                    string serializedMetaValue = Metadata[csField];
                    GeoLocation gpsLocation = null;

                    MetaCommonProperties prop = MetadataReferential.GetCommonProperty(csField);
                    IList<MetadataItemDefinition> metaDefs = MetadataDefinitions.GetMetadataDefinitionByPriority(prop);

                    if (csField == CommonMetaFields.GpsLocation)
                    {
                        // An empty or null value, as left by Clear, passes a null location to
                        // SetGpsLocation.
                        if (string.IsNullOrEmpty(serializedMetaValue) == false)
                        {
                            gpsLocation = new GeoLocation(serializedMetaValue);
                        }

                        fileInfo.MetaData.SetGpsLocation(gpsLocation);
                    }
                    else if (metaDefs != null && metaDefs.Count > 0)
                    {
                        MetaCommonDataTypes metaType = MetadataReferential.GetCommonMetaDataTypes(csField);
                        // Each definition in the priority list receives the value, not only the
                        // first one, each converted to its own native form.
                        foreach (var metaDef in metaDefs)
                        {
                            string nativeMetaValue = MetadataSerializer.SerializeToNativeValue(metaDef, metaType, serializedMetaValue);
                            fileInfo.MetaData.SetMetadataValue(0, new MetadataItemValue { Definition = metaDef, Value = nativeMetaValue });
                        }
                    }
                    else
                    {
                        LogManager.LogError("FilePreviewVM.GetNativeMetaData", null, string.Format("No native definition found for meta field {0} ({1}).", csField, prop));
                        // Skips the flag reset at the end of the loop, so this field remains
                        // pending.
                        continue;
                    }
                }
                catch (Exception ex)
                {
                    // After a logged failure the flag is still cleared below, so the same field is
                    // not retried unless Set is called again.
                    LogManager.LogError("FilePreviewVM.GetNativeMetaData", ex, string.Format("Error while writing meta field {0} into native meta.", csField));
                }

                updatedMetaValues[csField] = false;
            }

            return fileInfo.MetaData;
        }

        public FileMetaInfo GetInitialFileMetaInfo()
        {
            // Returns the current fileInfo: the loaded FileMetaInfo after a successful load,
            // including any values GetNativeMetaData has already written into it.
            return fileInfo;
        }

        public KeyValuePair<MetaCommonDataTypes, object>? GetCurrentCastedValue(CommonMetaFields field)
        {
            MetaCommonDataTypes fieldDataType = MetadataReferential.GetCommonMetaDataTypes(field);

            // Returns null while no loaded value exists. LoadFileAsync empties Metadata when a
            // load starts, so this holds until the callback refills it.
            if (Metadata.ContainsKey(field) == false) { return null; }

            object castedValue = MetadataSerializer.Deserialize(fieldDataType, Metadata[field]);

            return new KeyValuePair<MetaCommonDataTypes, object>(fieldDataType, castedValue);
        }
        #endregion

        #region File loading
        /// <summary>
        /// Carries everything LoadFile produces back to the callback. The constructor creates the
        /// collections so the callback can iterate them without null checks, and IsLoadSuccess
        /// stays false unless the whole load finished.
        /// </summary>
        private class FileLoadResults
        {
            public FileMetaInfo FileMeta { get; set; }
            public IDictionary<CommonMetaFields, string> Metadata { get; private set; }
            public IList<Color> Palette { get; private set; }
            public IList<string> Details { get; private set; }
            public bool IsLoadSuccess { get; set; }

            public FileLoadResults()
            {
                Metadata = new Dictionary<CommonMetaFields, string>();
                Palette = new List<Color>();
                Details = new List<string>();
            }
        }

        /// <summary>
        /// Runs as the asynchronous work of LoadFileAsync and writes only into its own results
        /// object, never into the bound collections. Every exception is swallowed. Metadata entries
        /// added before a failure still reach the callback, while Details end up empty because they
        /// are copied over only at the end.
        /// </summary>
        private FileLoadResults LoadFile(string path)
        {
            var results = new FileLoadResults();
            var details = new List<string>();

            try
            {
                results.FileMeta = FileManager.LoadFileWithMeta(path);

                // The first detail is the file size, formatted with the current UI culture, base
                // 1024 and a translated unit string.
                details.Add(results.FileMeta.File.Length.GetFormatedSize(Thread.CurrentThread.CurrentUICulture, 1024, Translator.GetString("FileSizeUnit_2"), 1));

                foreach(var csField in Enum.GetValues(typeof(CommonMetaFields)))
                {
                    CommonMetaFields meta = (CommonMetaFields)csField;
                    var fieldDataType = MetadataReferential.GetCommonMetaDataTypes(meta);

                    if (meta == CommonMetaFields.GpsLocation)
                    {
                        GeoLocation gpsLocation = results.FileMeta.MetaData.GetGpsLocation();
                        // A missing location serialises to null and is stored as an empty string
                        // instead.
                        results.Metadata.Add(meta, MetadataSerializer.Serialize(fieldDataType, gpsLocation) ?? string.Empty);
                    }
                    else
                    {
                        MetaCommonProperties prop = MetadataReferential.GetCommonProperty(meta);
                        string metaValue = results.FileMeta.MetaData.GetProperty(prop);
                        // The deserialise-then-serialise round trip stores the serializer's own
                        // text form. IsModifiedMeta later compares against that form by plain
                        // string inequality.
                        results.Metadata.Add(meta, MetadataSerializer.Serialize(fieldDataType, MetadataSerializer.Deserialize(fieldDataType, metaValue)));
                    }
                }

                var imgFileInfo = results.FileMeta.MetaData as ImageFileMetaData;

                if (imgFileInfo != null)
                {
                    if (results.FileMeta.MetaData.IsEmpty)
                    {
                        // Tests the Global flag of the format's MetaDataLocation; this decides
                        // whether the value below is written with index 0 or with null.
                        bool hasNativeMeta = (FileFormat.Get(imgFileInfo.FileFormat).MetaDataLocation & MetaDataSupports.Global) == MetaDataSupports.Global;
                        // First() throws when no definition exists; the outer catch then turns the
                        // whole load into a failure.
                        MetadataItemDefinition sourceDefinition = MetadataDefinitions.GetMetadataDefinitionByPriority(MetaCommonProperties.DateTime).First();
                        MetadataItemValue sourceMetaValue = new MetadataItemValue { Definition = sourceDefinition };
                        sourceMetaValue.Value = InstallSettings.ProductName;

                        results.FileMeta.MetaData.SetMetadataValue(hasNativeMeta ? 0 : (int?)null, sourceMetaValue);
                    }

                    try
                    {
                        // Only the first frame is decoded. A null frame or any decoding error
                        // lands in the inner catch, which logs it and lets the load continue
                        // without the remaining pixel, DPI or palette details.
                        BitmapFrame palettableSource = BitmapDecoder.Create(new Uri(path), BitmapCreateOptions.None, BitmapCacheOption.None).Frames.FirstOrDefault();
                        // Produces a detail such as "4000x3000".
                        details.Add(string.Join("x", palettableSource.PixelWidth, palettableSource.PixelHeight));

                        imgFileInfo.HorizontalResolution = (int)palettableSource.DpiX;
                        imgFileInfo.VerticalResolution = (int)palettableSource.DpiY;
                        // DPI values are truncated to int. Equal values give "72 dpi", and
                        // different ones give "300x72 dpi".
                        details.Add(string.Format("{0} dpi", palettableSource.DpiX == palettableSource.DpiY ? string.Concat((int)palettableSource.DpiX) : string.Format("{0}x{1}", (int)palettableSource.DpiX, (int)palettableSource.DpiY)));

                        // Shrinks the frame until both sides are at most 64 px, so the palette is
                        // computed on a small bitmap rather than the full image.
                        while (palettableSource.PixelWidth > 64 || palettableSource.PixelHeight > 64)
                        {
                            palettableSource = WpfBitmapTools.Resize(palettableSource, 64, 64, BitmapScalingMode.HighQuality);
                        }

                        IList<Color> palette = ImageTools.GetColorPaletteFromFrame(palettableSource, (c, p, r, g) => ImageTools.ColorPaletteDefaultFilter(c, p, r, g), 25, 5);

                        if (palette != null && palette.Count > 0)
                        {
                            foreach (var paletteColor in palette)
                            {
                                results.Palette.Add(paletteColor);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManager.LogError("GenerateTemporaryThumbAsync", ex, string.Empty);
                    }

                    // PSD files get resolution fallbacks and camera details; other formats stop
                    // after the palette.
                    if (results.FileMeta.Format.Format == FileFormats.Psd)
                    {
                        if (imgFileInfo.HorizontalResolution <= 0)
                        {
                            // Used only when decoding left no positive resolution; ConvertTo gets
                            // 72 as its fallback when the stored value does not convert.
                            imgFileInfo.HorizontalResolution = ConvertionExtensions.ConvertTo<int>(imgFileInfo.GetProperty(MetaCommonProperties.XResolution), 72);
                        }

                        if (imgFileInfo.VerticalResolution <= 0)
                        {
                            imgFileInfo.VerticalResolution = ConvertionExtensions.ConvertTo<int>(imgFileInfo.GetProperty(MetaCommonProperties.YResolution), 72);
                        }

                        string isoSpeed = imgFileInfo.GetProperty(MetaCommonProperties.IsoSpeed);
                        if (!string.IsNullOrEmpty(isoSpeed))
                        {
                            details.Add(isoSpeed + Translator.GetString("Tweak.FilePreview.IsoSpeedUnit"));
                        }

                        string aperture = imgFileInfo.GetProperty(MetaCommonProperties.Aperture);
                        if (!string.IsNullOrEmpty(aperture))
                        {
                            details.Add("f/" + aperture);
                        }

                        string exposure = "";
                        MetadataItemValue exposureValue = imgFileInfo.GetMetadataItemValue(MetaCommonProperties.ExposureTime);
                        if (exposureValue != null)
                        {
                            if (exposureValue.Definition.ObjectType == typeof(URational))
                            {
                                URational rational = new URational((ulong)exposureValue.Value);
                                // A URational whose ToInt() gives 0 or less is shown as
                                // Numerator/Denominator, for example 1/250. Any other value uses
                                // its value string.
                                exposure = rational.ToInt() <= 0 ? string.Format("{0}/{1}", rational.Numerator, rational.Denominator) : exposureValue.ToValueString();
                            }
                            else
                            {
                                exposure = exposureValue.ToValueString();
                            }

                            details.Add(exposure + Translator.GetString("Tweak.FilePreview.ExposureTimeUnit"));
                        }

                        string focalLength = imgFileInfo.GetProperty(MetaCommonProperties.FocalLength);
                        if (!string.IsNullOrEmpty(focalLength))
                        {
                            details.Add(focalLength + " mm");
                        }

                        string flash = imgFileInfo.GetProperty(MetaCommonProperties.Flash);
                        // A flash value of "0" or an empty value adds no detail.
                        if (!string.IsNullOrEmpty(flash) && flash != "0")
                        {
                            details.Add(flash + " - " + Translator.GetString("Tweak.FilePreview.Flash"));
                        }
                    }
                }

                // Details are copied into the results only here, after every step above has
                // succeeded.
                foreach (var detail in details)
                {
                    results.Details.Add(detail);
                }

                results.IsLoadSuccess = true;
            }
            catch (Exception) { }

            // Returned even after a failure; the callback decides what to show from IsLoadSuccess
            // and FileMeta.
            return results;
        }

        private void LoadFileAsync(string path, Action afterLoad)
        {
            // Guards against overlapping or repeated loads; a path change resets IsLoaded but not
            // IsLoading.
            if (IsLoaded || IsLoading) { return; }

            FileDetails.Clear();
            // Switching IsLoading on swaps in the loading icon while IsLoaded is still false, so
            // the thumb keeps its minimum width of 100.
            IsLoading = true;
            ImagePalette.Clear();

            // Both dictionaries are emptied before the load, so until the callback runs Get
            // returns null and nothing counts as modified.
            Metadata.Clear();
            InitalMetadata.Clear();

            AsyncManager.StartAsync(
                (asyncParams) => { return LoadFile(asyncParams); },
                path,
                (asyncResults) =>
                {
                    // Set before any thumb is chosen, so every SetFileThumb call in this callback
                    // applies the loaded minimum width. It also stops viewport changes from
                    // starting another load.
                    IsLoaded = true;

                    if (asyncResults != null)
                    {
                        foreach (var item in asyncResults.Metadata)
                        {
                            // Filling both dictionaries with the same values makes every field
                            // start unmodified.
                            InitalMetadata.Add(item);
                            Metadata.Add(item);
                        }

                        // Flags are cleared after the refill, so values set before the load
                        // finished are not written by GetNativeMetaData.
                        foreach (var field in updatedMetaValues.Keys.ToList())
                        {
                            updatedMetaValues[field] = false;
                        }

                        foreach (var detail in asyncResults.Details)
                        {
                            FileDetails.Add(detail);
                        }
                    }

                    bool stopPreviewProcess = true;

                    if (asyncResults != null)
                    {
                        // Counts as a failure when LoadFile caught an exception, returned no
                        // FileMeta, or the callback received null results.
                        stopPreviewProcess = asyncResults.IsLoadSuccess == false || asyncResults.FileMeta == null;

                        if (stopPreviewProcess == false)
                        {
                            fileInfo = asyncResults.FileMeta;
                            this.OnPropertyChanged("FormattedFileInfo");
                            // Drops any loading-icon preview so the preview falls back to the file
                            // path.
                            FilePreviewPath = null;

                            foreach (var color in asyncResults.Palette)
                            {
                                ImagePalette.Add(color);
                            }

                            var imgFileInfo = asyncResults.FileMeta.MetaData as ImageFileMetaData;
                            if (imgFileInfo != null)
                            {
                                IsSupportedFile = true;

                                HasEditableMeta = MetadataDefinitions.GetMetaMarkupTypesFromFormat(imgFileInfo.FileFormat).Contains(MetaMarkupTypes.Exif);

                                if (HasEditableMeta == false)
                                {
                                    // Formats without Exif markup may still be editable through
                                    // the encoder fallback format, unless the mapping returns
                                    // Undefined.
                                    FileFormats fileFormat = InstallSettings.GetFileFormatEncoderFallbackMapping(imgFileInfo.FileFormat);

                                    if (fileFormat != FileFormats.Undefined)
                                    {
                                        HasEditableMeta = MetadataDefinitions.GetMetaMarkupTypesFromFormat(fileFormat).Contains(MetaMarkupTypes.Exif);
                                    }
                                }

                                // The file itself becomes the thumbnail, at its pixel height,
                                // which the FileThumbHeight setter clamps to at least 1.
                                SetFileThumb(path, imgFileInfo.Height);

                                ExifRotationAngle = imgFileInfo.DisplayRotationAngle;
                            }
                            else
                            {
                                if (asyncResults.FileMeta.Format == null)
                                {
                                    // Fills in a missing format from the file extension so the
                                    // display-support check below has something to test.
                                    asyncResults.FileMeta.Format = FileFormat.GetFromFileExtension(asyncResults.FileMeta.File.Extension);
                                }

                                if (asyncResults.FileMeta.Format.IsWPFDisplaySupported == false)
                                {
                                    // Files WPF cannot display get a no-edit thumb and a
                                    // placeholder preview instead of the file itself.
                                    SetFileThumb("/Ixviro.Cooltweak.UI;component/Resources/Icons/General/NoEdit.png", 96);
                                    FilePreviewPath = "/Ixviro.Cooltweak.UI;component/Resources/Icons/General/ImageLoading.png";
                                }
                                else
                                {
                                    SetFileThumb(path, 250);
                                }
                            }
                        }
                    }

                    if (stopPreviewProcess)
                    {
                        // Failure overrides any thumb chosen above with error icons for both the
                        // thumb and the preview.
                        SetFileThumb("/Ixviro.Cooltweak.UI;component/Resources/Icons/General/Error.png", 96);
                        FilePreviewPath = "/Ixviro.Cooltweak.UI;component/Resources/Icons/General/PreviewError.png";
                    }

                    OnMetaContextLoaded();

                    if (afterLoad != null)
                    {
                        afterLoad();
                    }

                    // Cleared last, so LoadFileAsync keeps refusing new loads until the event and
                    // afterLoad have run. Setting false does not change the thumb chosen above.
                    IsLoading = false;
                }
                ,
                new AsyncManager.AsyncMethodCallInfo("FilePreviewVM.LoadFile", "1"));
        }
        #endregion

        #region Thumb processing
        private class ThumbCalculationInfo
        {
            public FileMetaInfo File { get; set; }
            public string TempDirectory { get; set; }
            public Size ThumbSize { get; set; }
        }

        private class FileThumbGenerationResults
        {
            public string ThumbPath { get; set; }
            public bool IsStretchable { get; set; }
        }

        private void GenerateTemporaryThumbAsync(ImageFileMetaData imgMeta)
        {
            SetFileThumb("/Ixviro.Cooltweak.UI;component/Resources/Icons/General/ImageLoading.png", 96);

            var newSize = new Size((imgMeta.Width * 250d) / imgMeta.Height, 250);

            var thumbGenerationDelegate = new AsyncManager.AsyncMethodDelegate<ThumbCalculationInfo, string>(
                (asyncParams) =>
                {
                    string thumbPath = string.Format("{0}{1}", asyncParams.TempDirectory, Guid.NewGuid());

                    bool isError = false;

                    ResizeOperationInfo resizeInfo = new ResizeOperationInfo();
                    resizeInfo.Width = new DimensionInfo("Width", asyncParams.ThumbSize.Width, SizeUnits.Pixel);
                    resizeInfo.Height = new DimensionInfo("Height", asyncParams.ThumbSize.Height, SizeUnits.Pixel);
                    resizeInfo.InterpolationMode = ResizeOperationInfo.InterpolationModes.Cubic;
                    resizeInfo.ResizingMode = ResizeOperationInfo.ResizingModes.InnerFramed;
                    resizeInfo.ScalingOption = ResizeOperationInfo.ScalingOptions.UpAndDown;
                    var resizeOp = new ResizeOperator(resizeInfo);
                    try
                    {
                        var fileFormat = asyncParams.File.Format.Format;
                        resizeOp.Resize(new EngineFileMetaInfo(asyncParams.File), thumbPath, new EngineContext { TemporaryDirectory = asyncParams.TempDirectory });
                        asyncParams.File.Format = FileFormat.Get(fileFormat);
                    }
                    catch (OutOfMemoryException)
                    {
                        thumbPath = "/Resources/Images/OutOfMemory.png";
                        isError = true;
                    }
                    catch (Exception)
                    {
                        thumbPath = "/Ixviro.Cooltweak.UI;component/Resources/Icons/General/Error.png";
                        isError = true;
                    }

                    ApplicationStatistics.Update<IStatsLiveEditorUIRequestDataV3>((report) =>
                        {
                            report.LiveEditor.GeneratedThumbCount += 1;

                            if (isError)
                            {
                                report.LiveEditor.GeneratedThumbErrorCount += 1;
                            }
                        });

                    return thumbPath;
                });

            AsyncManager.StartAsync(
                thumbGenerationDelegate,
                new ThumbCalculationInfo
                {
                    File = fileInfo,
                    ThumbSize = newSize,
                    TempDirectory = ConfigurationManager.Current.GetAppExecutionTemporaryPath()
                },
                (asyncResults) =>
                {
                    string thumbPath = asyncResults;

                    if (thumbPath == "/Resources/Images/OutOfMemory.png")
                    {
                        GlobalEventManager.Current.SendOutOfMemoryError(Translator.GetString("Message.MemoryError"));
                        SetFileThumb("/Ixviro.Cooltweak.UI;component/Resources/Icons/General/ImageSizeError.png", 96);
                    }
                    else if (string.Equals(thumbPath, "/Ixviro.Cooltweak.UI;component/Resources/Icons/General/Error.png"))
                    {
                        SetFileThumb("/Ixviro.Cooltweak.UI;component/Resources/Icons/General/Error.png", 96);
                    }
                    else
                    {
                        SetFileThumb(thumbPath, newSize.Height);
                    }
                },
                new AsyncManager.AsyncMethodCallInfo("FilePreviewVM.calculateFileThumbnail", "2"));
        }
        #endregion

        private void SetFileThumb(string thumbPath, double height)
        {
            // Compares against the effective thumb path, which falls back to FilePath. An
            // unchanged path returns before the height, the minimum width or the event are
            // touched.
            if (FileThumbPath == thumbPath)
            {
                return;
            }

            FileThumbPath = thumbPath;
            FileThumbHeight = height;
            // Before loading the minimum width is 100. After loading NaN is passed, which the
            // setter stores as 1 because NaN > 0 is false.
            FileThumbMinWidth = IsLoaded ? double.NaN : 100;
            OnFileThumbChanged();
        }

        /// <summary>
        /// Snapshot of the values as loaded. It changes only when LoadFileAsync clears it and the
        /// callback refills it, and it is the baseline for every modified check.
        /// </summary>
        protected IDictionary<CommonMetaFields, string> InitalMetadata
        {
            get { return initalMetadata; }
        }
        private readonly IDictionary<CommonMetaFields, string> initalMetadata = new Dictionary<CommonMetaFields, string>();

        /// <summary>
        /// Working copy that Set and Clear change; it starts out equal to InitalMetadata after each
        /// load.
        /// </summary>
        public IDictionary<CommonMetaFields, string> Metadata
        {
            get { return metadata; }
        }
        private readonly IDictionary<CommonMetaFields, string> metadata = new Dictionary<CommonMetaFields, string>();

        public string GetInitialValue(CommonMetaFields meta)
        {
            // Returns null for a field that has no loaded value, for example while a load is in
            // progress.
            if (InitalMetadata.ContainsKey(meta))
            {
                return InitalMetadata[meta];
            }

            return null;
        }

        public string Get(CommonMetaFields meta)
        {
            // Falls back to the loaded value only when the working copy has no entry for the
            // field.
            if (Metadata.ContainsKey(meta))
            {
                return Metadata[meta];
            }

            return GetInitialValue(meta);
        }

        public IDictionary<CommonMetaFields, string> GetModifiedValues()
        {
            // Builds a new dictionary on each call. Fields missing from the snapshot never count,
            // even if Set added them.
            return Metadata.Where(m => IsModifiedMeta(m.Key)).ToDictionary(p => p.Key, p => p.Value);
        }

        public bool IsModifiedMeta(CommonMetaFields meta)
        {
            // The check is ordinal string inequality, so null and an empty string differ. For
            // example, after Clear a GPS field loaded as "" now holds null and counts as modified.
            if (InitalMetadata.ContainsKey(meta))
            {
                return Metadata.ContainsKey(meta) && InitalMetadata[meta] != Metadata[meta];
            }

            return false;
        }

        public bool HasModifiedMeta()
        {
            // Gives the same answer as GetModifiedValues().Count > 0, but stops at the first
            // modified field without building a dictionary.
            foreach (var m in Metadata.Keys)
            {
                if (IsModifiedMeta(m) == true) { return true; }
            }

            return false;
        }

        public void Set(CommonMetaFields meta, string value)
        {
            // Inserts the field or updates it in place. The dirty flag is set even when the new
            // value equals the loaded one, so GetNativeMetaData writes it anyway.
            if (Metadata.ContainsKey(meta))
            {
                Metadata[meta] = value;
            }
            else
            {
                Metadata.Add(meta, value);
            }

            updatedMetaValues[meta] = true;

            this.OnPropertyChanged("HasModifiedMeta");
            this.OnPropertyChanged("IsMetaContextLoaded");
            this.OnPropertyChanged("IsModified");

            // Raised after the property notifications, so handlers already see IsModified updated.
            OnMetaValueChanged(meta, value);
        }

        public void Set(IDictionary<CommonMetaFields, string> values)
        {
            // A null or empty dictionary is ignored. Otherwise each entry goes through the
            // single-field Set, raising one MetaValueChanged per entry.
            if (values == null || values.Count == 0)
            {
                return;
            }

            foreach (var v in values)
            {
                Set(v.Key, v.Value);
            }
        }

        public void Clear()
        {
            // Sets each value to null but keeps the keys, so Get returns null rather than the
            // loaded value. No dirty flag is set, so GetNativeMetaData writes these nulls only for
            // fields that Set already flagged.
            foreach (var meta in Metadata.Keys.ToList())
            {
                Metadata[meta] = null;
            }

            this.OnPropertyChanged("Metadata");
            this.OnPropertyChanged("HasModifiedMeta");
            this.OnPropertyChanged("IsModified");
        }
    }
}
