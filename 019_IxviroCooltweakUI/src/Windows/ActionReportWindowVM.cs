/*
 * Turns an engine results document into a tree of bindable view models for the report window. The
 * window model holds one ReportVM, which wraps the document and builds a ReportFileVM for each
 * file result; each ReportFileVM builds a ReportFileOperationVM for each of its operations. The
 * window model's constructor leaves Report null, so nothing is shown until LoadReport is called.
 * Summary counts and labels are recomputed from the wrapped data on every read, so each setter
 * raises change notifications for all the names derived from it. File rows get zero-based indices,
 * while operation rows are numbered from one.
 */
using System;
using System.Linq;
using System.Text;
using Ixviro.Wpf.ViewModels;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Configuration.Files;
using Ixviro.Core;
using Ixviro.Cooltweak.Common;
using System.Resources;
using System.IO;
using System.Collections.Specialized;

namespace Ixviro.Cooltweak.UI.Windows
{
    public class ActionReportWindowVM : BaseVM, INotifyPropertyChanged
    {
        #region Public Properties
        private ReportVM report;
        public ReportVM Report
        {
            get { return report; }
            private set
            {
                report = value;
                // Each LoadReport call replaces the whole tree, and this notification makes the
                // view rebind to the new one.
                OnPropertyChanged("Report");
            }
        }

        /// <summary>
        /// Builds the whole view-model tree at once. A null document fails in the ReportVM
        /// constructor when it enumerates Results.
        /// </summary>
        public void LoadReport(EngineProcessResultsXmlDocumentObject report)
        {
            this.Report = new ReportVM(report);
        }
        #endregion

        #region Constructor
        public ActionReportWindowVM()
        {

        }
        #endregion

        #region Public Classes
        public class ReportVM : BaseVM, INotifyPropertyChanged
        {
            #region Public Properties

            private EngineProcessResultsXmlDocumentObject report;
            public EngineProcessResultsXmlDocumentObject Report
            {
                get { return report; }
                private set
                {
                    report = value;
                    OnPropertyChanged("Report");
                    OnPropertyChanged("DurationLabel");
                    OnPropertyChanged("ProcessedFileCountLabel");
                    OnPropertyChanged("TotalFileCount");
                    OnPropertyChanged("ProcessedFileCount");
                    OnPropertyChanged("SkippedFileCount");
                    OnPropertyChanged("SkippedFileCountLabel");
                    OnPropertyChanged("IsSkippedLineVisible");
                    OnPropertyChanged("ErrorFileCount");
                    OnPropertyChanged("ErrorFileCountLabel");
                    OnPropertyChanged("IsErrorLineVisible");
                }
            }

            /// <summary>
            /// These counts rescan Results on every read and cache nothing.
            /// </summary>
            public int TotalFileCount { get { return this.Report.Results.Count; } }
            /// <summary>
            /// Files finished with warnings count as processed, alongside successes. For example,
            /// results Success, DoneWithWarning, Skipped and Error give 4 in total, 2 processed, 1
            /// skipped and 1 error. A state outside these four is counted only in TotalFileCount.
            /// </summary>
            public int ProcessedFileCount { get { return this.Report.Results.Count(f => f.ExecutionState == ExecutionStates.Success || f.ExecutionState == ExecutionStates.DoneWithWarning); } }
            /// <summary>
            /// The plural key is chosen only for counts above 1, so a count of 0 reads with the
            /// one-file text.
            /// </summary>
            public string ProcessedFileCountLabel { get { return Translator.GetString(ProcessedFileCount > 1 ? "Notification_FinishedMultipleFilesText" : "Notification_FinishedOneFileText"); } }
            public int SkippedFileCount { get { return this.Report.Results.Count(f => f.ExecutionState == ExecutionStates.Skipped); } }
            public string SkippedFileCountLabel { get { return Translator.GetString(SkippedFileCount > 1 ? "Notification_SkippedMultipleFilesText" : "Notification_SkippedOneFileText"); } }
            /// <summary>
            /// The skipped and error lines are visible only when their count is at least one.
            /// </summary>
            public bool IsSkippedLineVisible { get { return SkippedFileCount > 0; } }
            public int ErrorFileCount { get { return this.Report.Results.Count(f => f.ExecutionState == ExecutionStates.Error); } }
            public string ErrorFileCountLabel { get { return Translator.GetString(ErrorFileCount > 1 ? "Notification_ErrorMultipleFilesText" : "Notification_ErrorOneFileText"); } }
            public bool IsErrorLineVisible { get { return ErrorFileCount > 0; } }

            private readonly ObservableCollection<ReportFileVM> files = new ObservableCollection<ReportFileVM>();
            public ObservableCollection<ReportFileVM> Files { get { return files; } }
            public string DurationLabel { get { return this.Report.Duration.GetFormatedDuration(); } }
            #endregion

            #region Constructor
            public ReportVM(EngineProcessResultsXmlDocumentObject report)
            {
                this.Report = report;
                // File rows are numbered from zero, so the first row has IsEven true.
                var i = 0;
                foreach (var result in report.Results)
                {
                    this.Files.Add(new ReportFileVM(result) { Index = i++ });
                }

                // The handler is attached after the initial fill, so the loop above does not
                // renumber the list on every Add. Any later insert, removal or move renumbers all
                // rows.
                this.Files.CollectionChanged += new NotifyCollectionChangedEventHandler(Files_CollectionChanged);
            }

