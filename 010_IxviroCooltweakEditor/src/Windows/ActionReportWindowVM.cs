/*
 * Turns an engine results document into a tree of bindable view models. ActionReportWindowVM holds
 * one ReportVM, which wraps the document and owns one ReportFileVM per result, and each of those
 * owns one ReportFileOperationVM per operation. Counts, labels and visibility flags are computed
 * from the wrapped objects on every read. They raise change notifications only when the wrapped
 * object is assigned, which each constructor does once. Labels come from Translator with resource
 * keys chosen by counts or states, and rows carry an Index whose parity IsEven exposes.
 */
using Ixviro.Cooltweak.Configuration.Files;
using Ixviro.Core;
using Ixviro.Wpf.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.IO;

namespace Ixviro.Cooltweak.Editor.Windows
{
    public class ActionReportWindowVM : BaseVM
    {
        private ReportVM report;
        public ReportVM Report
        {
            get
            {
                return report;
            }
            private set
            {
                report = value;
                OnPropertyChanged("Report");
            }
        }

        /// <summary>
        /// Each call builds a new ReportVM and replaces the old one, so the view rebinds to the
        /// whole tree. The document must not be null, because ReportVM reads its Results at once.
        /// </summary>
        public void LoadReport(EngineProcessResultsXmlDocumentObject report)
        {
            Report = new ReportVM(report);
        }

        public class ReportVM : BaseVM
        {
            private EngineProcessResultsXmlDocumentObject report;
            public EngineProcessResultsXmlDocumentObject Report
            {
                get
                {
                    return report;
                }
                // The derived properties below have no backing fields. These notifications are
                // their only refresh, so they would show stale values if Results changed without
                // Report being reassigned.
                private set
                {
                    report = value;
                    OnPropertyChanged("TotalFileCount");
                    OnPropertyChanged("ProcessedFileCount");
                    OnPropertyChanged("ProcessedFileCountLabel");
                    OnPropertyChanged("SkippedFileCount");
                    OnPropertyChanged("SkippedFileCountLabel");
                    OnPropertyChanged("ErrorFileCount");
                    OnPropertyChanged("ErrorFileCountLabel");
                    OnPropertyChanged("DurationLabel");
                    OnPropertyChanged("IsSkippedLineVisible");
                    OnPropertyChanged("IsErrorLineVisible");
                }
            }

            public int TotalFileCount
            {
                get
                {
                    return Report.Results.Count;
                }
            }

            public int ProcessedFileCount
            {
                get
                {
                    // Cancelled files count as processed, together with completed ones. A state
                    // other than Completed, Cancelled, Skipped or Error falls in none of the three
                    // counts, so the counts can add up to less than TotalFileCount.
                    return Report.Results.Count(f => f.ExecutionState == Configuration.ExecutionStates.Completed || f.ExecutionState == Configuration.ExecutionStates.Cancelled);
                }
            }

            public string ProcessedFileCountLabel
            {
                get
                {
                    // The singular key is used for counts of 0 and 1, and the plural only above 1;
                    // for example, 3 selects Notification_FinishedMultipleFilesText. The same rule
                    // holds for the skipped and error labels.
                    return Translator.GetString(ProcessedFileCount > 1 ? "Notification_FinishedMultipleFilesText" : "Notification_FinishedOneFileText");
                }
            }

            public int SkippedFileCount
            {
                get
                {
                    return Report.Results.Count(f => f.ExecutionState == Configuration.ExecutionStates.Skipped);
                }
            }

            public string SkippedFileCountLabel
            {
                get
                {
                    return Translator.GetString(SkippedFileCount > 1 ? "Notification_SkippedMultipleFilesText" : "Notification_SkippedOneFileText");
                }
            }

            public bool IsSkippedLineVisible
            {
                get
                {
                    return SkippedFileCount > 0;
                }
            }

            public int ErrorFileCount
            {
                get
                {
                    return Report.Results.Count(f => f.ExecutionState == Configuration.ExecutionStates.Error);
                }
            }

            public string ErrorFileCountLabel
            {
                get
                {
                    return Translator.GetString(ErrorFileCount > 1 ? "Notification_ErrorMultipleFilesText" : "Notification_ErrorOneFileText");
                }
            }

            public bool IsErrorLineVisible
            {
                get
                {
                    return ErrorFileCount > 0;
                }
            }


            /// <summary>
            /// Filled only by the constructor, with one view model per result in document order.
            /// </summary>
            readonly ObservableCollection<ReportFileVM> files = new ObservableCollection<ReportFileVM>();
            public ObservableCollection<ReportFileVM> Files
            {
                get
                {
                    return files;
                }
            }

            public string DurationLabel
            {
                get
                {
                    return Report.Duration.GetFormatedDuration();
                }
            }

            public ReportVM(EngineProcessResultsXmlDocumentObject report)
            {
                Report = report;

                // Numbering starts at 0, so the first row is even; for example, three results get
                // 0, 1, 2, and IsEven gives true, false, true.
                int index = 0;
                foreach (var file in report.Results)
                {
                    Files.Add(new ReportFileVM(file) { Index = index++ });
                }

                // The handler is attached after the initial fill, so the constructor's adds do not
                // each renumber the list. Later, any add, remove or move renumbers every row from
                // 0, which keeps the even/odd alternation unbroken.
                Files.CollectionChanged += Files_CollectionChanged;
            }

