/*
 * Drives a guided tour that steps a highlight and a tooltip across controls inside a container
 * element, and holds the culture, contributor and social-link data shown alongside it. Start
 * selects the first step and End clears the selection, while GoToNextStep and GoToPreviousStep
 * move through Steps. Every selection change goes through the SelectedStep setter, which positions
 * the step and raises StepChanged, plus a highlight animation request when moving from one step to
 * another. Each step measures its target relative to ContainerControl. Size changes of the
 * container or of the selected target flow back into repositioning and
 * HighlightRectangleResizeRequest.
 */
#region Using Directives

#region .NET

using System;
using System.Security;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;

#endregion

#region 3rd Party

using Ixviro.Core;
using Ixviro.Core.Data;
using Ixviro.Core.Utils;
using Ixviro.Wpf.ViewModels;
using Ixviro.Cooltweak;
using Ixviro.Cooltweak.Common.Features;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Common.Data;

#endregion

#endregion

namespace Ixviro.Cooltweak.UI.Controls {
	public class QuickStartTourControlVM : BaseLocalizedVM {
        public event EventHandler<EventArgs<KeyValuePair<Rect, Rect>>> HighlightRectangleAnimationRequest;

        /// <summary>
        /// Carries both rectangles in one pair so the view can animate the highlight from the old
        /// step's bounds to the new one's.
        /// </summary>
        protected void OnHighlightRectangleAnimationRequest(Rect previous, Rect current) {
            if (HighlightRectangleAnimationRequest != null) HighlightRectangleAnimationRequest(this, new EventArgs<KeyValuePair<Rect, Rect>>(new KeyValuePair<Rect, Rect>(previous, current)));
        }



        public event EventHandler HighlightAnimationCompleted;

        /// <summary>
        /// Public so the view that runs the highlight animation can report that it finished to any
        /// listeners.
        /// </summary>
        public void OnHighlightAnimationCompleted() {
            if (HighlightAnimationCompleted != null) HighlightAnimationCompleted(this, new EventArgs());
        }



        public event EventHandler<EventArgs<Rect>> HighlightRectangleResizeRequest;

        protected void OnHighlightRectangleResizeRequest(Rect size) {
            if (HighlightRectangleResizeRequest != null) HighlightRectangleResizeRequest(this, new EventArgs<Rect>(size));
        }



        public event EventHandler<EventArgs<CultureInfo>> CultureChanged;

        /// <summary>
        /// Sends the selected culture, or null when the resolved package has no entry, so handlers
        /// can switch language without reading this view model back.
        /// </summary>
        private void OnCultureChanged() {
            if (CultureChanged != null) CultureChanged(this, new EventArgs<CultureInfo>(SelectedUiCulture == null ? null : SelectedUiCulture.Culture));
        }




        public event EventHandler<EventArgs<QuickStartTourStep>> StepChanged;

        private void OnStepChanged() {
            if (StepChanged != null) StepChanged(this, new EventArgs<QuickStartTourStep>(SelectedStep));
        }



        public event EventHandler TourStart;

        protected void OnTourStart() {
            if (TourStart != null) TourStart(this, new EventArgs());
        }



        public event EventHandler TourEnd;

        protected void OnTourEnd() {
            if (TourEnd != null) TourEnd(this, new EventArgs());
        }



        /// <summary>
        /// Plain stored flags with no change notification, set and read by the code that opens the
        /// tour.
        /// </summary>
        public bool IsPreviousModalMode { get; set; }

        public bool HasPreviousUnsavedChanges { get; set; }

        private bool isBackgroundClickMoveEnabled;
        /// <summary>
        /// The stored flag is masked while a step needs user interaction, so the getter can return
        /// false even after true was set; the SelectedStep setter re-raises this property for that
        /// reason.
        /// </summary>
        public bool IsBackgroundClickMoveEnabled {
            get { return (isBackgroundClickMoveEnabled && !IsInUserInteractionStep); }
            set {
                isBackgroundClickMoveEnabled = value;
                OnPropertyChanged("IsBackgroundClickMoveEnabled");
            }
        }

