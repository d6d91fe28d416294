/*
 * Implements a WPF numeric input control whose dependency properties are forwarded by static
 * change callbacks into a view model that clamps and formats the number. Changes flow back from
 * the view model: MinValue and MaxValue update Minimum and Maximum, and NumericValue updates Value
 * either on every change in live mode or only when focus is lost. Keyboard, wheel and text input
 * handlers edit the view model, and focus and click handlers show or hide the sliders through
 * SetFocus. Assignments to Value can be throttled by LiveValueMinInterval, and ValueChanged is
 * raised only when the stored value actually changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Ixviro.Core;
using Ixviro.Core.Utils;
using System.Windows.Input;
using System.Windows.Controls.Primitives;

namespace Ixviro.Wpf.Controls
{
  /// <summary>
  /// Interaction logic for NumericBox.xaml
  /// </summary>
  public partial class NumericBox : UserControl
  {
    public enum SliderPositions
    {
      Right,
      Left
    }

    /// <summary>
    /// Raised only from SetValueImmediate, after the dependency property is updated, so handlers
    /// already read the new Value.
    /// </summary>
    public event EventHandler<EventArgs<double>> ValueChanged;

    private void OnValueChanged(double value)
    {
      if (ValueChanged != null)
        ValueChanged(this, new EventArgs<double>(value));
    }
    #region Dependency Properties

    /// <summary>
    /// The dependency property for NumericValue property.
    /// </summary>
    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register("Value", typeof(double), typeof(NumericBox),
        new PropertyMetadata((double)0, ValuePropertyChanged));

    /// <summary>
    /// WPF bindings and styles call SetValue directly rather than this setter, so only code that
    /// assigns Value goes through the throttle and raises ValueChanged.
    /// </summary>
    public double Value
    {
      get { return (double)GetValue(ValueProperty); }
      set { SetValueInternal(value); }
    }

    /// <summary>
    /// The dependency property for MinimumNumericValue property.
    /// </summary>
    public static readonly DependencyProperty MinimumProperty =
        DependencyProperty.Register("Minimum", typeof(double), typeof(NumericBox),
        new PropertyMetadata(Double.MinValue, MinimumPropertyChanged));

    public double Minimum
    {
      get { return (double)GetValue(MinimumProperty); }
      set { SetValue(MinimumProperty, value); }
    }

    /// <summary>
    /// The dependency property for MaximumNumericValue property.
    /// </summary>
    public static readonly DependencyProperty MaximumProperty =
        DependencyProperty.Register("Maximum", typeof(double), typeof(NumericBox),
        new PropertyMetadata(Double.MaxValue, MaximumPropertyChanged));

    public double Maximum
    {
      get { return (double)GetValue(MaximumProperty); }
      set { SetValue(MaximumProperty, value); }
    }

    /// <summary>
    /// The dependency property for IsSliderEnabled property.
    /// </summary>
    public static readonly DependencyProperty IsSliderEnabledProperty =
        DependencyProperty.Register("IsSliderEnabled", typeof(bool), typeof(NumericBox),
        new PropertyMetadata(true, IsSliderEnabledPropertyChanged));

    public bool IsSliderEnabled
    {
      get { return (bool)GetValue(IsSliderEnabledProperty); }
      set { SetValue(IsSliderEnabledProperty, value); }
    }

    /// <summary>
    /// The dependency property for SliderWidth property.
    /// </summary>
    public static readonly DependencyProperty SliderWidthProperty =
        DependencyProperty.Register("SliderWidth", typeof(double), typeof(NumericBox),
        new PropertyMetadata(100.0, SliderWidthPropertyChanged));

    public double SliderWidth
    {
      get { return (double)GetValue(SliderWidthProperty); }
      set { SetValue(SliderWidthProperty, value); }
    }

    /// <summary>
    /// The dependency property for SliderPosition property.
    /// </summary>
    public static readonly DependencyProperty SliderPositionProperty =
        DependencyProperty.Register("SliderPosition", typeof(SliderPositions), typeof(NumericBox),
        new PropertyMetadata(SliderPositions.Right, SliderPositionPropertyChanged));

    public SliderPositions SliderPosition
    {
      get { return (SliderPositions)GetValue(SliderPositionProperty); }
      set { SetValue(SliderPositionProperty, value); }
    }

    /// <summary>
    /// The dependency property for SliderStyle property.
    /// </summary>
    public static readonly DependencyProperty SliderStyleProperty =
        DependencyProperty.Register("SliderStyle", typeof(Style), typeof(NumericBox),
        new PropertyMetadata(null, SliderStylePropertyChanged));

    public Style SliderStyle
    {
      get { return (Style)GetValue(SliderStyleProperty); }
      set { SetValue(SliderStyleProperty, value); }
    }

    /// <summary>
    /// The dependency property for IsLiveValueMode property.
    /// </summary>
    public static readonly DependencyProperty IsLiveValueModeProperty =
       DependencyProperty.Register("IsLiveValueMode", typeof(bool), typeof(NumericBox),
       new PropertyMetadata(true));

    public bool IsLiveValueMode
    {
      get { return (bool)GetValue(IsLiveValueModeProperty); }
      set { SetValue(IsLiveValueModeProperty, value); }
    }

    /// <summary>
    /// The dependency property for IsDecimal property.
    /// </summary>
    public static readonly DependencyProperty IsDecimalProperty =
        DependencyProperty.Register("IsDecimal", typeof(bool), typeof(NumericBox),
        new PropertyMetadata(false, IsDecimalPropertyChanged));

    public bool IsDecimal
    {
      get { return (bool)GetValue(IsDecimalProperty); }
      set { SetValue(IsDecimalProperty, value); }
    }

    /// <summary>
    /// The dependency property for LiveValueMinInterval property.
    /// </summary>
    public static readonly DependencyProperty LiveValueMinIntervalProperty =
        DependencyProperty.Register("LiveValueMinInterval", typeof(int), typeof(NumericBox),
        new PropertyMetadata(0));

    public int LiveValueMinInterval
    {
      get { return (int)GetValue(LiveValueMinIntervalProperty); }
      // Negative intervals are stored as 0, which turns throttling off; this guard applies only
      // when assigning through this property.
      set { SetValue(LiveValueMinIntervalProperty, (value > 0 ? value : 0)); }
    }

    #endregion // Dependency Properties


    /// <summary>
    /// The view model is kept as RootVM's DataContext, so bindings under that element resolve
    /// against it.
    /// </summary>
    protected NumericBoxVM ViewModel
    {
      get { return RootVM.DataContext as NumericBoxVM; }
      private set { RootVM.DataContext = value; }
    }

    // Background worker that will send timed value change notifications
    private BackgroundWorker currentChangerNotifier;

    // Latest value passed to SetValueInternal, applied when the wait ends.
    private double pendingValue;

    private readonly object changeNotificationLock = new object();

    public NumericBox()
    {
      InitializeComponent();
      // The view model is attached before its events are subscribed; since dependency property
      // defaults raise no change callbacks, the view model's own field defaults must match the
      // defaults registered above.
      ViewModel = new NumericBoxVM();
      ViewModel.PropertyChanged += new PropertyChangedEventHandler(ViewModel_PropertyChanged);
      ViewModel.FocusChanged += new EventHandler<EventArgs<bool>>(ViewModel_FocusChanged);
      Loaded += new RoutedEventHandler(Control_Loaded);
    }

    #region Dependency Property Defs

    /// <summary>
    /// Pushes the new Value into the view model, which clamps it; in live mode a clamped result
    /// comes back through ViewModel_PropertyChanged, e.g. with Maximum 10 an assigned 15 returns as
    /// 10.
    /// </summary>
    private static void ValuePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
      NumericBox numericBox = obj as NumericBox;
      if (numericBox != null)
        numericBox.ViewModel.NumericValue = (double)e.NewValue;
    }

    /// <summary>
    /// The view model raises MinValue, which assigns Minimum back; WPF runs no callback for an
    /// unchanged value, so the round trip ends there. The view model also re-clamps its number to
    /// the new bound.
    /// </summary>
    private static void MinimumPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
      NumericBox numericBox = obj as NumericBox;
      if (numericBox != null)
        numericBox.ViewModel.MinValue = (double)e.NewValue;
    }

    private static void MaximumPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
      NumericBox numericBox = obj as NumericBox;
      if (numericBox != null)
        numericBox.ViewModel.MaxValue = (double)e.NewValue;
    }

    private static void IsDecimalPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
      NumericBox numericBox = obj as NumericBox;
      if (numericBox != null)
        numericBox.ViewModel.IsDecimal = (bool)e.NewValue;
    }

    private static void IsSliderEnabledPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
      NumericBox numericBox = obj as NumericBox;
      if (numericBox != null)
        numericBox.ViewModel.IsSliderEnabled = (bool)e.NewValue;
    }

    private static void SliderWidthPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
      NumericBox numericBox = obj as NumericBox;
      if (numericBox != null)
        numericBox.ViewModel.SliderWidth = (double)e.NewValue;
    }

    private static void SliderPositionPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
      NumericBox numericBox = obj as NumericBox;
      if (numericBox != null)
        numericBox.ViewModel.SliderPosition = (SliderPositions)e.NewValue;
    }

    private static void SliderStylePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
      NumericBox numericBox = obj as NumericBox;
      if (numericBox != null)
        numericBox.ViewModel.SliderStyle = (Style)e.NewValue;
    }

    #endregion

    /// <summary>
    /// Clicking anywhere in the parent window clears focus through Window_MouseDown, collapsing the
    /// sliders; without a parent window no handler is added.
    /// </summary>
    private void Control_Loaded(object sender, RoutedEventArgs e)
    {
      Window window = this.GetParentWindow();
      if (window != null)
        window.MouseDown += new MouseButtonEventHandler(Window_MouseDown);
    }

    /// <summary>
    /// Only three view model properties are mirrored onto the control; TextValue and the slider
    /// properties stay inside the view model.
    /// </summary>
    private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      string propertyName = e.PropertyName;
      if (propertyName == "NumericValue")
      {
        // In live mode each change of the number is pushed to Value through the throttle in
        // SetValueInternal; otherwise Value waits for ViewModel_FocusChanged.
        if (IsLiveValueMode)
          Value = ViewModel.NumericValue;
        return;
      }
      if (propertyName == "MaxValue")
      {
        Maximum = ViewModel.MaxValue;
        return;
      }
      if (propertyName == "MinValue")
      {
        Minimum = ViewModel.MinValue;
        return;
      }
    }

    private void ViewModel_FocusChanged(object sender, EventArgs<bool> e)
    {
      // When focus leaves and live mode is off, the number edited so far is committed to Value in
      // one step.
      if (!e.Value)
        if (!IsLiveValueMode)
          Value = ViewModel.NumericValue;
    }

    private void Window_MouseDown(object sender, MouseButtonEventArgs e)
    {
      ViewModel.SetFocus(false);
    }

    /// <summary>
    /// Preview events tunnel down before child elements handle the press, so focus is set on the
    /// first press inside the panel.
    /// </summary>
    private void StackPanel_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
      ViewModel.SetFocus(true);
    }

    private void StackPanel_GotFocus(object sender, RoutedEventArgs e)
    {
      ViewModel.SetFocus(true);
    }

    private void StackPanel_LostFocus(object sender, RoutedEventArgs e)
    {
      ViewModel.SetFocus(false);
    }

    /// <summary>
    /// Rebuilds the text as it would read after this keystroke and asks the view model to check it;
    /// setting Handled to true discards the keystroke. Empty input or any exception also ends with
    /// Handled set to true.
    /// </summary>
    private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
      TextBox txt = sender as TextBox;
      if (txt != null)
      {
        try
        {
          string value = txt.Text ?? "";

          if (!string.IsNullOrEmpty(e.Text))
          {
            // Replaces the selection: text "1234" with selection start 1, length 2 and input "9"
            // copies "1", inserts "9" at index 1, skips "23" and copies "4", giving "194".
            if (txt.SelectionLength > 0)
            {
              // the selected part of the text gets replaced by the input
              string s = null;

              for (int index = 0; index < value.Length; index++)
              {
                char ch = value[index];

                if (index == txt.SelectionStart)
                  s += e.Text;

                if (index < txt.SelectionStart || index >= txt.SelectionStart + txt.SelectionLength)
                  s += ch.ToString();
              }

              value = s;
            }
            else if (txt.CaretIndex < value.Length)
            {
              value = value.Insert(txt.CaretIndex, e.Text);
            }
            else
            {
              value += e.Text;
            }

            e.Handled = ViewModel.IsTextInputHandled(value);
            return;
          }
        }
        catch (Exception ex)
        {
          LogManager.LogError("Input", ex, "NumericBox input error!");
        }
      }

      e.Handled = true; // do not let the text actually input
    }

    private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      // Up and Down step by 1; Next and Prior are Page Down and Page Up and step by 10. Each goes
      // through the NumericValue setter, so the result is clamped and, in live mode, reaches
      // Value.
      Key key = e.Key;
      switch (key)
      {
        case Key.Up:
          ViewModel.NumericValue ++;
          return;
        case Key.Down:
          ViewModel.NumericValue --;
          return;
        case Key.Next:
          ViewModel.NumericValue -= 10.0;
          return;
        case Key.Prior:
          ViewModel.NumericValue += 10.0;
          return;
      }
    }

    private void TextBox_PreviewKeyUp(object sender, KeyEventArgs e)
    {
      Key key = e.Key;
      // Return and Escape both end editing by clearing focus, which re-parses the text and, when
      // live mode is off, commits the number.
      if (key == Key.Return || key == Key.Escape)
        ViewModel.SetFocus(false);
    }

    private void TextBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
      // The step is proportional to the delta, so a standard notch of +120 steps by +1 and -120 steps by -1;
      // a whole-number box steps by whole notches only.
      if (e.Delta != 0)
              ViewModel.NumericValue += IsDecimal ? e.Delta / 120.0 : e.Delta / 120;
    }

    /// <summary>
    /// The first throttled call starts a wait of LiveValueMinInterval ms, and calls made during the
    /// wait only record their value. When the wait ends, the latest passed value is applied, so the
    /// last edit wins.
    /// </summary>
    private void SetValueInternal(double value)
    {
      // not live value or no interval -> set immediate and exit
      if (!IsLiveValueMode || LiveValueMinInterval == 0)
      {
        this.SetValueImmediate(value);
        return;
      }

      // The lock guards pendingValue and the worker reference, so each call either starts one
      // worker or only updates the value the pending worker will apply.
      lock (this.changeNotificationLock)
      {
        this.pendingValue = value;

        // a notification is already pending and will pick up the latest value
        if (this.currentChangerNotifier != null)
          return;

        // Created on the UI thread, a BackgroundWorker runs RunWorkerCompleted back on that
        // thread, so SetValueImmediate can set the dependency property there. With an interval of
        // 200, assignments of 1, 2 and 3 inside the wait start one worker and, about 200 ms later,
        // set Value to 3 and raise ValueChanged once.
        this.currentChangerNotifier = new BackgroundWorker();
        this.currentChangerNotifier.DoWork += delegate(object sender, DoWorkEventArgs args)
        {
          // The sleep length is the interval passed when the worker starts, so changing
          // LiveValueMinInterval mid-wait only affects the next wait.
          System.Threading.Thread.Sleep((int)args.Argument);
        };

        this.currentChangerNotifier.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs args)
        {
          this.SetValueImmediate(this.pendingValue);

          this.currentChangerNotifier.Dispose();
          // Clearing the reference lets the next throttled call start a new wait.
          this.currentChangerNotifier = null;
        };

        this.currentChangerNotifier.RunWorkerAsync(this.LiveValueMinInterval);
      }
    }

    private void SetValueImmediate(double value)
    {
      // if no change -> exit 
      if (this.Value == value)
      {
        return;
      }

      SetValue(ValueProperty, value);
      OnValueChanged(value);
    }
  }
}
