/*
 * Describes a 500px publishing operation that, unlike the Tumblr and Twitter operations, sends
 * only Jpeg files and allows multiple instances. Its formats are registered by the static
 * constructor on first use of the class. Its XML settings are limited to version 1: an AccessToken
 * element is written on save and is required on load unless the parameters are in Live mode. The
 * class also exposes a byte limit for photos.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Configuration;
using System.Xml.Linq;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;

#endregion

namespace Ixviro.Cooltweak.Configuration
{
    [Serializable]
    public class Web500pxPublishOperationInfo : ServicePublishingOperationInfo
    {
        #region Public Constants

        /// <summary>
        /// 50 × 1024 × 1024 = 52,428,800 bytes, computed in long arithmetic.
        /// </summary>
        public const long MaxPhotoByteWeight = 50L * 1024 * 1024; // 50 MB

        #endregion

        #region Static constructor not marked by SerializableAttribute

        /// <summary>
        /// Only Jpeg is registered for sending, while the processing formats come from
        /// InstallSettings.
        /// </summary>
        static Web500pxPublishOperationInfo ()
        {

            // Processing Section

            AddSupportedProcessingFormat (OperationTypes.Web500pxPublish,
                InstallSettings.SupportedProcessingImageFileFormats);

            // Sending Section

            AddSupportedServiceFormat (OperationTypes.Web500pxPublish,
                new List<FileFormats> { FileFormats.Jpeg });
        }

        #endregion

        #region Constructors

        public Web500pxPublishOperationInfo ()
            : base (OperationTypes.Web500pxPublish)
        {}

        public Web500pxPublishOperationInfo (XElement node, int version)
            : base (OperationTypes.Web500pxPublish, node, version)
        {}

        #endregion Constructors

        #region Public Properties

        public override bool IsWorkflowWindowItem
        {
            get { return true; }
        }

        #endregion Public Properties

        #region Public Methods

        public override string GetStatsData ()
        {
            // Returns null, since no statistics are produced.
            return null;
        }

        protected override void InitializeInternal ()
        {
            IsExtraction = false;
            IsMultipleFileProcess = true;
            // Multiple instances are allowed here, while extraction stays off and several files
            // are handled per run.
            IsMultipleInstanceAllowed = true;
        }

        protected override void LoadFromXmlNodeInternal (XElement node,
            int version)
        {
            // Conditions is reset before the base fields are read.
            Conditions = string.Empty;

            LoadBaseXmlNodeInternal (node, version);

            // Any Version other than 1 is rejected before the token check runs.
            if (Version != 1)
                throw new InvalidArgumentException (
                    "version cannot be obtained for Version: [{0}] Operation: [{1}].",
                    String.Format ("DataManager cannot be created for Version: [{0}] Operation: [{1}].",
                                   Version, OperationType));

            // Outside Live mode the node must contain AccessToken, which SaveToXmlNodeInternal
            // writes.
            if (node.Element ("AccessToken") == null &&
                ParameterMode != OperationParametersDefinitionModes.Live)
                throw new InvalidArgumentException ("failed to load settings", 
                    "Load for version 1 only");
        }

        protected override XElement SaveToXmlNodeInternal (int version)
        {
            switch (Version)
            {
                case 1:

                    XElement node = GetBaseXmlNodeInternal (version);

                    // Writes an empty AccessToken element so that the saved node satisfies the
                    // load check.
                    XElement extra = new XElement ("AccessToken");
                    node.Add (extra);
                    return node;
            }
            throw new InvalidArgumentException (
                String.Format ("Version, operation type given"),
                String.Format ("DataManager cannot be created for Version: [{0}] Operation: [{1}].",
                               Version, OperationType));

        }

        protected override OperatorValidationStatus ValidateInternal ()
        {
            // No validation is performed here; a new status object is returned.
            return new OperatorValidationStatus ();
        }
        #endregion Public Methods

    }
}
