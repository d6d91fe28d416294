/*
 * Adapts a resize operation's settings into bindable state for a WPF editor and writes edited
 * values back into an operation object. Each selection setter stores its value, raises change
 * notifications for itself and for computed properties that read it, then calls OnChange. Option
 * lists are rebuilt from the enum types by Initialize after construction, after Load and on
 * culture updates. Frame sizes are floored and clamped against ranges from the selected unit, and
 * changing a unit re-runs that clamp on the stored size. LoadInternal copies an operation into the
 * view model; GetOperationInternal copies the view model back out.
 */
using Ixviro.Core.Exceptions;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Wpf.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;

namespace Ixviro.Cooltweak.UI.Controls.Operators
{
    public class OperatorResizeVM : OperatorBaseVM
    {
        /// <summary>
        /// Backing fields start at each type's default; frameWidth and frameHeight stay at 0
        /// without any clamp until a setter or LoadInternal assigns them.
        /// </summary>
        protected ResizeOperationInfo.ResizingModes selectedResizingMode = default(ResizeOperationInfo.ResizingModes);
        protected SizeUnits selectedWidthUnit = default(SizeUnits);
        protected SizeUnits selectedHeightUnit = default(SizeUnits);
        protected ResizeOperationInfo.CropLocations selectedCropLocation = default(ResizeOperationInfo.CropLocations);
        protected double frameWidth = default(double);
        protected double frameHeight = default(double);
        protected ResizeOperationInfo.ScalingOptions selectedScalingOption = default(ResizeOperationInfo.ScalingOptions);
        protected ResizeOperationInfo.InterpolationModes selectedInterpolationOption = default(ResizeOperationInfo.InterpolationModes);

        /// <summary>
        /// Returns null when the base operation is missing or is not a ResizeOperationInfo, which
        /// the constructor and Load check for.
        /// </summary>
        protected ResizeOperationInfo Operation { get { return base.Operation as ResizeOperationInfo; } }

        public override bool IsParametersModeVisible { get { return true; } }

        /// <summary>
        /// Each option list is filled by Initialize and exposed read-only, so bindings keep the
        /// same collection instance while its items are replaced.
        /// </summary>
        protected readonly ObservableCollection<ResizeOperationInfo.ResizingModes> resizingModes = new ObservableCollection<ResizeOperationInfo.ResizingModes>();
        public ObservableCollection<ResizeOperationInfo.ResizingModes> ResizingModes { get { return resizingModes; } }

        protected readonly ObservableCollection<SizeUnits> units = new ObservableCollection<SizeUnits>();
        public ObservableCollection<SizeUnits> Units { get { return units; } }

        protected readonly ObservableCollection<ResizeOperationInfo.CropLocations> cropLocations = new ObservableCollection<ResizeOperationInfo.CropLocations>();
        public ObservableCollection<ResizeOperationInfo.CropLocations> CropLocations { get { return cropLocations; } }

        protected readonly ObservableCollection<ResizeOperationInfo.ScalingOptions> scalingOptions = new ObservableCollection<ResizeOperationInfo.ScalingOptions>();
        public ObservableCollection<ResizeOperationInfo.ScalingOptions> ScalingOptions { get { return scalingOptions; } }

        protected readonly ObservableCollection<ResizeOperationInfo.InterpolationModes> interpolationOptions = new ObservableCollection<ResizeOperationInfo.InterpolationModes>();
        public ObservableCollection<ResizeOperationInfo.InterpolationModes> InterpolationOptions { get { return interpolationOptions; } }

        public ResizeOperationInfo.ResizingModes SelectedResizingMode
        {
            get { return selectedResizingMode; }

            set
            {
                selectedResizingMode = value;

                // Besides its own name, the mode change notifies the illustration, description and
                // crop-visibility properties, since their getters read the mode.
                this.OnPropertyChanged("SelectedResizingMode");

                this.OnPropertyChanged("IllustrationImageStyle");

                this.OnPropertyChanged("ResizeDescription");

                this.OnPropertyChanged("IsCropLocationVisible");

                OnChange();
            }
        }

