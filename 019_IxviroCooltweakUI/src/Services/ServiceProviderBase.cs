using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using Ixviro.Core;
using Ixviro.Core.Utils;
using Ixviro.Cooltweak.UI.ViewModels;

namespace Ixviro.Cooltweak.UI.Services
{
    public abstract class ServiceProviderBase : IServiceProvider, IWorkflowBase
    {
        #region IServiceProvider Members

        public abstract string Title { get; }
        public abstract string WindowTitle { get; }
        public abstract string ServiceId { get; }
        public abstract void Free();

        #endregion

        #region Constructors

        protected ServiceProviderBase()
        {
        } // ctor

        #endregion

        /// <summary>
        /// Returns ex itself when it is already a ProviderWebException. Returns null when ex is
        /// null or its error type is Undefined. Otherwise wraps ex with code and message. Callers
        /// must handle null as "not a web error".
        /// </summary>
        protected virtual ProviderWebException WrapWebError(string code, string message, Exception ex)
        {
            if (ex == null) return null;
            ProviderWebException pex = ex as ProviderWebException;
            if (pex != null) return pex;

            ProviderWebException.ErrorTypes et = ProviderWebException.GetErrorTypes(ex);
            if (et == ProviderWebException.ErrorTypes.Undefined) return null;
            
            return new ProviderWebException(code, et, message, ex);
        } // WrapWebError
        
        /// <summary>
        /// Holds the file, target size and path of one preview. Size is the WPF size type, not the
        /// System.Drawing one.
        /// </summary>
        protected class PreviewThreadData
        {
            public Ixviro.Cooltweak.Configuration.EngineFileMetaInfo File { get; set; }
            public System.Windows.Size Size { get; set; }
            public string Path { get; set; }

            public PreviewThreadData() { }

            /// <summary>
            /// The preview of the file at the given size, to be written as a new JPEG file of the
            /// application's temporary directory; its path is known before the file exists.
            /// </summary>
            public PreviewThreadData(Ixviro.Cooltweak.Configuration.EngineFileMetaInfo file, System.Windows.Size size)
            {
                File = file;
                Size = size;
                Path = System.IO.Path.Combine(Ixviro.Cooltweak.Configuration.ConfigurationManager.Current.GetAppExecutionTemporaryPath(), Guid.NewGuid() + ".jpg");
            }
        } // c:PreviewThreadData
    } // c:ServiceProviderBase
} // ns:Ixviro.Cooltweak.UI.Services
