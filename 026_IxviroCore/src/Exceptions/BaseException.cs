/*
 * Abstract root of the exceptions in this namespace. It carries an error code, three
 * classification values (functional domain, task and gravity) and an optional related action-log
 * id. Every non-serialization constructor funnels into the six-argument one, filling None and an
 * empty message for what it omits. The serialization constructor restores the code and
 * classifications from named entries, falling back to defaults when an entry is missing or
 * unparsable. GetHtmlFormatedDescription renders the exception and its inner-exception chain as
 * nested HTML through HtmlObjectSerializer.
 */
namespace Ixviro.Core.Exceptions {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Runtime.Serialization;
    using Ixviro.Core.Enums;


    [Serializable()]
    public abstract class BaseException : Exception {
        
        protected FunctionalDomains domain;
        
        protected TaskDescriptions task;
        
        protected ErrorGravities gravity;
        
        protected string errorCode;
        
        /// <summary>
        /// Nullable and set by no constructor, only through the RelatedActionLogId property.
        /// </summary>
        protected long? relatedActionLogId;
        
        /// <summary>
        /// The only constructor that assigns the fields directly; the message and inner exception
        /// go to System.Exception.
        /// </summary>
        public BaseException(string code, ErrorGravities gravity, TaskDescriptions task
                , FunctionalDomains domain, string message, Exception inner)
                : 
                base(message, inner) {
            errorCode = code;
            this.task = task;
            this.gravity = gravity;
            this.domain = domain;
        }
        
        public BaseException(string code, ErrorGravities gravity, TaskDescriptions task)
                : 
                this(code, gravity, task, FunctionalDomains.None, string.Empty, null) {
        }
        
        public BaseException(string code, ErrorGravities gravity, TaskDescriptions task, string message)
                : 
                this(code, gravity, task, FunctionalDomains.None, message, null) {
        }
        
        public BaseException(string code, ErrorGravities gravity, TaskDescriptions task, Exception inner)
                : 
                this(code, gravity, task, FunctionalDomains.None, string.Empty, inner) {
        }
        
        public BaseException(string code, ErrorGravities gravity, TaskDescriptions task, string message, Exception inner)
                : 
                this(code, gravity, task, FunctionalDomains.None, message, inner) {
        }
        
        public BaseException(string code, ErrorGravities gravity, TaskDescriptions task, FunctionalDomains domain)
                : 
                this(code, gravity, task, domain, string.Empty, null) {
        }
        
        public BaseException(string code, ErrorGravities gravity, TaskDescriptions task, FunctionalDomains domain, string message)
                : 
                this(code, gravity, task, domain, message, null) {
        }
        
        public BaseException(string code, ErrorGravities gravity, TaskDescriptions task, FunctionalDomains domain, Exception inner)
                : 
                this(code, gravity, task, domain, string.Empty, inner) {
        }
        
        /// <summary>
        /// Code-and-message form: gravity, task and domain all become None.
        /// </summary>
        public BaseException(string code, string message) : 
                this(code, ErrorGravities.None, TaskDescriptions.None, FunctionalDomains.None, message, null) {
        }
        
        public BaseException(string code, string message, Exception ex)
                : 
                this(code, ErrorGravities.None, TaskDescriptions.None, FunctionalDomains.None, message
                        , ex) {
        }
        
        /// <summary>
        /// Each entry is read in its own try block so one missing or malformed value does not stop
        /// the others. SerializationInfo.GetString throws for an absent name, and Enum.Parse throws
        /// for text naming no member; each failure falls back to an empty code or None.
        /// </summary>
        protected BaseException(SerializationInfo info, StreamingContext context)
                : 
                base(info, context) {
            try {
                errorCode = info.GetString("ErrorCode");
            }
            catch {
                errorCode = string.Empty;
            }
            try {
                // Task, Gravity and Domain are stored as enum member names and parsed back
                // case-sensitively.
                task = ((TaskDescriptions)(Enum.Parse(typeof(TaskDescriptions)
                                , info.GetString("Task"))));
            }
            catch {
                task = TaskDescriptions.None;
            }
            try {
                gravity = ((ErrorGravities)(Enum.Parse(typeof(ErrorGravities)
                                , info.GetString("Gravity"))));
            }
            catch {
                gravity = ErrorGravities.None;
            }
            try {
                domain = ((FunctionalDomains)(Enum.Parse(typeof(FunctionalDomains)
                                , info.GetString("Domain"))));
            }
            catch {
                domain = FunctionalDomains.None;
            }
        }
        
