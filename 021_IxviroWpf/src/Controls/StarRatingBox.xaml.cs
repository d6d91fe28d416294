/*
 * Implements a star rating control that spreads Value across a row of StarRatingItem children in
 * spStars, each star taking up to its own Maximum of what remains. Any change to Value or
 * StarCount rebuilds the whole row through UpdateStars, while brush changes are pushed to the
 * existing items. Hovering a star previews the running total up to that star with IsHover set, so
 * HoverReferenceValue keeps the committed value that mouse leave restores. A click or key press
 * commits through the private SetCurrentValue(double), which also raises ValueSelected. Value and
 * StarCount are both coerced into [Minimum, Maximum].
 */
namespace Ixviro.Wpf.Controls {
    using System;
    using System.CodeDom.Compiler;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media;

    /// <summary>
    /// Interaction logic for StarRatingBox.xaml
    /// </summary>
    public partial class StarRatingBox : UserControl, IComponentConnector {
        #region ValueSelected
        /// <summary>
        /// Backing delegate for ValueSelected, invoked through OnValueSelected.
        /// </summary>
        private EventHandler valueSelected;

        /// <summary>
        /// Within this class it is raised only by the private SetCurrentValue(double), so it fires
        /// on a click or key commit and not on hover previews or direct assignments to Value.
        /// </summary>
        public event EventHandler ValueSelected {
            add => this.valueSelected += value;
            remove => this.valueSelected -= value;
        }

        protected void OnValueSelected() => this.valueSelected?.Invoke(this, new EventArgs());
        #endregion

        #region Private Properties
        /// <summary>
        /// The committed value that Star_MouseLeave restores after a hover preview; OnValueChanged
        /// updates it whenever IsHover is false, and SetCurrentValue(double) also updates it.
        /// </summary>
        private double HoverReferenceValue { get; set; }
        /// <summary>
        /// True while Value holds a hover preview; it must be set before Value changes, because
        /// OnValueChanged reads it to decide whether to overwrite HoverReferenceValue.
        /// </summary>
        private bool IsHover { get; set; }
        #endregion

        #region Public Properties
        public Brush StarBackground {
            get => (Brush)GetValue(StarBackgroundProperty);
            set => SetValue(StarBackgroundProperty, value);
        }

        public Brush StarEmptyBackground {
            get => (Brush)GetValue(StarEmptyBackgroundProperty);
            set => SetValue(StarEmptyBackgroundProperty, value);
        }

        public Brush StarBorder {
            get => (Brush)GetValue(StarBorderProperty);
            set => SetValue(StarBorderProperty, value);
        }

        public double Value {
            get => (double)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public int StarCount {
            get => (int)GetValue(StarCountProperty);
            set => SetValue(StarCountProperty, value);
        }

        public int Maximum {
            get => (int)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        public int Minimum {
            get => (int)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }
        #endregion

        #region Dependency Properties
        public static readonly DependencyProperty StarBackgroundProperty =
    DependencyProperty.Register("StarBackground", typeof(Brush), typeof(StarRatingBox), new FrameworkPropertyMetadata(Brushes.Yellow, OnStarBackgroundChanged));

        public static readonly DependencyProperty StarEmptyBackgroundProperty =
            DependencyProperty.Register("StarEmptyBackground", typeof(Brush), typeof(StarRatingBox), new FrameworkPropertyMetadata(Brushes.White, OnStarEmptyBackgroundChanged));

        public static readonly DependencyProperty StarBorderProperty =
            DependencyProperty.Register("StarBorder", typeof(Brush), typeof(StarRatingBox), new FrameworkPropertyMetadata(Brushes.Red, OnStarBorderChanged));

        /// <summary>
        /// CoerceValueValue clamps Value, and every effective change rebuilds the stars.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(StarRatingBox),
                new FrameworkPropertyMetadata(0.0, OnValueChanged, CoerceValueValue));

        /// <summary>
        /// With the default bounds of 1 and 5, setting StarCount to 8 yields 5 stars.
        /// </summary>
        public static readonly DependencyProperty StarCountProperty =
            DependencyProperty.Register("StarCount", typeof(int), typeof(StarRatingBox),
                new FrameworkPropertyMetadata(5, OnStarCountChanged, CoerceStarCountValue));

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(int), typeof(StarRatingBox),
                new FrameworkPropertyMetadata(5, OnBoundsChanged));

        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(int), typeof(StarRatingBox),
                new FrameworkPropertyMetadata(1, OnBoundsChanged));