        public SizeUnits SelectedWidthUnit
        {
            get { return selectedWidthUnit; }

            set
            {
                selectedWidthUnit = value;

                this.OnPropertyChanged("SelectedWidthUnit");

                // Unit changes alter the decimal flag and the range, so these computed properties
                // are notified before the stored width is re-checked.
                this.OnPropertyChanged("IsFrameWidthDecimal");

                this.OnPropertyChanged("MinFrameWidth");

                this.OnPropertyChanged("MaxFrameWidth");

                // Self-assignment sends the stored width back through the FrameWidth setter, so it
                // is floored and clamped under the new unit; that setter also calls OnChange,
                // which is why this setter does not.
                this.FrameWidth = this.FrameWidth;
            }
        }

        public SizeUnits SelectedHeightUnit
        {
            get { return selectedHeightUnit; }

            set
            {
                selectedHeightUnit = value;

                this.OnPropertyChanged("SelectedHeightUnit");

                this.OnPropertyChanged("IsFrameHeightDecimal");

                this.OnPropertyChanged("MinFrameHeight");

                this.OnPropertyChanged("MaxFrameHeight");

                // Same self-assignment as for width: re-applies flooring and the new unit's range
                // to the stored height and triggers OnChange.
                FrameHeight = FrameHeight;

            }
        }

        public ResizeOperationInfo.CropLocations SelectedCropLocation
        {
            get { return selectedCropLocation; }

            set
            {
                selectedCropLocation = value;

                this.OnPropertyChanged("SelectedCropLocation");

                // The crop location selects among the cropping illustrations and descriptions, so
                // both are notified.
                this.OnPropertyChanged("IllustrationImageStyle");

                this.OnPropertyChanged("ResizeDescription");

                OnChange();
            }
        }

        public double FrameWidth
        {
            get { return frameWidth; }

            set
            {
                //IF THE TYPE IS INTEGER FLOOR THE INTEGER PART
                if (IsFrameWidthDecimal == false)
                    value = (int)Math.Floor(value);

                //CALL THIS FUNCTION TO TAKE VALUES NEARER TO TARGETED
                //Ex :  MinWidth = 8  MaxWidth = 15  CurrenWidth = 6     FrameWidth = 8
                value = Math.Max(MinFrameWidth, Math.Min(MaxFrameWidth, value));

                // The stored value is always inside the current unit's range; for a non-decimal
                // unit with a range of 1 to 15, an input of 20.7 floors to 20 and then clamps to
                // 15.
                frameWidth = value;

                this.OnPropertyChanged("FrameWidth");

                OnChange();
            }
        }

        /// <summary>
        /// Computed from the selected width unit on every read; nothing is cached.
        /// </summary>
        public bool IsFrameWidthDecimal
        {
            get { return SizeUnitManager.IsDecimal(SelectedWidthUnit); }
        }

        public double MinFrameWidth
        {
            get { return ResizeOperationInfo.GetUnitMinValue(SelectedWidthUnit); }

            // The setter ignores the value it gets and only raises a notification; the range
            // always comes from the unit.
            set { this.OnPropertyChanged("MinFrameWidth"); }
        }

        public double MaxFrameWidth
        {
            get { return ResizeOperationInfo.GetUnitMaxValue(SelectedWidthUnit); }

            set { this.OnPropertyChanged("MaxFrameWidth"); }
        }

        public double FrameHeight
        {
            get { return frameHeight; }

            set
            {
                //IF THE TYPE IS INTEGER FLOOR THE INTEGER PART
                if (IsFrameHeightDecimal == false)
                    value = (int)Math.Floor(value);

                //CALL THIS FUNCTION TO TAKE VALUES NEARER TO TARGETED
                //Ex :  MinWidth = 8  MaxWidth = 15  CurrenWidth = 6     FrameWidth = 8
                value = Math.Max(MinFrameHeight, Math.Min(MaxFrameHeight, value));

                // Stored height obeys the same rule as width: whole numbers for non-decimal units,
                // inside the unit's minimum and maximum.
                frameHeight = value;

                this.OnPropertyChanged("FrameHeight");

                OnChange();
            }
        }

        public bool IsFrameHeightDecimal
        {
            get { return SizeUnitManager.IsDecimal(SelectedHeightUnit); }
        }

        public double MinFrameHeight
        {
            get { return ResizeOperationInfo.GetUnitMinValue(SelectedHeightUnit); }

            // Ignores the assigned value; only raises the notification.
            set { this.OnPropertyChanged("MinFrameHeight"); }
        }

