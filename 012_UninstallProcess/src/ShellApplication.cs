/*
 * Hosts the WPF application and starts it: Main creates the application, points its startup URI at
 * MainWindow.xaml and runs the dispatcher loop, returning the exit code. Most other static members
 * are one-line wrappers over framework calls for Windows identity and role checks, string
 * formatting, JSON serialization, tracing and startup wiring. ErrorInfo is a serializable record
 * of a category, details, string extra data and a nested ErrorInfo, with wrappers for reading an
 * exception's message, stack trace, data and inner exception.
 */
using System;
using System.Collections;
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Diagnostics;
using System.Security.Principal;
using System.Web.Script.Serialization;

public class ShellApplication : Application
{
    #region Constants

    private static readonly string INFECTED_SETUP_FILE_NAME_BEGINS_WITH;

    private static readonly string USER_CANCELED_ERROR_CODE;
    private static readonly string ARGUMENT_IS_NULL_ERROR_MESSAGE;
    private static readonly string ARGUMENT_IS_NOT_INTEGER_ERROR_MESSAGE;

    #endregion

    #region Fields

    /// <summary>
    /// Product GUIDs exposed to derived classes through Identifiers; the field is readonly, so the
    /// list reference cannot be replaced, though its contents can change.
    /// </summary>
    private readonly IList<Guid> _productCodes;

    private Guid _uninstallableProductCode;
    private Guid _commonInstallerProductCode;

    #endregion

    #region Properties

    protected IList<Guid> Identifiers { get { return _productCodes; } }
    
    /// <summary>
    /// SessionId and RequestId have private setters, so derived classes can read them but not
    /// assign them.
    /// </summary>
    protected Guid SessionId { get; private set; }
    
    protected Guid RequestId { get; private set; }

    #endregion

    #region Helpers

    internal static WindowsIdentity GetCurrentIdentity()
    {
        return WindowsIdentity.GetCurrent();
    }

    internal static WindowsPrincipal CreatePrincipal(WindowsIdentity identity)
    {
        return new WindowsPrincipal(identity);
    }

    internal static bool IsInRole(WindowsPrincipal principal, WindowsBuiltInRole role)
    {
        return principal.IsInRole(role);
    }

    /// <summary>
    /// A null operand is treated as empty, so ConcatText(null, "x") gives "x".
    /// </summary>
    internal static string ConcatText(string first, string second)
    {
        return first + second;
    }

    internal static string[] GetStartupArgs(StartupEventArgs e)
    {
        return e.Args;
    }

    internal static ArgumentException CreateArgumentException(string message)
    {
        return new ArgumentException(message);
    }

    /// <summary>
    /// Puts arg in place of {0}; a format that refers to {1} or higher throws FormatException.
    /// </summary>
    internal static string FormatText(string format, object arg)
    {
        return string.Format(format, arg);
    }

    internal static JavaScriptSerializer CreateSerializer()
    {
        return new JavaScriptSerializer();
    }

    internal static string SerializeToJson(JavaScriptSerializer serializer, object value)
    {
        return serializer.Serialize(value);
    }

    internal static string FormatTextPair(string format, object first, object second)
    {
        return string.Format(format, first, second);
    }

    /// <summary>
    /// string.Concat treats null as empty, so ConcatObjects(404, null) gives "404".
    /// </summary>
    internal static string ConcatObjects(object first, object second)
    {
        return string.Concat(first, second);
    }

    internal static void WriteTrace(string message)
    {
        Trace.WriteLine(message);
    }

    /// <summary>
    /// Startup fires once Run begins, so a handler must be added before RunApplication is called.
    /// </summary>
    internal static void AddStartupHandler(Application application, StartupEventHandler handler)
    {
        application.Startup += handler;
    }

    internal static Uri CreateUri(string uriString, UriKind kind)
    {
        return new Uri(uriString, kind);
    }

    /// <summary>
    /// WPF reads StartupUri when Run starts to open the first window, so it must be set beforehand.
    /// </summary>
    internal static void SetStartupUri(Application application, Uri uri)
    {
        application.StartupUri = uri;
    }

    /// <summary>
    /// Blocks on the dispatcher loop until the application shuts down, then returns the exit code.
    /// </summary>
    internal static int RunApplication(Application application)
    {
        return application.Run();
    }

    #endregion

    #region Entry point

    /// <summary>
    /// Starts the helper: the application opens MainWindow.xaml and runs until it shuts down.
    /// </summary>
    [STAThread]
    public static int Main()
    {
        ShellApplication application = new ShellApplication();
        // A relative URI is resolved against the application's own resources.
        SetStartupUri(application, CreateUri("MainWindow.xaml", UriKind.Relative));
        return RunApplication(application);
    }

    #endregion

    /// <summary>
    /// Inner lets a chain of nested exceptions be mirrored as a chain of ErrorInfo objects.
    /// </summary>
    [Serializable]
    public class ErrorInfo
    {
        private string _post;
        private string _content;
        private IDictionary<string, string> _data;
        private ErrorInfo _inner;

        public string Category { get; set; }

        public string Details { get; set; }

        public IDictionary<string, string> ExtraData { get; set; }

        public ErrorInfo Inner { get; set; }

        internal static string GetMessage(Exception exception)
        {
            return exception.Message;
        }

        internal static string GetStackTrace(Exception exception)
        {
            return exception.StackTrace;
        }

        internal static IDictionary GetData(Exception exception)
        {
            return exception.Data;
        }

        internal static int GetCount(ICollection collection)
        {
            return collection.Count;
        }

        internal static IDictionaryEnumerator GetDictionaryEnumerator(IDictionary dictionary)
        {
            return dictionary.GetEnumerator();
        }

        internal static object GetKey(IDictionaryEnumerator enumerator)
        {
            return enumerator.Key;
        }

        /// <summary>
        /// With a single argument, string.Concat returns the value's text, or an empty string for
        /// null.
        /// </summary>
        internal static string ToText(object value)
        {
            return string.Concat(value);
        }

        internal static object GetValue(IDictionaryEnumerator enumerator)
        {
            return enumerator.Value;
        }

        /// <summary>
        /// An enumerator starts before the first entry, so MoveNext must return true before Key or
        /// Value is read.
        /// </summary>
        internal static bool MoveNextItem(IEnumerator enumerator)
        {
            return enumerator.MoveNext();
        }

        /// <summary>
        /// Null when nothing is wrapped, which ends a walk down the inner chain.
        /// </summary>
        internal static Exception GetInnerException(Exception exception)
        {
            return exception.InnerException;
        }
    }
}