        public bool IsInUserInteractionStep {
            get { return (SelectedStep == null ? false : SelectedStep.HasUserInteraction); }
        }


        /// <summary>
        /// Readonly so that the CollectionChanged subscription made in the constructor stays
        /// attached to the only instance.
        /// </summary>
        private readonly ObservableCollection<QuickStartTourStep> steps = new ObservableCollection<QuickStartTourStep>();

        public ObservableCollection<QuickStartTourStep> Steps { get { return steps; } }



        private QuickStartTourStep selectedStep;

        public QuickStartTourStep SelectedStep {
            get { return selectedStep; }
            // Order matters: the old step is deselected first, which detaches its target's
            // SizeChanged handler, before the new step is selected and attaches its own. Location
            // is computed before the animation request, so GetRectangle reports fresh bounds for
            // the new step. The animation is requested only when both old and new are non-null, so
            // Start and End change the selection without animating.
            protected set {
                if (selectedStep != value) {
                    var oldSelectedStep = selectedStep;

                    if (oldSelectedStep != null) oldSelectedStep.IsSelected = false;

                    selectedStep = value;

                    if (selectedStep != null) {
                        selectedStep.IsSelected = true;
                        selectedStep.UpdateLocation(ContainerControl);
                        selectedStep.UpdateTooltipLocation(ContainerControl);
                    }

                    // Old rectangle comes from Left and Top stored the last time that step was
                    // positioned.
                    if (oldSelectedStep != null && SelectedStep != null)
                        OnHighlightRectangleAnimationRequest(oldSelectedStep.GetRectangle(), SelectedStep.GetRectangle());

                    OnStepChanged();

                    OnPropertyChanged("SelectedStep");
                    // Both dependent properties are derived from SelectedStep, so their change is
                    // raised here as well.
                    OnPropertyChanged("IsInUserInteractionStep");
                    OnPropertyChanged("IsBackgroundClickMoveEnabled");
                }
            }
        }

        private FrameworkElement containerControl;

        public FrameworkElement ContainerControl {
            get { return containerControl; }
            set {
                // The handler is detached from the outgoing container before replacing it, so an
                // old container cannot keep repositioning steps. Reassigning the same element
                // detaches and then reattaches, leaving exactly one subscription.
                if (ContainerControl != null) ContainerControl.SizeChanged -= ContainerControl_SizeChanged;

                containerControl = value;

                if (ContainerControl != null) ContainerControl.SizeChanged += ContainerControl_SizeChanged;

                OnPropertyChanged("ContainerControl");
            }
        }



        protected readonly ObservableCollection<LocalizedPackageInfo> uiCultures = new ObservableCollection<LocalizedPackageInfo>();

        public ObservableCollection<LocalizedPackageInfo> UiCultures {
            get { return uiCultures; }
        }



        protected LocalizedPackageInfo selectedUiCulture;

        public LocalizedPackageInfo SelectedUiCulture {
            // Falls back in order: explicit selection, then the first entry in UiCultures, then
            // the first registered package. When the first two are empty, the manager's package
            // dictionary must hold at least one entry, since First throws on an empty sequence.
            get { return (selectedUiCulture ?? UiCultures.FirstOrDefault() ?? LocalizationManager.Current.LocalizedPackages.Values.First()); }
            set {
                // Null values are ignored, and so are cultures sharing the current two-letter
                // language. For example, with the current culture being en-US, assigning an en-GB
                // package changes nothing and raises no events.
                if (value != null && SelectedUiCulture.Culture.TwoLetterISOLanguageName != value.Culture.TwoLetterISOLanguageName) {
                    selectedUiCulture = value;

                    OnPropertyChanged("SelectedUiCulture");
                    OnPropertyChanged("SelectedCultureContributors");
                    OnCultureChanged();
                }
            }
        }

        /// <summary>
        /// Builds a new list of cards on every read, so bindings only refresh when the culture
        /// setter raises this property's change.
        /// </summary>
        public IList<ContributorCardControlVM> SelectedCultureContributors {
            get {
                var result = new List<ContributorCardControlVM>();

                if (SelectedUiCulture != null) {
                    foreach (var contributor in SelectedUiCulture.Contributors)
                        result.Add(new ContributorCardControlVM(contributor, false));
                }

                return result;
            }
        }


