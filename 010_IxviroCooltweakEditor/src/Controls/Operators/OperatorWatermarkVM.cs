using System;
using System.IO;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;
using Ixviro.Core;
using Ixviro.Core.Exceptions;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Editor.Controls.Dialogs;
using Ixviro.Wpf;
using Ixviro.Wpf.Controls.HighlightTextBox;
using Ixviro.Wpf.ViewModels;
using Ixviro.Media.IO;
using Ixviro.Media.Interfaces;

namespace Ixviro.Cooltweak.Editor.Controls.Operators
{
	/// <summary>
	///  Modèle de vue de l'opérateur de filigrane.
	/// </summary>
	public class OperatorWatermarkVM : OperatorBaseVM
	{
		#region Attributs propres

		/// <summary>
		/// Opération associée à cet opérateur
		/// </summary>
		protected new WatermarkOperationInfo Operation
		{
			get
			{
				// This is null when the base operation is not a watermark operation. The
				// constructor relies on that to reject the wrong type.
				return base.Operation as WatermarkOperationInfo;
			}
		}

		/// <summary>
		/// Les sources de filigrane.
		/// </summary>
		protected ObservableCollection<WatermarkOperationInfo.WatermarkSources> sources = new ObservableCollection<WatermarkOperationInfo.WatermarkSources>();

		/// <summary>
		/// Source du filigrane sélectionnée
		/// </summary>
		protected WatermarkOperationInfo.WatermarkSources selectedSource;

		protected bool isImageFieldValid = true;

		protected bool isTextFieldValid = true;

		protected bool isTextColorFieldValid = true;

		protected bool isTextFontFieldValid = true;

		protected bool isTextBorderColorFieldValid = true;

		protected bool isTextBackgroundColorFieldValid = true;

		/// <summary>
		/// Texte.
		/// </summary>
		protected string text;

		/// <summary>
		/// Police de caractères.
		/// </summary>
		protected FontFamily fontFamily;

		/// <summary>
		/// Typo.
		/// </summary>
		protected Typeface textTypeface;

		/// <summary>
		/// Taille de la police de caractères.
		/// </summary>
		protected float fontSize;

		/// <summary>
		/// Unité dans laquelle est définie la taille de la police de caractères.
		/// </summary>
		protected SizeUnits fontSizeUnit;

		/// <summary>
		/// La couleur de la police de caractères.
		/// </summary>
		protected Color textColor = Colors.Black;

		/// <summary>
		/// La couleur de fond du texte.
		/// </summary>
		protected Color textBackgroundColor = Colors.Transparent;

		/// <summary>
		/// Si le filigrane textuel doit être ajusté automatiquement à la taille de l'image. Si ce n'est pas possible, les marges seront appliquées.
		/// </summary>
		protected bool isTextAutoScaled;

		/// <summary>
		/// Indique si le texte doit être entouré d'une bordure
		/// </summary>
		protected bool isTextBorderChecked;

		/// <summary>
		/// Indique si le texte doit être affiché avec un fond de couleur
		/// </summary>
		protected bool isTextBackgroundChecked;

		/// <summary>
		/// Epaisseur de la bordure
		/// </summary>
		protected double textBorderThickness = 1;

		/// <summary>
		/// Couleur de la bordure.
		/// </summary>
		protected Color textBorderColor = Colors.Transparent;

		/// <summary>
		/// Indique si le texte doit être souligné.
		/// </summary>
		protected bool isTextUnderlined;

		/// <summary>
		/// Indique si le texte doit être affiché avec une ligne de base (vers le bas)
		/// </summary>
		protected bool isTextBaselined;

		/// <summary>
		/// Indique si le texte doit être barré
		/// </summary>
		protected bool isTextStrikedthrough;

		/// <summary>
		/// Indique si le texte doit être surligné (ligne au dessus)
		/// </summary>
		protected bool isTextOverlined;

		/// <summary>
		/// Indique si le texte doit être écrit de droite à gauche
		/// </summary>
		protected bool isTextRightToLeft;

		/// <summary>
		/// La liste des mots-clés renvoyés par le filigrane textuel.
		/// </summary>
		protected readonly IList<KeywordStyleInfo> textKeywords = new List<KeywordStyleInfo>();

		/// <summary>
		/// Chemin du fichier image sélecionné.
		/// </summary>
		protected string bitmapFilePath;

		/// <summary>
		/// Libellé des propriétés de l'image sélectionnée.
		/// </summary>
		private string bitmapPropertiesLabel;

		/// <summary>
		/// Si le filigrane bitmap doit être ajusté automatiquement à la taille de l'image. Si ce n'est pas possible, les marges seront appliquées.
		/// </summary>
		protected bool isBitmapAutoScaled;

		protected ObservableCollection<WatermarkOperationInfo.WatermarkPositions> patterns = new ObservableCollection<WatermarkOperationInfo.WatermarkPositions>();

		/// <summary>
		/// Le pattern de position du filigrane sélectionné.
		/// </summary>
		protected WatermarkOperationInfo.WatermarkPositions selectedPattern;

		/// <summary>
		/// Dispositions en mosaïque disponibles.
		/// </summary>
		protected readonly ObservableCollection<WatermarkOperationInfo.WatermarkTileModes> tileModes = new ObservableCollection<WatermarkOperationInfo.WatermarkTileModes>();

		/// <summary>
		/// Le mode de disposition des tuiles appliqué au filigrane.
		/// </summary>
		protected WatermarkOperationInfo.WatermarkTileModes selectedTileMode = WatermarkOperationInfo.WatermarkTileModes.Tile;

		/// <summary>
		/// Localisation du filigrane par rapport à la bordure de l'image.
		/// </summary>
		protected readonly ObservableCollection<WatermarkOperationInfo.DockLocations> dockLocations = new ObservableCollection<WatermarkOperationInfo.DockLocations>();

		/// <summary>
		/// La position du filigrane sur l'image.
		/// </summary>
		protected WatermarkOperationInfo.DockLocations selectedDockLocation = WatermarkOperationInfo.DockLocations.Center;

		protected WatermarkOperationInfo.DockLocations selectedTileModeAlignment;

		protected readonly ObservableCollection<SizeUnits> units = new ObservableCollection<SizeUnits>();

		protected SizeUnits selectedUnitX;

		protected SizeUnits selectedUnitY;

		protected double marginX;

		protected double marginY;

		protected int opacity;

		protected int rotationAngle;

		#endregion

		#region Constructeur

		/// <summary>
		/// Constructeur par défaut.
		/// </summary>
		/// <param name="operation">L'opératon associée à cet opérateur.</param>
		public OperatorWatermarkVM(OperationInfo operation)
			: base(operation)
		{
			// Vérification de l'opération. Si le type est invalide, on lève une exception.
			if (Operation == null)
			{
				// The cast in Operation yields null both for a null operation and for a
				// non-watermark one. This fails before Initialize can touch the lists.
				throw new InvalidArgumentException("OperatorWatermarkVM_00001", string.Format("L'opération transmise est null ou de type invalide ({0})", base.Operation == null ? "null" : base.Operation.OperationType.ToString()));
			}

			this.Initialize();
		}

		#endregion Fin du constructeur

		#region Propriétés

		public override bool IsParametersModeVisible
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Liste des sources de filigrane.
		/// </summary>
		public ObservableCollection<WatermarkOperationInfo.WatermarkSources> Sources
		{
			get
			{
				return this.sources;
			}
		}

		/// <summary>
		/// Source de l'objet de filigrane sélectionnée.
		/// </summary>
		public WatermarkOperationInfo.WatermarkSources SelectedSource
		{
			get { return this.selectedSource; }
			set
			{
				this.selectedSource = value;
				// The text-source flag and the edit-button label both depend on the source, so
				// they are raised with it.
				OnPropertyChanged("SelectedSource");
				OnPropertyChanged("IsTextSource");
				OnPropertyChanged("PatternEditLabel");
				this.OnChange();
			}
		}

		/// <summary>
		/// Indique que la source de filigrane sélectionnée est le texte.
		/// </summary>
		public bool IsTextSource
		{
			get { return SelectedSource == WatermarkOperationInfo.WatermarkSources.Text; }
		}

