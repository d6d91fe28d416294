/*
 * A user control that takes its view model through the constructor and has an InnerContent element
 * property. Whenever WPF reports a change in the control's visibility, it copies the new value
 * into the view model's IsVisible.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ixviro.Cooltweak.UI.Controls
{
  /// <summary>
  /// Interaction logic for HintControl.xaml
  /// </summary>
  public partial class HintControl : UserControl
  {
    public static readonly DependencyProperty InnerContentProperty = DependencyProperty.Register("InnerContent", typeof(UIElement), typeof(HintControl),
      new UIPropertyMetadata(null, InnerContentPropertyChanged));

    public UIElement InnerContent
    {
      get { return (UIElement)GetValue(InnerContentProperty); }
      set { SetValue(InnerContentProperty, value); }
    }

    public HintControlVM ViewModel
    {
      get { return DataContext as HintControlVM; }
      protected set { DataContext = value; }
    }

    public HintControl(HintControlVM viewmodel)
    {
      this.InitializeComponent();
      ViewModel = viewmodel;      
    }

    /// <summary>
    /// The change callback is empty, so setting InnerContent only stores the value.
    /// </summary>
    private static void InnerContentPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
    }

    private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      // If DataContext has been replaced by something other than a HintControlVM, the visibility
      // change is skipped.
      if (ViewModel == null)
        return;

      ViewModel.IsVisible = (bool)e.NewValue;
    }
  }
}