        /// <summary>
        /// True when the tour has a single step, or has two steps whose second is ReleaseNotes. For
        /// example, with AfterUpdate followed by ReleaseNotes it is true, and with three steps it
        /// is false.
        /// </summary>
        public bool IsNoUpdateTourView { get { return (Steps.Count == 1 ? true : (Steps.Count == 2 ? Steps[1].StepType == QuickStartTourStep.StepTypes.ReleaseNotes : false)); } }


        protected bool isReleaseNotesLoading;

        public bool IsReleaseNotesLoading {
            get { return isReleaseNotesLoading; }
            set {
                isReleaseNotesLoading = value;
                OnPropertyChanged("IsReleaseNotesLoading");
            }
        }

        protected ShortVersionInfo releaseNotesPreviousVersion;

        public ShortVersionInfo ReleaseNotesPreviousVersion {
            get { return releaseNotesPreviousVersion; }
            set {
                releaseNotesPreviousVersion = value;
                OnPropertyChanged("ReleaseNotesPreviousVersion");
            }
        }


        /// <summary>
        /// Returns a fixed key. UpdateInternal raises its change after a culture switch so bindings
        /// read it again.
        /// </summary>
        [LocalizableProperty()]
        public string ContextMenuTreeIllustration {
            get {
                return "ContextMenuTreeIllustration";
            }
        }


        private readonly ObservableCollection<SocialLink> socialLinks = new ObservableCollection<SocialLink>();
        public ObservableCollection<SocialLink> SocialLinks { get { return socialLinks; } }

        public QuickStartTourControlVM() {
            // Hooks the collection before anything is added, so every step's
            // TargetControlSizeChanged gets forwarded as a resize request.
            Steps.CollectionChanged += Steps_CollectionChanged;

            BindSocialLinksList();
        }

        /// <summary>
        /// Called to start the tour.
        /// </summary>
        public void Start() {
            // A tour that is already running is left alone. TourStart is raised before the first
            // step is selected, so listeners see it ahead of StepChanged. With empty Steps, the
            // selection stays null and TourStart still fires, again on each later call.
            if (SelectedStep == null) OnTourStart();
            else return;

            SelectedStep = Steps.FirstOrDefault();
        }

        /// <summary>
        /// Called to end the tour.
        /// </summary>
        public void End() {
            // Clearing the selection raises StepChanged with null before TourEnd. A tour that is
            // not running raises nothing.
            if (SelectedStep != null) SelectedStep = null;
            else return;

            OnTourEnd();
        }

        /// <summary>
        /// Called when a user controlled navigation is wanted.
        /// </summary>
        public void GoToPreviousStep() {
            // IndexOf gives -1 when nothing is selected, so the index > 0 check makes this a no-op
            // both on the first step and outside a tour.
            int index = Steps.IndexOf(SelectedStep);

            if (index > 0) SelectedStep = Steps[index - 1];
        }

        /// <summary>
        /// Called when a user controlled navigation is wanted.
        /// </summary>
        public void GoToNextStep() {
            int index = Steps.IndexOf(SelectedStep);

            // The last step ends the tour instead of moving. For example, with three steps and
            // index 2, End is called. With no selection, index is -1, so a non-empty list selects
            // Steps[0] and an empty list calls End, which then does nothing.
            if (index >= Steps.Count - 1) {
                End();
                return;
            }

            SelectedStep = Steps[index + 1];
        }

        private void Steps_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            // Handlers are moved only for items listed in OldItems and NewItems.
            if (e.OldItems != null) {
                foreach (QuickStartTourStep item in e.OldItems)
                    item.TargetControlSizeChanged -= Step_TargetControlSizeChanged;
            }

            if (e.NewItems != null) {
                foreach (QuickStartTourStep item in e.NewItems)
                    item.TargetControlSizeChanged += Step_TargetControlSizeChanged;
            }

