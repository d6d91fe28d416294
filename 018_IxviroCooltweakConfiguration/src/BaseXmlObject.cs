using System;
using System.Linq;
using System.Xml.Linq;
using Ixviro.Core.Exceptions;

namespace Ixviro.Cooltweak.Configuration
{
    /// <summary>
    /// Every object that saved in XML Node type data must extends this class.
    /// </summary>
    [Serializable]
    public abstract class BaseXmlObject
    {
        /// <summary>
        /// The load runs inside the base constructor, before the deriving constructor's body.
        /// </summary>
        protected BaseXmlObject(XElement node, int version) {
            this.LoadFromXmlNode(node, version);
        }

        protected BaseXmlObject() { }

        /// <summary>
        /// Loads the object's data from the specified XML Node.
        /// </summary>
        /// <param name="node">XML Node. A null value is ignored.</param>
        /// <param name="version">Version of XML data, so it can be parsed into right type.</param>
        public virtual void LoadFromXmlNode(XElement node, int version)
        {
            // A null node is ignored, so the object keeps whatever state it already has.
            if (node == null)
                return;

            // Versions below 1 are treated as 1, so 0 or -5 load as version 1.
            if (version < 1)
                version = 1;

            // Deriving classes may throw anything; callers only ever see WrappedErrorException.
            try
            {
                LoadFromXmlNodeInternal(node, version);
            }
            catch (Exception ex)
            {
                throw new WrappedErrorException("LoadFromXmlNode", "Error occured while loading Xml parameters.", ex);
            }
        }

        protected abstract void LoadFromXmlNodeInternal(XElement node, int version);

        public virtual XElement SaveToXmlNode(int version)
        {
            // Same clamp as loading, so a save with version 0 writes version 1.
            if (version < 1)
                version = 1;

            try
            {
                return SaveToXmlNodeInternal(version);
            }
            catch (Exception ex) {
                throw new WrappedErrorException("SaveToXmlNode", "Error occured while reading Xml parameters.", ex);
            }
        }

        protected abstract XElement SaveToXmlNodeInternal(int version);
    }
}
