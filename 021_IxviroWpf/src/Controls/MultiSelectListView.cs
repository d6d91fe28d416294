/*
 * Adds drag-rectangle selection and custom keyboard and focus selection to a ListView. A
 * left-button press records a start point and a snapshot of the current selection. Each later
 * mouse move builds a rectangle from that point and shows it through an adorner added on Loaded.
 * It then hit-tests the ListBoxItems under the rectangle and rewrites SelectedItems according to
 * SelectionMode and any held Ctrl or Shift keys, and finally raises SelectionChanging. Button up
 * clears the rectangle. Keyboard focus landing on an item also changes the selection unless the
 * mouse is down, Left and Right arrows move focus with wrap-around, and every modifier or arrow
 * key seen is recorded in UsedKeys.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Collections;
using System.Windows.Documents;

namespace Ixviro.Wpf.Controls
{
    public class MultiSelectListView : ListView
    {
        /// <summary>
        /// The adorner is created on Loaded rather than here because AdornerLayer.GetAdornerLayer
        /// can only find a layer once the control sits in a visual tree.
        /// </summary>
        public MultiSelectListView()
        {
            this.Loaded += new RoutedEventHandler(ListView_Loaded);
            this.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(MultiSelectListView_GotKeyboardFocus);
            this.PreviewKeyDown += new KeyEventHandler(MultiSelectListView_PreviewKeyDown);
        }

        #region SelectionChanging

        /// <summary>
        /// Backing delegate for SelectionChanging. Add and remove read the current value, build a
        /// combined or reduced delegate, and swap it in with CompareExchange only if the field
        /// still holds the value read. If another subscriber changed it in between, the loop
        /// retries, so no concurrent subscription is lost.
        /// </summary>
        private EventHandler<Ixviro.Core.Utils.EventArgs<IList>> SelectionChangingEvent;
        public event EventHandler<Ixviro.Core.Utils.EventArgs<IList>> SelectionChanging
        {
            add
            {
                EventHandler<Ixviro.Core.Utils.EventArgs<IList>> wh;
                EventHandler<Ixviro.Core.Utils.EventArgs<IList>> ot = this.SelectionChangingEvent;
                do
                {
                    wh = ot;
                    ot = System.Threading.Interlocked.CompareExchange<EventHandler<Ixviro.Core.Utils.EventArgs<IList>>>(ref this.SelectionChangingEvent, (EventHandler<Ixviro.Core.Utils.EventArgs<IList>>)Delegate.Combine(wh, value), wh);
                }
                while (ot != wh);
            }
            remove
            {
                EventHandler<Ixviro.Core.Utils.EventArgs<IList>> wh;
                EventHandler<Ixviro.Core.Utils.EventArgs<IList>> ot = this.SelectionChangingEvent;
                do
                {
                    wh = ot;
                    ot = System.Threading.Interlocked.CompareExchange<EventHandler<Ixviro.Core.Utils.EventArgs<IList>>>(ref this.SelectionChangingEvent, (EventHandler<Ixviro.Core.Utils.EventArgs<IList>>)Delegate.Remove(wh, value), wh);
                }
                while (ot != wh);
            }
        }

        /// <summary>
        /// Passes this.SelectedItems as the event argument. It is called only at the end of
        /// OnPreviewMouseMove, after a Single or Multiple selection pass.
        /// </summary>
        protected void OnSelectionChanging()
        {
            if (SelectionChangingEvent != null)
                SelectionChangingEvent(this, new Ixviro.Core.Utils.EventArgs<IList>(this.SelectedItems));
        }

        #endregion SelectionChanging

        /// <summary>
        /// Replaces the selection in place: null clears it. Otherwise entries not in items are
        /// removed, then missing non-null items are appended, so entries present in both are never
        /// removed and re-added. Example: selected [A,B,C] and items [C,D] leaves [C] after the
        /// loop, then [C,D].
        /// </summary>
        public void SetSelectedItems(IList<object> items)
        {
            if (items == null)
            {
                this.SelectedItems.Clear();
                return;
            }

            int i = 0;
            // The index only advances when an entry is kept, because RemoveAt shifts the following
            // entries down into the current slot.
            while (i < this.SelectedItems.Count)
            {
                if (items.Contains(this.SelectedItems[i]))
                    ++i;
                else
                    this.SelectedItems.RemoveAt(i);
            }

            foreach (var item in items)
            {
                if (item != null && !this.SelectedItems.Contains(item))
                    this.SelectedItems.Add(item);
            }
        }

        #region SelectionArea

        /// <summary>
        /// Copy of SelectedItems taken at mouse down and on modified focus changes. Ctrl-drag
        /// toggles items against this copy instead of against the live selection.
        /// </summary>
        private readonly IList<object> PreviousSelection = new List<object>();
        /// <summary>
        /// Null until Loaded runs, and stays null when no adorner layer exists. Every use checks
        /// for null, so dragging still selects without drawing a rectangle.
        /// </summary>
        private MultiSelectListViewAdorner SelectionAdorner { get; set; }
        /// <summary>
        /// Drag origin in this control's coordinates. Null means no drag is in progress, and mouse
        /// moves then do nothing.
        /// </summary>
        private Nullable<Point> MouseDragStartPoint { get; set; }

        /// <summary>
        /// The change callback pushes a new brush to an adorner that already exists. Before Loaded,
        /// the adorner simply picks up the current value when it is created.
        /// </summary>
        public static readonly DependencyProperty SelectionAreaBackgroundProperty = DependencyProperty.Register("SelectionAreaBackground", typeof(Brush), typeof(MultiSelectListView), new FrameworkPropertyMetadata(new SolidColorBrush(Color.FromArgb(Byte.Parse("127"), Byte.Parse("173"), Byte.Parse("216"), Byte.Parse("230"))), new PropertyChangedCallback(OnSelectionAreaBackgroundChanged)));

        public Brush SelectionAreaBackground
        {
            get { return (Brush)GetValue(SelectionAreaBackgroundProperty); }
            set { SetValue(SelectionAreaBackgroundProperty, value); }
        }

        public static readonly DependencyProperty SelectionAreaBorderProperty = DependencyProperty.Register("SelectionAreaBorder", typeof(Brush), typeof(MultiSelectListView), new FrameworkPropertyMetadata(new SolidColorBrush(Color.FromArgb(Byte.Parse("127"), Byte.Parse("0"), Byte.Parse("0"), Byte.Parse("0"))), new PropertyChangedCallback(OnSelectionAreaBorderChanged)));

        public Brush SelectionAreaBorder
        {
            get { return (Brush)GetValue(SelectionAreaBorderProperty); }
            set { SetValue(SelectionAreaBorderProperty, value); }
        }

        /// <summary>
        /// Overlay that draws HighlightArea as a filled rectangle with a dashed one-unit outline.
        /// HighlightArea is registered with AffectsRender, so assigning it on each mouse move
        /// triggers a redraw. Resetting it to default(Rect) gives a zero-size rectangle at the
        /// origin.
        /// </summary>
        protected class MultiSelectListViewAdorner : Adorner
        {
            public Brush BackgroundBrush { get; set; }
            public Brush BorderBorder { get; set; }
            public Pen BorderPen { get; set; }

            public static readonly DependencyProperty HighlightAreaProperty = DependencyProperty.Register("HighlightArea", typeof(Rect), typeof(MultiSelectListViewAdorner), new FrameworkPropertyMetadata(default(Rect), FrameworkPropertyMetadataOptions.AffectsRender));
            public Rect HighlightArea
            {
                get { return (Rect)GetValue(HighlightAreaProperty); }
                set { SetValue(HighlightAreaProperty, value); }
            }

            public MultiSelectListViewAdorner(UIElement element, Brush background, Brush border)
                : base(element)
            {
                // Null brushes fall back to AliceBlue so both the fill and the pen always have a
                // brush.
                BackgroundBrush = background ?? new SolidColorBrush(Colors.AliceBlue);
                BorderBorder = border ?? new SolidColorBrush(Colors.AliceBlue);
                BorderPen = new Pen(BorderBorder, 1);
                BorderPen.DashStyle = DashStyles.Dash;
                // Not hit-test visible, so the overlay neither intercepts mouse input nor shows up
                // in the hit tests GetItemAt runs over the list.
                IsHitTestVisible = false;
            }
            protected override void OnRender(DrawingContext dc)
            {
                dc.DrawRectangle(BackgroundBrush, BorderPen, HighlightArea);
                base.OnRender(dc);
            }
        }

        #region Events

        /// <summary>
        /// True from a left-button press until button up, or until a move sees the button released.
        /// While true, focus changes caused by the click leave the selection to the mouse handlers.
        /// </summary>
        private bool IsMouseDown = false;

        private static void OnSelectionAreaBackgroundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MultiSelectListView mslv = (MultiSelectListView)d;
            if (mslv.SelectionAdorner != null)
                mslv.SelectionAdorner.BackgroundBrush = (Brush)e.NewValue;
        }

        private static void OnSelectionAreaBorderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MultiSelectListView mslv = (MultiSelectListView)d;
            if (mslv.SelectionAdorner != null)
                mslv.SelectionAdorner.BorderBorder = (Brush)e.NewValue;
        }

        /// <summary>
        /// If no AdornerDecorator exists above the control, GetAdornerLayer returns null; the
        /// adorner reference is then dropped so later null checks skip drawing.
        /// </summary>
        private void ListView_Loaded(object sender, System.EventArgs e)
        {
            SelectionAdorner = new MultiSelectListViewAdorner(this, SelectionAreaBackground, SelectionAreaBorder);

            AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
            if (layer == null)
            {
                SelectionAdorner = null;
                return;
            }

            layer.Add(SelectionAdorner);
        }

        /// <summary>
        /// Syncs the selection to the item whose container received focus, using that element's
        /// DataContext as the item. Without modifiers the focused item becomes the only selection.
        /// With modifiers, the keys are recorded and the selection is snapshotted, but only
        /// Multiple mode changes anything further. Shift adds the item; Ctrl toggles it against the
        /// snapshot. Example: selected [A,B], Ctrl-focus on B gives [A]; Ctrl-focus on C then gives
        /// [A,C].
        /// </summary>
        private void MultiSelectListView_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (IsMouseDown)
                return;
            if (e.NewFocus == null)
                return;

            FrameworkElement fe = e.NewFocus as FrameworkElement;
            if (fe == null)
                return;
            if (fe.DataContext == null)
                return;

            object fe_ctx = fe.DataContext;
            // Left and right variants of each modifier are read separately so UsedKeys can record
            // exactly which physical keys were held.
            bool isCtrlDown = Keyboard.IsKeyDown(Key.LeftCtrl);
            bool isCtrl2Down = Keyboard.IsKeyDown(Key.RightCtrl);
            bool isShiftDown = Keyboard.IsKeyDown(Key.LeftShift);
            bool isShift2Down = Keyboard.IsKeyDown(Key.RightShift);

            if (!(isCtrlDown || isCtrl2Down || isShiftDown || isShift2Down))
            {
                this.SelectedItems.Clear();
                this.SelectedItem = fe_ctx;
                this.SelectedItems.Add(fe_ctx);
                return;
            }

            if (isCtrlDown)
                AddUsedKey(Key.LeftCtrl);
            if (isCtrl2Down)
                AddUsedKey(Key.RightCtrl);
            if (isShiftDown)
                AddUsedKey(Key.LeftShift);
            if (isShift2Down)
                AddUsedKey(Key.RightShift);

            PreviousSelection.Clear();
            foreach (var item in this.SelectedItems)
                PreviousSelection.Add(item);

            // In Single and Extended mode, a modified focus change only records keys and the
            // snapshot, and leaves the selection alone.
            if (this.SelectionMode != SelectionMode.Multiple)
                return;

            if (isShiftDown || isShift2Down)
            {
                if (!this.SelectedItems.Contains(fe_ctx))
                    this.SelectedItems.Add(fe_ctx);
                return;
            }

            if (isCtrlDown || isCtrl2Down)
            {
                foreach (var item in PreviousSelection)
                {
                    if (!this.SelectedItems.Contains(item))
                        this.SelectedItems.Add(item);
                }

                if (PreviousSelection.Contains(fe_ctx))
                {
                    if (this.SelectedItems.Contains(fe_ctx))
                        this.SelectedItems.Remove(fe_ctx);
                }
                else if (!this.SelectedItems.Contains(fe_ctx))
                {
                    this.SelectedItems.Add(fe_ctx);
                }
                return;
            }

            int i = 0;
            while (i < this.SelectedItems.Count)
            {
                if (this.SelectedItems[i] == fe_ctx)
                    ++i;
                else
                    this.SelectedItems.RemoveAt(i);
            }

            if (!this.SelectedItems.Contains(fe_ctx))
                this.SelectedItems.Add(fe_ctx);
        }

        /// <summary>
        /// Live list of every modifier and arrow key this control has reacted to. AddUsedKey
        /// prevents duplicates, and nothing in this class ever removes entries.
        /// </summary>
        public IList<Key> UsedKeys
        {
            get { return usedKeys; }
        }

        private readonly IList<Key> usedKeys = new List<Key>();

        private void AddUsedKey(Key key)
        {
            if (!UsedKeys.Contains(key))
                UsedKeys.Add(key);
        }

        /// <summary>
        /// Left and Right move focus to the previous or next item's container, wrapping at the
        /// ends. Example: with 3 items, Left on index 0 goes to index 2, and Right on index 2 goes
        /// to index 0. Items are matched to the focused element's DataContext by reference
        /// equality. Moving focus then runs MultiSelectListView_GotKeyboardFocus, which updates the
        /// selection.
        /// </summary>
        private void MultiSelectListView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            Key key = e.Key;
            ListBoxItem lbi = null;

            if (key == Key.Left)
            {
                AddUsedKey(e.Key);
                FrameworkElement fe = Keyboard.FocusedElement as FrameworkElement;
                for (int i = 0; i < Items.Count; ++i)
                {
                    if (Items[i] == fe.DataContext)
                    {
                        if (i <= 0)
                            lbi = (ListBoxItem)this.ItemContainerGenerator.ContainerFromItem(Items[Items.Count - 1]);
                        else
                            lbi = (ListBoxItem)this.ItemContainerGenerator.ContainerFromItem(Items[i - 1]);
                        break;
                    }
                }
            }
            else if (key == Key.Right)
            {
                AddUsedKey(e.Key);
                FrameworkElement fe = Keyboard.FocusedElement as FrameworkElement;
                for (int idx = 0; idx < Items.Count; ++idx)
                {
                    if (Items[idx] == fe.DataContext)
                    {
                        if (idx + 1 >= Items.Count)
                            lbi = (ListBoxItem)this.ItemContainerGenerator.ContainerFromItem(Items[0]);
                        else
                            lbi = (ListBoxItem)this.ItemContainerGenerator.ContainerFromItem(Items[idx + 1]);
                        break;
                    }
                }
            }

            // The key is marked handled only when focus actually moved. Otherwise the ListView
            // still processes it normally, and other keys are never intercepted.
            if (lbi != null)
            {
                lbi.Focus();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Starts a possible drag and decides whether the click clears the old selection. It clears
        /// unless Multiple mode has a modifier held, or the mode is Extended, so Single mode and
        /// unmodified Multiple clicks start fresh. The snapshot is taken before any clearing, so
        /// Ctrl-drag can still restore it.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);

            IsMouseDown = true;

            MouseDragStartPoint = e.GetPosition(this);
            // A press on a scrollbar leaves no drag origin, so dragging the thumb scrolls instead
            // of drawing a selection rectangle.
            if (IsScrollbarHit((Point)MouseDragStartPoint))
            {
                MouseDragStartPoint = default(Nullable<Point>);
                return;
            }

            PreviousSelection.Clear();
            foreach (var item in this.SelectedItems)
                PreviousSelection.Add(item);

            SelectionMode selmode = this.SelectionMode;
            if (selmode == SelectionMode.Multiple)
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl))
                    return;
                if (Keyboard.IsKeyDown(Key.RightCtrl))
                    return;
                if (Keyboard.IsKeyDown(Key.LeftShift))
                    return;
                if (Keyboard.IsKeyDown(Key.RightShift))
                    return;
            }
            else if (selmode == SelectionMode.Extended)
            {
                // In Extended mode the origin stays set, so the rectangle is still drawn on moves.
                // The switch in OnPreviewMouseMove returns early for this mode, though, so
                // dragging does not change the selection.
                return;
            }

            this.SelectedItems.Clear();
        }

        /// <summary>
        /// Ends any drag and hides the rectangle by shrinking it to zero size.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);

            IsMouseDown = false;
            MouseDragStartPoint = default(Nullable<Point>);
            if (SelectionAdorner != null)
                SelectionAdorner.HighlightArea = default(Rect);
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);

            Point point;

            // If the button is found released while a press is still recorded, the drag is ended
            // exactly as on button up, so stale drags don't keep selecting.
            if (IsMouseDown && e.LeftButton != MouseButtonState.Pressed)
            {
                IsMouseDown = false;
                MouseDragStartPoint = default(Nullable<Point>);
                if (SelectionAdorner != null)
                    SelectionAdorner.HighlightArea = default(Rect);
                return;
            }

            if (!MouseDragStartPoint.HasValue)
                return;

            point = e.GetPosition(this);
            // The Rect(Point, Vector) constructor normalises negative sizes, so dragging up or
            // left works. Example: start (50,40) and current (20,10) give X 20, Y 10, width 30,
            // height 30.
            Rect area = new Rect((Point)MouseDragStartPoint, point - (Point)MouseDragStartPoint);
            if (SelectionAdorner != null)
                SelectionAdorner.HighlightArea = area;

            List<object> itemsInArea = this.GetItemAt<object>(area);

            switch (SelectionMode)
            {
                // Single mode selects the first item in hit-test order, or nothing if the
                // rectangle touches no item.
                case SelectionMode.Single:
                    {
                        this.SelectedItems.Clear();
                        this.SelectedItem = null;
                        if (itemsInArea.Count > 0)
                        {
                            this.SelectedItems.Add(itemsInArea[0]);
                            this.SelectedItem = itemsInArea[0];
                        }
                    }
                    break;
                case SelectionMode.Multiple:
                    {
                        bool isCtrlDown = Keyboard.IsKeyDown(Key.LeftCtrl);
                        bool isCtrl2Down = Keyboard.IsKeyDown(Key.RightCtrl);
                        if (isCtrlDown)
                            AddUsedKey(Key.LeftCtrl);
                        if (isCtrl2Down)
                            AddUsedKey(Key.RightCtrl);

                        bool isShiftDown = Keyboard.IsKeyDown(Key.LeftShift);
                        bool isShift2Down = Keyboard.IsKeyDown(Key.RightShift);
                        if (isShiftDown)
                            AddUsedKey(Key.LeftShift);
                        if (isShift2Down)
                            AddUsedKey(Key.RightShift);

                        // Shift grows the selection: items under the rectangle are added, and
                        // nothing is removed as the rectangle shrinks.
                        if (isShiftDown || isShift2Down)
                        {
                            foreach (var item in itemsInArea)
                            {
                                if (item != null && !this.SelectedItems.Contains(item))
                                    this.SelectedItems.Add(item);
                            }
                        }
                        else if (isCtrlDown || isCtrl2Down)
                        {
                            // Ctrl rebuilds from the snapshot on every move, then toggles each
                            // covered item relative to it, so items that leave the rectangle
                            // revert. Example: snapshot [A] and rectangle over A and B give [B];
                            // shrinking to cover only B gives [A,B]. When the rectangle covers
                            // nothing, the selection keeps whatever the previous move left.
                            if (itemsInArea.Count > 0)
                            {
                                int restoreIndex = 0;
                                while (restoreIndex < this.SelectedItems.Count)
                                {
                                    if (PreviousSelection.Contains(this.SelectedItems[restoreIndex]))
                                        ++restoreIndex;
                                    else
                                        this.SelectedItems.RemoveAt(restoreIndex);
                                }
                                foreach (var item in PreviousSelection)
                                {
                                    if (!this.SelectedItems.Contains(item))
                                        this.SelectedItems.Add(item);
                                }
                                foreach (var item in itemsInArea)
                                {
                                    if (item == null)
                                        continue;

                                    if (PreviousSelection.Contains(item))
                                    {
                                        if (this.SelectedItems.Contains(item))
                                            this.SelectedItems.Remove(item);
                                    }
                                    else if (!this.SelectedItems.Contains(item))
                                    {
                                        this.SelectedItems.Add(item);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Without modifiers the selection becomes exactly the items under the
                            // rectangle. Entries outside it are removed in place, using the same
                            // index-advance rule as SetSelectedItems.
                            int itemsCount = 0;
                            while (itemsCount < this.SelectedItems.Count)
                            {
                                if (!itemsInArea.Contains(this.SelectedItems[itemsCount]))
                                    this.SelectedItems.RemoveAt(itemsCount);
                                else
                                    ++itemsCount;
                            }
                            foreach (var item in itemsInArea)
                            {
                                if (!this.SelectedItems.Contains(item))
                                    this.SelectedItems.Add(item);
                            }
                        }
                    }
                    break;
                default:
                    return;
            }

            // Reached only after a Single or Multiple pass; any other mode returns from the
            // default branch without raising the event.
            OnSelectionChanging();
        }

        /// <summary>
        /// Point hit test over this control's visual tree. The filter callback sets the flag and
        /// stops the walk as soon as it meets a ScrollBar, and the result callback just keeps the
        /// walk going.
        /// </summary>
        private bool IsScrollbarHit(Point point)
        {
            bool isScrollbar = false;

            PointHitTestParameters pointHitTestParameters = new PointHitTestParameters(point);
            HitTestResultCallback hitTestResultCallback = new HitTestResultCallback(result => HitTestResultBehavior.Continue);
            HitTestFilterCallback hitTestFilterCallback = new HitTestFilterCallback(x =>
              {
                  if (x is ScrollBar)
                  {
                      isScrollbar = true;
                      return HitTestFilterBehavior.Stop;
                  }

                  return HitTestFilterBehavior.Continue;
              });

            VisualTreeHelper.HitTest(this, hitTestFilterCallback, hitTestResultCallback, pointHitTestParameters);

            return isScrollbar;
        }

        /// <summary>
        /// Collects the Content of every ListBoxItem the filter visits during a rectangle-geometry
        /// hit test, in traversal order. The walk continues into children as well. Content is cast
        /// to T, which is object at the only call site.
        /// </summary>
        private List<T> GetItemAt<T>(Rect areaOfInterest)
        {
            List<T> list = new List<T>();

            GeometryHitTestParameters geometryHitTestParameters = new GeometryHitTestParameters(new RectangleGeometry(areaOfInterest));
            HitTestResultCallback hitTestResultCallback = new HitTestResultCallback(result => HitTestResultBehavior.Continue);
            HitTestFilterCallback hitTestFilterCallback = new HitTestFilterCallback(x =>
            {
                if (x is ListBoxItem)
                {
                    T item = (T)((ListBoxItem)x).Content;
                    list.Add(item);
                    return HitTestFilterBehavior.Continue;
                }

                return HitTestFilterBehavior.Continue;
            });

            VisualTreeHelper.HitTest(this, hitTestFilterCallback, hitTestResultCallback, geometryHitTestParameters);

            return list;
        }

        #endregion Events

        #endregion selectionarea
    }
}
