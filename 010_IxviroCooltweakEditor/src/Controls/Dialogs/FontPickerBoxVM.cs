/*
 * Backs a font selection dialog. Initialize loads the installed font families into a sorted list
 * and picks the starting family and face. It also fills the size units and builds the highlighted
 * macro keywords for the sample text, and it runs again whenever the culture changes. The family
 * list and the family text input drive each other: typing runs a prefix search that selects a
 * family, and choosing a family writes its label back into the input. IsFontFamilySearchMode tells
 * these two paths apart. Each setter raises change notifications for the computed properties that
 * read it, such as TextDecorations, FontSizePixel and the unit bounds.
 */
namespace Ixviro.Cooltweak.Editor.Controls.Dialogs {
    using System;
    using Ixviro.Media.ViewModels;
    using Ixviro.Wpf;
    using Ixviro.Wpf.ViewModels;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Media;
    using Ixviro.Cooltweak.Configuration;
    using Ixviro.Wpf.Controls.HighlightTextBox;
    using System.Linq;

    public class FontPickerBoxVM : BaseLocalizedVM, INotifyPropertyChanged {
        public event EventHandler SelectAllTextRequest;

        private void OnSelectAllTextRequest() {
            if (SelectAllTextRequest != null) {
                SelectAllTextRequest(this, new EventArgs());
            }
        }

        /// <summary>
        /// These three are read only by Initialize, so the caller sets them before calling it. The
        /// family is matched by localized display name, the face by the name
        /// GetReferenceDisplayName returns, and the unit is used only if it is one of the four
        /// listed units.
        /// </summary>
        public FontFamily InitialFontFamily { protected get; set; }
        public Typeface InitialFontFontFamiliyTypeFace { protected get; set; }
        public SizeUnits InitialFontSizeUnit { protected get; set; }

        protected string text;
        public string Text {
            get {
                // A null or empty text falls back to a translated default formatted with the
                // current year, so both Text and TextPreview have something to show before the
                // user types.
                if (!string.IsNullOrEmpty(text)) {
                    return text;
                } else {
                    return string.Format(Translator.GetString("FontPicker_DefaultText"), DateTime.Now.Year);
                }
            }
            set {
                text = value;
                OnPropertyChanged("Text");
                // TextPreview is computed from Text, so it must be re-notified here or the preview
                // would go stale.
                OnPropertyChanged("TextPreview");
            }
        }

        [LocalizableProperty()]
        public string TextPreview {
            get {
                // Shows what the current text yields when RenameOutputRule applies it to a
                // translated sample image file name.
                return RenameOutputRule.GetExampleRenameFor(Text, Translator.GetString("Editor_ExampleImageFileName"));
            }
        }


        /// <summary>
        /// Initialize replaces this field with a new sorted list instead of refilling it, which is
        /// why it raises FontFamilies after the swap.
        /// </summary>
        protected IList<FontFamilyListItemVM> fontFamilies = new List<FontFamilyListItemVM>();

        public IList<FontFamilyListItemVM> FontFamilies {
            get {
                return fontFamilies;
            }
        }


        protected FontFamilyListItemVM selectedFontFamily;
        public FontFamilyListItemVM SelectedFontFamily {
            get {
                return selectedFontFamily;
            }
            set {
                selectedFontFamily = value;
                OnPropertyChanged("SelectedFontFamily");

                // The face list depends on the family, so it is re-announced and its first entry,
                // in alphabetical order of localized face name, becomes the selected face. A null
                // family leaves no face selected.
                OnPropertyChanged("SelectedFontFamiliyTypeFaces");
                SelectedFontFamiliyTypeFace = SelectedFontFamiliyTypeFaces == null ? null : SelectedFontFamiliyTypeFaces.FirstOrDefault();

                // Simple selection
                if (IsFontFamilySearchMode) {
                    // A selection made by FontFamilyInput's prefix search only clears the flag, so
                    // the user's partial text stays in the input.
                    IsFontFamilySearchMode = false;
                } else {
                    // A selection from the list writes its label into the input. When the first
                    // prefix match for that label is this same family, FontFamilyInput returns
                    // early instead of selecting again.
                    if (selectedFontFamily != null) {
                        FontFamilyInput = selectedFontFamily.Label;
                    }
                }
            }
        }

