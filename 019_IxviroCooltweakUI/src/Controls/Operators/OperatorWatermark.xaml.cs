/*
 * Code-behind for the watermark operator view, which sends clicks, focus and mouse events to three
 * modal flows: a font picker, a color picker and a bitmap file dialog. Each flow writes the chosen
 * value back into the view model held as DataContext. The font and color pickers are shown only
 * when the application object implements IHostApplication; their handlers are attached per picker
 * and detached on selection or cancel. The view model's ChooseImageFileRequest event is subscribed
 * so the view model can open the file dialog too.
 */
namespace Ixviro.Cooltweak.UI.Controls.Operators {
	using System;
	using System.IO;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Media;
	using Ixviro.Core.Enums;
	using Ixviro.Core.Utils;
	using Ixviro.Cooltweak.Common;
	using Ixviro.Cooltweak.Configuration;
	using Ixviro.Cooltweak.UI.Controls.Dialogs;
	using Ixviro.Cooltweak.UI.ViewModels;
	using Ixviro.Media;
	using Ixviro.Media.IO;
	using Microsoft.Win32;

	public partial class OperatorWatermark : UserControl {

		/// <summary>
		/// Records which of the view model's three colors an open color picker edits; None means no
		/// color pick is pending.
		/// </summary>
		private enum ColorPickerTargets {
			None = 0,
			Foreground = 1,
			Background = 2,
			Stroke = 3,
		}

		public OperatorWatermarkVM ViewModel {
			get {
				return DataContext as OperatorWatermarkVM;
			}
			// Unbinding before the assignment detaches the handler from the outgoing view model,
			// and binding afterwards attaches it to the incoming one.
			set {
				UnbindViewModel();
				DataContext = value;
				BindViewModel();
			}
		}

		public OperatorWatermark() {
			this.InitializeComponent();
		}

		protected void ButFontPicker_Click(object sender, RoutedEventArgs e) {
			this.ChooseFontWindow();
		}

		private void TextFontSummary_MouseUp(object sender, MouseButtonEventArgs e) {
			this.ChooseFontWindow();
		}

		private void WatermarkTextBox_GotFocus(object sender, RoutedEventArgs e) {
			this.ChooseFontWindow();
		}

		private void WatermarkImageBox_GotFocus(object sender, RoutedEventArgs e) {
			this.ChooseBitmapFileWindow();
		}

		private void WatermarkImageBox_MouseDown(object sender, MouseButtonEventArgs e) {
			this.ChooseBitmapFileWindow();
		}

		protected void ButColorPicker_Click(object sender, RoutedEventArgs e) {
			this.ChooseColorWindow(ColorPickerTargets.Foreground, false);
		}

		private void ButTextBorderColorPicker_Click(object sender, RoutedEventArgs e) {
			this.ChooseColorWindow(ColorPickerTargets.Stroke, false);
		}

		private void ButTextBackgroundColorPicker_Click(object sender, RoutedEventArgs e) {
			this.ChooseColorWindow(ColorPickerTargets.Background, false);
		}

		protected void ButBrowseBitmap_Click(object sender, RoutedEventArgs e) {
			this.ChooseBitmapFileWindow();
		}

		protected void ImageSummary_MouseUp(object sender, MouseButtonEventArgs e) {
			this.ChooseBitmapFileWindow();
		}

		private void ViewModel_ChooseImageFileRequest(object sender, EventArgs e) {
			this.ChooseBitmapFileWindow();
		}

		/// <summary>
		/// OldValue is used because by now ViewModel already returns the new context.
		/// </summary>
		private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
			var previous = e.OldValue as OperatorWatermarkVM;

			if (previous != null) {
				this.UnbindViewModel(previous);
			}

			this.BindViewModel();
		}

		private void TextWatermarkPreview_PreviewMouseUp(object sender, MouseButtonEventArgs e) {
			this.ChooseFontWindow();
		}

		private void BindViewModel() {
			if (this.ViewModel == null) return;

			// Removing before adding keeps at most one subscription when binding runs more than
			// once for the same view model, as the setter and DataContextChanged can both do.
			this.ViewModel.ChooseImageFileRequest -= this.ViewModel_ChooseImageFileRequest;
			this.ViewModel.ChooseImageFileRequest += this.ViewModel_ChooseImageFileRequest;
		}

		/// <summary>
		/// With no argument the current ViewModel is unbound, which is what the setter needs before
		/// DataContext is replaced.
		/// </summary>
		private void UnbindViewModel(OperatorWatermarkVM previous = null) {
			if (previous == null) previous = this.ViewModel;

			if (previous == null) return;
			previous.ChooseImageFileRequest -= this.ViewModel_ChooseImageFileRequest;
		}

		/// <summary>
		/// The chosen font comes back through FontSelected, which copies it into the view model;
		/// Cancel only detaches the handlers.
		/// </summary>
		protected void ChooseFontWindow() {
			var host = Application.Current as IHostApplication;

			if (host == null) return;
			if (ViewModel == null) return;

			var picker = host.ShowModalFontPicker(ViewModel.GetFontProperties());
			picker.FontSelected += this.FontPickerBox_FontSelected;
			picker.Cancel += this.FontPickerBox_Cancel;
		}