		[LocalizableProperty]
		public string PatternEditLabel
		{
			get
			{
				return Translator.GetString(IsTextSource ? "OperationWatermark_EditText" : "OperationWatermark_SelectBitmap");
			}
		}

		#region Validation de champs

		public bool IsImageFieldValid
		{
			get { return this.isImageFieldValid; }
			set
			{
				this.isImageFieldValid = value;
				OnPropertyChanged("IsImageFieldValid");
			}
		}

		public bool IsTextFieldValid
		{
			get { return this.isTextFieldValid; }
			set
			{
				this.isTextFieldValid = value;
				OnPropertyChanged("IsTextFieldValid");
			}
		}

		public bool IsTextColorFieldValid
		{
			get { return this.isTextColorFieldValid; }
			set
			{
				this.isTextColorFieldValid = value;
				OnPropertyChanged("IsTextColorFieldValid");
			}
		}

		public bool IsTextFontFieldValid
		{
			get { return this.isTextFontFieldValid; }
			set
			{
				this.isTextFontFieldValid = value;
				OnPropertyChanged("IsTextFontFieldValid");
			}
		}

		public bool IsTextBorderColorFieldValid
		{
			get { return this.isTextBorderColorFieldValid; }
			set
			{
				this.isTextBorderColorFieldValid = value;
				OnPropertyChanged("IsTextBorderColorFieldValid");
			}
		}

		public bool IsTextBackgroundColorFieldValid
		{
			get { return this.isTextBackgroundColorFieldValid; }
			set
			{
				this.isTextBackgroundColorFieldValid = value;
				OnPropertyChanged("IsTextBackgroundColorFieldValid");
			}
		}

		#endregion Fin validation de champs

		#region Texte

		/// <summary>
		/// Texte du filigrane.
		/// </summary>
		public string Text
		{
			get { return text; }
			set
			{
				text = value;
				OnPropertyChanged("Text");
				this.OnTextPropertiesChange();
				this.OnChange();
			}
		}

		/// <summary>
		/// Couleur du texte du filigrane.
		/// </summary>
		public Color TextColor
		{
			get { return textColor; }
			set
			{
				textColor = value;
				OnPropertyChanged("TextColor");
				this.OnTextPropertiesChange();
				this.OnChange();
			}
		}

		/// <summary>
		/// Couleur de fond du texte du filigrane (si IsTextBackgroundChecked == true)  (Transparent sinon).
		/// </summary>
		public Color TextBackgroundColor
		{
			get
			{
				// The chosen colour is kept in the field while the box is unchecked. Re-checking
				// it restores that colour without asking again.
				return IsTextBackgroundChecked ? textBackgroundColor : Colors.Transparent;
			}
			set
			{
				textBackgroundColor = value;
				OnPropertyChanged("TextBackgroundColor");
				this.OnTextPropertiesChange();
				this.OnChange();
			}
		}

		/// <summary>
		/// Epaisseur de la bordure autour du filigrane textuel.
		/// </summary>
		public double TextBorderThickness
		{
			get
			{
				// With the border unchecked, callers see 1.0, but the stored thickness is kept for
				// when the box is checked again.
				return IsTextBorderChecked ? textBorderThickness : 1.0;
			}
			set
			{
				// Zero or negative thicknesses are replaced by 1.0. For example, 0 or -2 is stored
				// as 1.0, and 2.5 is kept.
				textBorderThickness = value > 0 ? value : 1.0;
				OnPropertyChanged("TextBorderThickness");
				this.OnTextPropertiesChange();
				this.OnChange();
			}
		}

		/// <summary>
		/// Couleur de la de la bordure (si IsChecked == true)  (Transparent sinon).
		/// </summary>
		public Color TextBorderColor
		{
			get
			{
				// As with the background, the real colour is kept while the border is unchecked,
				// and Transparent is reported.
				return IsTextBorderChecked ? textBorderColor : Colors.Transparent;
			}
			set
			{
				textBorderColor = value;
				OnPropertyChanged("TextBorderColor");
				this.OnTextPropertiesChange();
				this.OnChange();
			}
		}

		/// <summary>
		/// Famille de police de caractères du filigrane textuel.
		/// </summary>
		public FontFamily TextFontFamily
		{
			get { return fontFamily; }
			set
			{
				fontFamily = value;
				OnPropertyChanged("TextFontFamily");
				this.OnTextPropertiesChange();
				this.OnChange();
			}
		}

		/// <summary>
		/// Typo de la police de caractères (gras, régulier, italique, etc.)
		/// </summary>
		public Typeface TextTypeface
		{
			get { return textTypeface; }
			set
			{
				textTypeface = value;
				OnPropertyChanged("TextTypeface");
				this.OnTextPropertiesChange();
				this.OnChange();
			}
		}

		/// <summary>
		/// Taille de la police de caractères du filigrane textuel.
		/// </summary>
		public float TextFontSize
		{
			get { return fontSize; }
			set
			{
				fontSize = value;
				OnPropertyChanged("TextFontSize");
				this.OnTextPropertiesChange();
				this.OnChange();
			}
		}

		/// <summary>
		/// Unité dans laquelle est définie la taille de la police de caractères.
		/// </summary>
		public SizeUnits TextFontSizeUnit
		{
			get { return fontSizeUnit; }
			set
			{
				fontSizeUnit = value;
				OnPropertyChanged("TextFontSizeUnit");
				this.OnTextPropertiesChange();
				this.OnChange();
			}
		}

		/// <summary>
		/// Si le filigrane textuel doit être ajusté automatiquement à la taille de l'image. Si ce n'est pas possible, les marges seront appliquées.
		/// </summary>
		public bool IsTextAutoScaled
		{
			get { return isTextAutoScaled; }
			set
			{
				isTextAutoScaled = value;
				OnPropertyChanged("IsTextAutoScaled");
				this.OnTextPropertiesChange();
				this.OnChange();
			}
		}

		/// <summary>
		/// Indique que le texte doit être entouré d'une bordure.
		/// </summary>
		public bool IsTextBorderChecked
		{
			get { return isTextBorderChecked; }
			set
			{
				isTextBorderChecked = value;
				OnPropertyChanged("IsTextBorderChecked");
				OnPropertyChanged("TextBorderThickness");
				OnPropertyChanged("TextBorderColor");
				this.OnTextPropertiesChange();
				this.OnChange();
			}
		}

		/// <summary>
		/// Indique que le texte doit être accompagné d'un fond d'une couleur donnée.
		/// </summary>
		public bool IsTextBackgroundChecked
		{
			get { return isTextBackgroundChecked; }
			set
			{
				isTextBackgroundChecked = value;
				OnPropertyChanged("IsTextBackgroundChecked");
				OnPropertyChanged("TextBackgroundColor");
				this.OnTextPropertiesChange();
				this.OnChange();
			}
		}

		/// <summary>
		/// Indique si le texte doit être souligné.
		/// </summary>
		public bool IsTextUnderlined
		{
			get { return isTextUnderlined; }
			set
			{
				isTextUnderlined = value;
				OnPropertyChanged("IsTextUnderlined");
				this.OnTextPropertiesChange();
				this.OnChange();
			}
		}

		/// <summary>
		///  Indique si le texte doit être affiché avec une ligne de base (vers le bas)
		/// </summary>
		public bool IsTextBaselined
		{
			get { return isTextBaselined; }
			set
			{
				isTextBaselined = value;
				OnPropertyChanged("IsTextBaselined");
				this.OnTextPropertiesChange();
				this.OnChange();
			}
		}

		/// <summary>
		/// Indique si le texte doit être barré
		/// </summary>
		public bool IsTextStrikedthrough
		{
			get { return isTextStrikedthrough; }
			set
			{
				isTextStrikedthrough = value;
				OnPropertyChanged("IsTextStrikedthrough");
				this.OnTextPropertiesChange();
				this.OnChange();
			}
		}

		/// <summary>
		/// Indique si le texte doit être surligné (ligne au dessus)
		/// </summary>
		public bool IsTextOverlined
		{
			get { return isTextOverlined; }
			set
			{
				isTextOverlined = value;
				OnPropertyChanged("IsTextOverlined");
				this.OnTextPropertiesChange();
				this.OnChange();
			}
		}