            OnPropertyChanged("IsNoUpdateTourView");
        }

        /// <summary>
        /// A resized container shifts the target's position, so both the highlight and the tooltip
        /// are recomputed. UpdateSize then reports the new bounds to the view.
        /// </summary>
        private void ContainerControl_SizeChanged(object sender, SizeChangedEventArgs e) {
            if (SelectedStep == null) return;

            SelectedStep.UpdateLocation(ContainerControl);
            SelectedStep.UpdateTooltipLocation(ContainerControl);
            SelectedStep.UpdateSize();
        }

        private void Step_TargetControlSizeChanged(object sender, EventArgs<Rect> e) {
            OnHighlightRectangleResizeRequest(e.Value);
        }



        #region Steps

		/// <summary>
		/// Step in the tour bound to one target element. It tracks where that target sits inside
		/// the container and where its tooltip goes, and listens to the target's size only while
		/// selected.
		/// </summary>
		public class QuickStartTourStep : BaseLocalizedVM {
            public event EventHandler<EventArgs<Rect>> TargetControlSizeChanged;

            protected void OnTargetControlSizeChanged() {
                if (TargetControlSizeChanged != null) TargetControlSizeChanged(this, new EventArgs<Rect>(GetRectangle()));
            }



			public FrameworkElement TargetControl { get; private set; }

            public enum StepTypes {
                AfterInstall,
                AfterUpdate,
                ReleaseNotes,

                ContextMenuTree,
                ContextMenuTreeSelectMenu,

                TweakEditorSummary,
                TweakEditorTabActions,
                TweakEditorTabOutput,

                SaveChanges,

                TourEnd,

                LiveEditorWelcome,
                LiveEditorItems,
                LiveEditorDataBar,
                LiveEditorDataBarProperties,
                LiveEditorDataBarMeta,
                LiveEditorTabActions,
                LiveEditorTabOutput,
                LiveEditorTabMultipleItems,
                LiveEditorStartProcessing
            }

            public StepTypes StepType { get; private set; }


            protected bool isSelected;

            /// <summary>
            /// Runs only on an actual change, deciding from the current value before storing the
            /// new one: true to false detaches the size handler, false to true attaches it.
            /// Repeated assignments therefore never stack handlers.
            /// </summary>
            public bool IsSelected {
                get { return isSelected; }
                set {
                    if (isSelected != value) {
                        if (isSelected) Deactivate();
                        else Activate();

                        isSelected = value;

                        OnPropertyChanged("IsSelected");
                    }
                }
            }


            public enum TooltipLocations {
                Center,
                Start,
                End
            }

            public TooltipLocations TooltipLocation { get; private set; }


            /// <summary>
            /// AfterInstall and TourEnd are the steps that need the user to act, which disables
            /// background-click navigation through IsBackgroundClickMoveEnabled.
            /// </summary>
            public bool HasUserInteraction {
                get { return (StepType == StepTypes.AfterInstall || StepType == StepTypes.TourEnd ? true : false); }
            }



            /// <summary>
            /// For these two types, UpdateTooltipLocation overwrites TooltipHeight with the
            /// target's actual height.
            /// </summary>
            public bool IsTooltipAutoHeightEnabled {
                get { return (StepType == StepTypes.TweakEditorTabActions || StepType == StepTypes.TweakEditorTabOutput ? true : false); }
            }

            /// <summary>
            /// Only SaveChanges places its tooltip above or below the target instead of to its
            /// side.
            /// </summary>
            public bool IsHorizontalAutoLocation {
                get { return (StepType != StepTypes.SaveChanges); }
            }


            protected double left;

            /// <summary>
            /// Set from UpdateLocation in container coordinates, and used as the highlight's origin
            /// by GetRectangle.
            /// </summary>
            public double Left {
                get { return left; }
                set {
                    left = value;

                    OnPropertyChanged("Left");
                }
            }

            protected double top;

            public double Top {
                get { return top; }
                set {
                    top = value;

                    OnPropertyChanged("Top");
                }
            }


