/*
 * Keeps a process-wide table, shared by every publishing operation type, that maps each operation
 * type to the file formats its service accepts. Subclasses fill the table from their static
 * constructors through AddSupportedServiceFormat. Callers read it either by type or, through an
 * instance, narrowed to a list of candidate formats. Every read and write of the table goes
 * through one lock.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;

#endregion

namespace Ixviro.Cooltweak.Configuration
{
    /// <summary>
    /// Contains publishing information which is done for a service. 
    /// Base class of all publishing 'services =)'
    /// </summary>
    [Serializable]
    public abstract class ServicePublishingOperationInfo : OperationInfo
    {

        #region Static Fields

        /// <summary>
        /// Serializes every read and write of the format table declared below.
        /// </summary>
        private static readonly object _SupportedServicesFormatsLock = new Object ();
        private static readonly IDictionary<OperationTypes, IList<FileFormats>>
            _SupportedServicesFormats =
                new Dictionary<OperationTypes, IList<FileFormats>> ();

        #endregion Static Fields

        #region Static Methods

        public static IList<FileFormats> GetSupportedServiceFormats (
            OperationTypes serviceType)
        {
            lock (_SupportedServicesFormatsLock)
            {
                // An unregistered type yields a new empty list instead of null, while a registered
                // type yields the stored list itself.
                IList<FileFormats> formats = null;
                _SupportedServicesFormats.TryGetValue (serviceType, out formats);
                return formats ?? new List<FileFormats> ();
            }
        }

        protected static void AddSupportedServiceFormat (OperationTypes serviceType,
            FileFormats format)
        {
            lock (_SupportedServicesFormatsLock)
            {
                // The list for a type is created when its first format is added, and a format
                // already present is skipped, so registering Jpeg twice leaves one entry.
                if (!_SupportedServicesFormats.ContainsKey (serviceType))
                    _SupportedServicesFormats.Add (
                        serviceType, new List<FileFormats> ());
                if (!_SupportedServicesFormats[serviceType].Contains (format))
                    _SupportedServicesFormats[serviceType].Add (format);
            }
        }
        protected static void AddSupportedServiceFormat(OperationTypes serviceType,
            IEnumerable<FileFormats> formats)
        {
            // A null sequence registers nothing; each item takes the lock separately through the
            // single-format overload.
            if (formats == null)
                return;
            foreach (FileFormats format in formats)
                AddSupportedServiceFormat (serviceType, format);
        }

        #endregion Static Methods

        #region Constructors

        protected ServicePublishingOperationInfo (OperationTypes type)
            : base (type)
        {}

        protected ServicePublishingOperationInfo (OperationTypes type, 
            XElement node, int version)
            :base (type, node, version)
        {}

        #endregion Constructors

        public virtual IList<FileFormats> GetSupportedServiceFormats (
            IList<FileFormats> formats)
        {
            var serviceFormats = GetSupportedServiceFormats (OperationType);
            // A null argument means no filter. Intersect keeps the service list's order and drops
            // duplicates: service {Jpeg, Gif, Png} with {Png, Jpeg, Bmp} gives {Jpeg, Png}.
            var intersect = formats != null
                ? serviceFormats.Intersect (formats)
                : serviceFormats;
            return intersect.ToList ();
        }

    }
}
