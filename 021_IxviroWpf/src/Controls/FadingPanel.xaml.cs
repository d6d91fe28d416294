/*
 * Shows or hides the panel with an opacity fade. A change to IsVisible reaches SetVisibility,
 * either through the CLR setter or the property-changed callback. SetVisibility makes the panel
 * visible, takes the "fadingAnimation" storyboard from resources, rewrites its timing and Opacity
 * range from AnimationDuration and MinOpacity, and starts it. Storyboard_Completed then settles
 * the final Visibility, collapsing the panel only after a fade-out to an opacity of zero.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Ixviro.Wpf.Controls
{
    /// <summary>
    ///     Interaction logic for FadingPanel.xaml
    /// </summary>
    public partial class FadingPanel : UserControl
    {
        #region Properties

        public static readonly DependencyProperty InnerContentProperty =
            DependencyProperty.Register("InnerContent", typeof(UIElement), typeof(FadingPanel), new UIPropertyMetadata(null, InnerContentPropertyChanged));

        #region InnerContent

        public UIElement InnerContent
        {
            get
            {
                return GetValue(InnerContentProperty) as UIElement;
            }
            set
            {
                SetValue(InnerContentProperty, value);
            }
        }

        #endregion

        #region IsVisible

        public static readonly DependencyProperty IsVisibleProperty =
            DependencyProperty.Register("IsVisible", typeof(bool), typeof(FadingPanel), new UIPropertyMetadata(false, IsVisiblePropertyChanged));

        public bool IsVisible
        {
            get
            {
                return (bool)GetValue(IsVisibleProperty);
            }
            set
            {
                if (IsVisible != value)
                {
                    SetValue(IsVisibleProperty, value);
                    SetVisibility(value);
                }
            }
        }

        #endregion

        #region AnimationDuration

        public static readonly DependencyProperty AnimationDurationProperty =
            DependencyProperty.Register("AnimationDuration", typeof(double), typeof(FadingPanel), new UIPropertyMetadata(500.0));

        public double AnimationDuration
        {
            get
            {
                return (double)GetValue(AnimationDurationProperty);
            }
            set
            {
                // Only this setter guards the value: zero or negative input becomes 1000 ms rather
                // than the 500 ms default. For example, setting -5 stores 1000. Values set through
                // bindings or SetValue skip this check.
                SetValue(AnimationDurationProperty, value > 0 ? value : 1000);
            }
        }

        #endregion

        #region MinOpacity

        public static readonly DependencyProperty MinOpacityProperty =            
            DependencyProperty.Register("MinOpacity", typeof(double), typeof(FadingPanel), new UIPropertyMetadata(0.0));

        public double MinOpacity 
        {
            get
            {
                return (double)GetValue(MinOpacityProperty);
            }
            set
            {
                // Clamps the value into 0..1: -0.2 becomes 0, 0.4 stays 0.4, and 3 becomes 1. As
                // with AnimationDuration, only the CLR setter applies this clamp.
                SetValue(MinOpacityProperty, value > 0 ? value < 1 ? value : 1 : 0);
            }
        }

        #endregion
        #endregion

        #region CTOR

        public FadingPanel()
        {
            InitializeComponent();
            // this ensures the content we add on inner panel will be visible
            // even min opacity is 0
            Visibility = (this.IsVisible || MinOpacity > 0) ? Visibility.Visible : Visibility.Collapsed;
        } 
        #endregion

        #region Event Handlers

        private static void InnerContentPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void IsVisiblePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            FadingPanel f = obj as FadingPanel;
            if (f != null)
            {
                // Covers changes made through bindings, styles or SetValue, which never pass
                // through the CLR setter.
                f.SetVisibility((bool)e.NewValue);
            }
        }

        #region Storyboard Completed

        private void Storyboard_Completed(object sender, EventArgs e)
        {
            // Runs after the fade has finished, so the IsVisible value at that moment decides the
            // final state.
            if (IsVisible)
            {
                Visibility = Visibility.Visible;
            }
            
            // if we are not fadin
            else 
            {
                // if min opacity is greater then 0
                if (MinOpacity > 0)
                {
                    // let it be visible
                    Visibility = Visibility.Visible;
                }
                else
                {
                    // Collapsed only when the panel has faded fully out, so a hidden panel takes
                    // no layout space. With a non-zero MinOpacity the panel stays visible and
                    // dimmed instead.
                    Visibility = Visibility.Collapsed;
                }
            }
        } 
        #endregion

        #endregion

        #region Methods

        private void SetVisibility(bool isShowing)
        {
            // The panel must be visible before the storyboard starts, otherwise a fade-in from a
            // collapsed state would not be seen.
            Visibility = Visibility.Visible;
            // FindResource throws if no resource with this key can be found.
            var storyboard = (Storyboard)FindResource("fadingAnimation");

            var timelines = storyboard.Children;
            foreach (var timeline in timelines)
            {
                var t = timeline as DoubleAnimation;
                // Children that are not DoubleAnimations keep their own settings.
                if (t == null)
                {
                    continue;
                }

                t.Duration = new Duration(TimeSpan.FromMilliseconds(AnimationDuration));
                var target = Storyboard.GetTargetProperty(t);
                // Every DoubleAnimation gets the new duration, but only the one targeting Opacity
                // gets a new From/To range. For example, with MinOpacity 0.3, showing animates 0.3
                // to 1 and hiding animates 1 to 0.3.
                if (target.Path == "Opacity")
                {
                    t.From = isShowing ? MinOpacity : 1;
                    t.To = isShowing ? 1 : MinOpacity;
                }
            }
            // Starting the same storyboard again replaces a fade that is still running, so the new
            // From/To values apply at once.
            BeginStoryboard(storyboard);
        }
        #endregion
    }
}
