/*
 * Code-behind for a WPF options control that edits an event command's script path, log file path
 * and arguments through the view model's CommonProperties. Two browse handlers fill the paths from
 * file dialogs. Focus and mouse handlers show or hide the argument macro helper panel, and
 * clicking a macro inserts its pattern at the caret in the arguments box. Each handler does
 * nothing when DataContext is not an EventCommandOptionsVM.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.UI.Features;
using Microsoft.Win32;
using Ixviro.Wpf.Controls;
using System.IO;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixviro.Cooltweak.UI.Controls.OutputOptions
{
    public partial class EventCommandOptions
    {
        /// <summary>
        /// The getter returns null whenever DataContext holds another type, which is why every
        /// handler checks it first.
        /// </summary>
        public EventCommandOptionsVM ViewModel
        {
            get { return DataContext as EventCommandOptionsVM; }
            set { DataContext = value; }
        }

        public EventCommandOptions()
        {
            InitializeComponent();
        }

        #region event handlers

        private void ButBrowseScript_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null) return;

            OpenFileDialog ofd = DialogManager.GetOpenFileDialog(Translator.GetString("SelectScriptFileTitle"), DocumentCategories.Undefined);
            // The script must already exist, so the dialog refuses names that are not on disk.
            ofd.CheckFileExists = true;
            ofd.Multiselect = false;
            if (string.IsNullOrEmpty(ViewModel.CommonProperties.ScriptPath) == false && File.Exists(ViewModel.CommonProperties.ScriptPath))
            {
                // The dialog is prefilled only with a file that exists. File.Exists lets no
                // malformed typed path, such as one with invalid characters, reach FileInfo, which
                // would throw on it.
                var info = new FileInfo(ViewModel.CommonProperties.ScriptPath);
                if (info.Exists)
                    ofd.FileName = info.FullName;
            }

            // The path is stored only if the user confirms and the file still exists when the
            // dialog closes.
            if (ofd.ShowDialog() == true && new FileInfo(ofd.FileName).Exists)
            {
                ViewModel.CommonProperties.ScriptPath = ofd.FileName;
            }
        }

        private void ButBrowseLogFile_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null) return;

            OpenFileDialog ofd = DialogManager.GetOpenFileDialog(Translator.GetString("SelectOutputLogFileTitle"), DocumentCategories.Undefined);
            // The log file may not exist yet, so any name is accepted and no existence check
            // follows the dialog.
            ofd.CheckFileExists = false;
            ofd.Multiselect = false;
            if (string.IsNullOrEmpty(ViewModel.CommonProperties.LogFilePath) == false && File.Exists(ViewModel.CommonProperties.LogFilePath))
            {
                var info = new FileInfo(ViewModel.CommonProperties.LogFilePath);
                if (info.Exists)
                    ofd.FileName = info.FullName;
            }

            if (ofd.ShowDialog() == true)
            {
                ViewModel.CommonProperties.LogFilePath = ofd.FileName;
            }
        }

        private void HTBoxArguments_GotFocus(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null) return;

            ViewModel.CommonProperties.IsArgumentMacroHelperPanelVisible = true;
        }

        private void ButHideMacro_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (ViewModel == null) return;

            ViewModel.CommonProperties.IsArgumentMacroHelperPanelVisible = false;
        }

        private void ArgumentMacro_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (ViewModel == null) return;

            // The box takes focus before its caret is read, so the caret position comes from the
            // arguments box.
            HTBoxArguments.Focus();

            var caretPos = HTBoxArguments.GetCaretPosition();
            // This cast throws unless the clicked element's DataContext is a string-to-string
            // KeyValuePair.
            var kvp = (KeyValuePair<string, string>)((FrameworkElement)sender).DataContext;
            // First() throws if the key yields no patterns. The view model inserts the first
            // pattern and returns the caret position that is set back.
            caretPos = ViewModel.OnArgumentMacroSelected(OutputEventCommandInfo.ExtractPatterns(kvp.Key).First(), caretPos);

            HTBoxArguments.SetCaretPosition(caretPos);
        }
		#endregion
    }
}