		/// <summary>
		/// Indique si le texte doit être écrit de droite à gauche.
		/// </summary>
		public bool IsTextRightToLeft
		{
			get { return isTextRightToLeft; }
			set
			{
				isTextRightToLeft = value;
				OnPropertyChanged("IsTextRightToLeft");
				OnTextPropertiesChange();
			}
		}

		/// <summary>
		/// Le résumé de la police de caractère issu de la police sélectionnée.
		/// </summary>
		public string TextFontSummary
		{
			get
			{
				try
				{
					// With a null family or face that part is empty. For example, a size of 12
					// with no family gives ", Bold, 12 " followed by the unit.
					var fontFamiliyName = this.TextFontFamily == null ? null : this.TextFontFamily.FamilyNames.GetLocalizedDisplayName();
					var fontFaceName = this.TextTypeface == null ? null : this.TextTypeface.FaceNames.GetLocalizedDisplayName();
					return string.Format("{0}, {1}, {2} {3}", fontFamiliyName, fontFaceName, this.TextFontSize, this.TextFontSizeUnit);
				}
				catch
				{
				}
				return string.Empty;
			}
		}

		/// <summary>
		///  La liste des mots-clés renvoyés par le filigrane textuel.
		/// </summary>
		public IList<KeywordStyleInfo> TextKeywords
		{
			get
			{
				return textKeywords;
			}
		}

		#endregion Fin texte

		#region Image

		/// <summary>
		/// Chemin du fichier de filigrane bitmap.
		/// </summary>
		public string BitmapFilePath
		{
			get { return bitmapFilePath; }
			set
			{
				this.bitmapFilePath = value;
				OnPropertyChanged("BitmapFilePath");
				OnPropertyChanged("BitmapSummary");
				// This clears the cached properties label so the next read analyses the new file
				// instead of showing the old one.
				this.BitmapPropertiesLabel = null;
				OnPropertyChanged("BitmapPropertiesLabel");
				this.OnChange();
			}
		}

		/// <summary>
		///  Résumé rapide à l'affichage.
		/// </summary>
		public string BitmapSummary
		{
			get
			{
				// A null or empty path is returned as it is. For example, "C:\img\logo.png" gives
				// "logo.png, C:\img".
				return string.IsNullOrEmpty(BitmapFilePath) ? BitmapFilePath : string.Format("{0}, {1}", Path.GetFileName(BitmapFilePath), Path.GetDirectoryName(BitmapFilePath));
			}
		}

		public string BitmapPropertiesLabel
		{
			get
			{
				// The label is cached once it has been computed. The BitmapFilePath setter clears
				// the cache. If the file is missing or has no analyser, the label stays null and
				// the file is probed again on the next read.
				if (!string.IsNullOrEmpty(this.bitmapPropertiesLabel))
				{
					return this.bitmapPropertiesLabel;
				}
				if (!string.IsNullOrEmpty(this.BitmapFilePath) && File.Exists(this.BitmapFilePath))
				{
					FileInfo fileInfo = new FileInfo(this.BitmapFilePath);
					// The file is opened read-only only to read its header data for the label. The
					// stream is closed before the getter returns.
					using (Stream fileStream = new FileStream(this.bitmapFilePath, FileMode.Open, FileAccess.Read))
					{
						FileAnalyzer fileAnalyzer = FileAnalyzer.GetFileAnalyzerFromStream(fileStream, fileInfo);
						if (fileAnalyzer != null)
						{
							IList<string> strings = new List<string>()
							{
								fileAnalyzer.FormatInfo.Format.ToString()
							};
							ISizableFileAnalyzer sizableAnalyzer = fileAnalyzer as ISizableFileAnalyzer;
							if (sizableAnalyzer != null)
							{
								// Pixel dimensions are added only for analysers that report a
								// size, giving for example "800px * 600px". The weight always
								// comes last, with its unit text passed through the translator.
								System.Drawing.Size mediaSize = sizableAnalyzer.MediaSize;
								strings.Add(string.Format("{0}px * {1}px", mediaSize.Width, mediaSize.Height));
							}
							FormattingExtensions.WeightInfo adjustedSize = ((double)fileAnalyzer.MediaWeight).GetAdjustedSize(Ixviro.Core.Enums.WeightUnits.KB, 0);
							strings.Add(string.Concat(adjustedSize.Weight, Translator.GetString(adjustedSize.Unit)));
							this.BitmapPropertiesLabel = string.Join(", ", strings);
						}
					}
				}
				return this.bitmapPropertiesLabel;
			}
			protected set
			{
				this.bitmapPropertiesLabel = value;
			}
		}

		/// <summary>
		/// Indique si l'image doit être redimensionnée pour s'adapter à l'image en cours de traitement
		/// </summary>
		public bool IsBitmapAutoScaled
		{
			get { return isBitmapAutoScaled; }
			set
			{
				isBitmapAutoScaled = value;
				OnPropertyChanged("IsBitmapAutoScaled");
				this.OnChange();
			}
		}

		#endregion Fin image

		#region Motif de placement

		/// <summary>
		/// Liste des motifs de dipositions disponibles.
		/// </summary>
		public ObservableCollection<WatermarkOperationInfo.WatermarkPositions> Patterns
		{
			get
			{
				return this.patterns;
			}
		}

		/// <summary>
		/// Le motif de placement du filigrane (cadré, tuilé).
		/// </summary>
		public WatermarkOperationInfo.WatermarkPositions SelectedPattern
		{
			get { return selectedPattern; }
			set
			{
				// Every property derived from the pattern is re-raised here. A new property that
				// depends on the pattern must be added to this list, and to the tile-mode, dock
				// and alignment setters when it depends on those too.
				selectedPattern = value;
				OnPropertyChanged("SelectedPattern");
				OnPropertyChanged("IsTiledPattern");
				OnPropertyChanged("IsTileAlignmentEnabled");
				OnPropertyChanged("IsTileAlignmentOptionVisible");
				OnPropertyChanged("IsLocationLabelVisible");
				OnPropertyChanged("TileModeAlignments");
				OnPropertyChanged("IllustrationImageStyle");
				OnPropertyChanged("PositionDetails");
				OnPropertyChanged("MinMarginX");
				OnPropertyChanged("MaxMarginX");
				OnPropertyChanged("MinMarginY");
				OnPropertyChanged("MaxMarginY");
				OnPropertyChanged("MarginXLabel");
				OnPropertyChanged("MarginYLabel");
				OnPropertyChanged("HorizontalHelpFilePath");
				OnPropertyChanged("VerticalHelpFilePath");
	this.OnChange();
			}
		}

		#endregion

		#region Disposition en mosaïque

		/// <summary>
		/// Liste des dispositions disponibles.
		/// </summary>
		public ObservableCollection<WatermarkOperationInfo.WatermarkTileModes> TileModes
		{
			get
			{
				return this.tileModes;
			}
		}

		/// <summary>
		/// Le mode de rendu étalé qui sera appliqué.
		/// </summary>
		public WatermarkOperationInfo.WatermarkTileModes SelectedTileMode
		{
			get { return selectedTileMode; }
			set
			{
				selectedTileMode = value;
				OnPropertyChanged("SelectedTileMode");
				OnPropertyChanged("TileModeAlignments");
				OnPropertyChanged("IsTileAlignmentEnabled");
				OnPropertyChanged("IsTileAlignmentOptionVisible");
				OnPropertyChanged("IsLocationLabelVisible");
				OnPropertyChanged("IllustrationImageStyle");
				OnPropertyChanged("PositionDetails");
				OnPropertyChanged("MinMarginX");
				OnPropertyChanged("MaxMarginX");
				OnPropertyChanged("MinMarginY");
				OnPropertyChanged("MaxMarginY");
				OnPropertyChanged("MarginXLabel");
				OnPropertyChanged("MarginYLabel");
				OnPropertyChanged("HorizontalHelpFilePath");
				OnPropertyChanged("VerticalHelpFilePath");
				this.OnChange();
			}
		}

		#endregion Fin disposition en mosaïque

		#region Position de filigrane scalé

		/// <summary>
		/// Liste des positions d'encrage disponibles pour les filigranes textuels et bitmap scalés.
		/// </summary>
		public ObservableCollection<WatermarkOperationInfo.DockLocations> DockLocations
		{
			get
			{
				return this.dockLocations;
			}
		}

