/*
 * Lets the user edit an OperatorWatermarkVM's font, three text colours and bitmap file, through
 * modal pickers from the host application and an open-file dialog. Each chooser method first
 * checks for a view model; the font and colour pickers also need the current Application to
 * implement IHostApplication. Those pickers report back through events, so handlers are attached
 * after the picker is shown, and each handler detaches itself on cancel or selection before
 * writing to the view model. For colours, SelectedColorPickerTarget remembers which colour is
 * being edited between opening the picker and its result, then returns to None. A bitmap path is
 * stored only if the chosen file exists and its content is detected as a supported format.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Editor.Controls.Dialogs;
using Ixviro.Core.Utils;
using Ixviro.Media;
using Ixviro.Media.IO;
using Microsoft.Win32;

namespace Ixviro.Cooltweak.Editor.Controls.Operators
{
    public partial class OperatorWatermark
    {
        #region Enums
        /// <summary>
        /// Names the view-model colour that a pending colour-picker result will be written to; None
        /// is the default and the value after a picker closes.
        /// </summary>
        private enum ColorPickerTargets
        {
            None = 0,
            Foreground = 1,
            Background = 2,
            Stroke = 3
        }
        #endregion

        #region Properties

        /// <summary>
        /// Shared by all three colour buttons and read in ColorPickerBox_ColorSelected, so a result
        /// is applied to whichever target was recorded last.
        /// </summary>
        private ColorPickerTargets SelectedColorPickerTarget { get; set; }

        public OperatorWatermarkVM ViewModel
        {
            get { return DataContext as OperatorWatermarkVM; }
            set { DataContext = value; }
        }
        #endregion

        #region Constructor
        public OperatorWatermark()
        {
            InitializeComponent();
        }
        #endregion

        #region Events
        protected void ButFontPicker_Click(object sender, RoutedEventArgs e)
        {
            ChooseFontWindow();
        }

        private void TextFontSummary_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ChooseFontWindow();
        }

        /// <summary>
        /// Focusing the text box opens the font picker, the same as the font button and the font
        /// summary click.
        /// </summary>
        private void WatermarkTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            ChooseFontWindow();
        }

        /// <summary>
        /// Focus and mouse-down on the image box both open the same file dialog as the browse
        /// button.
        /// </summary>
        private void WatermarkImageBox_GotFocus(object sender, RoutedEventArgs e)
        {
            ChooseBitmapFileWindow();
        }

        private void WatermarkImageBox_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ChooseBitmapFileWindow();
        }

        protected void ButColorPicker_Click(object sender, RoutedEventArgs e)
        {
            // Every colour button passes isAlphaEnabled = false, so the picker opens with the
            // colour's alpha forced to 255.
            ChooseColorWindow(ColorPickerTargets.Foreground, false);
        }

        private void ButTextBorderColorPicker_Click(object sender, RoutedEventArgs e)
        {
            ChooseColorWindow(ColorPickerTargets.Stroke, false);
        }

        private void ButTextBackgroundColorPicker_Click(object sender, RoutedEventArgs e)
        {
            ChooseColorWindow(ColorPickerTargets.Background, false);
        }
        #region Image

        protected void ButBrowseBitmap_Click(object sender, RoutedEventArgs e)
        {
            ChooseBitmapFileWindow();
        }

        protected void ImageSummary_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ChooseBitmapFileWindow();
        }
        #endregion
        #endregion

        #region Methods

        /// <summary>
        /// Returns silently without a view model or an IHostApplication host. The picker is seeded
        /// with the view model's current font properties, and the chosen font arrives later through
        /// FontSelected rather than as a return value.
        /// </summary>
        protected void ChooseFontWindow()
        {
            if (ViewModel == null)
                return;

            var app = Application.Current as IHostApplication;
            if (app == null)
                return;

            var fp = app.ShowModalFontPicker(ViewModel.GetFontProperties());
            // Both handlers detach both subscriptions, so whichever fires first ends this
            // control's handling of that picker instance.
            fp.FontSelected += FontPickerBox_FontSelected;
            fp.Cancel += FontPickerBox_Cancel;
        }

        protected void FontPickerBox_Cancel(object sender, EventArgs e)
        {
            var fp = sender as FontPickerBox;
            fp.FontSelected -= FontPickerBox_FontSelected;
            fp.Cancel -= FontPickerBox_Cancel;
        }

        /// <summary>
        /// The selected FontPickerBoxVM is handed to the view model through SetFontProperties after
        /// the handlers are detached.
        /// </summary>
        protected void FontPickerBox_FontSelected(object sender, EventArgs<FontPickerBoxVM> e)
        {
            var fp = sender as FontPickerBox;
            fp.FontSelected -= FontPickerBox_FontSelected;
            fp.Cancel -= FontPickerBox_Cancel;

            ViewModel.SetFontProperties(e.Value);
        }

        private void ChooseColorWindow(ColorPickerTargets target, bool isAlphaEnabled)
        {
            if (ViewModel == null)
                return;

            var app = Application.Current as IHostApplication;
            if (app == null)
                return;

            SelectedColorPickerTarget = target;
            // TextColor is the fallback start value; the switch overrides it per target, so None
            // would open with the text colour.
            var color = ViewModel.TextColor;
            switch (target)
            {
                case ColorPickerTargets.Background:
                    color = ViewModel.TextBackgroundColor;
                    break;
                case ColorPickerTargets.Foreground:
                    color = ViewModel.TextColor;
                    break;
                case ColorPickerTargets.Stroke:
                    color = ViewModel.TextBorderColor;
                    break;
            }

            // Color is a struct, so this changes only the local copy: a background colour with A =
            // 128 opens the picker fully opaque while the view model keeps 128 until a colour is
            // selected.
            if (isAlphaEnabled == false)
                color.A = 255;

            var cp = app.ShowModalColorPicker(color, isAlphaEnabled);
            cp.Cancel += ColorPickerBox_Cancel;
            cp.ColorSelected += ColorPickerBox_ColorSelected;
        }

        private void ColorPickerBox_Cancel(object sender, EventArgs e)
        {
            // Clearing the target on cancel keeps a stale target from lingering after the picker
            // closes.
            SelectedColorPickerTarget = ColorPickerTargets.None;
            var cp = sender as ColorPickerBox;
            cp.Cancel -= ColorPickerBox_Cancel;
            cp.ColorSelected -= ColorPickerBox_ColorSelected;
        }

        private void ColorPickerBox_ColorSelected(object sender, EventArgs<Color> e)
        {
            var cp = sender as ColorPickerBox;
            cp.Cancel -= ColorPickerBox_Cancel;
            cp.ColorSelected -= ColorPickerBox_ColorSelected;

            var value = e.Value;
            // The result goes to the property for the target recorded when the picker opened; None
            // matches no case and leaves the view model unchanged.
            switch (SelectedColorPickerTarget)
            {
                case ColorPickerTargets.Foreground:
                    ViewModel.TextColor = value;
                    break;
                case ColorPickerTargets.Background:
                    ViewModel.TextBackgroundColor = value;
                    break;
                case ColorPickerTargets.Stroke:
                    ViewModel.TextBorderColor = value;
                    break;
            }

            SelectedColorPickerTarget = ColorPickerTargets.None;
        }

        protected void ChooseBitmapFileWindow()
        {
            if (ViewModel == null)
                return;

            var dlg = new OpenFileDialog
                      {
                          CheckFileExists = true,
                          Multiselect = false,
                          Title = Translator.GetString("OperationWatermark_ChooseImageTitle"),
                          Filter = WatermarkOperationInfo.GetBitmapOpenDialogFileFilter()
                      };

            // The current file is preselected only if it still exists on disk; otherwise the
            // dialog opens without a file name.
            if (!string.IsNullOrEmpty(ViewModel.BitmapFilePath))
            {
                var fi = new FileInfo(ViewModel.BitmapFilePath);
                if (fi.Exists)
                    dlg.FileName = fi.FullName;
            }

            var dr = dlg.ShowDialog();
            // ShowDialog returns a nullable bool; only an explicit true continues, so false or
            // null keeps the previous path.
            if (dr.HasValue && dr.Value)
            {
                var fi = new FileInfo(dlg.FileName);
                if (fi.Exists)
                {
                    // The format is detected from the file's content, not its extension; an
                    // unsupported format leaves the path unchanged without any message, and the
                    // using block disposes the stream either way.
                    using (var fs = new FileStream(fi.FullName, FileMode.Open, FileAccess.Read))
                    {
                        FileFormat format = FileAnalyzer.GetFileFormatFromStream(fs);
                        if (WatermarkOperationInfo.SupportedBitmapFormats.Contains(format.Format))
                        {
                            ViewModel.BitmapFilePath = fi.FullName;
                        }
                    }
                }
            }
        }
        #endregion
    }
}