            /// <summary>
            /// Read live from the target and having no setter, this depends on UpdateSize to raise
            /// its change notification.
            /// </summary>
            public double Width {
                get { return (TargetControl == null ? 0D : TargetControl.ActualWidth); }
            }

            public double Height {
                get { return (TargetControl == null ? 0D : TargetControl.ActualHeight); }
            }


            protected double tooltipLeft;

            public double TooltipLeft {
                get { return tooltipLeft; }
                set {
                    tooltipLeft = value;

                    OnPropertyChanged("TooltipLeft");
                }
            }

            protected double tooltipTop;

            public double TooltipTop {
                get { return tooltipTop; }
                set {
                    tooltipTop = value;

                    OnPropertyChanged("TooltipTop");
                }
            }


            /// <summary>
            /// Default tooltip size of 700 by 525, kept for step types the constructor does not
            /// override.
            /// </summary>
            protected double tooltipWidth = 700;

            public double TooltipWidth {
                get { return tooltipWidth; }
                set {
                    tooltipWidth = value;

                    OnPropertyChanged("TooltipWidth");
                }
            }

            protected double tooltipHeight = 525;

            public double TooltipHeight {
                get { return tooltipHeight; }
                set {
                    tooltipHeight = value;

                    OnPropertyChanged("TooltipHeight");
                }
            }


            public double TootlipMarginXCorrection { get; set; }
            public double TootlipMarginYCorrection { get; set; }


            /// <summary>
            /// Each recognised step type overrides the tooltip size and margins, and the switch
            /// returns at once. Types without a case, such as AfterInstall or TourEnd, keep the 700
            /// by 525 default and zero corrections.
            /// </summary>
            public QuickStartTourStep(FrameworkElement target, StepTypes stepType, TooltipLocations tooltipLocation = TooltipLocations.Center) {
                // Vertical offset of 15 that most cases apply as TootlipMarginYCorrection.
                double trotlipMarginTop = 15;

                TargetControl = target;
                StepType = stepType;

                TooltipLocation = tooltipLocation;

                switch (StepType) {
                    case StepTypes.ContextMenuTree:
                        TooltipWidth = 400;
                        TooltipHeight = 400;

                        TootlipMarginYCorrection = trotlipMarginTop;
                        return;
                    case StepTypes.ContextMenuTreeSelectMenu:
                        TooltipWidth = 400;
                        TooltipHeight = 300;
                        return;
                    case StepTypes.TweakEditorSummary:
                        TooltipWidth = 260;

                        TooltipHeight = 420;

                        TootlipMarginYCorrection = trotlipMarginTop;
                        return;
                    case StepTypes.TweakEditorTabActions:
                        TooltipWidth = 260;

                        TootlipMarginYCorrection = trotlipMarginTop;
                        return;
                    case StepTypes.TweakEditorTabOutput:
                        TooltipWidth = 260;

                        TootlipMarginYCorrection = trotlipMarginTop;
                        return;
                    case StepTypes.SaveChanges:
                        TooltipWidth = 300;

                        TooltipHeight = 170;
                        return;
                    case StepTypes.LiveEditorItems:
                        TooltipWidth = 260;

                        TooltipHeight = 300;

                        TootlipMarginYCorrection = trotlipMarginTop;
                        return;
                    case StepTypes.LiveEditorDataBar:
                        TooltipWidth = 260;

                        TooltipHeight = 300;
                        return;
                    case StepTypes.LiveEditorDataBarProperties:
                        TooltipWidth = 260;

                        TooltipHeight = 300;

                        TootlipMarginYCorrection = trotlipMarginTop;
                        return;
                    case StepTypes.LiveEditorDataBarMeta:
                        TooltipWidth = 260;

                        TooltipHeight = 300;

                        TootlipMarginYCorrection = trotlipMarginTop;
                        return;
                    case StepTypes.LiveEditorTabActions:
                        TooltipWidth = 260;

                        TooltipHeight = 300;

                        TootlipMarginXCorrection = 500;
                        TootlipMarginYCorrection = trotlipMarginTop;
                        return;
                    case StepTypes.LiveEditorTabOutput:
                        TooltipWidth = 260;

                        TooltipHeight = 300;

                        TootlipMarginXCorrection = 1115;
                        TootlipMarginYCorrection = trotlipMarginTop;
                        return;
                    case StepTypes.LiveEditorTabMultipleItems:
                        TooltipWidth = 260;

                        TooltipHeight = 300;

                        TootlipMarginYCorrection = trotlipMarginTop;
                        return;
                    case StepTypes.LiveEditorStartProcessing:
                        TooltipWidth = 260;

                        TooltipHeight = 130;
                        return;
                    default:
                        return;
                }
            }