        public IList<TypeFaceListItemVm> SelectedFontFamiliyTypeFaces {
            get {
                if (SelectedFontFamily != null) {
                    return SelectedFontFamily.Faces;
                } else {
                    return null;
                }
            }
        }

        protected TypeFaceListItemVm selectedFontFamiliyTypeFace;
        public TypeFaceListItemVm SelectedFontFamiliyTypeFace {
            get {
                return selectedFontFamiliyTypeFace;
            }
            set {
                selectedFontFamiliyTypeFace = value;
                OnPropertyChanged("SelectedFontFamiliyTypeFace");
            }
        }

        protected bool isUnderline;
        public bool IsUnderline {
            get {
                return isUnderline;
            }
            set {
                isUnderline = value;
                OnPropertyChanged("IsUnderline");
                OnPropertyChanged("TextDecorations");
            }
        }

        protected bool isBaseline;
        public bool IsBaseline {
            get {
                return isBaseline;
            }
            set {
                isBaseline = value;
                OnPropertyChanged("IsBaseline");
                OnPropertyChanged("TextDecorations");
            }
        }

        protected bool isStrikethrough;
        public bool IsStrikethrough {
            get {
                return isStrikethrough;
            }
            set {
                isStrikethrough = value;
                OnPropertyChanged("IsStrikethrough");
                OnPropertyChanged("TextDecorations");
            }
        }

        protected bool isOverline;
        public bool IsOverline {
            get {
                return isOverline;
            }
            set {
                isOverline = value;
                OnPropertyChanged("IsOverline");
                OnPropertyChanged("TextDecorations");
            }
        }

        protected bool isRightToLeft;
        public bool IsRightToLeft {
            get {
                return isRightToLeft;
            }
            set {
                isRightToLeft = value;
                OnPropertyChanged("IsRightToLeft");
                OnPropertyChanged("TextFlowDirection");
            }
        }

        /// <summary>
        /// The default is 30 in whatever unit is selected. Changing SelectedTextUnit re-notifies
        /// this value but does not convert the number.
        /// </summary>
        protected float fontSize = 30;
        public float FontSize {
            get {
                return fontSize;
            }
            set {
                fontSize = value;
                OnPropertyChanged("FontSize");
                OnPropertyChanged("FontSizePixel");
            }
        }

        public double MaxFontSize {
            get {
                // MaxFontSize, MinFontSize and IsFontSizeDecimal are each derived from
                // SelectedTextUnit on every read. Their setters only raise notifications, and
                // SelectedTextUnit's setter raises all three.
                return WatermarkOperationInfo.GetUnitMaxTextValue(SelectedTextUnit);
            }
            set {
                OnPropertyChanged("MaxFontSize");
            }
        }

        public double MinFontSize {
            get {
                return WatermarkOperationInfo.GetUnitMinTextValue(SelectedTextUnit);
            }
            set {
                OnPropertyChanged("MinFontSize");
            }
        }

        public bool IsFontSizeDecimal {
            get {
                return SizeUnitManager.IsDecimal(SelectedTextUnit);
            }
            set {
                OnPropertyChanged("IsFontSizeDecimal");
            }
        }

        public int FontSizePixel {
            get {
                // Ratio is scaled by 180/100 rather than by DPI: a FontSize of 30 gives 30 * 180 /
                // 100 = 54, rounded to an int.
                if (SelectedTextUnit == SizeUnits.Ratio) {
                    return (int)Math.Round((double)(FontSize * 180f / 100f));
                } else {
                    // Other units go through SizeUnitManager with the user's DPI setting for Pixel
                    // and the DPI setting for the selected unit, both read from the current
                    // configuration on every access.
                    return SizeUnitManager.ConvertToPixel(FontSize, ConfigurationManager.Current.User.Preferences.GetDpiResolution(SizeUnits.Pixel), ConfigurationManager.Current.User.Preferences.GetDpiResolution(SelectedTextUnit));
                }
            }
        }

