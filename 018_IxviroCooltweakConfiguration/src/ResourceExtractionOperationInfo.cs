/*
 * Holds an extraction step that has no settings beyond the base operation. The static constructor
 * registers the external format marker for the ResourceExtraction type. Loading and saving handle
 * only the base XML for version 1 and throw for any other version. Validation always returns a
 * status with no errors, and the stats payload is an empty JSON object.
 */
namespace Ixviro.Cooltweak.Configuration
{
    #region Using Directives
    using System;
    using System.Xml.Linq;

    using Ixviro.Core.Enums;
    using Ixviro.Cooltweak.Web;

    using Ixviro.Core;
    using Ixviro.Core.Exceptions;
    #endregion

    [Serializable]
    public class ResourceExtractionOperationInfo
        : OperationInfo
    {

        #region Properties

        /// <summary>
        /// Gets whether the operation is shown as a workflow window item.
        /// </summary>
        public override bool IsWorkflowWindowItem
        {
            get
            {
                return false;
            }
        }

        #endregion

        #region Constructors

        static ResourceExtractionOperationInfo()
        {
            // Store the supported extraction file formats for matching
            OperationInfo.AddSupportedProcessingFormat(OperationTypes.ResourceExtraction, FileFormats._External);
        }

        public ResourceExtractionOperationInfo()
            : base(OperationTypes.ResourceExtraction)
        {
        }

        public ResourceExtractionOperationInfo(XElement node, int version)
            : base(OperationTypes.ResourceExtraction, node, version)
        {
        }

        #endregion

        #region Override Methods

        /// <summary>
        /// The empty object still yields a stats entry, so uses are counted with no detail
        /// attached.
        /// </summary>
        public override string GetStatsData()
        {
            // Don't need to save, just increase the counter
            return "{}";
        }

        #endregion

        #region Processing Methods

        protected override void InitializeInternal()
        {
            // Unlike resize, this operation is flagged as an extraction, but it keeps the same
            // single-file and single-instance settings.
            this.IsExtraction = true;
            this.IsMultipleFileProcess = false;
            this.IsMultipleInstanceAllowed = false;
        }

        protected override void LoadFromXmlNodeInternal(XElement node, int version)
        {
            // Load the base settings
            this.LoadBaseXmlNodeInternal(node, version);

            Int32 nVersion;
            nVersion = this.Version;
            // Version 1 has no data of its own, so after the base settings load there is nothing
            // more to read. Any other Version value reaches the exception.
            if (nVersion == 1)
            {
                return;
            }

            // Not a valid version
            throw new InvalidArgumentException("Version", string.Format(Properties.Resources.ExCantCreateVersionDataForOperation, this.Version, this.OperationType));

        }

        protected override XElement SaveToXmlNodeInternal(int version)
        {
            Int32 nVersion;
            nVersion = this.Version;
            if (nVersion == 1)
            {
                return this.GetBaseXmlNodeInternal(version);
            }

            // Not a valid version
            throw new InvalidArgumentException("Version", string.Format(Properties.Resources.ExCantCreateVersionDataForOperation, this.Version, this.OperationType));
        }

        /// <summary>
        /// With no settings of its own, there is nothing to check.
        /// </summary>
        protected override OperatorValidationStatus ValidateInternal()
        {
            // Validate
            return new OperatorValidationStatus();
        }

        #endregion
    }
}
