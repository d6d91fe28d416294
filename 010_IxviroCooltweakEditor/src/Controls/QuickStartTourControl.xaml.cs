/*
 * Code-behind for the quick start tour. It creates the tour view model, sets it as the DataContext
 * and listens to its events to resize or animate the highlight rectangle. On the after-install
 * step it fills the UI culture list. When the tour ends it detaches everything. When the highlight
 * animation finishes, the rectangle is snapped to its target and the view model is notified.
 * Button clicks are forwarded to the view model, and a social link's Url is handed to
 * Process.Start.
 */
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using Ixviro.Core.Utils;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Editor.ViewModels;
using EventArgs = Ixviro.Core.Utils.EventArgs;

namespace Ixviro.Cooltweak.Editor.Controls
{
	/// <summary>
	/// Interaction logic for QuickStartTourControl.xaml
	/// </summary>
	public partial class QuickStartTourControl
	{
		public QuickStartTourControlVM ViewModel
		{
			// Returns null if the DataContext has since been replaced with an object of another
			// type.
			get { return DataContext as QuickStartTourControlVM; }
			private set { DataContext = value; }
		}

		public QuickStartTourControl()
		{
			InitializeComponent();
			// This must be assigned before the subscriptions below, because the ViewModel getter
			// reads it back from DataContext.
			ViewModel = new QuickStartTourControlVM();
			ViewModel.HighlightRectangleResizeRequest += ViewModel_HighlightRectangleResizeRequest;
			ViewModel.HighlightRectangleAnimationRequest += ViewModel_HighlightRectangleAnimationRequest;
			ViewModel.StepChanged += ViewModel_StepChanged;
			ViewModel.TourEnd += ViewModel_TourEnd;
		}

		private void ViewModel_TourEnd(object sender, System.EventArgs e)
		{
			if (ViewModel == null) return;
			ViewModel.HighlightRectangleResizeRequest -= ViewModel_HighlightRectangleResizeRequest;
			ViewModel.HighlightRectangleAnimationRequest -= ViewModel_HighlightRectangleAnimationRequest;
			ViewModel.StepChanged -= ViewModel_StepChanged;
			ViewModel.TourEnd -= ViewModel_TourEnd;
			// Steps are cleared only after every handler has been removed, so the view model
			// raises nothing more into this control.
			ViewModel.Steps.Clear();
		}

		private void ViewModel_HighlightRectangleResizeRequest(object sender, EventArgs<Rect> e)
		{
			HighlightRectangle.Rect = e.Value;
		}

		private void ViewModel_HighlightRectangleAnimationRequest(object sender, EventArgs<KeyValuePair<Rect, Rect>> e)
		{
			// The storyboard is stopped before From and To change, so each request restarts from
			// Key. The resource must be a Storyboard whose first child is a RectAnimation.
			var sb = FindResource("SBHighlightRectangle") as Storyboard;
			sb.Stop();
			var rectAnimation = sb.Children[0] as RectAnimation;
			rectAnimation.From = e.Value.Key;
			rectAnimation.To = e.Value.Value;
			sb.Begin();
		}


		private void ViewModel_StepChanged(object sender, EventArgs<QuickStartTourControlVM.QuickStartTourStep> e)
		{
			switch (e.Value.StepType)
			{
				case QuickStartTourControlVM.QuickStartTourStep.StepTypes.AfterInstall:
					// Only the AfterInstall step does anything here: it adds every localized
					// package, then selects the native system culture, or the user's preferred
					// culture when that is null.
					foreach (var localizedPackageInfo in LocalizationManager.Current.LocalizedPackages.Values)
					{
						ViewModel.UiCultures.Add(localizedPackageInfo);
					}
					ViewModel.SelectedUiCulture = LocalizationManager.Current.GetPackage(ConfigurationManager.NativeSystemCulture ?? ConfigurationManager.Current.User.Preferences.Culture);
					break;
			}

		}

		private void RectAnimation_Completed(object sender, System.EventArgs e)
		{

			// The sender is the animation's clock; To was set by the animation request handler, so
			// it has a value here.
			var rectAnimation = (RectAnimation)((AnimationClock)sender).Timeline;
			var targetValue = rectAnimation.To.Value;

			// The final rect is set explicitly before the view model is told the animation is
			// complete.
			HighlightRectangle.Rect = targetValue;
			ViewModel.OnHighlightAnimationCompleted();
		}

		private void ButNext_Click(object sender, RoutedEventArgs e)
		{
			ViewModel.GoToNextStep();
		}

		private void BtnSocial_PreviewMouseUp(object sender, MouseButtonEventArgs e)
		{
			var fe = sender as FrameworkElement;
			if(sender == null) return;
			var vm = fe.DataContext as QuickStartTourControlVM.SocialLink;
			if (vm == null) return;
			Process.Start(vm.Url);
		}
	}
}