        public double MaxFrameHeight
        {
            get { return ResizeOperationInfo.GetUnitMaxValue(SelectedHeightUnit); }

            set { this.OnPropertyChanged("MaxFrameHeight"); }
        }

        public ResizeOperationInfo.ScalingOptions SelectedScalingOption
        {
            get { return selectedScalingOption; }

            set
            {
                // Scaling and interpolation changes affect no computed property here, so they
                // notify only themselves before OnChange.
                selectedScalingOption = value;

                this.OnPropertyChanged("SelectedScalingOption");

                OnChange();
            }
        }

        public ResizeOperationInfo.InterpolationModes SelectedInterpolationOption
        {
            get { return selectedInterpolationOption; }

            set
            {
                selectedInterpolationOption = value;

                this.OnPropertyChanged("SelectedInterpolationOption");

                OnChange();
            }
        }

        public Style IllustrationImageStyle
        {
            get
            {
                // The resource key is chosen from the mode, and for OuterFramed also from the crop
                // location; any pair with no case leaves it null.
                string imageName = null;

                switch (SelectedResizingMode)
                {
                    case ResizeOperationInfo.ResizingModes.InnerFramed:
                        imageName = "imgResizeRescaleToFit";
                        break;

                    case ResizeOperationInfo.ResizingModes.Fixed:

                        imageName = "imgResizeRescaleWithNoKeepingRatio";
                        break;

                    case ResizeOperationInfo.ResizingModes.OuterFramed:

                        switch (SelectedCropLocation)
                        {
                            case ResizeOperationInfo.CropLocations.Start:
                                imageName = "imgResizeCropTopLeft";
                                break;

                            case ResizeOperationInfo.CropLocations.End:
                                imageName = "imgResizeCropTopRight";
                                break;

                            case ResizeOperationInfo.CropLocations.Center:
                                imageName = "imgResizeCropTopCenter";
                                break;
                        }
                        break;
                }

                // Returns no style rather than looking up a null key; the lookup itself throws in
                // WPF when the key is not found, and the cast yields null when the resource is not
                // a Style.
                if (string.IsNullOrEmpty(imageName))
                    return null;

                return Application.Current.FindResource(imageName) as Style;
            }
        }

        [LocalizablePropertyAttribute]
        public string ResizeDescription
        {
            get
            {
                // Gives a translated text that matches the illustration chosen by
                // IllustrationImageStyle for the same mode and crop location.
                switch (SelectedResizingMode)
                {
                    case ResizeOperationInfo.ResizingModes.InnerFramed:
                        return Translator.GetString("ResizeDescriptionRescaleToFit");

                    case ResizeOperationInfo.ResizingModes.OuterFramed:
                        
                        switch (SelectedCropLocation)
                        {
                            case ResizeOperationInfo.CropLocations.Start:
                                return Translator.GetString("ResizeDescriptionCropTopLeft");

                            case ResizeOperationInfo.CropLocations.End:
                                return Translator.GetString("ResizeDescriptionCropTopRight");

                            case ResizeOperationInfo.CropLocations.Center:
                                return Translator.GetString("ResizeDescriptionCropTopCenter");
                        }
                        // An OuterFramed mode with a crop location not listed above falls through
                        // here and ends at the null return.
                        break;

                    case ResizeOperationInfo.ResizingModes.Fixed:

                        return Translator.GetString("ResizeDescriptionRescaleWithoutRatio");
                }

                return null;
            }
        }

        public bool IsCropLocationVisible
        {
            // Reads the field directly; the crop selector is shown only in OuterFramed mode, which
            // is the only mode whose illustration and description depend on the crop location.
            get { return selectedResizingMode == ResizeOperationInfo.ResizingModes.OuterFramed; }
        }

        public OperatorResizeVM(OperationInfo operation) : 
            base(operation)
        {
            // The type check comes after the base constructor has stored the operation, so the
            // message can report the wrong operation's type, or null.
            if (Operation == null)
                throw new InvalidArgumentException("operation", string.Format("Operation can not have a {0} type", (base.Operation == null) ? "null" : base.Operation.OperationType.ToString()));

            // Lists are filled only once the operation has passed the check.
            Initialize();
        }

