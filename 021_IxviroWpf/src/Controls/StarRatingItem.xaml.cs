/*
 * Draws one rating star whose filled share follows Value, by driving the XAML elements gdStar and
 * mask from code. gdStar is clipped to StarWidth by StarHeight, and mask is shifted right by Value
 * times StarWidth pixels. Before OnValueChanged moves mask, CoerceValueValue clamps Value into
 * Minimum..Maximum, which is 0..1 by default. A size change goes through OnStarSizeChanged, which
 * rebuilds the clip and recomputes the same shift. The control is its own DataContext, so XAML
 * bindings without an explicit source resolve against these properties.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Ixviro.Wpf.Controls
{
    /// <summary>
    /// StarRatingItem.xaml etkileşim mantığı
    /// </summary>
    public partial class StarRatingItem : UserControl, INotifyPropertyChanged
    {
        #region NotifyPropertyChanged

        /// <summary>
        /// The property changed event
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Call this to fire a <see cref="E:PropertyChanged" /> event for a property that changed.
        /// </summary>
        /// <param name="property">The changed property.</param>
        private void OnPropertyChanged(string property)
        {
            // With no subscribers the event field is null, so nothing is raised.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

        #endregion

        #region Property

        /// <summary>
        /// Default side length in pixels. It is the default of both StarWidth and StarHeight, the
        /// size of the first clip, and the base of ScaleRatio.
        /// </summary>
        private const int StartDefaultSize = 12;
        /// <summary>
        /// Computed on every read and never raised through PropertyChanged. For example, a
        /// StarWidth of 24 gives 24 / 12 = 2.0, and the default width of 12 gives 1.0.
        /// </summary>
        public double ScaleRatio { get { return StarWidth / (double)StartDefaultSize; } }
        public int StarWidth
        {
            get { return (int)GetValue(StarWidthProperty); }
            set { SetValue(StarWidthProperty, value); }
        }
        public int StarHeight
        {
            get { return (int)GetValue(StarHeightProperty); }
            set { SetValue(StarHeightProperty, value); }
        }
        /// <summary>
        /// Width and height share OnStarSizeChanged, so changing either one rebuilds the clip from
        /// both current values.
        /// </summary>
        public static readonly DependencyProperty StarWidthProperty = DependencyProperty.Register("StarWidth", typeof(int), typeof(StarRatingItem), new FrameworkPropertyMetadata(StartDefaultSize, new PropertyChangedCallback(OnStarSizeChanged)));
        public static readonly DependencyProperty StarHeightProperty = DependencyProperty.Register("StarHeight", typeof(int), typeof(StarRatingItem), new FrameworkPropertyMetadata(StartDefaultSize, new PropertyChangedCallback(OnStarSizeChanged)));




        public Brush StarBackground
        {
            get { return (Brush)GetValue(StarBackgroundProperty); }
            set { SetValue(StarBackgroundProperty, value); }
        }

        public Brush StarEmptyBackground
        {
            get { return (Brush)GetValue(StarEmptyBackgroundProperty); }
            set { SetValue(StarEmptyBackgroundProperty, value); }
        }

        public Brush StarBorder
        {
            get { return (Brush)GetValue(StarBorderProperty); }
            set { SetValue(StarBorderProperty, value); }
        }

        /// <summary>
        /// Defaults are Transparent fill, White for the empty part and Black border. The code here
        /// only stores these brushes for XAML to read.
        /// </summary>
        public static readonly DependencyProperty StarBackgroundProperty = DependencyProperty.Register("StarBackground", typeof(Brush), typeof(StarRatingItem), new FrameworkPropertyMetadata(Brushes.Transparent));
        public static readonly DependencyProperty StarEmptyBackgroundProperty = DependencyProperty.Register("StarEmptyBackground", typeof(Brush), typeof(StarRatingItem), new FrameworkPropertyMetadata(Brushes.White));
        public static readonly DependencyProperty StarBorderProperty = DependencyProperty.Register("StarBorder", typeof(Brush), typeof(StarRatingItem), new FrameworkPropertyMetadata(Brushes.Black));


        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        public double Value
        {
            // Every value set here passes through CoerceValueValue before it is stored, so reads
            // return the clamped number.
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Gets or sets the maximum.
        /// </summary>
        /// <value>The maximum.</value>
        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        /// <summary>
        /// Gets or sets the minimum.
        /// </summary>
        /// <value>The minimum.</value>
        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        /// <summary>
        /// The value property
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(StarRatingItem), new FrameworkPropertyMetadata(0d, OnValueChanged, CoerceValueValue));

        /// <summary>
        /// The maximum property
        /// </summary>
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(StarRatingItem), new FrameworkPropertyMetadata(1d));

        /// <summary>
        /// The minimum property
        /// </summary>
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(StarRatingItem), new FrameworkPropertyMetadata(0d));
           

        #endregion  

        /// <summary>
        /// Initializes a new instance of the <see cref="StarRatingItem"/> class.
        /// </summary>
        public StarRatingItem()
        {
            // Set before InitializeComponent so bindings created while the XAML loads already see
            // this control as their source.
            this.DataContext = this;
            InitializeComponent();
            // A default value never fires OnStarSizeChanged, so the first clip is built here from
            // the 12 px default.
            gdStar.Clip = new RectangleGeometry() { Rect = new Rect(0, 0, StartDefaultSize, StartDefaultSize) };
        }

        /// <summary>
        /// Called when [star width changed].
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        static void OnStarSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Static callback shared by all instances. The DependencyObject is always the
            // StarRatingItem whose size changed.
            StarRatingItem inst = (StarRatingItem)d;
            inst.gdStar.Clip = new RectangleGeometry() { Rect = new Rect(0, 0, inst.StarWidth, inst.StarHeight) };
            // Recomputes the mask offset because it scales with StarWidth. For example, Value 0.5
            // with a new width of 30 gives a left margin of 15.
            inst.mask.Margin = new Thickness((int)(inst.Value * inst.StarWidth), 0, 0, 0);
            // Raised with the name "mask", which is not one of this control's properties, so only
            // listeners that react to that name are affected.
            inst.OnPropertyChanged("mask");
        }

        /// <summary>
        /// Called when [value changed].
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(MinimumProperty);
            d.CoerceValue(MaximumProperty);

            StarRatingItem inst = (StarRatingItem)d;

            // The cast truncates toward zero. Value 0.333 with StarWidth 12 gives 3.996, which
            // becomes 3. The offset reaches the full width only when Value is 1.
            int calc = (int)(inst.Value * inst.StarWidth);
            inst.mask.Margin = new Thickness(calc, 0, 0, 0);
            // Arrange, measure and render are all invalidated so the new mask margin is laid out
            // and drawn.
            inst.InvalidateArrange();
            inst.InvalidateMeasure();
            inst.InvalidateVisual();
        }

        static object CoerceValueValue(DependencyObject d, object value)
        {
            double newv = (double)value;

            StarRatingItem inst = (StarRatingItem)d;

            // Clamps against the current Minimum and Maximum. With the defaults, 1.5 becomes 1 and
            // -0.2 becomes 0. A value already in range, including one equal to either bound, is
            // returned unchanged.
            if (newv < inst.Minimum)
                newv = inst.Minimum;
            else if (newv > inst.Maximum)
                newv = inst.Maximum;

            return newv;
        }
    }
}
