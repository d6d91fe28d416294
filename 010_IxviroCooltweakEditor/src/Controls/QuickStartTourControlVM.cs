/*
 * Drives a guided tour that highlights controls inside a container and places a tooltip beside
 * each one. The outer view model holds an ordered list of QuickStartTourStep objects. Setting
 * SelectedStep deselects the old step and selects the new one. It then measures the new step's
 * highlight rectangle and tooltip position against ContainerControl and raises events that the
 * view can use to animate or resize the highlight. Positions are computed only while
 * ContainerControl is set, and resizing the container repositions the current step. Start,
 * GoToPreviousStep, GoToNextStep and End move through Steps in list order, and the same class also
 * manages UI culture selection and a fixed list of social links.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows;
using Ixviro.Core.Utils;
using Ixviro.Wpf.ViewModels;
using Ixviro.Cooltweak.Configuration;

namespace Ixviro.Cooltweak.Editor.Controls
{
    public class QuickStartTourControlVM : BaseLocalizedVM
    {
        /// <summary>
        /// Its CollectionChanged handler attaches the view model to each step's
        /// TargetControlSizeChanged event, so size changes from every added step are relayed
        /// without separate tracking.
        /// </summary>
        private readonly ObservableCollection<QuickStartTourStep> steps = new ObservableCollection<QuickStartTourStep>();
        protected readonly ObservableCollection<LocalizedPackageInfo> uiCultures = new ObservableCollection<LocalizedPackageInfo>();
        private readonly ObservableCollection<SocialLink> socialLinks = new ObservableCollection<SocialLink>();

        /// <summary>
        /// The payload's Key is the previous step's rectangle and its Value is the new one. It is
        /// raised only when moving between two non-null steps.
        /// </summary>
        public event EventHandler<EventArgs<KeyValuePair<Rect, Rect>>> HighlightRectangleAnimationRequest;
        protected void OnHighlightRectangleAnimationRequest(Rect previous, Rect current)
        {
            if (HighlightRectangleAnimationRequest != null)
            {
                HighlightRectangleAnimationRequest(this, new EventArgs<KeyValuePair<Rect, Rect>>(new KeyValuePair<Rect, Rect>(previous, current)));
            }
        }

        /// <summary>
        /// Public so that the side running the animation can report completion; nothing in this
        /// class raises it.
        /// </summary>
        public event EventHandler HighlightAnimationCompleted;
        public void OnHighlightAnimationCompleted()
        {
            if (HighlightAnimationCompleted != null)
            {
                HighlightAnimationCompleted(this, new EventArgs());
            }
        }

        /// <summary>
        /// Carries the selected step's current rectangle from GetRectangle whenever its target
        /// control or the container changes size.
        /// </summary>
        public event EventHandler<EventArgs<Rect>> HighlightRectangleResizeRequest;
        protected void OnHighlightRectangleResizeRequest(Rect size)
        {
            if (HighlightRectangleResizeRequest != null)
            {
                HighlightRectangleResizeRequest(this, new EventArgs<Rect>(size));
            }
        }

        /// <summary>
        /// SelectedUiCulture uses a fallback getter, so the null check only matters if every
        /// fallback returns null.
        /// </summary>
        public event EventHandler<EventArgs<CultureInfo>> CultureChanged;
        private void OnCultureChanged()
        {
            if (CultureChanged != null && this.SelectedUiCulture != null)
            {
                CultureChanged(this, new EventArgs<CultureInfo>(SelectedUiCulture.Culture));
            }
        }

        /// <summary>
        /// Not raised when the selection becomes null, so ending the tour raises TourEnd but no
        /// StepChanged.
        /// </summary>
        public event EventHandler<EventArgs<QuickStartTourStep>> StepChanged;
        private void OnStepChanged()
        {
            if (StepChanged != null && SelectedStep != null)
            {
                StepChanged(this, new EventArgs<QuickStartTourStep>(SelectedStep));
            }
        }

        public event EventHandler TourStart;
        protected void OnTourStart()
        {
            if (TourStart != null)
            {
                TourStart(this, new EventArgs());
            }
        }

        public event EventHandler TourEnd;
        protected void OnTourEnd()
        {
            if (TourEnd != null)
            {
                TourEnd(this, new EventArgs());
            }
        }

        public bool IsPreviousModalMode
        {
            get;
            set;
        }

        public bool HasPreviousUnsavedChanges
        {
            get;
            set;
        }

        public ObservableCollection<QuickStartTourStep> Steps
        {
            get { return this.steps; }
        }

        private QuickStartTourStep selectedStep;
        public QuickStartTourStep SelectedStep
        {
            get
            {
                return this.selectedStep;
            }
            // Protected, so outside callers change the selection only through Start, End and the
            // navigation methods.
            protected set
            {
                // Reference comparison; reassigning the current step raises no events.
                if (this.selectedStep == value)
                    return;

                var prevSelectedStep = selectedStep;
                if (prevSelectedStep != null)
                {
                    // Deselecting unsubscribes the old step from its target's SizeChanged, so only
                    // the selected step follows its target's size.
                    prevSelectedStep.IsSelected = false;
                }

                selectedStep = value;

                if (selectedStep != null)
                {
                    selectedStep.IsSelected = true;
                    // The location must be updated before the animation request below, so that
                    // GetRectangle returns the new target's position. The previous step keeps its
                    // last computed rectangle.
                    selectedStep.UpdateLocation(ContainerControl);
                    selectedStep.UpdateTooltipLocation(ContainerControl);
                }

                // Only transitions between two steps animate. Start (null to first step) and End
                // (step to null) raise no animation request.
                if (prevSelectedStep != null && SelectedStep != null)
                {
                    OnHighlightRectangleAnimationRequest(prevSelectedStep.GetRectangle(), SelectedStep.GetRectangle());
                }

                OnStepChanged();

                OnPropertyChanged("SelectedStep");
            }
        }

        private FrameworkElement containerControl;
        public FrameworkElement ContainerControl
        {
            get
            {
                return this.containerControl;
            }
            // The handler is removed from the old container before the swap and added to the new
            // one. A replaced container then no longer repositions steps, and assigning the same
            // container again does not subscribe twice.
            set
            {
                if (ContainerControl != null)
                {
                    ContainerControl.SizeChanged -= new SizeChangedEventHandler(ContainerControl_SizeChanged);
                }

                containerControl = value;

                if (ContainerControl != null)
                {
                    ContainerControl.SizeChanged += new SizeChangedEventHandler(ContainerControl_SizeChanged);
                }

                OnPropertyChanged("ContainerControl");
            }
        }

        public ObservableCollection<LocalizedPackageInfo> UiCultures
        {
            get { return this.uiCultures; }
        }

        protected LocalizedPackageInfo selectedUiCulture;
        public LocalizedPackageInfo SelectedUiCulture
        {
            // Falls back in order: the explicit selection, then the first entry of UiCultures,
            // then the first package known to LocalizationManager. The last fallback uses First,
            // so at least one package must exist there.
            get { return this.selectedUiCulture ?? UiCultures.FirstOrDefault() ?? LocalizationManager.Current.LocalizedPackages.Values.First(); }
            set
            {
                // Cultures are compared by two-letter language name, not by object. If en-US is
                // current, choosing a package whose culture is en-GB is ignored. Choosing the
                // fallback culture that the getter already returns is ignored as well, and so is
                // null.
                if (value == null || this.SelectedUiCulture.Culture.TwoLetterISOLanguageName ==  value.Culture.TwoLetterISOLanguageName)
                    return;

                this.selectedUiCulture = value;
                OnPropertyChanged("SelectedUiCulture");
                OnCultureChanged();
            }
        }

        /// <summary>
        /// Computed from the step count, which is why Steps_CollectionChanged raises its change
        /// notification.
        /// </summary>
        public bool IsNoUpdateTourView
        {
            get { return Steps.Count == 1; }
        }


        [LocalizableProperty]
        public string ContextMenuTreeIllustration
        {
            get { return "quickstart_ctxmenu.png"; }
        }

        public ObservableCollection<SocialLink> SocialLinks
        {
            get { return this.socialLinks; }
        }

        public QuickStartTourControlVM()
        {
            // Hooked before any step can be added, so every step added later gets its size event
            // wired.
            steps.CollectionChanged += Steps_CollectionChanged;
            BindSocialLinksList();
        }

        public void Start()
        {
            // A second call while a tour is running does nothing. With an empty Steps list,
            // TourStart is still raised but the selection stays null.
            if (SelectedStep != null)
                return;

            OnTourStart();
            SelectedStep = this.Steps.FirstOrDefault();
        }

        public void End()
        {
            // The selection is cleared before TourEnd is raised, so TourEnd handlers already see
            // SelectedStep as null.
            if (SelectedStep == null)
                return;

            SelectedStep = null;
            OnTourEnd();
        }

        public void GoToPreviousStep()
        {
            // IndexOf gives -1 when nothing is selected. The idx > 0 test therefore makes both the
            // first step and the no-selection case do nothing.
            var idx = this.steps.IndexOf(SelectedStep);
            if (idx > 0)
            {
                SelectedStep = this.steps[idx - 1];
            }
        }

        public void GoToNextStep()
        {
            // With no selection idx is -1. For a non-empty list that is below Count - 1, so step 0
            // is selected without raising TourStart. With 3 steps and idx 2, the test 2 < 2 fails
            // and the tour ends. An empty list also reaches End, which then does nothing.
            var idx = this.steps.IndexOf(SelectedStep);
            if (idx < this.steps.Count - 1)
            {
                SelectedStep = this.steps[idx + 1];
            }
            else
            {
                End();
            }
        }

        private void Steps_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (QuickStartTourStep step in e.OldItems)
                {
                    step.TargetControlSizeChanged -= Step_TargetControlSizeChanged;
                }
            }
            if (e.NewItems != null)
            {
                foreach (QuickStartTourStep step in e.NewItems)
                {
                    step.TargetControlSizeChanged += Step_TargetControlSizeChanged;
                }
            }

            // Any add or remove can change whether exactly one step remains.
            OnPropertyChanged("IsNoUpdateTourView");
        }

        private void ContainerControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only the selected step is repositioned; any other step is measured again when it
            // becomes selected.
            if (this.SelectedStep == null)
                return;

            this.SelectedStep.UpdateLocation(ContainerControl);
            // UpdateSize raises the step's TargetControlSizeChanged, which this view model relays
            // as HighlightRectangleResizeRequest.
            this.SelectedStep.UpdateSize();
            this.SelectedStep.UpdateTooltipLocation(ContainerControl);
        }

        private void Step_TargetControlSizeChanged(object sender, EventArgs<Rect> e)
        {
            // Reached both from the selected target's own SizeChanged and from container resizes
            // through UpdateSize.
            OnHighlightRectangleResizeRequest(e.Value);
        }

        protected override void UpdateInternal(CultureInfo culture)
        {
            base.UpdateInternal(culture);
            OnPropertyChanged("UiCultures");
            // Rebuilds the links after each culture update, replacing the SocialLink objects with
            // new ones.
            this.BindSocialLinksList();
        }


        private void BindSocialLinksList()
        {
            // Clearing first means each call leaves exactly three entries, whether it runs from
            // the constructor or after a culture update. LabelKey holds a key, not display text.
            this.SocialLinks.Clear();
            this.SocialLinks.Add(new SocialLink
            {
                LabelKey = "AboutWindow_LinkTwitter",
                Url = ApplicationSettings.TwitterUrl,
                ImageUrl = "twitter_afterinstall.png"
            });
            this.SocialLinks.Add(new SocialLink
            {
                LabelKey = "AboutWindow_LinkFacebook",
                Url = ApplicationSettings.FacebookPageUrl,
                ImageUrl = "facebook_afterinstall.png"
            });
            this.SocialLinks.Add(new SocialLink
            {
                LabelKey = "AboutWindow_LinkTumblr",
                Url = ApplicationSettings.TumblrUrl,
                ImageUrl = "tumblr_afterinstall.png"
            });
        }

        /// <summary>
        /// One tour stop bound to a target control. It keeps the highlight rectangle, with Left and
        /// Top taken from the target's position and Width and Height read live from its size, plus
        /// the box where its tooltip is placed.
        /// </summary>
        public class QuickStartTourStep : BaseLocalizedVM
        {
            public enum StepTypes
            {
                AfterInstall,
                AfterUpdate,
                ContextMenuTree,
                ContextMenuTreeSelectMenu,
                TweakEditorSummary,
                TweakEditorTabActions,
                TweakEditorTabOutput,
                SaveChanges,
                TourEnd
            }

            public event EventHandler<EventArgs<Rect>> TargetControlSizeChanged;
            protected void OnTargetControlSizeChanged()
            {
                if (TargetControlSizeChanged != null)
                {
                    // Left and Top in the rectangle are the last values stored by UpdateLocation,
                    // while Width and Height are the target's current size.
                    TargetControlSizeChanged(this, new EventArgs<Rect>(GetRectangle()));
                }
            }

            public FrameworkElement TargetControl
            {
                get;
                private set;
            }

            public StepTypes StepType
            {
                get;
                private set;
            }

            protected bool isSelected;
            public bool IsSelected
            {
                get
                {
                    return isSelected;
                }
                // The equality guard keeps the SizeChanged subscription single. Selecting
                // subscribes through Activate, and deselecting unsubscribes through Deactivate.
                set
                {
                    if (isSelected == value)
                        return;

                    isSelected = value;
                    if (IsSelected)
                    {
                        Activate();
                    }
                    else
                    {
                        Deactivate();
                    }

                    OnPropertyChanged("IsSelected");
                }
            }

            public bool IsTooltipAutoHeightEnabled
            {
                get
                {
                    // For these two step types, UpdateTooltipLocation sets the tooltip height to
                    // the target's height.
                    return StepType == QuickStartTourStep.StepTypes.TweakEditorTabActions || StepType == QuickStartTourStep.StepTypes.TweakEditorTabOutput;
                }
            }

            public bool IsHorizontalAutoLocation
            {
                get
                {
                    // SaveChanges is the only step type that places its tooltip above or below the
                    // target; all other types place it to the left or right.
                    return StepType != QuickStartTourStep.StepTypes.SaveChanges;
                }
            }

            protected double left;
            public double Left
            {
                get
                {
                    return left;
                }
                set
                {
                    this.left = value;
                    OnPropertyChanged("Left");
                }
            }

            protected double top;
            public double Top
            {
                get
                {
                    return top;
                }
                set
                {
                    this.top = value;
                    OnPropertyChanged("Top");
                }
            }

            public double Width
            {
                get
                {
                    // Read live from ActualWidth, not stored, so UpdateSize only needs to raise
                    // the change notification.
                    if (TargetControl == null)
                        return 0;
                    return this.TargetControl.ActualWidth;
                }
            }

            public double Height
            {
                get
                {
                    if (TargetControl == null)
                        return 0;
                    return this.TargetControl.ActualHeight;
                }
            }

            protected double tooltipLeft;
            public double TooltipLeft
            {
                get
                {
                    return tooltipLeft;
                }
                set
                {
                    this.tooltipLeft = value;
                    OnPropertyChanged("TooltipLeft");
                }
            }

            protected double tooltipTop;
            public double TooltipTop
            {
                get
                {
                    return tooltipTop;
                }
                set
                {
                    this.tooltipTop = value;
                    OnPropertyChanged("TooltipTop");
                }
            }

            /// <summary>
            /// The 700 by 525 defaults remain for step types the constructor switch does not
            /// handle: AfterInstall, AfterUpdate and TourEnd. TweakEditorTabActions and
            /// TweakEditorTabOutput keep the 525 height until auto height replaces it.
            /// </summary>
            protected double tooltipWidth = 700;
            public double TooltipWidth
            {
                get
                {
                    return tooltipWidth;
                }
                set
                {
                    this.tooltipWidth = value;
                    OnPropertyChanged("TooltipWidth");
                }
            }

            protected double tooltipHeight = 525;
            public double TooltipHeight
            {
                get
                {
                    return tooltipHeight;
                }
                set
                {
                    this.tooltipHeight = value;
                    OnPropertyChanged("TooltipHeight");
                }
            }

            public QuickStartTourStep(FrameworkElement target, QuickStartTourStep.StepTypes stepType)
            {
                this.TargetControl = target;
                this.StepType = stepType;

                switch (StepType)
                {
                    case StepTypes.ContextMenuTree:
                        TooltipWidth = 700;
                        TooltipHeight = 525;
                        break;
                    case StepTypes.ContextMenuTreeSelectMenu:
                        TooltipWidth = 700;
                        TooltipHeight = 340;
                        break;
                    case StepTypes.TweakEditorSummary:
                        TooltipWidth = 340;
                        TooltipHeight = 420;
                        break;
                    case StepTypes.TweakEditorTabActions:
                        TooltipWidth = 340;
                        break;
                    case StepTypes.TweakEditorTabOutput:
                        TooltipWidth = 340;
                        break;
                    case StepTypes.SaveChanges:
                        TooltipWidth = 500;
                        TooltipHeight = 400;
                        break;
                }
            }

            /// <summary>
            /// Left and Top change only through UpdateLocation, so the rectangle is only as current
            /// as the last call to it.
            /// </summary>
            public Rect GetRectangle()
            {
                return new Rect(Left, Top, Width, Height);
            }

            public void UpdateLocation(FrameworkElement container)
            {
                if (container == null || TargetControl == null)
                    return;

                // Maps the target's top-left corner into the container's coordinate space.
                var transform = TargetControl.TranslatePoint(new Point(0, 0), container);
                Left = transform.X;
                Top = transform.Y;
            }

            /// <summary>
            /// Places the tooltip beside the target and clamps it inside the container with a
            /// 10-unit margin. Targets without horizontal auto placement get a tooltip above or
            /// below instead.
            /// </summary>
            public void UpdateTooltipLocation(FrameworkElement container)
            {
                if (container == null || TargetControl == null)
                    return;

                var transform = TargetControl.TranslatePoint(new Point(0, 0), container);

                double left = 0;
                double top = 0;
                if (IsHorizontalAutoLocation)
                {
                    if (this.IsTooltipAutoHeightEnabled)
                    {
                        TooltipHeight = TargetControl.ActualHeight;
                    }
                    // horizontal location
                    if (transform.X + this.Width <= container.ActualWidth / 2)
                    {
                        // The target lies in the left half, so the tooltip goes 20 units to its
                        // right. Example: a 1000-wide container, a target at X=100 that is 200
                        // wide, and a 700-wide tooltip give 320. Since 320 + 700 > 1000, left is
                        // pulled back to 1000 - 700 - 10 = 290.
                        left = transform.X + TargetControl.ActualWidth + 20;
                        if (left + TooltipWidth > container.ActualWidth)
                        {
                            left = container.ActualWidth - TooltipWidth - 10;
                        }
                    }
                    else
                    {
                        // The target lies in the right half, so the tooltip goes 20 units to its
                        // left. If that is negative, it is pinned at 10.
                        left = transform.X - 20 - TooltipWidth;
                        if (left < 0)
                        {
                            left = 10;
                        }
                    }

                    // vertical location
                    double targetVerticalCenter = transform.Y + TargetControl.ActualHeight / 2;
                    // The tooltip is centred on the target, clamped at the bottom and then at the
                    // top, so the top clamp wins when the tooltip is taller than the container.
                    // Example: container height 600, tooltip 525 and target centre 500 give 237.5.
                    // Because 762.5 > 600, top becomes 65.
                    top = targetVerticalCenter - TooltipHeight / 2;
                    if (top + TooltipHeight > container.ActualHeight)
                    {
                        top = container.ActualHeight - TooltipHeight - 10;
                    }
                    if (top < 0)
                    {
                        top = 10;
                    }
                }
                else
                {
                    // horizontal location
                    double targetHorizontalCenter = transform.X + TargetControl.ActualWidth / 2;
                    // Centred on the target, then clamped right and left the same way.
                    left = targetHorizontalCenter - (TooltipWidth / 2);
                    if (left + TooltipWidth > container.ActualWidth)
                    {
                        left = container.ActualWidth - TooltipWidth - 10;
                    }
                    if (left < 0)
                    {
                        left = 10;
                    }
                    
                    // vertical location
                    if (transform.Y + this.Height <= container.ActualHeight / 2)
                    {
                        // A target in the upper half gets the tooltip 20 units below it; otherwise
                        // it goes 20 units above, pinned at 10 if negative.
                        top = transform.Y + TargetControl.ActualHeight + 20;
                        if (top + TooltipHeight > container.ActualHeight)
                        {
                            top = container.ActualHeight - TooltipHeight - 10;
                        }
                    }
                    else
                    {
                        top = transform.Y - 20 - TooltipHeight;
                        if (top < 0)
                        {
                            top = 10;
                        }
                    }
                }

                // Both values are assigned only after the whole computation, so bindings never see
                // a half-updated position.
                TooltipLeft = left;
                TooltipTop = top;
            }

            /// <summary>
            /// Width and Height are computed properties, so only notifications are needed, followed
            /// by the resize event carrying the new rectangle.
            /// </summary>
            public void UpdateSize()
            {
                OnPropertyChanged("Width");
                OnPropertyChanged("Height");
                OnTargetControlSizeChanged();
            }

            private void Activate()
            {
                if (TargetControl == null)
                    return;
                TargetControl.SizeChanged += TargetControl_SizeChanged;
            }

            private void Deactivate()
            {
                if (TargetControl == null)
                    return;
                TargetControl.SizeChanged -= TargetControl_SizeChanged;
            }

            private void TargetControl_SizeChanged(object sender, SizeChangedEventArgs e)
            {
                // Only attached while the step is selected, through Activate.
                UpdateSize();
            }
        }

        /// <summary>
        /// LabelKey is a localization key, and ImageUrl resolves to a file in the editor's button
        /// images folder.
        /// </summary>
        public class SocialLink
        {
            public string LabelKey
            {
                get;
                set;
            }

            public string Url
            {
                get;
                set;
            }

            private string imageUrl;
            public string ImageUrl
            {
                get
                {
                    // Prefixes a WPF component resource path. For example,
                    // "twitter_afterinstall.png" becomes
                    // "/Ixviro.Cooltweak.Editor;component/Resources/images/buttons/twitter_afterinstall.png".
                    return "/Ixviro.Cooltweak.Editor;component/Resources/images/buttons/" + imageUrl;
                }
                set
                {
                    imageUrl = value;
                }
            }
        }
    }
}
