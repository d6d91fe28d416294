/*
 * Edits a resize operation through bindable properties. The constructor fills five option lists
 * from enum values. LoadInternal then copies the operation's mode, crop location, scaling,
 * interpolation and both dimensions into the Selected properties and frame sizes. Width and height
 * are floored for non-decimal units and clamped to each unit's range whenever the value or its
 * unit changes. Every setter raises notifications for the properties that derive from it and calls
 * OnChange. GetOperationInternal writes the current selections back into a ResizeOperationInfo.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Localization;
using Ixviro.Core.Exceptions;
using Ixviro.Core.Exceptions.DataValidation;
using Ixviro.Wpf.ViewModels;
using Ixviro.Wpf.ViewModels.Operator;

namespace Ixviro.Cooltweak.Editor.Controls.Operators
{
    public class OperatorResizeVM : OperatorBaseVM
    {
        /// <summary>
        /// These collections are readonly and are never replaced, only cleared and refilled by
        /// Initialize. Any binding keeps pointing at the same instance.
        /// </summary>
        protected readonly ObservableCollection<ResizeOperationInfo.ResizingModes> resizingModes = new ObservableCollection<ResizeOperationInfo.ResizingModes>();
        protected readonly ObservableCollection<SizeUnits> units = new ObservableCollection<SizeUnits>();
        protected readonly ObservableCollection<ResizeOperationInfo.CropLocations> cropLocations = new ObservableCollection<ResizeOperationInfo.CropLocations>();
        protected readonly ObservableCollection<ResizeOperationInfo.ScalingOptions> scalingOptions = new ObservableCollection<ResizeOperationInfo.ScalingOptions>();
        protected readonly ObservableCollection<ResizeOperationInfo.InterpolationModes> interpolationOptions = new ObservableCollection<ResizeOperationInfo.InterpolationModes>();

        /// <summary>
        /// This is null when the base operation is not a ResizeOperationInfo. The constructor
        /// rejects that case, so later members can dereference it.
        /// </summary>
        protected ResizeOperationInfo Operation
        {
            get { return base.Operation as ResizeOperationInfo; }
        }

        public override bool IsParametersModeVisible
        {
            get { return true; }
        }

        public ObservableCollection<ResizeOperationInfo.ResizingModes> ResizingModes
        {
            get
            {
                return this.resizingModes;
            }
        }

        public ObservableCollection<SizeUnits> Units
        {
            get
            {
                return this.units;
            }
        }

        public ObservableCollection<ResizeOperationInfo.CropLocations> CropLocations
        {
            get
            {
                return this.cropLocations;
            }
        }

        public ObservableCollection<ResizeOperationInfo.ScalingOptions> ScalingOptions
        {
            get
            {
                return this.scalingOptions;
            }
        }

        public ObservableCollection<ResizeOperationInfo.InterpolationModes> InterpolationOptions
        {
            get
            {
                return this.interpolationOptions;
            }
        }

        /// <summary>
        /// The illustration, the description and the crop-location visibility all depend on the
        /// mode, so the setter below notifies them too.
        /// </summary>
        protected ResizeOperationInfo.ResizingModes selectedResizingMode;
        public ResizeOperationInfo.ResizingModes SelectedResizingMode
        {
            get
            {
                return this.selectedResizingMode;
            }
            set
            {
                this.selectedResizingMode = value;
                OnPropertyChanged("SelectedResizingMode");
                OnPropertyChanged("IllustrationImageStyle");
                OnPropertyChanged("ResizeDescription");
                OnPropertyChanged("IsCropLocationVisible");
                this.OnChange();
            }
        }

        protected SizeUnits selectedWidthUnit;
        /// <summary>
        /// Assigning FrameWidth to itself re-runs its flooring and clamping under the new unit. For
        /// example, 12.7 becomes 12 when the new unit is not decimal. The Min and Max notifications
        /// refresh the bound range.
        /// </summary>
        public SizeUnits SelectedWidthUnit
        {
            get { return this.selectedWidthUnit; }
            set
            {
                this.selectedWidthUnit = value;
                OnPropertyChanged("SelectedWidthUnit");
                OnPropertyChanged("IsFrameWidthDecimal");
                OnPropertyChanged("MinFrameWidth");
                OnPropertyChanged("MaxFrameWidth");
                FrameWidth = FrameWidth;
            }
        }

        protected SizeUnits selectedHeightUnit;
        /// <summary>
        /// This mirrors SelectedWidthUnit for the height, re-clamping FrameHeight under the new
        /// unit.
        /// </summary>
        public SizeUnits SelectedHeightUnit
        {
            get { return this.selectedHeightUnit; }
            set
            {
                this.selectedHeightUnit = value;
                OnPropertyChanged("SelectedHeightUnit");
                OnPropertyChanged("IsFrameHeightDecimal");
                OnPropertyChanged("MinFrameHeight");
                OnPropertyChanged("MaxFrameHeight");
                FrameHeight = FrameHeight;
            }
        }

        protected ResizeOperationInfo.CropLocations selectedCropLocation;
        /// <summary>
        /// In outer-framed mode the crop location chooses both the illustration and the
        /// description, so both are notified here.
        /// </summary>
        public ResizeOperationInfo.CropLocations SelectedCropLocation
        {
            get
            {
                return this.selectedCropLocation;
            }
            set
            {
                this.selectedCropLocation = value;
                OnPropertyChanged("SelectedCropLocation");
                OnPropertyChanged("IllustrationImageStyle");
                OnPropertyChanged("ResizeDescription");
                this.OnChange();
            }
        }

        protected double frameWidth;
        public double FrameWidth
        {
            get
            {
                return this.frameWidth;
            }
            set
            {
                // Flooring happens before clamping, so the stored value is always inside
                // [MinFrameWidth, MaxFrameWidth]. For example, with a range of 1 to 100 and a
                // non-decimal unit, 150.6 floors to 150 and clamps to 100. If min exceeded max,
                // Math.Max would return min.
                var dimension = value;
                if (!SizeUnitManager.IsDecimal(SelectedWidthUnit))
                {
                    dimension = (int)Math.Floor(dimension);
                }
                dimension = Math.Max(this.MinFrameWidth, Math.Min(MaxFrameWidth, (dimension)));
                this.frameWidth = dimension;
                OnPropertyChanged("FrameWidth");
                this.OnChange();
            }
        }

        public bool IsFrameWidthDecimal
        {
            get { return SizeUnitManager.IsDecimal(SelectedWidthUnit); }
        }

        /// <summary>
        /// The range always comes from ResizeOperationInfo for the selected unit. The setters
        /// ignore their value and only raise a notification.
        /// </summary>
        public double MinFrameWidth
        {
            get
            {
                return ResizeOperationInfo.GetUnitMinValue(SelectedWidthUnit);
            }
            set
            {
                OnPropertyChanged("MinFrameWidth");
            }
        }

        public double MaxFrameWidth
        {
            get
            {
                return ResizeOperationInfo.GetUnitMaxValue(SelectedWidthUnit);
            }
            set
            {
                OnPropertyChanged("MaxFrameWidth");
            }
        }

        protected double frameHeight;
        /// <summary>
        /// This follows the same floor-then-clamp rule as FrameWidth, using the height unit and its
        /// range.
        /// </summary>
        public double FrameHeight
        {
            get
            {
                return this.frameHeight;
            }
            set
            {
                var dimension = value;
                if (!SizeUnitManager.IsDecimal(SelectedHeightUnit))
                {
                    dimension = (int)Math.Floor(dimension);
                }
                dimension = Math.Max(this.MinFrameHeight, Math.Min(MaxFrameHeight, (dimension)));
                this.frameHeight = dimension;
                OnPropertyChanged("FrameHeight");
                this.OnChange();
            }
        }

        public bool IsFrameHeightDecimal
        {
            get { return SizeUnitManager.IsDecimal(SelectedHeightUnit); }
        }

        public double MinFrameHeight
        {
            get
            {
                return ResizeOperationInfo.GetUnitMinValue(SelectedHeightUnit);
            }
            set
            {
                OnPropertyChanged("MinFrameHeight");
            }
        }

        public double MaxFrameHeight
        {
            get
            {
                return ResizeOperationInfo.GetUnitMaxValue(SelectedHeightUnit);
            }
            set
            {
                OnPropertyChanged("MaxFrameHeight");
            }
        }

        protected ResizeOperationInfo.ScalingOptions selectedScalingOption;
        public ResizeOperationInfo.ScalingOptions SelectedScalingOption
        {
            get
            {
                return this.selectedScalingOption;
            }
            set
            {
                this.selectedScalingOption = value;
                OnPropertyChanged("SelectedScalingOption");
                this.OnChange();
            }
        }

        protected ResizeOperationInfo.InterpolationModes selectedInterpolationOption;
        public ResizeOperationInfo.InterpolationModes SelectedInterpolationOption
        {
            get
            {
                return this.selectedInterpolationOption;
            }
            set
            {
                this.selectedInterpolationOption = value;
                OnPropertyChanged("SelectedInterpolationOption");
                this.OnChange();
            }
        }

        /// <summary>
        /// The resource key comes from the resizing mode, and for OuterFramed also from the crop
        /// location. Any other combination leaves the key null and returns null without a lookup.
        /// </summary>
        public Style IllustrationImageStyle
        {
            get
            {
                string resourceName = null;
                switch (SelectedResizingMode)
                {
                    case ResizeOperationInfo.ResizingModes.Fixed:
                        resourceName = "OperatorResizeStretchIllustrationImage";
                        break;
                    case ResizeOperationInfo.ResizingModes.InnerFramed:
                        resourceName = "OperatorResizeInnerFitIllustrationImage";
                        break;
                    case ResizeOperationInfo.ResizingModes.OuterFramed:
                        switch (SelectedCropLocation)
                        {
                            case ResizeOperationInfo.CropLocations.Left:
                                resourceName = "OperatorResizeCropLeftIllustrationImage";
                                break;
                            case ResizeOperationInfo.CropLocations.Center:
                                resourceName = "OperatorResizeCropCenterIllustrationImage";
                                break;
                            case ResizeOperationInfo.CropLocations.Right:
                                resourceName = "OperatorResizeCropRightIllustrationImage";
                                break;
                        }
                        break;
                }

                if (!string.IsNullOrEmpty(resourceName))
                {
                    // Application.FindResource throws when the key is not found. The as cast
                    // yields null if the resource is not a Style.
                    return Application.Current.FindResource(resourceName) as Style;
                }

                return null;
            }
        }

        /// <summary>
        /// This follows the same mode and crop-location mapping as IllustrationImageStyle, but to
        /// translation keys. Unmatched combinations return null.
        /// </summary>
        [LocalizableProperty]
        public string ResizeDescription
        {
            get
            {
                switch (SelectedResizingMode)
                {
                    case ResizeOperationInfo.ResizingModes.Fixed:
                        return Translator.GetString("OperationResize_Fixed_Description");
                    case ResizeOperationInfo.ResizingModes.InnerFramed:
                        return Translator.GetString("OperationResize_InnerFramed_Description");
                    case ResizeOperationInfo.ResizingModes.OuterFramed:
                        switch (SelectedCropLocation)
                        {
                            case ResizeOperationInfo.CropLocations.Left:
                                return Translator.GetString("OperationResize_OuterFramed_Left_Description");
                            case ResizeOperationInfo.CropLocations.Center:
                                return Translator.GetString("OperationResize_OuterFramed_Center_Description");
                            case ResizeOperationInfo.CropLocations.Right:
                                return Translator.GetString("OperationResize_OuterFramed_Right_Description");
                        }
                        break;
                }

                return null;
            }
        }

        /// <summary>
        /// Only OuterFramed crops, so the crop selector is shown only for that mode.
        /// </summary>
        public bool IsCropLocationVisible
        {
            get { return this.selectedResizingMode == ResizeOperationInfo.ResizingModes.OuterFramed; }
        }

        public OperatorResizeVM(OperationInfo operation)
            : base(operation)
        {
            // The message names the actual operation type, or "null" when none was passed.
            if (this.Operation == null)
            {
                throw new InvalidArgumentException("OperatorResizeVM_00001", string.Format("L'opération transmise est null ou de type invalide ({0})", (base.Operation == null ? "null" : base.Operation.OperationType.ToString())));
            }

            // Only the option lists are filled here. The selections stay at their defaults until
            // LoadInternal runs.
            Initialize();
        }

        /// <summary>
        /// Each list is cleared before it is refilled, so repeated calls, for example from
        /// UpdateInternal, do not duplicate entries. Items follow the order Enum.GetValues returns.
        /// </summary>
        private void Initialize()
        {
            this.ResizingModes.Clear();
            foreach (ResizeOperationInfo.ResizingModes mode in Enum.GetValues(typeof(ResizeOperationInfo.ResizingModes)))
            {
                this.ResizingModes.Add(mode);
            }

            this.CropLocations.Clear();
            foreach (ResizeOperationInfo.CropLocations location in Enum.GetValues(typeof(ResizeOperationInfo.CropLocations)))
            {
                this.CropLocations.Add(location);
            }

            this.Units.Clear();
            foreach (SizeUnits unit in Enum.GetValues(typeof(SizeUnits)))
            {
                this.Units.Add(unit);
            }

            this.ScalingOptions.Clear();
            foreach (ResizeOperationInfo.ScalingOptions option in Enum.GetValues(typeof(ResizeOperationInfo.ScalingOptions)))
            {
                this.ScalingOptions.Add(option);
            }

            this.InterpolationOptions.Clear();
            foreach (ResizeOperationInfo.InterpolationModes option in Enum.GetValues(typeof(ResizeOperationInfo.InterpolationModes)))
            {
                this.InterpolationOptions.Add(option);
            }
        }

        /// <summary>
        /// Each setter call below notifies and calls OnChange, so loading fires one change per
        /// property.
        /// </summary>
        protected override void LoadInternal()
        {
            SelectedResizingMode = Operation.ResizingMode;
            SelectedCropLocation = Operation.CropLocation;
            SelectedScalingOption = Operation.ScalingOption;
            SelectedInterpolationOption = Operation.InterpolationMode;

            // The value goes into the field as stored; assigning the unit afterwards floors and
            // clamps it under the loaded unit. A null dimension leaves both value and unit as they
            // were. A null value keeps the current value but still applies the unit.
            if (Operation.Width != null)
            {
                if (Operation.Width.Value != null)
                {
                    frameWidth = Operation.Width.Value.Value;
                }
                this.SelectedWidthUnit = Operation.Width.Unit;
            }
            if (Operation.Height != null)
            {
                if (Operation.Height.Value != null)
                {
                    frameHeight = Operation.Height.Value.Value;
                }
                this.SelectedHeightUnit = Operation.Height.Unit;
            }
        }

        /// <summary>
        /// There is nothing to do after validation for this operator.
        /// </summary>
        protected override void OnValidationDone(OperatorValidationStatus status)
        {
        }

        /// <summary>
        /// The values are written onto the passed operation, not onto this.Operation, and that
        /// operation must be a ResizeOperationInfo.
        /// </summary>
        protected override OperationInfo GetOperationInternal(OperationInfo operation)
        {
            var mirrorOp = operation as ResizeOperationInfo;
            if (mirrorOp == null)
            {
                throw new InvalidArgumentException("OperatorResizeVM_00002", string.Format("L'opération transmise est null ou de type invalide ({0})", (operation == null ? "null" : operation.OperationType.ToString())));
            }

            mirrorOp.ResizingMode = SelectedResizingMode;
            mirrorOp.CropLocation = SelectedCropLocation;
            mirrorOp.ScalingOption = SelectedScalingOption;
            mirrorOp.InterpolationMode = SelectedInterpolationOption;
            // A new DimensionInfo is built on each call from the already clamped FrameWidth and
            // FrameHeight. The value is therefore never null, even if it was null when loaded.
            mirrorOp.Width = new DimensionInfo()
            {
                Name = "Width",
                Unit = SelectedWidthUnit,
                Value = FrameWidth
            };
            mirrorOp.Height = new DimensionInfo()
            {
                Name = "Height",
                Unit = SelectedHeightUnit,
                Value = FrameHeight
            };
            
            return mirrorOp;
        }

        /// <summary>
        /// The option lists are refilled before the base update runs for the new culture.
        /// </summary>
        protected override void UpdateInternal(CultureInfo culture)
        {
            Initialize();
            base.UpdateInternal(culture);
        }
    }
}