		/// <summary>
		/// L'encrage du filigrane sur l'image de destination lorsque le filigrane est scalé et non pas mosaïque.
		/// </summary>
		public WatermarkOperationInfo.DockLocations SelectedDockLocation
		{
			get { return selectedDockLocation; }
			set
			{
				selectedDockLocation = value;
				OnPropertyChanged("SelectedDockLocation");
				OnPropertyChanged("IllustrationImageStyle");
				OnPropertyChanged("PositionDetails");
				OnPropertyChanged("MinMarginX");
				OnPropertyChanged("MaxMarginX");
				OnPropertyChanged("MinMarginY");
				OnPropertyChanged("MaxMarginY");
				OnPropertyChanged("MarginXLabel");
				OnPropertyChanged("MarginYLabel");
				OnPropertyChanged("HorizontalHelpFilePath");
				OnPropertyChanged("VerticalHelpFilePath");
				this.OnChange();
			}
		}

		[LocalizableProperty]
		public ObservableCollection<WatermarkOperationInfo.DockLocations> TileModeAlignments
		{
			get
			{
				ObservableCollection<WatermarkOperationInfo.DockLocations> dockLocations = null;
				// RepeatH repeats along X, so only vertical placements are offered; RepeatV offers
				// horizontal ones. Tile gets null, which disables the alignment choice.
				if (this.SelectedTileMode == WatermarkOperationInfo.WatermarkTileModes.RepeatH)
				{
					dockLocations = new ObservableCollection<WatermarkOperationInfo.DockLocations>()
					{
						WatermarkOperationInfo.DockLocations.Center,
						WatermarkOperationInfo.DockLocations.TopCenter,
						WatermarkOperationInfo.DockLocations.BottomCenter
					};
				}
				else if (this.SelectedTileMode == WatermarkOperationInfo.WatermarkTileModes.RepeatV)
				{
					dockLocations = new ObservableCollection<WatermarkOperationInfo.DockLocations>()
					{
						WatermarkOperationInfo.DockLocations.Center,
						WatermarkOperationInfo.DockLocations.CenterLeft,
						WatermarkOperationInfo.DockLocations.CenterRight
					};
				}
				if (dockLocations != null)
				{
					// Reading this list has a side effect: for RepeatH or RepeatV it resets
					// SelectedTileModeAlignment to the first entry, Center, and raises all of that
					// setter's notifications. The pattern and tile-mode setters raise
					// "TileModeAlignments", and IsTileAlignmentEnabled reads this getter, so any
					// refresh of either brings the alignment back to Center.
					this.SelectedTileModeAlignment = dockLocations.First();
				}
				return dockLocations;
			}
		}

		public WatermarkOperationInfo.DockLocations SelectedTileModeAlignment
		{
			get { return this.selectedTileModeAlignment; }
			set
			{
				this.selectedTileModeAlignment = value;
				OnPropertyChanged("SelectedTileModeAlignment");
				OnPropertyChanged("IsTileAlignmentOptionVisible");
				OnPropertyChanged("IsLocationLabelVisible");
				OnPropertyChanged("IllustrationImageStyle");
				OnPropertyChanged("PositionDetails");
				OnPropertyChanged("MinMarginX");
				OnPropertyChanged("MaxMarginX");
				OnPropertyChanged("MinMarginY");
				OnPropertyChanged("MaxMarginY");
				OnPropertyChanged("MarginXLabel");
				OnPropertyChanged("MarginYLabel");
				OnPropertyChanged("HorizontalHelpFilePath");
				OnPropertyChanged("VerticalHelpFilePath");
				this.OnChange();
			}
		}

		#endregion Fin position de filigrane scalé

		#region Calcul de marges

		#region Accesseurs utilitaires

		public bool IsTiledPattern
		{
			get
			{
				return this.SelectedPattern == WatermarkOperationInfo.WatermarkPositions.Tiled;
			}
		}

		public bool IsTileAlignmentEnabled
		{
			get
			{
				// This calls the TileModeAlignments getter, with the same alignment reset as
				// reading that list directly.
				return this.TileModeAlignments != null;
			}
		}

		public bool IsTileAlignmentOptionVisible
		{
			get
			{
				// The alignment choice shows only for tiled layouts that repeat along one axis.
				return this.IsTiledPattern && this.SelectedTileMode != WatermarkOperationInfo.WatermarkTileModes.Tile;
			}
		}

		public bool IsLocationLabelVisible
		{
			get
			{
				// The location label shows for docked layouts and for one-axis repeats. It is
				// hidden only for full Tile.
				return this.IsTileAlignmentOptionVisible || !this.IsTiledPattern;
			}
		}

		#endregion

		#endregion

		/// <summary>
		/// Unités de mesures utilisées pour les marges (0-100%|0-Xpx)
		/// </summary>
		public ObservableCollection<SizeUnits> Units
		{
			get
			{
				return this.units;
			}
		}

		#region Marge horizontale

		/// <summary>
		/// Unité, pour laquelle la valeur de la marge a une signification (pour calcul automatique)
		/// </summary>
		public SizeUnits SelectedUnitX
		{
			get { return selectedUnitX; }
			set
			{
				// Définition de l'unité
				selectedUnitX = value;
				OnPropertyChanged("SelectedUnitX");
				OnPropertyChanged("IsMarginXDecimal");
				OnPropertyChanged("MinMarginX");
				OnPropertyChanged("MaxMarginX");
				this.OnChange();

				// Mise à jour immédiate des valeurs affichées si besoin, en relançant le changement des valeurs
				this.MarginX = this.MarginX;
				this.MarginY = this.MarginY;
			}
		}

		/// <summary>
		/// Unité, pour laquelle la valeur de la marge a une signification (pour calcul automatique)
		/// </summary>
		public SizeUnits SelectedUnitY
		{
			get { return selectedUnitY; }
			set
			{
				// Définition de l'unité
				selectedUnitY = value;
				OnPropertyChanged("SelectedUnitY"); OnPropertyChanged("IsMarginYDecimal");
				OnPropertyChanged("MinMarginY");
				OnPropertyChanged("MaxMarginY");
				this.OnChange();

				// Mise à jour immédiate des valeurs affichées si besoin, en relançant le changement des valeurs
				this.MarginX = this.MarginX;
				this.MarginY = this.MarginY;
			}
		}

		/// <summary>
		/// Marge horizontale.
		/// </summary>
		public double MarginX
		{
			get { return marginX; }
			set
			{
				// Définition de la marge
				marginX = value;
				OnPropertyChanged("MarginX");
				this.OnChange();
			}
		}

		public double MinMarginX
		{
			get
			{
				// Every pattern other than Docked uses the tile overload, which depends on tile
				// mode and alignment. Docked limits depend only on the dock location. The first
				// argument selects the X axis.
				if (SelectedPattern != WatermarkOperationInfo.WatermarkPositions.Docked)
				{
					return WatermarkOperationInfo.GetUnitMinMarginValue(true, this.SelectedUnitX, this.SelectedTileMode, this.SelectedTileModeAlignment);
				}
				return WatermarkOperationInfo.GetUnitMinMarginValue(true, this.SelectedUnitX, this.SelectedDockLocation);
			}
			set
			{
			}
		}

		public double MaxMarginX
		{
			get
			{
				if (SelectedPattern != WatermarkOperationInfo.WatermarkPositions.Docked)
				{
					return WatermarkOperationInfo.GetUnitMaxMarginValue(true, this.SelectedUnitX, this.SelectedTileMode, this.SelectedTileModeAlignment);
				}
				return WatermarkOperationInfo.GetUnitMaxMarginValue(true, this.SelectedUnitX, this.SelectedDockLocation);
			}
			set
			{
			}
		}

		/// <summary>
		/// Indique que la valeur pour l'axe X est une valeur à virgule flotante.
		/// </summary>
		public bool IsMarginXDecimal
		{
			// The decimal flag depends only on the unit, so the unit setter raises it.
			get { return Ixviro.Cooltweak.Configuration.SizeUnitManager.IsDecimal(SelectedUnitX); }
		}

