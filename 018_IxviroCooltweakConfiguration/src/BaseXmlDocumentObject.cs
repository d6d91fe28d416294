using System;
using System.Linq;
using System.Xml.Linq;
using Ixviro.Core.Exceptions;

namespace Ixviro.Cooltweak.Configuration
{
    /// <summary>
    /// This object provides data saving and loading from XML Document.
    /// </summary>
    [Serializable]
    public abstract class BaseXmlDocumentObject
    {
        //Version variable is used in this and all deriving classes.
        private int version = 1;
        /// <summary>
        /// Clamped to a minimum of 1, so 0 or -3 both become 1.
        /// </summary>
        public int Version { get { return this.version; } protected set { this.version = value > 1 ? value : 1; } }

        /// <summary>
        /// Loads through an abstract call before any derived constructor body has run.
        /// </summary>
        protected BaseXmlDocumentObject(XDocument document)
        {
            this.LoadFromXmlDocument(document);
        }

        protected BaseXmlDocumentObject() { }

        /// <summary>
        /// Loads the object's data from the specified XML Document.
        /// </summary>
        /// <param name="document">XML Document. A null value is ignored.</param>
        public virtual void LoadFromXmlDocument(XDocument document)
        {
            // A null document is ignored and the object keeps its current state.
            if (document == null)
                return;

            // Any load failure is rethrown as WrappedErrorException with the original as inner
            // exception.
            try
            {
                this.LoadFromXmlDocumentInternal(document);
            }
            catch (Exception ex)
            {
                throw new WrappedErrorException("LoadFromXmlDocument", "Error occured while loading Xml parameters.", ex);
            }
        }

        protected abstract void LoadFromXmlDocumentInternal(XDocument document);

        public virtual XDocument SaveToXmlDocument()
        {
            // Save failures are wrapped the same way as load failures.
            try
            {
                return SaveToXmlDocumentInternal();
            }
            catch (Exception ex)
            {
                throw new WrappedErrorException("SaveToXmlNode", "Error occured while reading Xml parameters.", ex);
            }
        }

        protected abstract XDocument SaveToXmlDocumentInternal();
    }
}
