/*
 * Abstract base for settings that are stored in and read from XML elements. Subclasses supply the
 * version-aware load and save, and the public wrappers normalize the version and wrap any failure.
 * Clone saves at version 1 and then loads that XML into a new instance.
 */
#region Imports

using System;
using System.Xml.Linq;

using Ixviro.Core.Exceptions;

#endregion

namespace Ixviro.Cooltweak.Configuration {
    [Serializable]
    public abstract class SettingsInfo {
        #region Constructor(s)

        protected SettingsInfo() {
        }

        /// <summary>
        /// Loads during base construction, before any derived constructor body runs.
        /// </summary>
        protected SettingsInfo(XElement node, int version) {
            LoadFromXmlNode(node, version);
        }

        #endregion

        #region XML Related Internal Methods

        protected abstract void LoadFromXmlNodeInternal(XElement node, int version);

        protected abstract XElement SaveToXmlNodeInternal(int version);

        #endregion

        #region Public XML Methods

        /// <summary>
        /// A null node is ignored without error, and a version below 1 is raised to 1. Any
        /// exception from the subclass loader is rethrown wrapped in WrappedErrorException.
        /// </summary>
        public virtual void LoadFromXmlNode(XElement node, int version) {
            if (node == null) return;
            if (version < 1)
                version = 1;
            try {
                LoadFromXmlNodeInternal(node, version);
            }
            catch (Exception exception) {
                throw new WrappedErrorException("Uncaught exception won't handle it to developers please show the exception details to developer", "Error in loading operator definition from xml node", exception);
            }
        }

        public virtual XElement SaveToXmlNode(int version) {
            if (version < 1) version = 1;
            try {
                return SaveToXmlNodeInternal(version);
            }
            catch (Exception exception) {
                throw new WrappedErrorException("Uncaught exception won't handle it to developers please show the exception details to developer", "Error in saving operator definition to xml node", exception);
            }
        }
        #endregion
        /// <summary>
        /// T need not be this object's own type: the version-1 XML of this object is loaded into a
        /// new T made by its parameterless constructor.
        /// </summary>
        public virtual T Clone<T>() where T : SettingsInfo, new() {
            var info = new T();
            info.LoadFromXmlNode(this.SaveToXmlNode(1), 1);
            return info;
        }
    }
}