		[LocalizableProperty]
		public string MarginXLabel
		{
			get
			{
				string xtranslationKey = null;
				// Docked with Custom edits a coordinate, and the other dock positions edit a
				// margin. When tiled, X is a spacing for RepeatH and Tile and a margin for
				// RepeatV. Any other mode returns null.
				if (this.SelectedPattern == WatermarkOperationInfo.WatermarkPositions.Docked)
				{
					xtranslationKey = this.SelectedDockLocation == WatermarkOperationInfo.DockLocations.Custom ? "OperationWatermark_CoordinateX" : "OperationWatermark_MarginX";
				}
				else if (this.SelectedTileMode == WatermarkOperationInfo.WatermarkTileModes.RepeatH || this.SelectedTileMode == WatermarkOperationInfo.WatermarkTileModes.Tile)
				{
					xtranslationKey = "OperationWatermark_SpacingX";
				}
				else if (this.SelectedTileMode == WatermarkOperationInfo.WatermarkTileModes.RepeatV)
				{
					xtranslationKey = "OperationWatermark_MarginX";
				}
				if (string.IsNullOrEmpty(xtranslationKey))
				{
					return null;
				}
				return Translator.GetString(xtranslationKey);
			}
		}

		public string HorizontalHelpFilePath
		{
			get
			{
				// The help name follows the same rule as MarginXLabel. For example, docked Custom
				// gives "Operator.Watermark.Horizontal.Coordinate".
				string xhelpname = "Operator.Watermark.Horizontal.{0}";
				if (this.SelectedPattern == WatermarkOperationInfo.WatermarkPositions.Docked)
				{
					xhelpname = string.Format(xhelpname, this.SelectedDockLocation == WatermarkOperationInfo.DockLocations.Custom ? "Coordinate" : "Margin");
				}
				else if (this.SelectedTileMode == WatermarkOperationInfo.WatermarkTileModes.RepeatH || this.SelectedTileMode == WatermarkOperationInfo.WatermarkTileModes.Tile)
				{
					xhelpname = string.Format(xhelpname, "Spacing");
				}
				else if (this.SelectedTileMode == WatermarkOperationInfo.WatermarkTileModes.RepeatV)
				{
					xhelpname = string.Format(xhelpname, "Margin");
				}
				return xhelpname;
			}
		}

		#endregion Fin marge horizontale

		#region Margevertiacle

		/// <summary>
		/// Marge verticale.
		/// </summary>
		public double MarginY
		{
			get { return marginY; }
			set
			{
				// Définition de la marge
				marginY = value;
				OnPropertyChanged("MarginY");
				this.OnChange();
			}
		}

		public double MinMarginY
		{
			get
			{
				// Same split as MinMarginX, with false selecting the Y axis.
				if (SelectedPattern != WatermarkOperationInfo.WatermarkPositions.Docked)
				{
					return WatermarkOperationInfo.GetUnitMinMarginValue(false, this.SelectedUnitY, this.SelectedTileMode, this.SelectedTileModeAlignment);
				}
				return WatermarkOperationInfo.GetUnitMinMarginValue(false, this.SelectedUnitY, this.SelectedDockLocation);
			}
			set
			{
			}
		}

		public double MaxMarginY
		{
			get
			{
				if (SelectedPattern != WatermarkOperationInfo.WatermarkPositions.Docked)
				{
					return WatermarkOperationInfo.GetUnitMaxMarginValue(false, this.SelectedUnitY, this.SelectedTileMode, this.SelectedTileModeAlignment);
				}
				return WatermarkOperationInfo.GetUnitMaxMarginValue(false, this.SelectedUnitY, this.SelectedDockLocation);
			}
			set
			{
			}
		}

		/// <summary>
		/// Indique que la valeur pour l'axe Y est une valeur à virgule flotante.
		/// </summary>
		public bool IsMarginYDecimal
		{
			get { return Ixviro.Cooltweak.Configuration.SizeUnitManager.IsDecimal(SelectedUnitY); }
		}

		[LocalizableProperty]
		public string MarginYLabel
		{
			get
			{
				string ytranslationKey = null;
				// This mirrors MarginXLabel. Y is a spacing for RepeatV and Tile and a margin for
				// RepeatH.
				if (this.SelectedPattern == WatermarkOperationInfo.WatermarkPositions.Docked)
				{
					ytranslationKey = this.SelectedDockLocation == WatermarkOperationInfo.DockLocations.Custom ? "OperationWatermark_CoordinateY" : "OperationWatermark_MarginY";
				}
				else if (this.SelectedTileMode == WatermarkOperationInfo.WatermarkTileModes.RepeatV || this.SelectedTileMode == WatermarkOperationInfo.WatermarkTileModes.Tile)
				{
					ytranslationKey = "OperationWatermark_SpacingY";
				}
				else if (this.SelectedTileMode == WatermarkOperationInfo.WatermarkTileModes.RepeatH)
				{
					ytranslationKey = "OperationWatermark_MarginY";
				}
				if (string.IsNullOrEmpty(ytranslationKey))
				{
					return null;
				}
				return Translator.GetString(ytranslationKey);
			}
		}

		public string VerticalHelpFilePath
		{
			get
			{
				// This mirrors HorizontalHelpFilePath for the Y axis. For example, Tile gives
				// "Operator.Watermark.Vertical.Spacing".
				string yhelpname = "Operator.Watermark.Vertical.{0}";
				if (this.SelectedPattern == WatermarkOperationInfo.WatermarkPositions.Docked)
				{
					yhelpname = string.Format(yhelpname, this.SelectedDockLocation == WatermarkOperationInfo.DockLocations.Custom ? "Coordinate" : "Margin");
				}
				else if (this.SelectedTileMode == WatermarkOperationInfo.WatermarkTileModes.RepeatV || this.SelectedTileMode == WatermarkOperationInfo.WatermarkTileModes.Tile)
				{
					yhelpname = string.Format(yhelpname, "Spacing");
				}
				else if (this.SelectedTileMode == WatermarkOperationInfo.WatermarkTileModes.RepeatH)
				{
					yhelpname = string.Format(yhelpname, "Margin");
				}
				return yhelpname;
			}
		}

		#endregion Fin marge verticale

		#region Opacité et rotation

		/// <summary>
		/// Opacité du filigrane.
		/// </summary>
		public int Opacity
		{
			get { return opacity; }
			set
			{
				// Opacity is clamped to 1..100. For example, 0 or -5 becomes 1, 150 becomes 100,
				// and 40 stays 40. Zero is never stored.
				opacity = value > 0 ? value < 100 ? value : 100 : 1;
				OnPropertyChanged("Opacity");
				this.OnChange();
			}
		}

		/// <summary>
		/// Angle de rotation en degrés appliqué au filigrane.
		/// </summary>
		public int RotationAngle
		{
			get { return rotationAngle; }
			set
			{
				// The C# remainder keeps the sign. 370 becomes 10, -30 stays -30, and -400 becomes
				// -40, so the angle lies in -359..359.
				rotationAngle = value % 360;
				OnPropertyChanged("RotationAngle");
				this.OnChange();
			}
		}

		#endregion Fin opacité

		#endregion Fin propriétés

		#region Méthodes

		/// <summary>
		/// Renvoit un modèle de vue contenant les données de filigrane textuel utiles à l'affichage du forma de police de caractères.
		/// </summary>
		/// <returns>Le modèle de vue du forma de police de caractères.</returns>
		public FontPickerBoxVM GetFontProperties()
		{
			// The colour, border and background are not passed to the picker. It only edits the
			// text, decorations, font, size, unit and direction.
			var fvm = new FontPickerBoxVM()
			{
				Text = this.Text,
				IsBaseline = this.IsTextBaselined,
				IsOverline = this.IsTextOverlined,
				IsStrikethrough = this.IsTextStrikedthrough,
				IsUnderline = this.IsTextUnderlined,
				FontSize = this.TextFontSize,
				InitialFontFamily = this.TextFontFamily,
				InitialFontFontFamiliyTypeFace = this.TextTypeface,
				InitialFontSizeUnit = this.TextFontSizeUnit,
				IsRightToLeft = this.IsTextRightToLeft
			};
			return fvm;
		}

