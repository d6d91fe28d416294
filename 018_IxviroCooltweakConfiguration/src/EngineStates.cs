namespace Ixviro.Cooltweak.Configuration
{
    /// <summary>
    /// Defines the current state of the engine.
    /// </summary>
    public enum EngineStates
    {
        /// <summary>
        /// The State is unknown.
        /// </summary>
        Undefined,

        /// <summary>
        /// The engine is initialized. This don't means that everything is fine. It means that the objects are in
        /// the correct state but no validation has occured.
        /// </summary>
        Initialized,

        /// <summary>
        /// The engine is currently validating all data.
        /// </summary>
        ValidatingData,

        /// <summary>
        /// All data is validated and the engine can start to work.
        /// </summary>
        Ready,

        /// <summary>
        /// Currently the engine is actually processing a command.
        /// </summary>
        Processing,

        /// <summary>
        /// Engine is currently being aborted.
        /// </summary>
        Aborting,

        /// <summary>
        /// The engine has stopped after an abort or a cancel.
        /// </summary>
        Stopped
    }
}