		/// <summary>
		/// Both handlers detach both events, so after either outcome the picker no longer calls
		/// into this control.
		/// </summary>
		protected void FontPickerBox_Cancel(object sender, EventArgs e) {
			(sender as FontPickerBox).FontSelected -= this.FontPickerBox_FontSelected;
			(sender as FontPickerBox).Cancel -= this.FontPickerBox_Cancel;
		}

		protected void FontPickerBox_FontSelected(object sender, Ixviro.Core.Utils.EventArgs<FontPickerBoxVM> e) {
			(sender as FontPickerBox).FontSelected -= this.FontPickerBox_FontSelected;
			(sender as FontPickerBox).Cancel -= this.FontPickerBox_Cancel;

			ViewModel.SetFontProperties(e.Value);
		}

		private void ChooseColorWindow(ColorPickerTargets target, Boolean isAlphaEnabled) {
			var host = Application.Current as IHostApplication;

			if (host == null) return;
			if (this.ViewModel == null) return;

			// Saved here because ColorSelected carries only the color, not which property it
			// belongs to.
			SelectedColorPickerTarget = target;

			Color color = ViewModel.TextColor;
			switch (target) {
				case ColorPickerTargets.Foreground:
					color = ViewModel.TextColor;
					break;
				case ColorPickerTargets.Background:
					color = ViewModel.TextBackgroundColor;
					break;
				case ColorPickerTargets.Stroke:
					color = ViewModel.TextBorderColor;
					break;
			}

			// Every caller here passes false, so the picker opens with an opaque color: a stored
			// (A=128, R=255, G=0, B=0) opens as (255, 255, 0, 0). Color is a struct, so the view
			// model keeps its own alpha.
			if (!isAlphaEnabled) {
				color.A = 255;
			}

			var picker = host.ShowModalColorPicker(color, isAlphaEnabled);
			picker.Cancel += this.ColorPickerBox_Cancel;
			picker.ColorSelected += this.ColorPickerBox_ColorSelected;
		}

		private ColorPickerTargets SelectedColorPickerTarget { get; set; }

		private void ColorPickerBox_Cancel(object sender, EventArgs e) {
			SelectedColorPickerTarget = ColorPickerTargets.None;

			(sender as ColorPickerBox).Cancel -= this.ColorPickerBox_Cancel;
			(sender as ColorPickerBox).ColorSelected -= this.ColorPickerBox_ColorSelected;
		}

		private void ColorPickerBox_ColorSelected(object sender, Ixviro.Core.Utils.EventArgs<Color> e) {
			(sender as ColorPickerBox).Cancel -= this.ColorPickerBox_Cancel;
			(sender as ColorPickerBox).ColorSelected -= this.ColorPickerBox_ColorSelected;

			Color color = e.Value;

			var target = SelectedColorPickerTarget;
			// Cleared before applying, so a callback that arrives with no pending target leaves
			// every color unchanged.
			SelectedColorPickerTarget = ColorPickerTargets.None;

			switch (target) {
				case ColorPickerTargets.Foreground:
					ViewModel.TextColor = color;
					break;
				case ColorPickerTargets.Stroke:
					ViewModel.TextBorderColor = color;
					break;
				case ColorPickerTargets.Background:
					ViewModel.TextBackgroundColor = color;
					break;
			}

		}

		/// <summary>
		/// Opens a file dialog, then checks both that the file exists and that its content is a
		/// supported bitmap format. Only then is the full path stored; otherwise the view model
		/// receives an error message.
		/// </summary>
		protected void ChooseBitmapFileWindow() {
			if (this.ViewModel == null) return;

			var dialog = new OpenFileDialog();
			dialog.CheckFileExists = true;
			dialog.Multiselect = false;
			dialog.Title = Translator.GetString("Open one of supported bitmap formats");
			dialog.Filter = WatermarkOperationInfo.GetBitmapOpenDialogFileFilter();

			// The previous file is preselected only when it still exists on disk.
			if (!String.IsNullOrEmpty(ViewModel.BitmapFilePath)) {
				var file = new FileInfo(ViewModel.BitmapFilePath);

				if (file.Exists) {
					dialog.FileName = file.FullName;
				}
			}

			var isSucceed = dialog.ShowDialog();
			// ShowDialog returns a nullable bool; null or false means the user cancelled, and the
			// path stays unchanged.
			if (!isSucceed.HasValue || !isSucceed.Value) return;

			FileInfo info = new FileInfo(dialog.FileName);

			string message = null;
			// If the file is missing by now, an error message is sent and the path is left as it
			// was.
			if (!info.Exists) {
				message = Translator.GetString("Selected directory {0} doesn't exist.");
				ViewModel.NotifyInvalidFileSelection(message);
				return;
			}

			// Opened read-only; the using block closes the stream before the error notification
			// below.
			using (var stream = new FileStream(info.FullName, FileMode.Open, FileAccess.Read)) {
				// The format is decided from the stream content, not only
				// from the extension the filter allowed.
				FileFormat format = FileAnalyzer.GetFileFormatFromStream(stream);

				// An unsupported format sets the message and falls through to the notification; a
				// supported one stores the full path and returns.
				if (!WatermarkOperationInfo.GetSupportedBitmapFormats().Contains(format.Format)) {
					message = Translator.GetString("Selected file is not one of supported bitmap file formats.");
				}
				else {
					ViewModel.BitmapFilePath = info.FullName;
					return;
				}
			}

			ViewModel.NotifyInvalidFileSelection(message);
		}

	}

}