            /// <summary>
            /// Combines the stored position with the target's live size, so the position is only as
            /// current as the last UpdateLocation call.
            /// </summary>
            public Rect GetRectangle() {
                return new Rect(Left, Top, Width, Height);
            }

            public void UpdateLocation(FrameworkElement container) {
                if (container == null) return;

                if (TargetControl != null) {
                    // Maps the target's top-left corner into the container's coordinate space.
                    var destinationPositionPoint = TargetControl.TranslatePoint(new Point(0, 0), container);

                    Left = destinationPositionPoint.X;
                    Top = destinationPositionPoint.Y;
                }
            }

            /// <summary>
            /// Computes into locals and assigns each tooltip coordinate once, so only one change
            /// notification fires for each.
            /// </summary>
            public void UpdateTooltipLocation(FrameworkElement container) {
                if (container == null || TargetControl == null) return;

                var destinationPositionPoint = TargetControl.TranslatePoint(new Point(0, 0), container);

                double temptooltipLeft = 0, temptooltipTop = 0;

                if (IsHorizontalAutoLocation) {
                    if (IsTooltipAutoHeightEnabled) TooltipHeight = TargetControl.ActualHeight;

                    // The tooltip goes to the right when the target ends in the left half. For
                    // example, with a container 1000 wide and a target at X 100 and width 200, 300
                    // <= 500, so left becomes 100 + 200 + 20 = 320. A target at X 700 goes left
                    // instead: 700 - 20 - 260 = 420 for a 260-wide tooltip.
                    if (destinationPositionPoint.X + Width <= container.ActualWidth / 2) {
                        // right of target
                        temptooltipLeft = destinationPositionPoint.X + TargetControl.ActualWidth + 20 + TootlipMarginXCorrection;
                        if (temptooltipLeft + TooltipWidth > container.ActualWidth) { // out of container
                            temptooltipLeft = container.ActualWidth - TooltipWidth - 10;
                        }
                    }
                    else {
                        // left of target
                        temptooltipLeft = destinationPositionPoint.X - 20 - TooltipWidth + TootlipMarginXCorrection;
                        if (temptooltipLeft < 0) { // out of container
                            temptooltipLeft = 10;
                        }
                    }

                    // Start aligns the tooltip with the target's top and End with its bottom,
                    // while Center aligns the two middles. For example, with target Y 200 and
                    // height 100 and a tooltip 300 tall, the center case gives 200 + 50 - 150 =
                    // 100, then 115 after the 15 correction.
                    switch (TooltipLocation) {
                        case TooltipLocations.Start:
                            temptooltipTop = destinationPositionPoint.Y;
                            break;
                        case TooltipLocations.End:
                            temptooltipTop = destinationPositionPoint.Y + TargetControl.ActualHeight;
                            break;
                        default:
                            temptooltipTop = destinationPositionPoint.Y + TargetControl.ActualHeight / 2 - TooltipHeight / 2;
                            break;
                    }

                    temptooltipTop += TootlipMarginYCorrection;

                    // The bottom clamp runs before the top clamp. A tooltip taller than the
                    // container therefore ends up at top 10.
                    if (temptooltipTop + TooltipHeight > container.ActualHeight) { // out of container
                        temptooltipTop = container.ActualHeight - TooltipHeight - 10;
                    }

                    if (temptooltipTop < 0) { // out of container
                        temptooltipTop = 10;
                    }
                }
                else {
                    // center within target
                    temptooltipLeft = destinationPositionPoint.X + TargetControl.ActualWidth / 2 - TooltipWidth / 2 + TootlipMarginXCorrection;

                    if (temptooltipLeft + TooltipWidth > container.ActualWidth) { // out of container
                        temptooltipLeft = container.ActualWidth - TooltipWidth - 10;
                    }

                    if (temptooltipLeft < 0) { // out of container
                        temptooltipLeft = 10;
                    }

                    // The tooltip sits above when the target's bottom edge lies below the
                    // container's middle. For example, with container height 800, target Y 700 and
                    // height 40, 740 > 400, so top is 700 - 20 - 170 = 510.
                    if (destinationPositionPoint.Y + Height > container.ActualHeight / 2) {
                        // above target
                        temptooltipTop = destinationPositionPoint.Y - 20 - TooltipHeight + TootlipMarginYCorrection;
                        if (temptooltipTop < 0) { // out of container
                            temptooltipTop = 10;
                        }
                    }
                    else {
                        // below target
                        temptooltipTop = destinationPositionPoint.Y + TargetControl.ActualHeight + 20 + TootlipMarginYCorrection;
                        if (temptooltipTop + TooltipHeight > container.ActualHeight) { // out of container
                            temptooltipTop = container.ActualHeight - TooltipHeight - 10;
                        }
                    }
                }


                TooltipLeft = temptooltipLeft;
                TooltipTop = temptooltipTop;
            }

