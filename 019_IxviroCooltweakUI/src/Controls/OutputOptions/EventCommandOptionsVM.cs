/*
 * View model for one output-event command setting: it holds the output event type and the
 * file-path prefix, separator and suffix, and hands the script command settings to a
 * ScriptCommandCommonVM it owns. Each setter raises PropertyChanged and then OnChange. Change
 * fires only after Initialize has finished and never while Load is running, so Load ends with a
 * single OnChange. Data comes in through Load or the data constructor and goes out through
 * GetOutputEventCommandInfo. Initialize refills the macro lists of CommonProperties and runs again
 * on every culture update.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.UI.ViewModels;
using static Ixviro.Wpf.Controls.HighlightTextBox;
using Ixviro.Wpf.ViewModels;

namespace Ixviro.Cooltweak.UI.Controls.OutputOptions
{
    public class EventCommandOptionsVM : BaseLocalizedVM, INotifyPropertyChanged
    {
        /// <summary>
        /// Set false at the start of Initialize and true at its end.
        /// </summary>
        private bool IsInitialized;
        /// <summary>
        /// True only for the duration of Load.
        /// </summary>
        private bool IsLoading;
        private string filePathPrefix;
        private string filePathSuffix;
        private string filePathSeparator;

        /// <summary>
        /// Backing delegate for Change. The add and remove accessors swap it with
        /// compare-and-exchange instead of a lock.
        /// </summary>
        private EventHandler _change;
        public event EventHandler Change
        {
            add
            {
                EventHandler original;
                EventHandler expected;
                original = _change;
                do
                {
                    expected = original;
                    var updated = (EventHandler)Delegate.Combine(expected, value);
                    // If another thread replaced _change after it was read, the exchange fails and
                    // the loop retries with the newer value.
                    original = System.Threading.Interlocked.CompareExchange(ref _change, updated, expected);
                }
                while (original != expected);
            }
            remove
            {
                EventHandler original;
                EventHandler expected;
                original = _change;
                do
                {
                    expected = original;
                    var updated = (EventHandler)Delegate.Remove(expected, value);
                    original = System.Threading.Interlocked.CompareExchange(ref _change, updated, expected);
                }
                while (original != expected);
            }
        }

        public void OnChange()
        {
            // Fires only when there is at least one handler, Initialize has completed and no Load
            // is in progress.
            if (_change != null)
                if (IsInitialized)
                    if (!IsLoading)
                        _change(this, null);
        }

        public OutputEventCommandInfo.OutputEvents OutputType { get; set; }
        public ScriptCommandCommonVM CommonProperties
        {
            get { return _commonProperties; }
        }
        public string FilePathPrefix
        {
            get { return filePathPrefix; }
            set
            {
                filePathPrefix = value;
                OnPropertyChanged("FilePathPrefix");
                OnChange();
            }
        }
        public string FilePathSuffix
        {
            get { return filePathSuffix; }
            set
            {
                filePathSuffix = value;
                OnPropertyChanged("FilePathSuffix");
                OnChange();
            }
        }
        public string FilePathSeparator
        {
            get { return filePathSeparator; }
            set
            {
                filePathSeparator = value;
                OnPropertyChanged("FilePathSeparator");
                OnChange();
            }
        }

        /// <summary>
        /// The _commonProperties field initializer runs before this body, so Initialize can fill
        /// its lists. The handlers are attached after Initialize, so Initialize does not call them.
        /// </summary>
        public EventCommandOptionsVM()
        {
            Initialize();
            CommonProperties.Change += CommonProperties_Change;
            CommonProperties.ValidationRequired += CommonProperties_ValidationRequired;
        }

        public EventCommandOptionsVM(OutputEventCommandInfo data)
            : this()
        {
            Load(data);
        }
        
        public void Load(OutputEventCommandInfo data)
        {
            // Setting this first mutes the per-setter OnChange calls below. It also mutes Change
            // raised by CommonProperties, which reaches OnChange through CommonProperties_Change.
            IsLoading = true;
            
            if (data != null)
            {
                OutputType = data.OutputEvent;
                FilePathPrefix = data.FilePathPrefix;
                FilePathSeparator = data.FilePathSeparator;
                FilePathSuffix = data.FilePathSuffix;

                CommonProperties.Load(data.Command);
            }
            else
            {
                // A null argument resets every field to its default, with an empty prefix and
                // suffix and a fixed default separator.
                OutputType = default(OutputEventCommandInfo.OutputEvents);
                FilePathPrefix = "";
                FilePathSeparator = "<separator>";
                FilePathSuffix = "";

                CommonProperties.Load(null);
            }

            IsLoading = false;
            
            // One notification for the whole load, sent after IsLoading is cleared.
            OnChange();
            
             ValidateData();
        }

        public OutputEventCommandInfo GetOutputEventCommandInfo()
        {
            var buf = new OutputEventCommandInfo();
            buf.FilePathPrefix = FilePathPrefix;
            buf.FilePathSeparator = FilePathSeparator;
            buf.FilePathSuffix = FilePathSuffix;
            buf.OutputEvent = OutputType;
            buf.Command = CommonProperties.ToGetScriptCommandInfo(null);
            
     
            return buf;
        }

        /// <summary>
        /// Builds the markup for the macro and passes it, with a getter and a setter for
        /// ScriptArguments, to OnMacroSelected. The method returns whatever OnMacroSelected
        /// returns.
        /// </summary>
        public int OnArgumentMacroSelected(OutputEventCommandInfo.MacroPatterns macro, int position)
        {
            var keyword = OutputEventCommandInfo.GetPatternMarkup(macro);
            return CommonProperties.OnMacroSelected(keyword, position, 
                () => CommonProperties.ScriptArguments,
                (val) => CommonProperties.ScriptArguments = val
                );
        }

        protected override void UpdateInternal(CultureInfo culture)
        {
            // Initialize runs again because the help entries use Translator strings, which depend
            // on the current culture.
            Initialize();

            CommonProperties.Update(culture);

            base.UpdateInternal(culture);
        }

        private readonly ScriptCommandCommonVM _commonProperties = new ScriptCommandCommonVM { IsRelativeLogFilePathEnabled = false };

        
        #region Initialize

        private void Initialize()
        {
            IsInitialized = false;
            // Both lists are cleared first, so repeated calls do not add duplicate entries.
            CommonProperties.HelpPanelAvailableMacros.Clear();
            CommonProperties.ArgumentsMacros.Clear();
             
            foreach (var pattern in OutputEventCommandInfo.ArgumentLinePatterns)
            {
                // Adds one help entry for each pattern, pairing its markup with its translated
                // name.
                CommonProperties.HelpPanelAvailableMacros.Add(new KeyValuePair<string, string>(
                  OutputEventCommandInfo.GetPatternMarkup(pattern.Key),
                  Translator.GetString(pattern.Key)));
                
                foreach (var keyword in (pattern.Value.Select(k => OutputEventCommandInfo.GetKeywordMarkup(k)).ToList() ?? new List<string>()))
                {
                    // Each keyword of the pattern is shown bold in the arguments editor, using the
                    // application's script-argument brush. FindResource throws if that resource is
                    // missing.
                    var keyValue = new KeywordStyleInfo() { FontWeight = FontWeights.Bold, Foreground = (System.Windows.Media.SolidColorBrush)(Application.Current).FindResource("HighlightForeground7ScriptArgumentBrush"), Text = keyword };
                    CommonProperties.ArgumentsMacros.Add(keyValue);
                }
            }
            OnPropertyChanged("ArgumentsMacros");

            IsInitialized = true;
        }

        #endregion

        private void ValidateData()
        {
        }

        private void CommonProperties_Change(object sender, EventArgs e)
        {
            OnChange();
        }

        private void CommonProperties_ValidationRequired(object sender, EventArgs e)
        {
            ValidateData();
        }

        /// <summary>
        /// Explicit implementation that forwards subscriptions to the PropertyChanged event
        /// inherited from the base class.
        /// </summary>
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { PropertyChanged += value; }
            remove { PropertyChanged -= value; }
        }
    }
}