		/// <summary>
		/// Définit les propriétés acceptées du filigrane textuel depuis le modèle de vue du forma de police de caractères.
		/// </summary>
		/// <param name="fvm">Le modèle de vue du forma de police de caractères.</param>
		public void SetFontProperties(FontPickerBoxVM fvm)
		{
			// Each value goes through its setter, so every assignment raises its own notifications
			// and change call. A picker with no family or face selected clears that setting.
			this.Text = fvm.Text;
			this.IsTextBaselined = fvm.IsBaseline;
			this.IsTextOverlined = fvm.IsOverline;
			this.IsTextStrikedthrough = fvm.IsStrikethrough;
			this.IsTextUnderlined = fvm.IsUnderline;
			this.TextFontFamily = fvm.SelectedFontFamily == null ? null : fvm.SelectedFontFamily.Family;
			this.TextFontSize = fvm.FontSize;
			this.TextFontSizeUnit = fvm.SelectedTextUnit;
			this.TextTypeface = fvm.SelectedFontFamiliyTypeFace == null ? null : fvm.SelectedFontFamiliyTypeFace.Face;
			this.IsTextRightToLeft = fvm.IsRightToLeft;
		}

		/// <summary>
		/// Effectue les opérations d'initialisation de l'opérateur de filigrane.
		/// </summary>
		private void Initialize()
		{
			// Chargement des sources
			this.Sources.Clear();
			// Every enum value is listed, in declaration order. The lists are cleared first
			// because this method runs again on every culture update.
			foreach (WatermarkOperationInfo.WatermarkSources wsource in Enum.GetValues(typeof(WatermarkOperationInfo.WatermarkSources)))
			{
				this.Sources.Add(wsource);
			}

			// Chargement des motifs
			this.Patterns.Clear();
			foreach (WatermarkOperationInfo.WatermarkPositions wpattern in Enum.GetValues(typeof(WatermarkOperationInfo.WatermarkPositions)))
			{
				this.Patterns.Add(wpattern);
			}

			// Dispositions
			this.TileModes.Clear();
			foreach (WatermarkOperationInfo.WatermarkTileModes wtm in Enum.GetValues(typeof(WatermarkOperationInfo.WatermarkTileModes)))
			{
				// None is left out so the user cannot pick "no tile mode".
				if (wtm != WatermarkOperationInfo.WatermarkTileModes.None)
				{
					this.TileModes.Add(wtm);
				}
			}

			// Positions
			this.DockLocations.Clear();
			foreach (WatermarkOperationInfo.DockLocations wdl in Enum.GetValues(typeof(WatermarkOperationInfo.DockLocations)))
			{
				// None is left out of the dock choices for the same reason.
				if (wdl != WatermarkOperationInfo.DockLocations.None)
				{
					this.DockLocations.Add(wdl);
				}
			}

			// Unités de position
			this.Units.Clear();
			foreach (SizeUnits unit in Enum.GetValues(typeof(SizeUnits)))
			{
				this.Units.Add(unit);
			}

			// Initialisation des mots-clés simples
			this.textKeywords.Clear();
			foreach (var keyValuePair in RenameOutputRule.RenammingPatterns)
			{
				// Each renaming keyword is offered as highlighted markup in the text box.
				// FindResource throws if "VioletTextBrush" is not in the application resources.
				foreach (var keyword in keyValuePair.Value.Select(k => RenameOutputRule.GetKeywordMarkup(k)).ToList() ?? new List<string>())
				{
					this.textKeywords.Add(new KeywordStyleInfo()
					{
						FontWeight = System.Windows.FontWeights.Bold,
						Foreground = (SolidColorBrush)Application.Current.FindResource("VioletTextBrush"),
						Text = keyword
					});
				}
			}
			// The keyword list keeps the same instance, so the view is told to re-read its
			// contents after the rebuild.
			this.OnPropertyChanged("TextKeywords");
		}

		/// <summary>
		/// Effectue les mise à jours résultante du changement de la police de caractères.
		/// </summary>
		private void OnTextPropertiesChange()
		{
			// Every text-property setter calls this so the one-line font summary stays in step
			// with the separate fields.
			OnPropertyChanged("TextFontSummary");
		}

		#region Implémentation de OperatorBaseVM.LoadInternal
		/// <summary>
		/// Procède au chargement de la vue en fonction de l'opération.
		/// </summary>
		protected override void LoadInternal()
		{
			// 1) La source du filigrane
			this.SelectedSource = Operation.WatermarkSource;

			// 2) Propriétés textuelles
			this.Text = Operation.Text;
			// Any direction other than RightToLeft loads as left-to-right.
			this.IsTextRightToLeft = Operation.TextDirection == WatermarkOperationInfo.TextDirections.RightToLeft;
			// The single stored auto-size flag is loaded into both the text and bitmap settings.
			this.IsTextAutoScaled = Operation.IsPatternAutoSized;
			this.IsBitmapAutoScaled = Operation.IsPatternAutoSized;
			if (Operation.TextFont != null)
			{
				this.TextColor = Operation.TextFont.FontColor;
				// The stored size is narrowed to float for the picker and the summary.
				this.TextFontSize = (float)Operation.TextFont.FontSize.Value.Value;
				this.TextFontSizeUnit = Operation.TextFont.FontSize.Unit;
				this.TextFontFamily = new FontFamily(Operation.TextFont.FamilyName);
				// Typeface lookup happens only when the family exposes at least one typeface, so
				// First/FirstOrDefault are not run on an empty set.
				if (this.TextFontFamily.GetTypefaces().Count() != 0)
				{
					if (!string.IsNullOrEmpty(Operation.TextFont.TypeFaceName))
					{
						// The stored face name is compared by reference display name, the same
						// name UpdateOperationTextProperties writes. The display summary uses the
						// localized name instead. If nothing matches, the result is null and the
						// first typeface is used below.
						this.TextTypeface = this.TextFontFamily.GetTypefaces().Where(t => t.FaceNames.GetReferenceDisplayName() == Operation.TextFont.TypeFaceName).FirstOrDefault();
					}
					if (this.TextTypeface == null)
					{
						this.TextTypeface = this.TextFontFamily.GetTypefaces().FirstOrDefault();
					}
				}
				// The decoration flags are read only when the stored operation has a font. Without
				// one, the current values are kept.
				this.IsTextBaselined = Operation.TextFont.IsBaselined;
				this.IsTextOverlined = Operation.TextFont.IsOverlined;
				this.IsTextStrikedthrough = Operation.TextFont.IsStrikedThrough;
				this.IsTextUnderlined = Operation.TextFont.IsUnderlined;
			}
			// These setters store the colour and thickness whatever the check state. The order of
			// these lines therefore does not affect what is kept.
			this.IsTextBorderChecked = Operation.IsBorderEnabled;
			this.TextBorderColor = Operation.BorderColor;
			this.TextBorderThickness = Operation.BorderSize;
			this.IsTextBackgroundChecked = Operation.IsBackgroundEnabled;
			this.TextBackgroundColor = Operation.BackgroundColor;

			// 3) Propirétés bitmap
			this.BitmapFilePath = Operation.BitmapPath;

			// 4) Propriétés globales
			this.SelectedPattern = Operation.WatermarkPosition;
			this.SelectedDockLocation = Operation.DockLocation;
			this.SelectedTileMode = Operation.TileMode;
			if (this.SelectedPattern != WatermarkOperationInfo.WatermarkPositions.Docked)
			{
				this.SelectedTileModeAlignment = Operation.DockLocation;
			}
			// A stored margin with no value loads as 0. It is set before its unit, and the unit
			// setter then re-assigns both margins, so their notifications fire again.
			this.MarginX = Operation.MarginX.Value.HasValue ? Operation.MarginX.Value.Value : 0;
			this.SelectedUnitX = Operation.MarginX.Unit;
			this.MarginY = Operation.MarginY.Value.HasValue ? Operation.MarginY.Value.Value : 0;
			this.SelectedUnitY = Operation.MarginY.Unit;
			// This goes through the clamping setter, so a stored 0 loads as 1.
			this.Opacity = Operation.Opacity;
			// This goes through the setter, so an angle of 360 or more is reduced modulo 360.
			this.RotationAngle = (int)Operation.Angle;
		}
		#endregion Fin implémentation de OperatorBaseVM.LoadInternal

