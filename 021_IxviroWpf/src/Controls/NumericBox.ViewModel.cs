/*
 * Keeps the state behind NumericBox: a number clamped to a range, its formatted text and which
 * slider side is visible. Writing TextValue parses and clamps text, while writing NumericValue,
 * MinValue, MaxValue or IsDecimal re-clamps the number and rebuilds the text, raising
 * PropertyChanged for each so the owning control can mirror them. SetFocus shows or hides the
 * sliders and raises FocusChanged, and IsTextInputHandled checks what the text would read after a
 * keystroke before the text box accepts it.
 */
using System;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using System.Globalization;
using System.Text.RegularExpressions;
using Ixviro.Core;
using Ixviro.Core.Utils;

namespace Ixviro.Wpf.Controls
{
  public partial class NumericBox
  {
    /// <summary>
    /// View Model for NumericBox.
    /// </summary>
    protected class NumericBoxVM : INotifyPropertyChanged
    {
      /// <summary>
      /// These defaults match the control's dependency property defaults, which raise no change
      /// callback, so both sides start in agreement.
      /// </summary>
      private double minValue = Double.MinValue;
      private double maxValue = Double.MaxValue;
      private Visibility isLeftSliderVisible = Visibility.Collapsed;
      private Visibility isRightSliderVisible = Visibility.Collapsed;
      private string textValue = "0";
      private bool isSliderEnabled = true;
      private double sliderWidth = 100;

      #region ViewModel Base Impl 

      public event PropertyChangedEventHandler PropertyChanged;

      protected void OnPropertyChanged(string propertyName)
      {
        if (PropertyChanged != null)
          PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }

      public event EventHandler<EventArgs<bool>> FocusChanged;

      protected void OnFocusChanged(bool isFocused)
      {
        if (FocusChanged != null)
          FocusChanged(this, new EventArgs<bool>(isFocused));
      }

      #endregion // ViewModel Base Impl

      public SliderPositions SliderPosition
      {
        get { return sliderPosition; }
        set 
        { 
          sliderPosition = value;
          OnPropertyChanged("SliderPosition");
        }
      }

      public double MinValue
      {
        get { return minValue; }
        set 
        {
          minValue = value;
          OnPropertyChanged("MinValue");

          // Reassigning NumericValue re-clamps it into the new range and rebuilds the text, e.g. a
          // value of 50 moves to 60 when MinValue becomes 60.
          NumericValue = NumericValue;
        }
      }

      public double MaxValue
      {
        get { return maxValue; }
        set
        {
          maxValue = value;
          OnPropertyChanged("MaxValue");

          NumericValue = NumericValue;
        }
      }

      public Visibility IsLeftSliderVisible
      {
        get
        {
          // The stored field only counts when sliders are enabled and Left is the chosen position;
          // otherwise this side stays collapsed.
          if (IsSliderEnabled && SliderPosition == SliderPositions.Left)
            return isLeftSliderVisible;
          else
            return Visibility.Collapsed;
        }
        set 
        { 
          isLeftSliderVisible = value;
          OnPropertyChanged("IsLeftSliderVisible");
        }
      }

      public Visibility IsRightSliderVisible
      {
        get
        {
          if (IsSliderEnabled && SliderPosition == SliderPositions.Right)
            return isRightSliderVisible;
          else
            return Visibility.Collapsed;
        }
        set
        {
          isRightSliderVisible = value;
          OnPropertyChanged("IsRightSliderVisible");
        }
      }

      public string TextValue
      {
        get { return textValue; }
        set
        {
          double? parsedValue = GetValueFromText(value);
          // GetValueFromText already clamps; text that does not parse is dropped and the text is
          // rebuilt from the unchanged number.
          if (parsedValue == null)
          {
            textValue = numericValue.ToString("#,#0.#####", CultureInfo.InvariantCulture);
            OnPropertyChanged("TextValue");
            return;
          }

          numericValue = parsedValue.Value;
          // Groups thousands and keeps at most five decimals in invariant culture, e.g. 1234.5
          // gives "1,234.5" and 0.1234567 gives "0.12346".
          textValue = numericValue.ToString("#,#0.#####", CultureInfo.InvariantCulture);
          OnPropertyChanged("NumericValue"); // to set the slider value
          OnPropertyChanged("TextValue");
        }
      }