            private void Files_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
                int index = 0;
                foreach (var file in Files)
                {
                    file.Index = index++;
                }
            }
        }

        public class ReportFileVM : BaseVM
        {
            private EngineProcessFileResultXmlObject file;
            public EngineProcessFileResultXmlObject File
            {
                get
                {
                    return file;
                }
                private set
                {
                    file = value;
                    OnPropertyChanged("StateLabel");
                    OnPropertyChanged("OriginalFileName");
                    OnPropertyChanged("OriginalFileDisplayPath");
                    OnPropertyChanged("ProcessedFileDisplayPath");
                    OnPropertyChanged("DurationLabel");
                    OnPropertyChanged("IsError");
                    OnPropertyChanged("IsSkipped");
                }
            }

            /// <summary>
            /// Set by the owning ReportVM, both at creation and whenever its Files change.
            /// </summary>
            private int index;
            public int Index
            {
                get
                {
                    return index;
                }
                set
                {
                    index = value;
                    OnPropertyChanged("Index");
                    // IsEven is derived from Index, so it has to be notified together with it.
                    OnPropertyChanged("IsEven");
                }
            }

            public bool IsEven
            {
                get
                {
                    return Index % 2 == 0;
                }
            }

            public bool IsSkipped
            {
                get
                {
                    return File.ExecutionState == Configuration.ExecutionStates.Skipped;
                }
            }

            public bool IsError
            {
                get
                {
                    return File.ExecutionState == Configuration.ExecutionStates.Error;
                }
            }

            public string StateLabel
            {
                get
                {
                    // Translator.GetString is given the ExecutionState value directly, not a built
                    // string key.
                    return Translator.GetString(File.ExecutionState);
                }
            }

            public string OriginalFileName
            {
                get
                {
                    return Path.GetFileName(File.SourceFilePath);
                }
            }

            public string OriginalFileDisplayPath
            {
                get
                {
                    string sourcefile = File.SourceFilePath;
                    // Only the displayed text is passed to GetCompactPath, with a 55 limit and "
                    // ... " as the marker for the shortened part; the link handlers read the full
                    // path from File.
                    int maxLength = 55;
                    string shorten = " ... ";

                    return sourcefile.GetCompactPath(maxLength, shorten);
                }
            }

            public string ProcessedFileDisplayPath
            {
                get
                {
                    string sourcefile = File.ProcessedFilePath;
                    int maxLength = 55;
                    string shorten = " ... ";

                    return sourcefile.GetCompactPath(maxLength, shorten);
                }
            }

            public string DurationLabel
            {
                get
                {
                    return File.Duration.GetFormatedDuration();
                }
            }

            readonly ObservableCollection<ReportFileOperationVM> operations = new ObservableCollection<ReportFileOperationVM>();
            public ObservableCollection<ReportFileOperationVM> Operations
            {
                get
                {
                    return operations;
                }
            }

            public ReportFileVM(EngineProcessFileResultXmlObject file)
            {
                File = file;

                // Operations are numbered from 1, unlike files, which start at 0. These numbers
                // stay fixed, because nothing renumbers Operations after the constructor.
                int index = 1;
                foreach (var op in file.Operations)
                {
                    Operations.Add(new ReportFileOperationVM(op) { Index = index++ });
                }
            }
        }

        public class ReportFileOperationVM : BaseVM
        {
            private EngineProcessFileOperatorResultXmlObject operation;
            public EngineProcessFileOperatorResultXmlObject Operation
            {
                get
                {
                    return operation;
                }
                private set
                {
                    operation = value;
                    OnPropertyChanged("OperationLabel");
                    OnPropertyChanged("StateLabel");
                    OnPropertyChanged("DurationLabel");
                    OnPropertyChanged("IsError");
                    OnPropertyChanged("IsSkipped");
                    OnPropertyChanged("IsErrorMessageVisible");
                }
            }

            public string OperationLabel
            {
                get
                {
                    // The key is "OperationTitle_" followed by the string form of OperationType,
                    // so every operation type needs a matching resource entry.
                    return Translator.GetString(string.Format("OperationTitle_{0}", Operation.OperationType));
                }
            }

            public string StateLabel
            {
                get
                {
                    return Translator.GetString(Operation.ExecutionState);
                }
            }

            public string DurationLabel
            {
                get
                {
                    return Operation.Duration.GetFormatedDuration();
                }
            }

            public bool IsSkipped
            {
                get
                {
                    return Operation.ExecutionState == Configuration.ExecutionStates.Skipped;
                }
            }

            public bool IsError
            {
                get
                {
                    return Operation.ExecutionState == Configuration.ExecutionStates.Error;
                }
            }

            public bool IsErrorMessageVisible
            {
                get
                {
                    // Both null and an empty message hide the error text.
                    return !string.IsNullOrEmpty(Operation.ErrorMessage);
                }
            }

            /// <summary>
            /// The starting value of 1 matches the first number ReportFileVM assigns; the object
            /// initializer there sets Index after this constructor runs.
            /// </summary>
            private int index = 1;
            public int Index
            {
                get
                {
                    return index;
                }
                set
                {
                    index = value;
                    OnPropertyChanged("Index");
                }
            }

            public ReportFileOperationVM(EngineProcessFileOperatorResultXmlObject operation)
            {
                Operation = operation;
            }
        }
    }
}
