/*
 * Describes a Twitter publishing operation that follows the same pattern as the Tumblr one. The
 * static constructor registers the processing and sending formats on first use of the class,
 * InitializeInternal fixes the operation flags, and the XML methods read and write version 1
 * settings only. A saved node always gets an AccessTokenTime element, and loading demands that
 * element unless the parameters are in Live mode. The class also exposes a byte limit for photos.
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
    public class TwitterPublishOperationInfo : ServicePublishingOperationInfo
    {

        #region Public Constants

        /// <summary>
        /// 3 × 1024 × 1024 = 3,145,728 bytes; the L suffix keeps the product in long arithmetic.
        /// </summary>
        public const long MaxPhotoByteWeight = 3L * 1024 * 1024; // 3 MB

        #endregion

        #region Static constructor not marked by SerializableAttribute

        /// <summary>
        /// Sent formats are Jpeg, Gif and Png, while the processing list comes from
        /// InstallSettings.
        /// </summary>
        static TwitterPublishOperationInfo ()
        {

            // Processing Section

            AddSupportedProcessingFormat (OperationTypes.TwitterPublish,
                InstallSettings.SupportedProcessingImageFileFormats);

            // Sending Section

            AddSupportedServiceFormat (OperationTypes.TwitterPublish,
                new List<FileFormats>
                    {
                        FileFormats.Jpeg, FileFormats.Gif, FileFormats.Png
                    });
        }

        #endregion

        #region Constructors

        public TwitterPublishOperationInfo ()
            : base (OperationTypes.TwitterPublish)
        {}

        public TwitterPublishOperationInfo (XElement node, int version)
            : base (OperationTypes.TwitterPublish, node, version)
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
            // No statistics text is produced, so callers get null.
            return null;
        }

        protected override void InitializeInternal ()
        {
            // Flags: not an extraction, multiple files per run, and multiple instances not
            // allowed.
            IsExtraction = false;
            IsMultipleFileProcess = true;
            IsMultipleInstanceAllowed = false;
        }

        protected override void LoadFromXmlNodeInternal (XElement node,
            int version)
        {
            // Conditions is emptied first, and then the shared base fields are loaded from the
            // node.
            Conditions = string.Empty;

            LoadBaseXmlNodeInternal (node, version);

            switch (Version)
            {
                case 1:
                    // Version 1 returns once AccessTokenTime is present or ParameterMode is Live;
                    // otherwise, and for any other Version, an InvalidArgumentException is thrown.
                    if (node.Element ("AccessTokenTime") == null &&
                        ParameterMode != OperationParametersDefinitionModes.Live)
                        throw new InvalidArgumentException ("accToken", "node");
                    return;
            }

            throw new InvalidArgumentException ("DataManager",
                String.Format ("DataManager cannot be created for Version: [{0}] Operation: [{1}].",
                               Version, OperationType));
        }

        protected override XElement SaveToXmlNodeInternal (int version)
        {
            switch (Version)
            {
                case 1:

                    XElement node = GetBaseXmlNodeInternal (version);

                    // The empty AccessTokenTime element is what lets this node load back outside
                    // Live mode.
                    XElement extra = new XElement ("AccessTokenTime");
                    node.Add (extra);
                    return node;
            }
            throw new InvalidArgumentException ("node",
                String.Format ("Node cannot be obtained for Version: [{0}] Operation: [{1}].",
                               Version, OperationType));
        }

        protected override OperatorValidationStatus ValidateInternal ()
        {
            // Performs no checks and returns a newly constructed status.
            return new OperatorValidationStatus ();
        }
        #endregion Public Methods
    }
}