        public void Load(ResizeOperationInfo operation)
        {
            // The base Load runs first so the type check looks at the newly loaded operation; if
            // it fails, Initialize is skipped.
            base.Load(operation);

            if (Operation == null)
                throw new InvalidArgumentException("operation", string.Format("Operation can not have a {0} type", (base.Operation == null) ? "null" : base.Operation.OperationType.ToString()));

            Initialize();
        }

        protected override void LoadInternal()
        {
            // Each assignment goes through its setter, so every step raises notifications and
            // calls OnChange.
            SelectedResizingMode = Operation.ResizingMode;
            SelectedCropLocation = Operation.CropLocation;
            SelectedScalingOption = Operation.ScalingOption;
            SelectedInterpolationOption = Operation.InterpolationMode;

            if (Operation.Width != null)
            {
                // The width goes into the field as stored; setting the loaded unit on the next
                // step floors and clamps it under that unit's range. A missing value keeps the
                // current width but still takes the unit.
                if (Operation.Width.Value.HasValue)
                    frameWidth = Operation.Width.Value.Value;

                SelectedWidthUnit = Operation.Width.Unit;
            }

            if (Operation.Height != null)
            {
                // As for width: the value is clamped only when the loaded unit is set.
                if (Operation.Height.Value.HasValue)
                    frameHeight = Operation.Height.Value.Value;

                SelectedHeightUnit = Operation.Height.Unit;
            }
        }

        /// <summary>
        /// Validation results are accepted and not acted on.
        /// </summary>
        protected override void OnValidationDone(OperatorValidationStatus status)
        {
        }

        protected override OperationInfo GetOperationInternal(OperationInfo operation)
        {
            // Edits the operation passed in rather than building a new one, and throws for a null
            // operation as well as for one of another type.
            ResizeOperationInfo researchedOP = operation as ResizeOperationInfo;
            
            if(operation is ResizeOperationInfo == false)
                throw new InvalidArgumentException("operation", string.Format("Operation can not have a {0} type", (operation == null) ? "null" : operation.OperationType.ToString()));

            researchedOP.ResizingMode = SelectedResizingMode;
            researchedOP.CropLocation = SelectedCropLocation;
            researchedOP.ScalingOption = SelectedScalingOption;
            researchedOP.InterpolationMode = SelectedInterpolationOption;
            // New DimensionInfo objects are created on each call, holding the current unit and the
            // already clamped size.
            researchedOP.Width = new DimensionInfo() { Name = "Width", Unit = SelectedWidthUnit, Value = FrameWidth};
            researchedOP.Height = new DimensionInfo() { Name = "Height", Unit = SelectedHeightUnit, Value = FrameHeight };

            return researchedOP;
        }

        protected override void UpdateInternal(CultureInfo culture)
        {
            // Initialize runs before the base update; clearing and refilling the lists raises
            // collection changes, so bound lists build their items again for the new culture.
            Initialize();

            base.UpdateInternal(culture);
        }

        private void Initialize()
        {
            // Clearing first keeps repeated calls from adding duplicates; Enum.GetValues gives
            // values sorted by their numeric value, which sets the order the user sees.
            ResizingModes.Clear();

            foreach (ResizeOperationInfo.ResizingModes item in Enum.GetValues(typeof(ResizeOperationInfo.ResizingModes)))
                ResizingModes.Add(item);


            CropLocations.Clear();

            foreach (ResizeOperationInfo.CropLocations item in Enum.GetValues(typeof(ResizeOperationInfo.CropLocations)))
                CropLocations.Add(item);


            Units.Clear();

            // The same unit list serves both the width and height selectors.
            foreach (SizeUnits item in Enum.GetValues(typeof(SizeUnits)))
                Units.Add(item);


            ScalingOptions.Clear();

            foreach (ResizeOperationInfo.ScalingOptions item in Enum.GetValues(typeof(ResizeOperationInfo.ScalingOptions)))
                ScalingOptions.Add(item);


            InterpolationOptions.Clear();

            foreach (ResizeOperationInfo.InterpolationModes item in Enum.GetValues(typeof(ResizeOperationInfo.InterpolationModes)))
                InterpolationOptions.Add(item);
        }
    }
}
