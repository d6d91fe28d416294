namespace Ixviro.Cooltweak.Configuration
{
    /// <summary>
    /// Describes the different modes of how parameters should be handled.
    /// </summary>
    public enum OperationParametersDefinitionModes
    {
        /// <summary>
        /// Statically defined. They cannot be modified after instantiation process. This is the default.
        /// </summary>
        Static = 0,

        /// <summary>
        /// Live defined. This requires that the OperationType returns a valid OperationParametersDefinition object.
        /// </summary>
        Live = 1,
    }
}
