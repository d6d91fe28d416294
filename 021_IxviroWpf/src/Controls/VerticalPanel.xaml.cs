/*
 * Animates a vertical panel open and closed by driving the Height of RollingPanel and the Opacity
 * of its content from a shared XAML storyboard resource named "storyboard". The content's measured
 * height is kept in initialContentHeight, refreshed from ContentPanel.ActualHeight on load, on
 * size change and when InnerContent is set. Changing IsExpanded rewrites the storyboard's
 * DoubleAnimations to run 0 to that height (and opacity 0 to 1), or the reverse. While expanded, a
 * change in measured height animates the panel from the old height to the new one with opacity
 * held at 1.
 */
namespace Ixviro.Wpf.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using System;

    partial class VerticalPanel
    {
        public static readonly DependencyProperty AnimationDurationProperty;
        static VerticalPanel()
        {
            // Durations are in milliseconds and default to 1000.
            AnimationDurationProperty = DependencyProperty.Register("AnimationDuration", typeof(double), typeof(VerticalPanel), new UIPropertyMetadata(1000.0));

            InnerContentProperty = DependencyProperty.Register("InnerContent",
                typeof(UIElement), typeof(VerticalPanel), new UIPropertyMetadata(null, InnerContentPropertyChanged));

            IsExpandedProperty = DependencyProperty.Register("IsExpanded",
                typeof(bool), typeof(VerticalPanel), new UIPropertyMetadata(false, IsExpandedPropertyChanged));
        }

        #region Dependency Properties

        public static readonly DependencyProperty InnerContentProperty;
        public UIElement InnerContent
        {
            get { return (UIElement)GetValue(InnerContentProperty); }
            set
            {
                SetValue(InnerContentProperty, value);
                UpdateInitialContentHeight();
            }
        }

        public static readonly DependencyProperty IsExpandedProperty;
        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set
            {
                // Setting the current value again does not restart the animation.
                if (IsExpanded != value)
                {
                    SetValue(IsExpandedProperty, value);
                    SetExpansionState(value);
                }
            }
        }

        public double AnimationDuration
        {
            get { return (double)GetValue(AnimationDurationProperty); }
            set
            {
                // A zero or negative duration is stored as 1000, so -5 becomes 1000 ms.
                SetValue(AnimationDurationProperty, value > 0.0 ? value : 1000.0);
            }
        }

        /// <summary>
        /// Last measured ActualHeight of ContentPanel; it is the height the panel opens to.
        /// </summary>
        protected double initialContentHeight { get; private set; }

        #endregion

        public VerticalPanel()
        {
            InitializeComponent();
        }

        private void UpdateInitialContentHeight()
        {
            // The previous measurement is kept so a resize can be animated from the old height to
            // the new one.
            var buffer = initialContentHeight;

            initialContentHeight = ContentPanel.ActualHeight;

            // While collapsed, the height is pinned at 0, but the new measurement is still
            // recorded for the next expansion.
            if (!IsExpanded)
            {
                RollingPanel.Height = 0;
                return;
            }

            // Unchanged heights and zero heights, such as content not yet laid out, start no
            // animation.
            if (buffer != initialContentHeight && initialContentHeight > 0)
            {
                UpdateExpandedHeight(buffer, initialContentHeight);
            }
        }

        private void SetExpansionState(bool isExpansion)
        {
            // FindResource throws if the resource is missing; the same storyboard is reused, so
            // its children are rewritten before each run.
            var storyboard = (Storyboard)FindResource("storyboard");

            foreach (var item in storyboard.Children)
            {
                var animation = item as DoubleAnimation;

                if (animation == null)
                {
                    continue;
                }

                // Animations are matched by their target path string; any other animation only
                // gets its duration updated.
                var targetProperty = Storyboard.GetTargetProperty(animation).Path;

                if (targetProperty == "(UIElement.Height)")
                {
                    // With a measured height of 150, expanding runs 0 to 150 and collapsing runs
                    // 150 to 0.
                    animation.From = isExpansion ? 0 : initialContentHeight;
                    animation.To = isExpansion ? initialContentHeight : 0;
                }

                if (targetProperty == "(UIElement.Opacity)")
                {
                    animation.From = isExpansion ? 0 : 1;
                    animation.To = isExpansion ? 1 : 0;
                }

                animation.Duration = new Duration(TimeSpan.FromMilliseconds(AnimationDuration));
            }

            // SnapshotAndReplace replaces any animation still running on these properties, so a
            // toggle midway does not stack two runs.
            this.BeginStoryboard(storyboard, HandoffBehavior.SnapshotAndReplace);
        }

        private void UpdateExpandedHeight(double from, double to)
        {
            if (IsExpanded)
            {
                var storyboard = (Storyboard)FindResource("storyboard");

                foreach (var item in storyboard.Children)
                {
                    var animation = item as DoubleAnimation;

                    if (animation == null)
                    {
                        continue;
                    }

                    var targetProperty = Storyboard.GetTargetProperty(animation).Path;

                    if (targetProperty == "(UIElement.Height)")
                    {
                        animation.From = from;
                        animation.To = to;
                    }

                    if (targetProperty == "(UIElement.Opacity)")
                    {
                        // Opacity stays at 1 so the content does not fade while only its height
                        // changes.
                        animation.From = 1f;
                        animation.To = 1f;
                    }

                    animation.Duration = new Duration(TimeSpan.FromMilliseconds(AnimationDuration));
                }

                this.BeginStoryboard(storyboard, HandoffBehavior.SnapshotAndReplace);
            }
        }

        #region Trigger Callbacks

        private static void InnerContentPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Runs for every change to IsExpanded, including changes made through bindings or styles
        /// that bypass the CLR setter.
        /// </summary>
        private static void IsExpandedPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var self = obj as VerticalPanel;

            if (self != null)
            {
                self.SetExpansionState((bool)e.NewValue);
            }
        }

        #endregion

        /// <summary>
        /// Loaded gives the first measurement once layout has run.
        /// </summary>
        private void ContentPanel_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateInitialContentHeight();
        }

        /// <summary>
        /// Keeps initialContentHeight current as the content grows or shrinks.
        /// </summary>
        private void ContentPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateInitialContentHeight();
        }
    }
}