            /// <summary>
            /// Renumbers every row from zero in its current order, so indices stay contiguous and
            /// IsEven alternates after each change. The work is linear in the number of rows per
            /// change.
            /// </summary>
            void Files_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
                var i = 0;
                foreach (var item in Files)
                {
                    item.Index = i++;
                }
            }
            #endregion
        }

        public class ReportFileVM : BaseVM, INotifyPropertyChanged
        {
            #region Public Properties

            private EngineProcessFileResultXmlObject file;
            public EngineProcessFileResultXmlObject File
            {
                get { return file; }
                private set
                {
                    file = value;
                    OnPropertyChanged("File");
                    OnPropertyChanged("IsSkipped");
                    OnPropertyChanged("IsError");
                    OnPropertyChanged("StateLabel");
                    OnPropertyChanged("OriginalFileName");
                    OnPropertyChanged("OriginalFileDisplayPath");
                    OnPropertyChanged("ProcessedFileDisplayPath");
                    OnPropertyChanged("DurationLabel");
                }
            }

            private int index;
            public int Index
            {
                get { return index; }
                set
                {
                    index = value;
                    OnPropertyChanged("Index");
                    // IsEven is derived from Index, so it must be notified whenever Index changes.
                    OnPropertyChanged("IsEven");
                }
            }

            /// <summary>
            /// For example, indices 0, 1 and 2 give true, false and true.
            /// </summary>
            public bool IsEven { get { return this.Index % 2 == 0; } }

            public bool IsSkipped
            {
                get { return this.File.ExecutionState == ExecutionStates.Skipped; }
            }
            public bool IsError
            {
                get { return this.File.ExecutionState == ExecutionStates.Error; }
            }
            public string StateLabel
            {
                get
                {
                    return this.File.ExecutionState.GetString();
                }
            }
            public string OriginalFileName
            {
                get
                {
                    // Keeps only the last path segment, so a path ending in \in\a.txt gives a.txt.
                    return Path.GetFileName(this.File.SourceFilePath);
                }
            }
            public string OriginalFileDisplayPath
            {
                // Both display paths pass the same limit of 55. This one passes a three-dot
                // marker, while the processed path passes a two-dot marker.
                get { return this.File.SourceFilePath.GetCompactPath(55, "..."); }
            }
            public string ProcessedFileDisplayPath
            {
                get
                {
                    return this.File.ProcessedFilePath.GetCompactPath(55, "..");
                }
            }
            public string DurationLabel { get { return this.File.Duration.GetFormatedDuration(); } }

            private readonly ObservableCollection<ReportFileOperationVM> operations = new ObservableCollection<ReportFileOperationVM>();
            public ObservableCollection<ReportFileOperationVM> Operations { get { return operations; } }
            #endregion

            #region Constructor

            public ReportFileVM(EngineProcessFileResultXmlObject file)
            {
                this.File = file;
                // Operations are numbered from one, unlike file rows. No CollectionChanged handler
                // is attached here, so later changes to Operations leave the existing numbers
                // unchanged.
                var i = 1;
                foreach (var item in file.Operations)
                {
                    Operations.Add(new ReportFileOperationVM(item) { Index = i++ });
                }
            }
            #endregion
        }

        public class ReportFileOperationVM : BaseVM, INotifyPropertyChanged
        {
            #region Public Properties

            private EngineProcessFileOperatorResultXmlObject operation;
            public EngineProcessFileOperatorResultXmlObject Operation
            {
                get { return operation; }
                private set
                {
                    operation = value;
                    OnPropertyChanged("Operation");
                    OnPropertyChanged("OperationLabel");
                    OnPropertyChanged("IsSkipped");
                    OnPropertyChanged("IsError");
                    OnPropertyChanged("StateLabel");
                    OnPropertyChanged("DurationLabel");
                    OnPropertyChanged("IsErrorMessageVisible");
                }
            }

            public string OperationLabel
            {
                get
                {
                    // The resource key is built from the operation type. A type named X reads the
                    // key "OperationTitle_X".
                    return Translator.GetString(String.Format("OperationTitle_{0}", Operation.OperationType));
                }
            }
            public string StateLabel
            {
                get
                {
                    return Operation.ExecutionState.GetString();
                }
            }
            public string DurationLabel { get { return Operation.Duration.GetFormatedDuration(); } }
            public bool IsSkipped
            {
                get
                {
                    return this.Operation.ExecutionState == ExecutionStates.Skipped;
                }
            }
            public bool IsError
            {
                get
                {
                    return this.Operation.ExecutionState == ExecutionStates.Error;
                }
            }
            /// <summary>
            /// Visibility depends only on the message text, not on IsError, so a message shows even
            /// when the state is not Error.
            /// </summary>
            public bool IsErrorMessageVisible { get { return !String.IsNullOrEmpty(Operation.ErrorMessage); } }

            /// <summary>
            /// Starts at one to match the operation numbering, although the initializer in
            /// ReportFileVM sets the value anyway.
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
            #endregion

            #region Constructor

            public ReportFileOperationVM(EngineProcessFileOperatorResultXmlObject operation)
            {
                this.Operation = operation;
            }
            #endregion
        }
        #endregion
    }
}
