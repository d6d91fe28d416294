/*
 * Defines a family of application exceptions that carry an error code, a gravity, a task and a
 * functional domain on top of the standard message and inner exception, and renders any exception
 * chain as HTML. The four concrete exceptions only pick default classifications and forward to
 * BaseException, whose constructors all funnel into a single six-argument constructor. A
 * serialization constructor restores the four extra values from SerializationInfo, falling back to
 * empty or None values when they cannot be read. GetHtmlFormatedDescription walks the exception
 * and its inner exceptions recursively, writing each one into a shared HtmlObjectSerializer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Serialization;
using Ixviro.Core.Enums;


namespace Ixviro.Core.Exceptions
{
    #region Custom Exceptions
    /// <summary>
    /// Like the other three exceptions below, each constructor fixes gravity to Error unless a
    /// gravity is passed and hard-codes its task, and only the overload taking a domain forwards
    /// one; the others leave Domain as None.
    /// </summary>
    public class AuthorizationException : BaseException
    {
        public AuthorizationException(String code, String message) :
            base(code, ErrorGravities.Error, TaskDescriptions.ParametersCheck, message)
        { }

        public AuthorizationException(String code, String message, FunctionalDomains domain) :
            base(code, ErrorGravities.Error, TaskDescriptions.CredentialsCheck, domain, message)
        { }

        public AuthorizationException(String code, String message, ErrorGravities gravity) :
            base(code, gravity, TaskDescriptions.CredentialsCheck, message)
        { }
    }

    /// <summary>
    /// Every constructor here records ParametersCheck as the task, so only gravity and domain vary
    /// between overloads.
    /// </summary>
    public class InvalidArgumentException : BaseException
    {
        public InvalidArgumentException(String code, String message) :
            base(code, ErrorGravities.Error, TaskDescriptions.ParametersCheck, message)
        { }

        public InvalidArgumentException(String code, String message, FunctionalDomains domain) :
            base(code, ErrorGravities.Error, TaskDescriptions.ParametersCheck, domain, message)
        { }

        public InvalidArgumentException(String code, String message, ErrorGravities gravity) :
            base(code, gravity, TaskDescriptions.ParametersCheck, message)
        { }
    }

    /// <summary>
    /// Every constructor records IOTask as the task.
    /// </summary>
    public class InvalidFileFormatException : BaseException
    {
        public InvalidFileFormatException(String code, String message) :
            base(code, ErrorGravities.Error, TaskDescriptions.IOTask, message)
        { }

        public InvalidFileFormatException(String code, String message, FunctionalDomains domain) :
            base(code, ErrorGravities.Error, TaskDescriptions.IOTask, domain, message)
        { }

        public InvalidFileFormatException(String code, String message, ErrorGravities gravity) :
            base(code, gravity, TaskDescriptions.IOTask, message)
        { }
    }

    /// <summary>
    /// Inside the Ixviro.Core.Exceptions namespace the unqualified name refers to this class rather
    /// than System.InvalidOperationException, and code importing both namespaces must qualify it or
    /// get an ambiguity error.
    /// </summary>
    public class InvalidOperationException : BaseException
    {
        public InvalidOperationException(String code, String message) :
            base(code, ErrorGravities.Error, TaskDescriptions.ParametersCheck, message)
        { }

        public InvalidOperationException(String code, String message, FunctionalDomains domain) :
            base(code, ErrorGravities.Error, TaskDescriptions.CredentialsCheck, domain, message)
        { }

        public InvalidOperationException(String code, String message, ErrorGravities gravity) :
            base(code, gravity, TaskDescriptions.CredentialsCheck, message)
        { }
    }

    #endregion

    /// <summary>
    /// ErrorCode has no setter, so the code fixed at construction (or restored by deserialization)
    /// cannot change, while Domain, Gravity, Task and RelatedActionLogId stay settable after
    /// throwing.
    /// </summary>
    [Serializable]
    public abstract class BaseException : Exception
    {
        #region properties
        protected FunctionalDomains domain;
        public FunctionalDomains Domain
        {
            [DebuggerStepThrough]
            get { return domain; }
            [DebuggerStepThrough]
            set { domain = value; }
        }

        protected TaskDescriptions task;
        public ErrorGravities Gravity
        {
            [DebuggerStepThrough]
            get { return gravity; }
            [DebuggerStepThrough]
            set { gravity = value; }
        }

        public TaskDescriptions Task
        {
            [DebuggerStepThrough]
            get { return task; }
            [DebuggerStepThrough]
            set { task = value; }
        }
        #endregion


        #region Exceptions Interface
        protected ErrorGravities gravity;
        protected string errorCode;
        public string ErrorCode
        {
            [DebuggerStepThrough]
            get { return errorCode; }
        }
        /// <summary>
        /// Stays null unless a caller sets it; no constructor touches it.
        /// </summary>
        protected Nullable<Int64> relatedActionLogId;
        public Nullable<Int64> RelatedActionLogId
        {
            [DebuggerStepThrough]
            get { return relatedActionLogId; }
            [DebuggerStepThrough]
            set { relatedActionLogId = value; }
        }
        #endregion
        #region constructors

        /// <summary>
        /// All other constructors chain here; overloads without a message pass "" and those without
        /// a domain pass FunctionalDomains.None.
        /// </summary>
        public BaseException(string code, ErrorGravities gravity, TaskDescriptions task, FunctionalDomains domain, string message, Exception inner)
            : base(message, inner)
        {
            this.errorCode = code;
            this.task = task;
            this.gravity = gravity;
            this.domain = domain;
        }

        public BaseException(String code, ErrorGravities gravity, TaskDescriptions task) :
            this(code, gravity, task, FunctionalDomains.None, "", null)
        {
        }

        public BaseException(String code, ErrorGravities gravity, TaskDescriptions task, String message) :
            this(code, gravity, task, FunctionalDomains.None, message, null)
        {
        }

        public BaseException(String code, ErrorGravities gravity, TaskDescriptions task, Exception inner) :
            this(code, gravity, task, FunctionalDomains.None, "", inner)
        {
            
        }

        public BaseException(String code, ErrorGravities gravity, TaskDescriptions task, String message, Exception inner) :
            this(code, gravity, task, FunctionalDomains.None, message, inner)
        {
        }

        public BaseException(String code, ErrorGravities gravity, TaskDescriptions task, FunctionalDomains domain) :
            this(code, gravity, task, domain, "", null)
        {
        }

        public BaseException(String code, ErrorGravities gravity, TaskDescriptions task, FunctionalDomains domain, String message) :
            this(code, gravity, task, domain, message, null)
        { }

        public BaseException(String code, ErrorGravities gravity, TaskDescriptions task, FunctionalDomains domain, Exception inner)
            : this(code, gravity, task, domain, "", inner)
        {
        }

        /// <summary>
        /// These two overloads leave gravity, task and domain all at None.
        /// </summary>
        public BaseException(String code, String message) :
            this(code, ErrorGravities.None, TaskDescriptions.None, FunctionalDomains.None, message, null)
        {
        }

        public BaseException(String code, String message, Exception ex) :
            this(code, ErrorGravities.None, TaskDescriptions.None, FunctionalDomains.None, message, ex)
        {
        }


        /// <summary>
        /// Each value is read in its own try so one missing entry or unknown enum name does not
        /// abort deserialization; for example a stored gravity of "Error" parses to
        /// ErrorGravities.Error, while "error" fails the case-sensitive Enum.Parse and falls back
        /// to ErrorGravities.None.
        /// </summary>
        protected BaseException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            try { this.errorCode = info.GetString("errorCode"); }
            catch { errorCode = ""; }
            try { this.task = (TaskDescriptions)Enum.Parse(typeof(TaskDescriptions), info.GetString("task")); }
            catch { task = TaskDescriptions.None; }
            try { this.gravity = (ErrorGravities)Enum.Parse(typeof(ErrorGravities), info.GetString("gravity")); }
            catch { gravity = ErrorGravities.None; }
            try { this.domain = (FunctionalDomains)Enum.Parse(typeof(FunctionalDomains), info.GetString("domain")); }
            catch { domain = FunctionalDomains.None; }
        }
        #endregion


        #region Html Formated Description

        /// <summary>
        /// Starts the recursive rendering at this exception and returns everything accumulated in
        /// the serializer.
        /// </summary>
        public String GetHtmlFormatedDescription()
        {
            var html = new HtmlObjectSerializer();
            GetHtmlFormatedDescription(this, html);
            return html.Output;
        }

        /// <summary>
        /// Writes one section per exception and recurses into InnerException, so the whole chain
        /// ends up nested in one document; a null exception writes nothing, which ends the
        /// recursion.
        /// </summary>
        protected void GetHtmlFormatedDescription(Exception ex, HtmlObjectSerializer html)
        {
            if (ex != null)
            {
                html.AddRawContent("<hr />");
                html.StartSection(ex.Message);

                // Code, gravity, domain and task lines appear only for exceptions deriving from
                // BaseException; other exceptions in the chain get just the generic lines below.
                BaseException baseEx = ex as BaseException;
                if (baseEx != null)
                {
                    html.AddObjectDataLine("Code", baseEx.ErrorCode);
                    html.AddObjectDataLine("Gravité", baseEx.Gravity.ToString());
                    html.AddObjectDataLine("Domaine", baseEx.Domain.ToString());
                    html.AddObjectDataLine("Tâche", baseEx.Task.ToString());
                }

                html.AddObjectDataLine("Type", ex.GetType().ToString());
                html.AddObjectDataLine("Source", ex.Source);
                
                // TargetSite is null for an exception that was never thrown, so the dereference
                // can throw; the empty catch drops only the TargetSite line and rendering
                // continues.
                try
                {
                    html.AddObjectDataLine("TargetSite", ex.TargetSite.DeclaringType + "." + ex.TargetSite.Name);
                }
                catch { }

                html.AddBreakLine();
//------------------------------ Data
                if (ex.Data != null && ex.Data.Count > 0)
                {
                    // Each Data key is labelled with its ToString and its value is handed to the
                    // serializer as an object.
                    html.StartInnerSection("Data");
                    foreach (var el in ex.Data.Keys)
                    {
                        html.AddObjectDataLine(el.ToString(), ex.Data[el]);
                    }
                    html.EndInnerSection();
                }
//------------------------------ Stack Trace
                if (!string.IsNullOrEmpty(ex.StackTrace))
                {
                    // The trace is rendered in a separate serializer so the replacement affects
                    // only trace text; every "<br />" in that fragment gets an opening "<strong>"
                    // appended, and no closing tag is added here.
                    html.AddBreakLine("Stack Trace");
                    String stackTrace;
                    HtmlObjectSerializer trcHtml = new HtmlObjectSerializer();
                    trcHtml.AddFormattedContent(ex.StackTrace);
                    stackTrace = trcHtml.Output.Replace("<br />", "<br /><strong>");

                    html.AddRawContent("<pre>");
                    html.AddRawContent(stackTrace);
                    html.AddRawContent("</pre>");
                    html.AddBreakLine();
                }

                if (ex.InnerException != null)
                {
                    // The inner exception is rendered by the same method into the same serializer,
                    // nested inside this inner section and a "<pre>" block.
                    html.StartInnerSection("Exception Principale");
                    html.AddRawContent("<pre>");
                    this.GetHtmlFormatedDescription(ex.InnerException, html);
                    html.AddRawContent("</pre>");
                    html.EndInnerSection();
                }

                // Closes the section opened with this exception's message at the top of the
                // method.
                html.EndSection();
                // Closes a "<pre>" this method did not open; the one opened around the inner
                // section is already closed above.
                html.AddRawContent("</pre>");
            }
        }
        #endregion
    }
}
