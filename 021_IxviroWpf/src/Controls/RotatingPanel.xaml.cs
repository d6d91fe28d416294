/*
 * A WPF control that turns its content to the angle held in Angle. Each change to Angle goes
 * through AnglePropertyChanged to StartAnimation. StartAnimation either sets the Rotator angle at
 * once or retargets and restarts the storyboardOverview resource. Storyboard_Completed then copies
 * Angle onto Rotator.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Ixviro.Wpf.Controls
{
  /// <summary>
  /// RotatingPanel.xaml etkileşim mantığı
  /// </summary>
  public partial class RotatingPanel
  {

    #region Properties

    /// <summary>
    /// İçerik
    /// </summary>
    public static readonly DependencyProperty InnerContentProperty =
      DependencyProperty.Register("InnerContent",
        typeof(UIElement),
        typeof(RotatingPanel),
        new UIPropertyMetadata(null, InnerContentPropertyChanged));
    public UIElement InnerContent
    {
      get
      {
        return (UIElement)GetValue(InnerContentProperty);
      }
      set
      {
        SetValue(InnerContentProperty, value);
      }
    }
    /// <summary>
    /// Panel döndürülürken kullanılan animasyonun milisaniye cinsinden süresi
    /// </summary>
    public static readonly DependencyProperty AnimationDurationProperty =
        DependencyProperty.Register("AnimationDuration",
          typeof(double),
          typeof(RotatingPanel),
          new UIPropertyMetadata(500.0));

    public double AnimationDuration
    {
      get
      {
        return (double)GetValue(AnimationDurationProperty);
      }
      set
      {
        // Negative durations are stored as 0, which StartAnimation treats as an instant turn; for
        // example, -200 is stored as 0.
        SetValue(AnimationDurationProperty, value > 0 ? value : 0);

      }
    }

    /// <summary>
    /// Panelin açı değeri
    /// </summary>
    public static readonly DependencyProperty AngleProperty =
      DependencyProperty.Register("Angle",
        typeof(double),
        typeof(RotatingPanel),
        new UIPropertyMetadata(0.0, AnglePropertyChanged));

    public double Angle
    {
      get
      {
        return (double)GetValue(AngleProperty);
      }
      set
      {
        // The remainder keeps the sign, so 450 becomes 90 and -90 stays -90. Going from 0 to 360
        // stores 0 again, so the value does not change and no animation starts.
        SetValue(AngleProperty, value % 360);
      }
    }
    #endregion

    public RotatingPanel()
    {
      InitializeComponent();
    }
    /// <summary>
    /// Paneli döndürmeye yarayan metod
    /// </summary>
    protected void StartAnimation()
    {
      try
      {
        // A zero duration skips the storyboard and sets the transform directly.
        if (AnimationDuration == 0)
        {
          Rotator.Angle = Angle;
          return;
        }
        var storyboard = FindResource("storyboardOverview") as Storyboard;
        // The storyboard is stopped first so any running turn ends before its first child's target
        // and length are replaced.
        storyboard.Stop();
        ((DoubleAnimation)storyboard.Children[0]).To = Angle;
        ((DoubleAnimation)storyboard.Children[0]).Duration = new Duration(TimeSpan.FromMilliseconds(AnimationDuration));
        storyboard.Begin();
      }
      catch (Exception)
      {
      }
    }

    private static void InnerContentPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
    }

    private static void AnglePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
      ((RotatingPanel)obj).StartAnimation();
    }

    private void Storyboard_Completed(object sender, EventArgs e)
    {
      // Sets the final angle on Rotator once the animation finishes.
      Rotator.Angle = this.Angle;
    }
  }
}