		#region Implémentation de OperatorBaseVM.PreparePreset
		/// <summary>
		/// Prépare la sauvegarde en un modèle.
		/// </summary>
		/// <param name="preset">modèle dans lequel effectuer la sauvegarde</param>
		/// <returns>Le modèle correctement rempli</returns>
		protected override OperationInfo PreparePreset(OperationInfo preset)
		{
			var wpreset = preset as WatermarkOperationInfo;
			if (wpreset == null)
			{
				// A preset of another type is returned as received, with nothing written.
				return preset;
			}

			// Mise à jour des propriétés textuelles
			wpreset = this.UpdateOperationTextProperties(wpreset);

			// Mise à jour des propriétés bitmap
			wpreset = this.UpdateOperationBitmapProperties(wpreset);

			return wpreset;
		}
		#endregion Fin implémentation de OperatorBaseVM.PreparePreset

		#region Implémentation de OperatorBaseVM.OnValidationDone

		protected override void OnValidationDone(OperatorValidationStatus status)
		{
			// On réinitialise les champs en erreur
			this.IsImageFieldValid = true;
			this.IsTextFieldValid = true;
			this.IsTextColorFieldValid = true;
			this.IsTextFontFieldValid = true;
			this.IsTextBorderColorFieldValid = true;
			this.IsTextBackgroundColorFieldValid = true;

			// On vérifie si certaines validations ont échoué
			if (!status.IsValid)
			{
				foreach (var errorCode in status.ErrorCodes)
				{
					// Error codes are cast to the watermark error enum. Codes not listed in the
					// switch change no flag.
					WatermarkOperationInfo.ErrorCodes errcode = (WatermarkOperationInfo.ErrorCodes)errorCode;
					switch (errcode)
					{
						case WatermarkOperationInfo.ErrorCodes.Text:
							this.IsTextFieldValid = false;
							break;
						// Font path, name and size errors all mark the single font field, since
						// the view has one font picker.
						case WatermarkOperationInfo.ErrorCodes.FontFilePath:
						case WatermarkOperationInfo.ErrorCodes.FontName:
						case WatermarkOperationInfo.ErrorCodes.FontSize:
							this.IsTextFontFieldValid = false;
							break;
						case WatermarkOperationInfo.ErrorCodes.ImageFilePath:
							this.IsImageFieldValid = false;
							break;
						case WatermarkOperationInfo.ErrorCodes.TextColor:
							this.IsTextColorFieldValid = false;
							break;
						case WatermarkOperationInfo.ErrorCodes.BackgroundColor:
							this.IsTextBackgroundColorFieldValid = false;
							break;
						case WatermarkOperationInfo.ErrorCodes.BorderColor:
							this.IsTextBorderColorFieldValid = false;
							break;
					}
				}
			}
		}

		#endregion

		#region Accesseurs utilitaires

		public Style IllustrationImageStyle
		{
			get
			{
				string keyName = null;
				// Combinations with no entry give a null style. A key missing from the resources
				// makes FindResource throw, and a resource that is not a Style also gives null.
				switch (this.SelectedPattern)
				{
					case WatermarkOperationInfo.WatermarkPositions.Docked:
						{
							switch (this.SelectedDockLocation)
							{
								case WatermarkOperationInfo.DockLocations.Custom:
									{
										keyName = "OperatorWatermarkCutsomIllustrationImage";
										break;
									}

								case WatermarkOperationInfo.DockLocations.BottomCenter:
									{
										keyName = "OperatorWatermarkBottomCenterIllustrationImage";
										break;
									}

								case WatermarkOperationInfo.DockLocations.BottomLeft:
									{
										keyName = "OperatorWatermarkBottomLeftIllustrationImage";
										break;
									}

								case WatermarkOperationInfo.DockLocations.BottomRight:
									{
										keyName = "OperatorWatermarkBottomRightIllustrationImage";
										break;
									}

								case WatermarkOperationInfo.DockLocations.Center:
									{
										keyName = "OperatorWatermarkCenterCenterIllustrationImage";
										break;
									}

								case WatermarkOperationInfo.DockLocations.CenterLeft:
									{
										keyName = "OperatorWatermarkCenterLeftIllustrationImage";
										break;
									}

								case WatermarkOperationInfo.DockLocations.CenterRight:
									{
										keyName = "OperatorWatermarkCenterRightIllustrationImage";
										break;
									}

								case WatermarkOperationInfo.DockLocations.TopCenter:
									{
										keyName = "OperatorWatermarkTopCenterIllustrationImage";
										break;
									}

								case WatermarkOperationInfo.DockLocations.TopLeft:
									{
										keyName = "OperatorWatermarkTopLeftIllustrationImage";
										break;
									}

								case WatermarkOperationInfo.DockLocations.TopRight:
									{
										keyName = "OperatorWatermarkTopRightIllustrationImage";
										break;
									}

							}
							break;
						}

					case WatermarkOperationInfo.WatermarkPositions.Tiled:
						{
							switch (this.SelectedTileMode)
							{
								case WatermarkOperationInfo.WatermarkTileModes.RepeatH:
									{
										switch (this.SelectedTileModeAlignment)
										{
											case WatermarkOperationInfo.DockLocations.TopCenter:
												{
													keyName = "OperatorWatermarkRepeatHTopIllustrationImage";
													break;
												}

											case WatermarkOperationInfo.DockLocations.Center:
												{
													keyName = "OperatorWatermarkRepeatHCenterIllustrationImage";
													break;
												}

											case WatermarkOperationInfo.DockLocations.BottomCenter:
												{
													keyName = "OperatorWatermarkRepeatHBottomIllustrationImage";
													break;
												}

											default:
												{
													break;
												}
										}
										break;
									}

								case WatermarkOperationInfo.WatermarkTileModes.RepeatV:
									{
										switch (this.SelectedTileModeAlignment)
										{
											case WatermarkOperationInfo.DockLocations.CenterLeft:
												{
													keyName = "OperatorWatermarkRepeatVLeftIllustrationImage";
													break;
												}

											case WatermarkOperationInfo.DockLocations.Center:
												{
													keyName = "OperatorWatermarkRepeatVCenterIllustrationImage";
													break;
												}

											case WatermarkOperationInfo.DockLocations.CenterRight:
												{
													keyName = "OperatorWatermarkRepeatVRightIllustrationImage";
													break;
												}
											default:
												{
													break;
												}
										}
										break;
									}

								case WatermarkOperationInfo.WatermarkTileModes.Tile:
									{
										keyName = "OperatorWatermarkRepeatHVIllustrationImage";
										break;
									}
							}
							break;
						}
				}
				if (!string.IsNullOrEmpty(keyName))
				{
					return Application.Current.FindResource(keyName) as Style;
				}
				return null;
			}
		}