        public  TextDecorationCollection TextDecorations {
            get {
                // A new collection is built on each read, adding underline, baseline,
                // strikethrough and overline in that order. With no flag set it is empty, not
                // null.
                TextDecorationCollection decorations = new TextDecorationCollection();

                if (IsUnderline) {
                    decorations.Add(global::System.Windows.TextDecorations.Underline);
                }

                if (IsBaseline) {
                    decorations.Add(global::System.Windows.TextDecorations.Baseline);
                }

                if (IsStrikethrough) {
                    decorations.Add(global::System.Windows.TextDecorations.Strikethrough);
                }

                if (IsOverline) {
                    decorations.Add(global::System.Windows.TextDecorations.OverLine);
                }

                return decorations;
            }
        }

        public FlowDirection TextFlowDirection {
            get {
                if (!IsRightToLeft) {
                    return FlowDirection.LeftToRight;
                } else {
                    return FlowDirection.RightToLeft;
                }
            }
        }

        /// <summary>
        /// Both keyword collections keep the same instance for the object's lifetime and are
        /// refilled in place by Initialize, which then raises notifications for them.
        /// </summary>
        protected readonly IList<KeywordStyleInfo> textKeywords = new List<KeywordStyleInfo>();
        public IList<KeywordStyleInfo> TextKeywords {
            get {
                return textKeywords;
            }
        }

        protected readonly IDictionary<string, string> textKeywordsDescriptions = new Dictionary<string, string>();
        public IDictionary<string, string> TextKeywordsDescriptions {
            get {
                return textKeywordsDescriptions;
            }
        }

        protected bool isTextMacroHelperPanelVisible;
        public bool IsTextMacroHelperPanelVisible {
            get {
                return isTextMacroHelperPanelVisible;
            }
            set {
                isTextMacroHelperPanelVisible = value;
                OnPropertyChanged("IsTextMacroHelperPanelVisible");
            }
        }

        protected string fontFamilyInput;
        public string FontFamilyInput {
            get {
                return fontFamilyInput;
            }
            set {
                fontFamilyInput = value;
                OnPropertyChanged("FontFamilyInput");

                // An empty input does nothing, so clearing the box keeps the current family
                // selected.
                if (!string.IsNullOrEmpty(fontFamilyInput)) {
                    // This is a case-insensitive prefix match over the sorted list: typing "ar"
                    // picks the first label in sort order that starts with "ar". No match yields
                    // null, which clears both the family and the face selection.
                    var foundItem = FontFamilies.Where(f => f.Label.ToLowerInvariant().StartsWith(fontFamilyInput.ToLowerInvariant())).FirstOrDefault();

                    // Skipping when the match is already selected also ends the round trip that
                    // starts when SelectedFontFamily writes its label here.
                    if (foundItem != null && SelectedFontFamily != null && foundItem.Label == SelectedFontFamily.Label) {
                        return;
                    }

                    // The flag is set before the selection so that SelectedFontFamily knows the
                    // change came from typing and leaves the input text alone.
                    IsFontFamilySearchMode = true;
                    SelectedFontFamily = foundItem;
                }
            }
        }

        protected bool isFontFamilySearchMode;
        public bool IsFontFamilySearchMode {
            get {
                return isFontFamilySearchMode;
            }
            set {
                isFontFamilySearchMode = value;
                OnPropertyChanged("IsFontFamilySearchMode");
            }
        }

        protected readonly IList<SizeUnits> units = new List<SizeUnits>();
        public IList<SizeUnits> Units {
            get {
                return units;
            }
        }

        protected SizeUnits selectedTextUnit;
        public SizeUnits SelectedTextUnit {
            get {
                return selectedTextUnit;
            }
            set {
                selectedTextUnit = value;
                OnPropertyChanged("SelectedTextUnit");
                // Changing the unit keeps the numeric FontSize as it is but re-notifies every
                // property computed from the unit.
                OnPropertyChanged("FontSize");
                OnPropertyChanged("FontSizePixel");
                OnPropertyChanged("MaxFontSize");
                OnPropertyChanged("MinFontSize");
                OnPropertyChanged("IsFontSizeDecimal");
            }
        }
        

