/*
 * Serves as the view model for a font picker dialog that also edits a text pattern containing
 * rename keywords. Initialize fills a sorted list of families from the installed system fonts,
 * reapplies the initial family, face and size unit, and builds the keyword highlighting and
 * description tables; a culture change runs it again. Family selection works in both directions:
 * choosing a family selects its first face and ends search mode, while typing into FontFamilyInput
 * selects the first family whose label starts with the input and turns search mode on. The
 * decoration, direction and unit setters raise change notifications for the derived properties
 * that the view reads back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Ixviro.Core.Enums;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Wpf;
using static Ixviro.Wpf.Controls.HighlightTextBox;
using Ixviro.Wpf.ViewModels;

namespace Ixviro.Cooltweak.UI.Controls.Dialogs
{
    public class FontPickerBoxVM : BaseLocalizedVM, INotifyPropertyChanged
    {
        //selected initial font family
        public FontFamily InitialFontFamily { protected get; set; }
        /// <summary>
        /// Has only a protected getter, so callers can set it but not read it; Initialize matches
        /// it against the selected family's faces by reference display name, so it must be set
        /// before Initialize or a culture change runs.
        /// </summary>
        public Typeface InitialFontFontFamiliyTypeFace { protected get; set; }
        /// <summary>
        /// Initialize uses this unit only if it is one of the four units it lists; otherwise it
        /// falls back to Inch.
        /// </summary>
        public SizeUnits InitialFontSizeUnit { protected get; set; }

        public event EventHandler SelectAllTextRequest;

        private void OnSelectAllTextRequest()
        {
            if (SelectAllTextRequest != null) SelectAllTextRequest(this, new System.EventArgs());
        }

        protected string text;

        public string Text
        {
            get
            {
                // An empty or null pattern is never returned; the translated default text,
                // formatted with the current year, is returned instead, and TextPreview resolves
                // that default.
                if (string.IsNullOrEmpty(text)) return string.Format(Translator.GetString("QonversionInfoForRenamming"),DateTime.Now.Year);
                return text;
            }
            set
            {
                text = value;
                OnPropertyChanged("Text");
                // TextPreview is computed from Text, so bindings must be told that it changed too.
                OnPropertyChanged("TextPreview");
            }
        }

        protected RenameOutputRule.FileContextInfo fileContext;

        [LocalizableProperty]
        public string TextPreview
        {
            get { 
                
                // With no file context, an example rename is built from a translated sample
                // string, so the preview still shows a result before any file is known.
                if (FileContext == null)  return RenameOutputRule.GetExampleRenameFor(Text, Translator.GetString("QexampleForummForumUademScontratar"));

                return RenameOutputRule.GetResolvedString(Text, FileContext);
            }
        }

        public RenameOutputRule.FileContextInfo FileContext
        {
            get
            {
                return fileContext;
            }
            set
            {
                fileContext = value;
                OnPropertyChanged("FileContext");
                // Changing the context changes how the keywords resolve, so the preview is
                // refreshed.
                OnPropertyChanged("TextPreview");
            }
        }

        protected IList<FontFamilyListItemVM> fontFamilies = new List<FontFamilyListItemVM>();
        public IList<FontFamilyListItemVM> FontFamilies
        {
            get
            {
                return fontFamilies;
            }
        }

        protected FontFamilyListItemVM selectedFontFamily;
        public FontFamilyListItemVM SelectedFontFamily
        {
            get
            {
                return selectedFontFamily;
            }
            set
            {
                // The field is stored before the null check, so assigning null clears the
                // selection but raises no change notification.
                selectedFontFamily = value;

                //if nothing is selected, return
                if (selectedFontFamily == null) return;

                // The first face of the new family is selected; Faces is sorted by localized name,
                // so this is the alphabetically first face, and it is null when the family's faces
                // could not be read.
                SelectedFontFamiliyTypeFace = SelectedFontFamiliyTypeFaces == null ? null : SelectedFontFamiliyTypeFaces.FirstOrDefault();

                // Copying the label into FontFamilyInput runs its prefix search again; because the
                // label matches the family just chosen, that search keeps the same selection, and
                // search mode is then cleared on the next line.
                if (IsFontFamilySearchMode) FontFamilyInput = selectedFontFamily.Label;
                IsFontFamilySearchMode = false;

                OnPropertyChanged("SelectedFontFamily");
                OnPropertyChanged("SelectedFontFamiliyTypeFaces");
            }
        }

        public IList<TypeFaceListItemVm> SelectedFontFamiliyTypeFaces
        {
            get
            {
                // Returns the family's lazily built face list, which is cached after the first
                // successful read.
                if (this.SelectedFontFamily != null) return SelectedFontFamily.Faces;
                return null;
            }
        }

        protected TypeFaceListItemVm selectedFontFamiliyTypeFace;
        public TypeFaceListItemVm SelectedFontFamiliyTypeFace
        {
            get
            {
                return selectedFontFamiliyTypeFace;
            }
            set
            {
                selectedFontFamiliyTypeFace = value;
                OnPropertyChanged("SelectedFontFamiliyTypeFace");
            }
        }

        protected bool isUnderline;
        public bool IsUnderline
        {
            get
            {
                return isUnderline;
            }
            set
            {
                isUnderline = value;
                OnPropertyChanged("IsUnderline");
                // TextDecorations is rebuilt from the four flags, so each flag setter notifies it.
                OnPropertyChanged("TextDecorations");
            }
        }

        protected bool isBaseline;
        public bool IsBaseline
        {
            get
            {
                return isBaseline;
            }
            set
            {
                isBaseline = value;
                OnPropertyChanged("IsBaseline");
                OnPropertyChanged("TextDecorations");
            }
        }

        protected bool isStrikethrough;
        public bool IsStrikethrough
        {
            get
            {
                return isStrikethrough;
            }
            set
            {
                isStrikethrough = value;
                OnPropertyChanged("IsStrikethrough");
                OnPropertyChanged("TextDecorations");
            }
        }

        protected bool isOverline;
        public bool IsOverline
        {
            get
            {
                return isOverline;
            }
            set
            {
                isOverline = value;
                OnPropertyChanged("IsOverline");
                OnPropertyChanged("TextDecorations");
            }
        }

        protected bool isRightToLeft;
        public bool IsRightToLeft
        {
            get
            {
                return isRightToLeft;
            }
            set
            {
                isRightToLeft = value;
                OnPropertyChanged("IsRightToLeft");
                // TextFlowDirection is derived from this flag.
                OnPropertyChanged("TextFlowDirection");
            }
        }

        /// <summary>
        /// Interpreted in SelectedTextUnit; changing the unit does not convert this number, it only
        /// notifies the properties that depend on it.
        /// </summary>
        protected float fontSize = 30.0f;
        public float FontSize
        {
            get
            {
                return fontSize;
            }
            set
            {
                fontSize = value;
                OnPropertyChanged("FontSize");
                OnPropertyChanged("FontSizePixel");
            }
        }

        public double MaxFontSize
        {
            get
            {
                // The setter stores nothing: assigning any value only raises the notification, and
                // the getter always reads the bound for the current unit.
                return WatermarkOperationInfo.GetUnitMaxTextValue(SelectedTextUnit);
            }
            set
            {
                OnPropertyChanged("MaxFontSize");
            }
        }

        public double MinFontSize
        {
            get
            {
                return WatermarkOperationInfo.GetUnitMinTextValue(SelectedTextUnit);
            }
            set
            {
                OnPropertyChanged("MinFontSize");
            }
        }

        public bool IsFontSizeDecimal
        {
            get { return SizeUnitManager.IsDecimal(SelectedTextUnit); }
            set { OnPropertyChanged("IsFontSizeDecimal"); }
        }

        public int FontSizePixel
        {
            get
            {
                // Dot is converted with a fixed factor instead of DPI settings: 30 dots gives 30 *
                // 180 / 100 = 54 pixels, and 25 gives 45.
                if (SelectedTextUnit == SizeUnits.Dot) return (int)Math.Round((FontSize * 180 / 100));

                // For other units, the user's inch DPI and the DPI configured for the selected
                // unit are passed to the converter.
                return SizeUnitManager.ConvertToPixel(FontSize, ConfigurationManager.Current.User.Preferences.GetDpiResolution(SizeUnits.Inch), ConfigurationManager.Current.User.Preferences.GetDpiResolution(SelectedTextUnit));
            }
        }

        public TextDecorationCollection TextDecorations
        {
            get
            {
                // A new collection is built on every read, in the order underline, baseline,
                // strikethrough, overline; with all flags off it is empty, not null.
                TextDecorationCollection textDecorations = new TextDecorationCollection();
                if (IsUnderline) textDecorations.Add(System.Windows.TextDecorations.Underline);
                if (IsBaseline) textDecorations.Add(System.Windows.TextDecorations.Baseline);
                if (IsStrikethrough) textDecorations.Add(System.Windows.TextDecorations.Strikethrough);
                if (IsOverline) textDecorations.Add(System.Windows.TextDecorations.OverLine);

                return textDecorations;
            }
        }

        public FlowDirection TextFlowDirection
        {
            get
            {
                // Only IsRightToLeft decides the direction; LeftToRight is the default.
                if (IsRightToLeft) return FlowDirection.RightToLeft;
                return FlowDirection.LeftToRight;
            }
        }

        /// <summary>
        /// Filled by Initialize with one bold, highlighted entry for each keyword spelling, for the
        /// highlighting text box.
        /// </summary>
        protected readonly IList<KeywordStyleInfo> textKeywords = new List<KeywordStyleInfo>();
        public IList<KeywordStyleInfo> TextKeywords
        {
            get
            {
                return textKeywords;
            }
        }

        /// <summary>
        /// Maps the markup of each pattern's first spelling to its translated description;
        /// Dictionary.Add throws on a duplicate key.
        /// </summary>
        protected readonly IDictionary<string, string> textKeywordsDescriptions = new Dictionary<string, string>();
        public IDictionary<string, string> TextKeywordsDescriptions
        {
            get
            {
                return textKeywordsDescriptions;
            }
        }

        protected bool isTextMacroHelperPanelVisible;
        public bool IsTextMacroHelperPanelVisible
        {
            get
            {
                return isTextMacroHelperPanelVisible;
            }
            set
            {
                isTextMacroHelperPanelVisible = value;
                OnPropertyChanged("IsTextMacroHelperPanelVisible");
            }
        }

        protected string fontFamilyInput;
        public string FontFamilyInput
        {
            get
            {
                return fontFamilyInput;
            }
            set
            {
                fontFamilyInput = value;
                OnPropertyChanged("FontFamilyInput");

                //auto select
                if (!string.IsNullOrEmpty(fontFamilyInput))
                {
                    // The match is a case-insensitive prefix match on the sorted labels: with
                    // labels "Alpha" and "Alpine", the input "alp" selects "Alpha". When nothing
                    // matches, the selection is cleared to null.
                    var ff = FontFamilies.Where(f =>
                        f.Label.ToLowerInvariant().StartsWith(fontFamilyInput.ToLowerInvariant())).
                        FirstOrDefault();

                    //select the same if it's not changed
                    if (SelectedFontFamily != null && ff != null && ff.Label == SelectedFontFamily.Label) { }
                    else
                    {
                        // Search mode is set after the selection because the SelectedFontFamily
                        // setter clears it; an empty input changes neither the selection nor the
                        // mode.
                        SelectedFontFamily = ff;

                        //search mode is on
                        IsFontFamilySearchMode = true;
                    }
                }
            }
        }

        protected bool isFontFamilySearchMode;
        public bool IsFontFamilySearchMode
        {
            get
            {
                return isFontFamilySearchMode;
            }
            set
            {
                isFontFamilySearchMode = value;
                OnPropertyChanged("IsFontFamilySearchMode");
            }
        }

        protected readonly IList<SizeUnits> units = new List<SizeUnits>();
        public IList<SizeUnits> Units
        {
            get
            {
                return units;
            }
        }
        protected SizeUnits selectedTextUnit;
        public SizeUnits SelectedTextUnit
        {
            get
            {
                return selectedTextUnit;
            }
            set
            {
                selectedTextUnit = value;

                // Every property derived from the unit is notified; FontSize is raised even though
                // its value is unchanged, so that bindings re-read it with the new bounds.
                OnPropertyChanged("IsFontSizeUnitSelected");
                OnPropertyChanged("FontSize");
                OnPropertyChanged("FontSizePixel");
                OnPropertyChanged("IsFontSizeDecimal");
                OnPropertyChanged("MaxFontSize");
                OnPropertyChanged("MinFontSize");
            }
        }

        public void Initialize()
        {
            // Clears the old list in case the view still holds it; a new sorted list replaces the
            // field below.
            FontFamilies.Clear();

            try
            {
                ICollection<FontFamily> fontFamilies = Fonts.SystemFontFamilies;

                if (fontFamilies != null)
                {
                    //Font family should return its localized name
                    IList<FontFamilyListItemVM> fontFamiliesList = new List<FontFamilyListItemVM>();
                    foreach (FontFamily fontFamily in fontFamilies)
                    {
                        try
                        {
                            // The localized display name is used as the label; the initial family
                            // is later matched against these same labels.
                            string label = fontFamily.FamilyNames.GetLocalizedDisplayName();

                            LanguageSpecificStringDictionary displayNameLookup = fontFamily.FamilyNames;
                            displayNameLookup.GetReferenceDisplayName();

                            Typeface typeface = new Typeface(fontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);

                            GlyphTypeface glyphTypeface;
                            // Only families whose normal typeface yields a glyph typeface are
                            // listed; a family that throws is skipped, so one unreadable font does
                            // not stop the loading.
                            if (typeface.TryGetGlyphTypeface(out glyphTypeface))
                            {
                                fontFamiliesList.Add(new FontFamilyListItemVM()
                                {
                                    Label = label,
                                    Family = fontFamily
                                });
                            }
                        }
                        catch (Exception e){}
                    }

                    // Sorting by label both orders the picker and fixes which family wins the
                    // prefix search and the fallback to the first entry.
                    this.fontFamilies = fontFamiliesList.OrderBy(f => f.Label).ToList();
                    OnPropertyChanged("FontFamilies");

                    //initial font family
                    if (InitialFontFamily != null)
                    {
                        string selectedLabel = null;

                        try
                        {
                            // The localized display name is compared with the localized labels
                            // built above; when nothing matches, the first family in the sorted
                            // list is selected.
                            selectedLabel = InitialFontFamily.FamilyNames.GetLocalizedDisplayName();
                        }
                        catch { }
                        
                        // On a culture change this reapplies the initial family, so a family the
                        // user chose since is replaced.
                        if(!string.IsNullOrEmpty(selectedLabel))
                            SelectedFontFamily = FontFamilies.Where(ff => ff.Label == selectedLabel).FirstOrDefault();
                    }
                    // Falls back to the first family in sorted order; the list stays empty only if
                    // no system family qualified.
                    if (SelectedFontFamily == null) SelectedFontFamily = FontFamilies.FirstOrDefault();

                    //initial type face
                    if (InitialFontFontFamiliyTypeFace != null)
                    {
                        string selectedLabel = null;

                        try
                        {
                            // Faces are matched by reference display name, which does not depend
                            // on the UI culture, unlike the localized face labels.
                            selectedLabel = InitialFontFontFamiliyTypeFace.FaceNames.GetReferenceDisplayName();
                        }
                        catch { }

                        if (!string.IsNullOrEmpty(selectedLabel))
                            SelectedFontFamiliyTypeFace = SelectedFontFamiliyTypeFaces.Where(tf => tf.Face.FaceNames.GetReferenceDisplayName() == selectedLabel).FirstOrDefault();
                    }
                    // This runs only when neither the initial face nor the first face picked by
                    // the family setter produced a selection.
                    if (SelectedFontFamiliyTypeFace == null) SelectedFontFamiliyTypeFace = SelectedFontFamiliyTypeFaces.FirstOrDefault();
                }
            }

            catch (Exception e) { ErrorManager.TraceErrorAsync(e, "bugReportFirsttimeFonts", "fontLoadIssue", ErrorGravities.Info); }

            // Any exception while loading fonts is traced at Info level, and the units and
            // keywords below are still set up.
            Units.Clear();
            Units.Add(SizeUnits.Inch);
            Units.Add(SizeUnits.Pixel);
            Units.Add(SizeUnits.Millimetre);
            Units.Add(SizeUnits.Dot);
            // Reapplying the unit also raises the unit-dependent notifications, so the size bounds
            // and the pixel size are refreshed.
            if (Units.Contains(InitialFontSizeUnit)) SelectedTextUnit = InitialFontSizeUnit;
            else SelectedTextUnit = Units.First();

            //text keywords
            if (TextKeywords != null) TextKeywords.Clear();
            TextKeywordsDescriptions.Clear();
            // Each pattern contributes one keyword for every spelling and a single description,
            // keyed by its first spelling.
            foreach (KeyValuePair<RenameOutputRule.RenamePatterns, IList<string>> renameOutputPattern in RenameOutputRule.RenammingPatterns)
            {
                //prepare keywords for highlighting texbox
                foreach (string k in renameOutputPattern.Value.Select(k => RenameOutputRule.GetKeywordMarkup(k)).ToList() ?? new List<string>())
                {
                    // FindResource throws when the brush resource is missing, which stops the rest
                    // of the keyword setup.
                    TextKeywords.Add(
                        new KeywordStyleInfo()
                        {
                            FontWeight = FontWeights.Bold,
                            Foreground = (SolidColorBrush)Application.Current.FindResource("color3"),
                            Text = k,
                        });
                }

                // First throws if a pattern has no spellings, so every pattern is expected to list
                // at least one.
                TextKeywordsDescriptions.Add(RenameOutputRule.GetKeywordMarkup(renameOutputPattern.Value.First()), Translator.GetString(string.Format("Qdescriptionfor::O", renameOutputPattern.Key)));
            }

            OnPropertyChanged("TextKeywords");
            OnPropertyChanged("TextKeywordsDescriptions");
        }

        protected override void UpdateInternal(CultureInfo culture)
        {
            base.UpdateInternal(culture);
            // Rerunning Initialize rebuilds the labels and descriptions in the new culture, which
            // resets the selection to the initial values.
            Initialize();
        }

        /// <summary>
        /// One entry in the family list; the Label is shown and matched, and the Family supplies
        /// the faces.
        /// </summary>
        public class FontFamilyListItemVM : BaseVM, INotifyPropertyChanged
        {
            protected string label;
            public string Label
            {
                get
                {
                    return label;
                }
                set
                {
                    label = value;
                    OnPropertyChanged("Label");
                }
            }

            protected FontFamily family;
            public FontFamily Family
            {
                get
                {
                    return family;
                }
                set
                {
                    family = value;
                    OnPropertyChanged("Family");
                }
            }

            protected IList<TypeFaceListItemVm> faces;
            public IList<TypeFaceListItemVm> Faces
            {
                get
                {
                    // A null result is not cached, so a family whose faces failed to load is read
                    // again on the next access.
                    if (faces == null) faces = GetTypeFaces();
                    return faces;
                }
            }

            public FontFamilyListItemVM()
            {
            }

            public FontFamilyListItemVM(string label, FontFamily family)
            {
                Label = label;
                Family = family;
            }

            protected IList<TypeFaceListItemVm> GetTypeFaces()
            {
                if (Family == null) return null;

                try
                {
                    ICollection<Typeface> typefaces = Family.GetTypefaces();
                    if (typefaces != null)
                    {
                        // Faces are sorted by localized name, and an empty name is labelled
                        // "Regular"; any exception returns null and is not propagated.
                        return typefaces
                            .Select(face => new { face, label = face.FaceNames.GetLocalizedDisplayName() })
                            .OrderBy(a => a.label)
                            .Select(a => new TypeFaceListItemVm()
                            {
                                Label = string.IsNullOrEmpty(a.label) ? "Regular" : a.label,
                                Family = Family,
                                Face = a.face
                            })
                            .ToList();
                    }
                }
                catch { }

                return null;
            }
        }

        /// <summary>
        /// A face entry; it inherits Label and Family, and Initialize fills it with the owning
        /// family and the face it displays.
        /// </summary>
        public class TypeFaceListItemVm : FontFamilyListItemVM
        {
            protected Typeface face;
            public Typeface Face
            {
                get
                {
                    return face;
                }
                set
                {
                    face = value;
                    OnPropertyChanged("Face");
                }
            }
        }
    }
}