            /// <summary>
            /// Width and Height have no setters, so their change notification is raised here, and
            /// the new rectangle is then sent to the owner as TargetControlSizeChanged.
            /// </summary>
            public void UpdateSize() {
                OnPropertyChanged("Width");
                OnPropertyChanged("Height");

                OnTargetControlSizeChanged();
            }

            private void Activate() {
                if (TargetControl == null) return;

                TargetControl.SizeChanged += TargetControl_SizeChanged;
            }

            private void Deactivate() {
                if (TargetControl == null) return;

                TargetControl.SizeChanged -= TargetControl_SizeChanged;
            }

            private void TargetControl_SizeChanged(object sender, SizeChangedEventArgs e) {
                UpdateSize();
            }
        }

        #endregion

        /// <summary>
        /// After a culture change, the illustration key and the social link list are refreshed so
        /// their localized bindings are read again.
        /// </summary>
        protected override void UpdateInternal(CultureInfo culture) {
            base.UpdateInternal(culture);

            OnPropertyChanged("ContextMenuTreeIllustration");

            BindSocialLinksList();
        }

        private void BindSocialLinksList() {
            // Clearing first keeps repeated calls from the constructor and from UpdateInternal
            // from piling up duplicate entries.
            SocialLinks.Clear();

            // Each Url is the result of CryptographyUtils.GetValue applied to an
            // ApplicationSettings value, and LabelKey is a key, not display text.
            SocialLinks.Add(new SocialLink() { LabelKey = "FacebookLabel", Url = CryptographyUtils.GetValue(ApplicationSettings.pc41cc0a6ff654f1c0e1fcee7ca84be5d), ImageUrl = "Resources/Images/IconLogoFacebook16.png" });
            SocialLinks.Add(new SocialLink() { LabelKey = "TwitterLabel", Url = CryptographyUtils.GetValue(ApplicationSettings.pac3f5eeb3a174fcd3ddbe0de92f00363), ImageUrl = "Resources/Images/IconLogoTwitter16.png" });
            SocialLinks.Add(new SocialLink() { LabelKey = "GitHubLabel", Url = CryptographyUtils.GetValue(ApplicationSettings.p3c6c7e89100fa29242dcac73d38dd680), ImageUrl = "Resources/Images/IconLogoGitHub16.png" });
        }

        public class SocialLink {
            public string LabelKey { get; set; }
            public string Url { get; set; }

            private string imageUrl;
            public string ImageUrl {
                // Prefixes the stored relative path with a WPF pack URI into the UI assembly's
                // resources, so the setter takes paths such as the Resources/Images entries above.
                get { return "pack://application:,,,/Ixviro.Cooltweak.UI;component/" + imageUrl; }
                set { imageUrl = value; }
            }
        }
    }
}