        public FunctionalDomains Domain {
            [DebuggerStepThrough()]
            get {
                return domain;
            }
            [DebuggerStepThrough()]
            set {
                domain = value;
            }
        }
        
        public ErrorGravities Gravity {
            [DebuggerStepThrough()]
            get {
                return gravity;
            }
            [DebuggerStepThrough()]
            set {
                gravity = value;
            }
        }
        
        public TaskDescriptions Task {
            [DebuggerStepThrough()]
            get {
                return task;
            }
            [DebuggerStepThrough()]
            set {
                task = value;
            }
        }
        
        /// <summary>
        /// Read-only because the code is fixed at construction.
        /// </summary>
        public string ErrorCode {
            [DebuggerStepThrough()]
            get {
                return errorCode;
            }
        }
        
        public long? RelatedActionLogId {
            [DebuggerStepThrough()]
            get {
                return relatedActionLogId;
            }
            [DebuggerStepThrough()]
            set {
                relatedActionLogId = value;
            }
        }
        
        public string GetHtmlFormatedDescription() {
            // Starts a fresh serializer and returns its accumulated Output after the recursive
            // pass.
            HtmlObjectSerializer tmp = new HtmlObjectSerializer();
            GetHtmlFormatedDescription(this, tmp);
            return tmp.Output;
        }
        
        protected void GetHtmlFormatedDescription(Exception ex, HtmlObjectSerializer html) {
            // A null exception adds nothing, which also ends the recursion at the bottom of the
            // inner-exception chain.
            if ((ex != null)) {
                html.AddRawContent("<div style=\'color:#222222\'>");
                html.StartSection(ex.Message);
                BaseException tmpBEX = (ex as BaseException);
                // The code and classification lines appear only for BaseException instances; a
                // plain inner Exception shows type, source and method.
                if ((tmpBEX != null)) {
                    html.AddObjectDataLine("ErrorCode", tmpBEX.ErrorCode);
                    html.AddObjectDataLine("Gravity", tmpBEX.Gravity.ToString());
                    html.AddObjectDataLine("Domain", tmpBEX.Domain.ToString());
                    html.AddObjectDataLine("Task", tmpBEX.Task.ToString());
                }
                html.AddObjectDataLine("Exception", ex.GetType().ToString());
                html.AddObjectDataLine("Source", ex.Source);
                // TargetSite is null for an exception that was never thrown, so the resulting
                // NullReferenceException is swallowed and the Method line is left out.
                try {
                    html.AddObjectDataLine("Method", ex.TargetSite.DeclaringType + "." + ex.TargetSite.Name);
                }
                catch {
                }
                html.AddBreakLine(null);
                if (((ex.Data != null) 
                            && (ex.Data.Count > 0))) {
                    html.StartInnerSection("Datas");
                    // Each Data key is written through its ToString.
                    foreach (object tmpKey in ex.Data.Keys) {
                        html.AddObjectDataLine(tmpKey.ToString(), ex.Data[tmpKey]);
                    }
                    html.EndInnerSection(string.Empty);
                }
                if (!string.IsNullOrEmpty(ex.StackTrace)) {
                    html.AddBreakLine("Stack Trace :");
                    // The stack trace is formatted in a separate serializer so its output can be
                    // post-processed: a CRLF is added after each "<br />" before the text is
                    // wrapped in a styled div.
                    HtmlObjectSerializer tmpSer = new HtmlObjectSerializer();
                    tmpSer.AddFormattedContent(ex.StackTrace);
                    string tmpStackTrace = tmpSer.Output.Replace("<br />", "<br />\r\n");
                    html.AddRawContent("<div style=\'color:#550000; font-size:8pt ; font-family: tahoma; margin-left: 20px;border-left: outset 2px #007700;padding-left: 20px\'>");
                    html.AddRawContent(tmpStackTrace);
                    html.AddRawContent("</div>");
                    html.AddBreakLine(null);
                }
                // Recurses into the inner exception inside an indented div, so each level of the
                // chain nests one step deeper.
                if ((ex.InnerException != null)) {
                    html.StartInnerSection("Inner exception");
                    html.AddRawContent("<div style=\'margin-left: 10px\'>");
                    GetHtmlFormatedDescription(ex.InnerException, html);
                    html.AddRawContent("</div>");
                    html.EndInnerSection(string.Empty);
                }
                // Closes the section and the div opened at the top, keeping the markup balanced at
                // every recursion level.
                html.EndSection(null);
                html.AddRawContent("</div>");
            }
        }
    }
}
