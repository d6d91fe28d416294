/*
 * Code-behind for a WPF control that edits a script command's settings, which are held in an
 * OperatorScriptCommandVM set as the DataContext. Two browse buttons open file dialogs and write
 * the chosen path into CommonProperties. Focusing the arguments, log path or reload path box shows
 * that box's macro helper panel, and the hide button closes all three. Clicking a macro entry
 * pushes the box's text to the view model, has it insert the macro at the caret, then refocuses
 * the box and moves the caret to the returned position. Every handler does nothing while the
 * DataContext is not that view model type.
 */
namespace Ixviro.Cooltweak.UI.Controls.Operators
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Ixviro.Cooltweak.Common;
    using Ixviro.Cooltweak.Configuration;
    using Ixviro.Cooltweak.UI.Features;
    using Ixviro.Cooltweak.UI.ViewModels;
    using Ixviro.Wpf;
    using Ixviro.Wpf.Controls;
    using Microsoft.Win32;
    using System.IO;
    using System.Windows.Data;
    using System.Collections.Generic;
    using System.Linq;
    using System;

    /// <summary>
    /// Interaktionslogik für OperatorScriptCommand.xaml
    /// </summary>
    public partial class OperatorScriptCommand : UserControl
    {
        #region Properties

        /// <summary>
        /// Reads the DataContext with an as cast, so it is null when nothing or an object of
        /// another type is bound.
        /// </summary>
        public OperatorScriptCommandVM ViewModel
        {
            get { return this.DataContext as OperatorScriptCommandVM; }
            set { this.DataContext = value; }
        }

        #endregion

        #region Constructors

        public OperatorScriptCommand()
        {
            InitializeComponent();
        }

        #endregion

        private void ButBrowseScript_Click(object sender, RoutedEventArgs e)
        {
            if (this.ViewModel == null)
                return;

            OpenFileDialog ofd = DialogManager.GetOpenFileDialog(Translator.GetString("SelectScriptFile"));
            ofd.CheckFileExists = true;
            ofd.Multiselect = false;
            // The stored path is preselected only when it contains the text PLACEHOLDER and names
            // an existing file; otherwise the dialog opens without a file name.
            if (!String.IsNullOrEmpty(this.ViewModel.CommonProperties.ScriptPath) && this.ViewModel.CommonProperties.ScriptPath.Contains("PLACEHOLDER"))
            {
                FileInfo fi = new FileInfo(this.ViewModel.CommonProperties.ScriptPath);
                if (fi.Exists)
                    ofd.FileName = fi.FullName;
            }

            bool? result = ofd.ShowDialog();

            // ScriptPath is written only when the user confirmed and the file exists at that
            // moment; a cancelled dialog leaves it unchanged.
            if(result.HasValue && result.Value == true && new FileInfo(ofd.FileName).Exists)
            {
                this.ViewModel.CommonProperties.ScriptPath = ofd.FileName;
            }
        }

        private void ButBrowseLogFile_Click(object sender, RoutedEventArgs e)
        {
            if (this.ViewModel == null)
                return;

            OpenFileDialog ofd = DialogManager.GetOpenFileDialog(Translator.GetString("SelectFileLocation"));
            // A location that does not exist yet may be chosen, so the confirmed name is stored
            // without an existence check.
            ofd.CheckFileExists = false;
            ofd.Multiselect = false;
            if (!String.IsNullOrEmpty(this.ViewModel.CommonProperties.LogFilePath) && this.ViewModel.CommonProperties.LogFilePath.Contains("PLACEHOLDER"))
            {
                FileInfo fi = new FileInfo(this.ViewModel.CommonProperties.LogFilePath);
                if (fi.Exists)
                    ofd.FileName = fi.FullName;
            }

            bool? result = ofd.ShowDialog();

            if (result.HasValue && result.Value == true)
            {
                this.ViewModel.CommonProperties.LogFilePath = ofd.FileName;
            }
        }
        /// <summary>
        /// Each GotFocus handler only shows its own panel; hiding is left to the hide button.
        /// </summary>
        private void HTBoxArguments_GotFocus(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null)
                return;

            ViewModel.CommonProperties.IsArgumentMacroHelperPanelVisible = true;
        }

        private void HTBoxLogFilePath_GotFocus(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null)
                return;

            ViewModel.CommonProperties.IsLogFilePathMacroHelperPanelVisible = true;
        }

        private void HTBoxFileReloadCustomPath_GotFocus(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null)
                return;

            ViewModel.IsFileReloadCustomPathMacroHelperPanelVisible = true;
        }


        /// <summary>
        /// Closes all three helper panels at once, whichever one is open.
        /// </summary>
        private void ButHideMacro_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (ViewModel == null)
                return;

            ViewModel.CommonProperties.IsArgumentMacroHelperPanelVisible = false;
            ViewModel.CommonProperties.IsLogFilePathMacroHelperPanelVisible = false;
            ViewModel.IsFileReloadCustomPathMacroHelperPanelVisible = false;
        }

        private void ArgumentMacro_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (ViewModel == null)
                return;

            int caretPos = 0;
            // Forcing the binding to update first lets the view model insert the macro into the
            // text as currently typed, not a value the binding has not pushed yet.
            BindingExpression be = this.HTBoxArguments.GetBindingExpression(HighlightTextBox.TextProperty);
            be.UpdateSource();
            caretPos = this.HTBoxArguments.GetCaretPosition();

            // Each macro entry is bound to a key/value pair; the cast throws if the clicked
            // element's DataContext is anything else.
            KeyValuePair<string, string> kvp = (KeyValuePair<string,string>)(sender as FrameworkElement).DataContext;

            // Only the first pattern extracted from the key is inserted, and First throws when
            // there is none; the returned value is where the caret goes after refocusing.
            caretPos = this.ViewModel.OnArgumentMacroSelected(ScriptCommandOperationInfo.ExtractPatterns(kvp.Key).First(), caretPos);
            this.HTBoxArguments.Focus();
            this.HTBoxArguments.SetCaretPosition(caretPos);
        }

        private void LogFilePathMacro_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (ViewModel == null)
                return;

            // The log path box is looked up in the panel's visual tree rather than by name, and
            // the handler stops when none is found.
            HighlightTextBox textBox = this.VPanelLogFile.FindVisualChildren<HighlightTextBox>().FirstOrDefault();
            if (textBox == null)
                return;

            int caretPos = 0;
            BindingExpression be = textBox.GetBindingExpression(HighlightTextBox.TextProperty);
            be.UpdateSource();
            caretPos = textBox.GetCaretPosition();

            KeyValuePair<string, string> kvp = (KeyValuePair<string, string>)(sender as FrameworkElement).DataContext;

            caretPos = ViewModel.OnLogFilePathMacroSelected(ScriptCommandOperationInfo.ExtractPatterns(kvp.Key).First(), caretPos);
            textBox.Focus();
            textBox.SetCaretPosition(caretPos);
        }

        private void FileReloadCustomPathMacro_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (ViewModel == null)
                return;

            // Same steps as the log path handler, applied to the reload panel's box and the view
            // model's reload path macro method.
            HighlightTextBox textBox  = this.VPanelReloadFile.FindVisualChildren<HighlightTextBox>().FirstOrDefault();
            if (textBox == null)
                return;

            int caretPos = 0;
            BindingExpression be = textBox.GetBindingExpression(HighlightTextBox.TextProperty);
            be.UpdateSource();
            caretPos = textBox.GetCaretPosition();

            KeyValuePair<string, string> kvp = (KeyValuePair<string, string>)(sender as FrameworkElement).DataContext;

            caretPos = ViewModel.OnFileReloadCustomPathMacroSelected(ScriptCommandOperationInfo.ExtractPatterns(kvp.Key).First(), caretPos);
            textBox.Focus();
            textBox.SetCaretPosition(caretPos);
        }

    }
}