		[LocalizableProperty]
		public string PositionDetails
		{
			get
			{
				string xdetailsKey = null;
				// This follows the same pattern and alignment cases as IllustrationImageStyle.
				// Unmatched combinations return null rather than a translated text.
				switch (this.SelectedPattern)
				{
					case WatermarkOperationInfo.WatermarkPositions.Docked:
						{
							switch (this.SelectedDockLocation)
							{
								case WatermarkOperationInfo.DockLocations.Custom:
									{
										xdetailsKey = "OperationWatermark_DockCustom";
										break;
									}

								case WatermarkOperationInfo.DockLocations.BottomCenter:
									{
										xdetailsKey = "OperationWatermark_DockBottomCenter";
										break;
									}

								case WatermarkOperationInfo.DockLocations.BottomLeft:
									{
										xdetailsKey = "OperationWatermark_DockBottomLeft";
										break;
									}

								case WatermarkOperationInfo.DockLocations.BottomRight:
									{
										xdetailsKey = "OperationWatermark_DockBottomRight";
										break;
									}

								case WatermarkOperationInfo.DockLocations.Center:
									{
										xdetailsKey = "OperationWatermark_DockCenter";
										break;
									}

								case WatermarkOperationInfo.DockLocations.CenterLeft:
									{
										xdetailsKey = "OperationWatermark_DockCenterLeft";
										break;
									}

								case WatermarkOperationInfo.DockLocations.CenterRight:
									{
										xdetailsKey = "OperationWatermark_DockCenterRight";
										break;
									}

								case WatermarkOperationInfo.DockLocations.TopCenter:
									{
										xdetailsKey = "OperationWatermark_DockTopCenter";
										break;
									}

								case WatermarkOperationInfo.DockLocations.TopLeft:
									{
										xdetailsKey = "OperationWatermark_DockTopLeft";
										break;
									}

								case WatermarkOperationInfo.DockLocations.TopRight:
									{
										xdetailsKey = "OperationWatermark_DockTopRight";
										break;
									}

							}
							break;
						}

					case WatermarkOperationInfo.WatermarkPositions.Tiled:
						{
							switch (this.SelectedTileMode)
							{
								case WatermarkOperationInfo.WatermarkTileModes.RepeatH:
									{
										switch (this.SelectedTileModeAlignment)
										{
											case WatermarkOperationInfo.DockLocations.TopCenter:
												{
													xdetailsKey = "OperationWatermark_RepeatHTop";
													break;
												}

											case WatermarkOperationInfo.DockLocations.Center:
												{
													xdetailsKey = "OperationWatermark_RepeatHCenter";
													break;
												}

											case WatermarkOperationInfo.DockLocations.BottomCenter:
												{
													xdetailsKey = "OperationWatermark_RepeatHBottom";
													break;
												}

											default:
												{
													break;
												}
										}
										break;
									}

								case WatermarkOperationInfo.WatermarkTileModes.RepeatV:
									{
										switch (this.SelectedTileModeAlignment)
										{
											case WatermarkOperationInfo.DockLocations.CenterLeft:
												{
													xdetailsKey = "OperationWatermark_RepeatVLeft";
													break;
												}

											case WatermarkOperationInfo.DockLocations.Center:
												{
													xdetailsKey = "OperationWatermark_RepeatVCenter";
													break;
												}

											case WatermarkOperationInfo.DockLocations.CenterRight:
												{
													xdetailsKey = "OperationWatermark_RepeatVRight";
													break;
												}
											default:
												{
													break;
												}
										}
										break;
									}

								case WatermarkOperationInfo.WatermarkTileModes.Tile:
									{
										xdetailsKey = "OperationWatermark_Repeat";
										break;
									}
							}
							break;
						}
				}
				if (!string.IsNullOrEmpty(xdetailsKey))
				{
					return Translator.GetString(xdetailsKey);
				}
				return null;
			}
		}

		#endregion

		/// <summary>
		/// Implémente GetOperation(OperationInfo);
		/// </summary>
		/// <param name="operation">L'opération qui doit être renvoyée</param>
		/// <returns>L'opération qui doit être renvoyée</returns>
		protected override OperationInfo GetOperationInternal(OperationInfo operation)
		{
			// Vérification de l'opération : si elle est de type incorrect ou null, on lève une exception
			WatermarkOperationInfo watermarkOperation = operation as WatermarkOperationInfo;
			if (watermarkOperation == null)
			{
				// Saving into a non-watermark or null operation is refused with its own error
				// code, so it can be told apart from the constructor's check.
				throw new InvalidArgumentException("OperatorWatermarkVM_00002", string.Format("L'opération transmise est null ou de type invalide ({0})", operation == null ? "null" : operation.OperationType.ToString()));
			}

			// Source de filigrane
			watermarkOperation.WatermarkSource = this.SelectedSource;
			// The auto-size flag follows the selected source. For bitmap sources it takes
			// IsBitmapAutoScaled, for text sources IsTextAutoScaled, and any other source leaves
			// the stored flag unchanged.
			switch (SelectedSource)
			{
				case WatermarkOperationInfo.WatermarkSources.Bitmap:
					{
						watermarkOperation.IsPatternAutoSized = IsBitmapAutoScaled;
						break;
					}
				case WatermarkOperationInfo.WatermarkSources.Text:
					{
						watermarkOperation.IsPatternAutoSized = IsTextAutoScaled;
						break;
					}
			}

			// Mise à jour des propriétés textuelles
			watermarkOperation = this.UpdateOperationTextProperties(watermarkOperation);

			// Mise à jour des propriétés bitmap
			watermarkOperation = this.UpdateOperationBitmapProperties(watermarkOperation);

			// Les propriétés globales du filigrane
			watermarkOperation.DockLocation = this.SelectedPattern == WatermarkOperationInfo.WatermarkPositions.Docked ? this.SelectedDockLocation : this.SelectedTileModeAlignment;
			watermarkOperation.TileMode = this.SelectedTileMode;
			watermarkOperation.WatermarkPosition = this.SelectedPattern;
			watermarkOperation.Angle = this.RotationAngle;
			watermarkOperation.MarginX.Unit = this.SelectedUnitX;
			// Margins are always saved with their current unit. A margin loaded as 0 from an empty
			// value is saved back as 0.
			watermarkOperation.MarginX.Value = this.MarginX;
			watermarkOperation.MarginY.Unit = this.SelectedUnitY;
			watermarkOperation.MarginY.Value = this.MarginY;
			watermarkOperation.Opacity = this.Opacity;

			return watermarkOperation;
		}

		protected override void UpdateInternal(CultureInfo culture)
		{
			// Lists and keywords are rebuilt before the base update, so the enum entries and
			// keyword list are reloaded first.
			this.Initialize();
			base.UpdateInternal(culture);
		}

		/// <summary>
		/// Met à jour l'opération en fonction des options textuelles en cours.
		/// </summary>
		/// <param name="watermarkOperation">l'opération de filigrane :</param>
		/// <returns>Un opération régénérée</returns>
		private WatermarkOperationInfo UpdateOperationTextProperties(WatermarkOperationInfo watermarkOperation)
		{
			watermarkOperation.Text = this.Text;
			watermarkOperation.TextDirection = this.IsTextRightToLeft ? WatermarkOperationInfo.TextDirections.RightToLeft : WatermarkOperationInfo.TextDirections.LeftToRight;
			// TextFont and its FontSize are dereferenced directly, so the operation must already
			// carry them. A null family or typeface is saved as a null name.
			watermarkOperation.TextFont.FamilyName = this.TextFontFamily == null ? null : this.TextFontFamily.FamilyNames.GetReferenceDisplayName();
			watermarkOperation.TextFont.TypeFaceName = this.TextTypeface == null ? null : this.TextTypeface.FaceNames.GetReferenceDisplayName();
			watermarkOperation.TextFont.FontColor = this.TextColor;
			// Only the family and face names are saved. Any font file path already on the
			// operation is cleared.
			watermarkOperation.TextFont.FontFilePath = null;
			watermarkOperation.TextFont.FontSize.Value = this.TextFontSize;
			watermarkOperation.TextFont.FontSize.Unit = this.TextFontSizeUnit;
			watermarkOperation.TextFont.IsBaselined = this.IsTextBaselined;
			watermarkOperation.TextFont.IsOverlined = this.IsTextOverlined;
			watermarkOperation.TextFont.IsStrikedThrough = this.IsTextStrikedthrough;
			watermarkOperation.TextFont.IsUnderlined = this.IsTextUnderlined;
			watermarkOperation.IsBorderEnabled = this.IsTextBorderChecked;
			// These three values are read through the getters, so with the border unchecked the
			// operation gets Transparent and a thickness of 1, not the hidden colour and thickness
			// kept in the fields.
			watermarkOperation.BorderColor = this.TextBorderColor;
			watermarkOperation.BorderSize = this.TextBorderThickness;
			watermarkOperation.IsBackgroundEnabled = this.IsTextBackgroundChecked;
			// With the background unchecked this saves Transparent rather than the colour the user
			// picked.
			watermarkOperation.BackgroundColor = this.TextBackgroundColor;
			return watermarkOperation;
		}

		/// <summary>
		/// Met à jour l'opération en fonction des options bitmap en cours.
		/// </summary>
		/// <param name="watermarkOperation">L'opération de filigrane :</param>
		/// <returns>Un opération régénérée</returns>
		private WatermarkOperationInfo UpdateOperationBitmapProperties(WatermarkOperationInfo watermarkOperation)
		{
			// Chemin du filigrane bitmap
			watermarkOperation.BitmapPath = this.BitmapFilePath;

			return watermarkOperation;
		}
		#endregion Fin méthodes
	}
}