      public double NumericValue
      {
        get { return numericValue; }
        set 
        {
          // With a range of 0 to 10, assigning 12 stores 10 and the text becomes "10".
          numericValue = Math.Max(MinValue, Math.Min(MaxValue, value));
          OnPropertyChanged("NumericValue");
          textValue = numericValue.ToString("#,#0.#####", CultureInfo.InvariantCulture);
          OnPropertyChanged("TextValue");
        }
      }

      public bool IsDecimal
      {
        get { return isDecimal; }
        set 
        { 
          isDecimal = value;
          OnPropertyChanged("IsDecimal");

          // Floor rounds toward negative infinity: 3.7 becomes 3 and -2.5 becomes -3.
          if (!isDecimal)
            NumericValue = Math.Floor(NumericValue);
        }
      }

      public bool IsSliderEnabled
      {
        get { return isSliderEnabled; }
        set 
        { 
          isSliderEnabled = value;
          OnPropertyChanged("IsSliderVisible");
          OnPropertyChanged("IsLeftSliderVisible");
          OnPropertyChanged("IsRightSliderVisible");
        }
      }

      public double SliderWidth
      {
        get { return sliderWidth; }
        set 
        {
          // Zero or negative widths become 1; LeftSliderMargin derives from the width, so its
          // change is announced too.
          sliderWidth = value > 0 ? value : 1;
          OnPropertyChanged("LeftSliderMargin");
          OnPropertyChanged("SliderWidth");
        }
      }

      public Style SliderStyle
      {
        get { return sliderStyle; }
        set 
        { 
          sliderStyle = value;
          OnPropertyChanged("SliderStyle");
        }
      }

      public Thickness LeftSliderMargin
      {
        get { return new Thickness(-SliderWidth,0,0,0); }
      }

      private bool hasFocus;
      private SliderPositions sliderPosition;
      private double numericValue;
      private bool isDecimal;
      private System.Windows.Style sliderStyle;

      public void SetFocus(bool isFocused)
      {
        // Same-state calls return early, so FocusChanged fires once per transition.
        if (hasFocus == isFocused)
          return;

        hasFocus = isFocused;

        if (isFocused)
        {
          IsLeftSliderVisible = Visibility.Visible;
          IsRightSliderVisible = Visibility.Visible;
        }
        else
        {
          IsLeftSliderVisible = Visibility.Collapsed;
          IsRightSliderVisible = Visibility.Collapsed;
          // Self-assignment reruns the TextValue setter, re-parsing the text and raising
          // NumericValue and TextValue before FocusChanged is raised.
          TextValue = TextValue;
        }

        OnFocusChanged(isFocused);
      }

      private static Regex IntegerRegex = new Regex("-?\\b[0-9]+\\b", RegexOptions.IgnoreCase | RegexOptions.Compiled);
      private static Regex DecimalRegex = new Regex("((-?\\b[0-9]+\\b)([\\.])?)?((-?\\b[0-9]+\\b)(\\b[eE][+-]?[0-9]+)?)?", RegexOptions.IgnoreCase | RegexOptions.Compiled);

      /// <summary>
      /// Returns true to block the keystroke and false to allow it; the argument is the whole text
      /// as it would read afterwards. Empty, unmatched or unparseable text is blocked, and a
      /// clamped value different from the current number is allowed.
      /// </summary>
      public bool IsTextInputHandled(string textInput)
      {
        if (string.IsNullOrEmpty(textInput))
          return true;

        if (!(IsDecimal ? DecimalRegex.IsMatch(textInput) : IntegerRegex.IsMatch(textInput)))
          return true;

        double? parsedValue = GetValueFromText(textInput);
        if (!parsedValue.HasValue)
          return true;

        if (parsedValue.Value != NumericValue)
          return false;

        // For an equal value only the exact plain invariant text of the number is blocked: with
        // the number 5, "5" is blocked but "05" passes.
        return textInput == NumericValue.ToString(CultureInfo.InvariantCulture);
      }

      private double? GetValueFromText(string text)
      {
        double num;
        // Invariant culture with sign, decimal point, exponent and thousands separators, so
        // "1,234.5" gives 1234.5 before clamping; null means the text is not a number.
        return (!double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out num)) ? null : new double?(Math.Max(MinValue, Math.Min(MaxValue, num)));
      }
    }
  }
}