        /// <summary>
        /// Re-runs coercion so StarCount and Value stay inside new bounds; for example, lowering
        /// Maximum to 3 turns a Value of 4 into 3 and a StarCount of 5 into 3.
        /// </summary>
        private static void OnBoundsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            d.CoerceValue(StarCountProperty);
            d.CoerceValue(ValueProperty);
        }
        #endregion

        #region Constructor
        public StarRatingBox() {
            // InitializeComponent creates spStars, so it must run before UpdateStars builds the
            // initial row.
            this.InitializeComponent();
            UpdateStars(this);
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Discards and recreates every star instead of updating values in place; items copy their
        /// brushes and their share of Value at construction.
        /// </summary>
        private static void UpdateStars(StarRatingBox ratingsControl) {
            int i = 0;
            StarRatingItem star = null;
            double value = ratingsControl.Value;
            // Handlers are detached from the old items before clearing, so the discarded stars no
            // longer call back into this control.
            foreach(UIElement item in ratingsControl.spStars.Children) {
                StarRatingItem ratingItem = (StarRatingItem)item;

                ratingItem.PreviewMouseDown -= ratingsControl.Star_PreviewMouseDown;
                ratingItem.MouseEnter -= ratingsControl.Star_MouseEnter;
                ratingItem.MouseLeave -= ratingsControl.Star_MouseLeave;
            }
            ratingsControl.spStars.Children.Clear();

            while(i < ratingsControl.StarCount) {
                StarRatingItem ratingItem = new StarRatingItem();
                ratingItem.Cursor = Cursors.Hand;
                // Brushes are copied at build time; a later Background change reaches the stars
                // only on the next rebuild, whereas the Star brushes are also pushed by their
                // change handlers.
                ratingItem.Background = ratingsControl.Background;
                ratingItem.StarBackground = ratingsControl.StarBackground;
                ratingItem.StarEmptyBackground = ratingsControl.StarEmptyBackground;
                ratingItem.StarBorder = ratingsControl.StarBorder;
                ratingItem.Margin = new Thickness(0, 0, 2, 0);
                ratingItem.StarWidth = 16;
                ratingItem.StarHeight = 16;
                // Tag stores the 1-based position, which GetStarTotalValue uses as the number of
                // stars to sum.
                ratingItem.Tag = (i + 1);
                star = ratingItem;
                star.PreviewMouseDown += ratingsControl.Star_PreviewMouseDown;
                star.MouseEnter += ratingsControl.Star_MouseEnter;
                star.MouseLeave += ratingsControl.Star_MouseLeave;

                // Each star takes the smaller of the remaining value and its own Maximum, or 0
                // once nothing remains; if every item's Maximum is 1, a Value of 2.5 gives 1, 1,
                // 0.5, 0, 0.
                if(value > star.Maximum) {
                    star.Value = star.Maximum;
                }
                else if(value > 0) {
                    star.Value = value;
                }
                else {
                    star.Value = 0;
                }

                // The remainder can go negative, which leaves every later star at 0.
                value -= star.Maximum;
                ratingsControl.spStars.Children.Insert(i, star);
                ++i;
            }
        }

        /// <summary>
        /// Sums the Maximum of the given star and all stars before it; if each item's Maximum is 1,
        /// the third star yields 3. A null star yields 0.
        /// </summary>
        private double GetStarTotalValue(StarRatingItem star) {
            if(star == null) {
                return 0.0;
            }

            int endIndex = (int)(star.Tag);
            var total = 0.0;
            for(int index = 0; index < endIndex; index++) {
                StarRatingItem ratingItem = spStars.Children[index] as StarRatingItem;
                total += ratingItem.Maximum;
            }
            return total;
        }

        /// <summary>
        /// OnValueChanged runs synchronously inside SetCurrentValue and reads IsHover, hence the
        /// order; SetCurrentValue changes the value without replacing a binding on Value, and
        /// coercion may alter the stored number.
        /// </summary>
        private void UpdateCurrentValue(double value, bool rolloverEffect) {
            IsHover = rolloverEffect;
            this.SetCurrentValue(ValueProperty, value);
        }

        /// <summary>
        /// Committing with IsHover false lets OnValueChanged copy the new Value into
        /// HoverReferenceValue.
        /// </summary>
        private void SetCurrentValue(double val) {
            UpdateCurrentValue(val, false);
            // Needed when a hover already moved Value to the same total: the click then changes
            // nothing, OnValueChanged does not run, and without this line mouse leave would
            // restore the older value.
            HoverReferenceValue = val;
            OnValueSelected();
        }
        #endregion

        #region Static Event Handlers
        /// <summary>
        /// Pushes the new brush to existing stars; stars built later read the property in
        /// UpdateStars.
        /// </summary>
        private static void OnStarBackgroundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            StarRatingBox star = (StarRatingBox)d;

            foreach(UIElement child in star.spStars.Children) {
                StarRatingItem ratingItem = (StarRatingItem)child;
                ratingItem.StarBackground = (Brush)e.NewValue;
            }
        }

        private static void OnStarEmptyBackgroundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            StarRatingBox star = (StarRatingBox)d;

            foreach(UIElement child in star.spStars.Children) {
                StarRatingItem ratingItem = (StarRatingItem)child;
                ratingItem.StarEmptyBackground = (Brush)e.NewValue;
            }
        }

        private static void OnStarBorderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            StarRatingBox star = (StarRatingBox)d;

            foreach(UIElement child in star.spStars.Children) {
                StarRatingItem ratingItem = (StarRatingItem)child;
                ratingItem.StarBorder = (Brush)e.NewValue;
            }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            StarRatingBox ratingsControl = (StarRatingBox)d;

            ratingsControl.CoerceValue(MinimumProperty);
            ratingsControl.CoerceValue(MaximumProperty);

            // Outside a hover preview, any new Value, whether set in code or committed, becomes
            // the value to restore on mouse leave.
            if(!ratingsControl.IsHover) {
                ratingsControl.HoverReferenceValue = ratingsControl.Value;
            }

            UpdateStars(ratingsControl);
        }

        /// <summary>
        /// Maximum is applied before Minimum, so if Minimum exceeds Maximum the result is Minimum;
        /// with bounds 1 and 5, 0 becomes 1 and 7.5 becomes 5.
        /// </summary>
        private static object CoerceValueValue(DependencyObject d, object value) {
            StarRatingBox StarRatingBox = (StarRatingBox)d;
            double val = (double)value;

            if(val > StarRatingBox.Maximum) {
                val = StarRatingBox.Maximum;
            }

            if(val < StarRatingBox.Minimum) {
                val = StarRatingBox.Minimum;
            }

            return val;
        }

        private static void OnStarCountChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            d.CoerceValue(MinimumProperty);
            d.CoerceValue(MaximumProperty);
            // update all the stars
            UpdateStars((StarRatingBox)d);
        }

        /// <summary>
        /// Minimum is checked first, so if Minimum exceeds Maximum the result is Maximum.
        /// </summary>
        private static object CoerceStarCountValue(DependencyObject d, object value) {
            int StarHolder = (int)value;

            var sr = (StarRatingBox)d;

            if(StarHolder < sr.Minimum) {
                return sr.Minimum;
            }

            if(StarHolder > sr.Maximum) {
                return sr.Maximum;
            }

            return StarHolder;
        }

        private void StarRatingBox_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e) {
        }

        private void StarRatingBox_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e) {
        }

        /// <summary>
        /// Commits the total up to the clicked star; ignored while the control is disabled.
        /// </summary>
        private void Star_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            double val;
            if(!this.IsEnabled) {
                return;
            }

            StarRatingItem star = sender as StarRatingItem;
            val = GetStarTotalValue(star);

            SetCurrentValue(val);
        }

        /// <summary>
        /// Previews the total up to the hovered star without committing it.
        /// </summary>
        private void Star_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e) {
            double target;
            if(!this.IsEnabled) {
                return;
            }

            StarRatingItem item = sender as StarRatingItem;
            target = GetStarTotalValue(item);

            UpdateCurrentValue(target, true);
        }

        /// <summary>
        /// Reverts any hover preview to the committed value.
        /// </summary>
        private void Star_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e) {
            if(!this.IsEnabled) {
                return;
            }

            UpdateCurrentValue(HoverReferenceValue, false);
        }

        /// <summary>
        /// Digits set an absolute value, End maps to 9, Home and 0 map to 0, and Left or Right step
        /// by 1 from the current Value; the result is still coerced, so with bounds 1 and 5,
        /// pressing 9 gives 5 and Left at Value 1 stays at 1.
        /// </summary>
        private void StarRatingBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            double? target;
            target = null;
            switch(e.Key) {
                case Key.End:
                case Key.NumPad9:
                case Key.D9:
                target = 9;
                break;

                case Key.NumPad8:
                case Key.D8:
                target = 8;
                break;

                case Key.NumPad7:
                case Key.D7:
                target = 7;
                break;

                case Key.NumPad6:
                case Key.D6:
                target = 6;
                break;

                case Key.NumPad5:
                case Key.D5:
                target = 5;
                break;

                case Key.NumPad4:
                case Key.D4:
                target = 4;
                break;

                case Key.NumPad3:
                case Key.D3:
                target = 3;
                break;

                case Key.NumPad2:
                case Key.D2:
                target = 2;
                break;

                case Key.NumPad1:
                case Key.D1:
                target = 1;
                break;

                case Key.Left:
                target = Value - 1;
                break;

                case Key.Right:
                target = Value + 1;
                break;

                case Key.Home:
                case Key.NumPad0:
                case Key.D0:
                target = 0d;
                break;
            }

            // Keys not listed above leave the value untouched.
            if(target == null) {
                return;
            }

            SetCurrentValue(target.Value);
        }
        #endregion
    }
}