        public void Initialize() {
            FontFamilies.Clear();

            try { 
                // Enumeration and the initial selection share one try block. If it fails, the
                // error is logged and the family list stays as far as it got, while the units and
                // keywords below are still set up.
                var ffamilies = Fonts.SystemFontFamilies;
                if (ffamilies != null) {
                    IList<FontFamilyListItemVM> tmpFamilies = new List<FontFamilyListItemVM>();
                    
                    foreach (FontFamily family in ffamilies) {
                        try {
                            // Each family has its own catch, so a family that throws while naming
                            // it or building its typeface is simply left out.
                            string displayName = family.FamilyNames.GetLocalizedDisplayName();
                            string pivotDisplayName = family.FamilyNames.GetReferenceDisplayName();

                            Typeface typeface = new Typeface(family, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
                            GlyphTypeface glyphTypeface;

                            // Only families that yield a glyph typeface for their normal style,
                            // weight and stretch make it into the list.
                            if (!typeface.TryGetGlyphTypeface(out glyphTypeface)) {
                                continue;
                            }

                            var fontFamitem = new FontFamilyListItemVM() {
                                Label = displayName,
                                Family = family
                            };

                            tmpFamilies.Add(fontFamitem);

                        } catch { }
                    }

                    // Sorts by localized label using the default culture-aware string comparison.
                    fontFamilies = tmpFamilies.OrderBy(f => f.Label).ToList();

                    OnPropertyChanged("FontFamilies");

                    if (InitialFontFamily != null) {
                        string selectedLabel = null;

                        try {
                            // The match needs an exact localized display name. If the name cannot
                            // be read, the selection falls through to the null check below.
                            selectedLabel = InitialFontFamily.FamilyNames.GetLocalizedDisplayName();
                        } catch { }

                        if (!string.IsNullOrEmpty(selectedLabel)) {
                            SelectedFontFamily = FontFamilies.Where(ff => ff.Label == selectedLabel).FirstOrDefault();
                        }
                    }

                    // Only a null selection is replaced by the first family; an empty list leaves
                    // it null.
                    if (SelectedFontFamily == null) {
                        SelectedFontFamily = FontFamilies.FirstOrDefault();
                    }

                    if (InitialFontFontFamiliyTypeFace != null) {
                        string selectedLabel = null;

                        try {
                            // Faces are compared by the name GetReferenceDisplayName returns, not
                            // by the list's Label, which holds the localized face name.
                            selectedLabel = InitialFontFontFamiliyTypeFace.FaceNames.GetReferenceDisplayName();
                        } catch { }

                        if (!string.IsNullOrEmpty(selectedLabel)) {
                            SelectedFontFamiliyTypeFace = SelectedFontFamiliyTypeFaces.Where(tf => tf.Face.FaceNames.GetReferenceDisplayName() == selectedLabel).FirstOrDefault();
                        }
                    }

                    if (SelectedFontFamiliyTypeFace == null) {
                        SelectedFontFamiliyTypeFace = SelectedFontFamiliyTypeFaces.FirstOrDefault();
                    }
                }
            } catch (Exception ex) {
                ErrorManager.TraceErrorAsync(ex, "FontPickerBoxVM_00001", "Erreur lors du chargement des polices de caractère", Core.Enums.ErrorGravities.Major);
            }

            // The unit list is fixed and in this order. Pixel, being first, is the fallback when
            // InitialFontSizeUnit is not one of these four.
            Units.Clear();
            Units.Add(SizeUnits.Pixel);
            Units.Add(SizeUnits.Percent);
            Units.Add(SizeUnits.Point);
            Units.Add(SizeUnits.Ratio);


            if (Units.Contains(InitialFontSizeUnit)) {
                SelectedTextUnit = InitialFontSizeUnit;
            } else {
                SelectedTextUnit = Units.First();
            }

            TextKeywords.Clear();
            TextKeywordsDescriptions.Clear();
            // Each pattern entry adds the markup of every one of its keywords as a bold highlight
            // using the "VioletTextBrush" application resource, which FindResource requires to
            // exist.
            foreach (var kv in RenameOutputRule.RenammingPatterns) {
                foreach (string keyword in kv.Value.Select(k => RenameOutputRule.GetKeywordMarkup(k)).ToList() ?? new List<string>()) {
                    TextKeywords.Add(new KeywordStyleInfo() {
                        FontWeight = FontWeights.Bold,
                        Foreground = (SolidColorBrush)Application.Current.FindResource("VioletTextBrush"),
                        Text = keyword
                    });
                }

                // Each entry also adds one description, keyed by the markup of its first keyword
                // and translated from "Macro_{key}_Description". An entry with no keywords makes
                // First throw, and a repeated key makes Add throw, and neither is caught here.
                TextKeywordsDescriptions.Add(RenameOutputRule.GetKeywordMarkup(kv.Value.First()), Translator.GetString(string.Format("Macro_{0}_Description", kv.Key)));
            }

            OnPropertyChanged("TextKeywords");
            OnPropertyChanged("TextKeywordsDescriptions");
        }

        /// <summary>
        /// A culture change re-runs Initialize, so every translated string and display name is read
        /// again.
        /// </summary>
        protected override void UpdateInternal(CultureInfo culture) {
            base.UpdateInternal(culture);
            Initialize();
        }


        #region Nested types

        /// <summary>
        /// A list entry for one font family. Label is what the picker shows and what
        /// FontFamilyInput searches.
        /// </summary>
        public class FontFamilyListItemVM : BaseVM, INotifyPropertyChanged {

            protected string label;
            public string Label {
                get {
                    return label;
                }
                set {
                    label = value;
                    OnPropertyChanged("Label");
                }
            }

            protected FontFamily family;
            public FontFamily Family {
                get {
                    return family;
                }
                set {
                    family = value;
                    OnPropertyChanged("Family");
                }
            }

            protected IList<TypeFaceListItemVm> faces;
            public IList<TypeFaceListItemVm> Faces {
                get {
                    // The faces are built on first read and then cached. A null result is not
                    // cached, so it is retried on the next read.
                    if (faces == null) {
                        faces = GetTypeFaces();
                    }
                    return faces;
                }
            }

            #region Ctor

            public FontFamilyListItemVM() {
            }

            public FontFamilyListItemVM(string label, FontFamily family) {
                this.Label = label;
                this.Family = family;
            }

            #endregion

            /// <summary>
            /// Returns the family's typefaces sorted by localized face name, using "?" as the label
            /// when a name is empty. It returns null when there is no family or when reading the
            /// typefaces throws.
            /// </summary>
            protected IList<TypeFaceListItemVm> GetTypeFaces() {
                if (this.Family == null) {
                    return null;
                }

                try {
                    var typefaces = this.Family.GetTypefaces();
                    if (typefaces != null) {
                        return typefaces
                            .Select(face => new { face = face, label = face.FaceNames.GetLocalizedDisplayName() })
                            .OrderBy(a => a.label)
                            .Select(a => new TypeFaceListItemVm() {
                                Label = string.IsNullOrEmpty(a.label) ? "?" : a.label, Family = this.Family, Face = a.face
                            })
                            .ToList();
                    }
                } catch { }

                return null;
            }
        }

        /// <summary>
        /// A face entry reuses the family item's Label and Family and adds the concrete Typeface
        /// that Initialize compares by face name.
        /// </summary>
        public class TypeFaceListItemVm : FontFamilyListItemVM {
            public TypeFaceListItemVm()
                : base() {

            }

            protected Typeface face;
            public Typeface Face {
                get {
                    return face;
                }
                set {
                    face = value;
                    OnPropertyChanged("Face");
                }
            }
        }

        #endregion
    }
}
