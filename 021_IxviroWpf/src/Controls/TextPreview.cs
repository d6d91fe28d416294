/*
 * Draws a string as a single centred DrawingVisual child, optionally with text decorations and a
 * stroked outline around the glyphs. Every property change ends in QueueRenderText, whether it
 * comes through a CLR setter or through the dependency property system. QueueRenderText aborts any
 * render still waiting on the dispatcher and posts a new one, so a burst of changes yields one
 * redraw. RenderText rebuilds the visual from the current property values and stores it in
 * Visuals, which GetVisualChild and VisualChildrenCount hand to WPF for drawing.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace Ixviro.Wpf.Controls
{
    public class TextPreview : FrameworkElement
    {
        //
        // Public Properties
        //

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(String), typeof(TextPreview), new UIPropertyMetadata(null, BoundPropertyChanged));

        /// <summary>
        /// The typeface defaults to null, and RenderText adds no visual at all until one is set.
        /// </summary>
        public static readonly DependencyProperty FontTypeFaceProperty = DependencyProperty.Register("FontTypeFace", typeof(Typeface), typeof(TextPreview), new UIPropertyMetadata(null, BoundPropertyChanged));
        public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register("FontSize", typeof(double), typeof(TextPreview), new UIPropertyMetadata(14d, BoundPropertyChanged));
        /// <summary>
        /// BorderSize is the pen thickness of the outline; at the default 0 no outline is drawn and
        /// the bounds come from the plain text size.
        /// </summary>
        public static readonly DependencyProperty BorderSizeProperty = DependencyProperty.Register("BorderSize", typeof(double), typeof(TextPreview), new UIPropertyMetadata(.0d, BoundPropertyChanged));

        /// <summary>
        /// Default brushes: black fill for the glyphs and white stroke for the outline.
        /// </summary>
        public static readonly DependencyProperty FontForegroundBrushProperty = DependencyProperty.Register("FontForegroundBrush", typeof(Brush), typeof(TextPreview), new UIPropertyMetadata(new SolidColorBrush(Colors.Black), BoundPropertyChanged));
        public static readonly DependencyProperty FontBorderBrushProperty = DependencyProperty.Register("FontBorderBrush", typeof(Brush), typeof(TextPreview), new UIPropertyMetadata(new SolidColorBrush(Colors.White), BoundPropertyChanged));

        /// <summary>
        /// Each flag adds one decoration to the formatted text, and several can be on at once.
        /// </summary>
        public static readonly DependencyProperty IsTextUnderlinedProperty = DependencyProperty.Register("IsTextUnderlined", typeof(bool), typeof(TextPreview), new UIPropertyMetadata(false, BoundPropertyChanged));
        public static readonly DependencyProperty IsTextBaselinedProperty = DependencyProperty.Register("IsTextBaselined", typeof(bool), typeof(TextPreview), new UIPropertyMetadata(false, BoundPropertyChanged));
        public static readonly DependencyProperty IsTextStrikedthroughProperty = DependencyProperty.Register("IsTextStrikedthrough", typeof(bool), typeof(TextPreview), new UIPropertyMetadata(false, BoundPropertyChanged));
        public static readonly DependencyProperty IsTextOverlinedProperty = DependencyProperty.Register("IsTextOverlined", typeof(bool), typeof(TextPreview), new UIPropertyMetadata(false, BoundPropertyChanged));

        //
        // Content Properties
        //

        public String Text
        {
            set
            {
                // Setting a string equal under the current culture changes nothing and queues no
                // render.
                if (String.Equals(Text, value, StringComparison.CurrentCulture) == false)
                {
                    // SetValue with a new value also runs BoundPropertyChanged, which queues a
                    // render; the call below then aborts that one and posts another, leaving one
                    // pending.
                    SetValue(TextProperty, value);
                    QueueRenderText();
                };
            }
            get { return (String)GetValue(TextProperty); }
        }

        public Typeface FontTypeFace
        {
            // Unlike Text, FontSize and BorderSize, this setter stores the value and queues a
            // render even when the value is unchanged.
            set
            {
                SetValue(FontTypeFaceProperty, value);
                QueueRenderText();
            }
            get { return (Typeface)GetValue(FontTypeFaceProperty); }
        }

        public Double FontSize
        {
            set
            {
                if (FontSize != value)
                {
                    SetValue(FontSizeProperty, value);
                    QueueRenderText();
                }
            }
            get { return (Double)GetValue(FontSizeProperty); }
        }

        public Double BorderSize
        {
            set
            {
                if (BorderSize != value)
                {
                    SetValue(BorderSizeProperty, value);
                    QueueRenderText();
                }
            }
            get { return (Double)GetValue(BorderSizeProperty); }
        }

        //
        // Brush Properties
        //
        public Brush FontForegroundBrush
        {
            set
            {
                SetValue(FontForegroundBrushProperty, value);
                QueueRenderText();
            }
            get { return (Brush)GetValue(FontForegroundBrushProperty); }
        }

        public Brush FontBorderBrush
        {
            set
            {
                SetValue(FontBorderBrushProperty, value);
                QueueRenderText();
            }
            get { return (Brush)GetValue(FontBorderBrushProperty); }
        }

        //
        // Bool Properties
        //

        public Boolean IsTextUnderlined
        {
            set
            {
                SetValue(IsTextUnderlinedProperty, value);
                QueueRenderText();
            }
            get { return (Boolean)GetValue(IsTextUnderlinedProperty); }
        }

        public Boolean IsTextBaselined
        {
            set
            {
                SetValue(IsTextBaselinedProperty, value);
                QueueRenderText();
            }
            get { return (Boolean)GetValue(IsTextBaselinedProperty); }
        }

        public Boolean IsTextStrikedthrough
        {
            set
            {
                SetValue(IsTextStrikedthroughProperty, value);
                QueueRenderText();
            }
            get { return (Boolean)GetValue(IsTextStrikedthroughProperty); }
        }

        public Boolean IsTextOverlined
        {
            set
            {
                SetValue(IsTextOverlinedProperty, value);
                QueueRenderText();
            }
            get { return (Boolean)GetValue(IsTextOverlinedProperty); }
        }

        //
        // Private Fields
        //

        VisualCollection Visuals;
        /// <summary>
        /// The render operation waiting on the dispatcher, or null when none is pending.
        /// </summary>
        DispatcherOperation CurrentDispatcherOperation;
        /// <summary>
        /// Created once, so every BeginInvoke posts the same delegate.
        /// </summary>
        Action RenderTextAction;

        /// <summary>
        /// Callback for every property registered above, so values set by bindings, styles or XAML,
        /// which skip the CLR setters, still trigger a redraw.
        /// </summary>
        static void BoundPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            TextPreview TP = obj as TextPreview;
            if (TP != null) { TP.QueueRenderText(); }
        }

        public TextPreview()
        {
            Visuals = new VisualCollection(this);
            RenderTextAction = () => { RenderText(); };
            // Queues a render when the element is loaded, so it draws even if no property changes
            // afterwards.
            Loaded += (o, e) => { QueueRenderText(); };
        }

        void QueueRenderText()
        {
            // Abort raises Aborted at once, which clears the field, so the pending operation is
            // kept in a local.
            DispatcherOperation pending = CurrentDispatcherOperation;
            if (pending != null)
            {
                pending.Abort();
                pending.Completed += (o, e) => { CurrentDispatcherOperation = null; };
            }

            // Posted at Render priority, so the render runs after pending work of higher priority
            // such as data binding.
            CurrentDispatcherOperation = Dispatcher.BeginInvoke(RenderTextAction, DispatcherPriority.Render, null);
            // Both handlers clear the field once the operation ends, so the next call finds
            // nothing to abort.
            CurrentDispatcherOperation.Aborted += (o, e) => { CurrentDispatcherOperation = null; };
            CurrentDispatcherOperation.Completed += (o, e) => { CurrentDispatcherOperation = null; };
        }

        void RenderText()
        {
            // Emptied on every pass, so the control never holds more than one child visual.
            Visuals.Clear();
            // b holds the content bounds used for centring; it stays an empty rect at the origin
            // when Text is null or empty.
            Rect b = new Rect();

            if (FontTypeFace != null)
            {
                DrawingVisual v = new DrawingVisual();

                using (DrawingContext c = v.RenderOpen())
                {
                    if (String.IsNullOrEmpty(Text) == false)
                    {
                        // Flow is fixed to left-to-right with the current culture, and the
                        // foreground brush fills the glyphs.
                        FormattedText t = new FormattedText(Text, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, FontTypeFace, FontSize, FontForegroundBrush);

                        TextDecorationCollection TDC = new TextDecorationCollection();
                        if (IsTextUnderlined) { TDC.Add(TextDecorations.Underline); }
                        if (IsTextBaselined) { TDC.Add(TextDecorations.Baseline); }
                        if (IsTextStrikedthrough) { TDC.Add(TextDecorations.Strikethrough); }
                        if (IsTextOverlined) { TDC.Add(TextDecorations.OverLine); }

                        if (TDC.Count > 0)
                        {
                            t.SetTextDecorations(TDC);
                        }

                        // Bounds of the plain text anchored at the origin where it is drawn, for
                        // example 80 wide by 19 high.
                        b = new Rect(new Size(t.Width, t.Height));

                        c.DrawText(t, new Point(0, 0));

                        if (BorderSize > 0)
                        {
                            // The outline comes from the same text at the same origin, so the
                            // stroke lines up with the filled glyphs.
                            Geometry geometry = t.BuildGeometry(new Point(0, 0));
                            Pen pen = new Pen(FontBorderBrush, BorderSize);
                            // The pen widens the bounds: a 2-unit pen pushes the box about 1 unit
                            // past the glyph outline on each side, so b.X becomes negative.
                            b = geometry.GetRenderBounds(pen);
                            // A null fill draws only the stroke, on top of the text already drawn.
                            c.DrawGeometry(null, pen, geometry);
                        }
                    }
                }

                // Uses Width and Height, not the arranged ActualWidth and ActualHeight, so both
                // must be set for a finite offset. Example: Width 200, b.X 0 and b.Width 80 give
                // an x offset of (200 - 0 - 80) / 2 = 60, leaving 60 on each side.
                v.Transform = new TranslateTransform((Width - b.X - b.Width) / 2, (Height - b.Y - b.Height) / 2);
                // Visuals was created with this control as parent, so adding the visual attaches
                // it to the control's visual tree.
                Visuals.Add(v);
            }
        }

        /// <summary>
        /// The index is passed straight through; WPF only asks for indices below
        /// VisualChildrenCount, which is 0 or 1.
        /// </summary>
        protected override Visual GetVisualChild(int index) { return Visuals[index]; }
        protected override int VisualChildrenCount { get { return Visuals.Count; } }

    }
}
