namespace Ixviro.Cooltweak.Configuration
{
    /// <summary>
    /// Defines values that indicate the current status of the cooltweak licence.
    /// </summary>
    public enum LicenceValidationStatus
    {
        /// <summary>
        /// The licence is valid.
        /// </summary>
        Valid = 0,

        /// <summary>
        /// There is no licence file available.
        /// </summary>
        NoLicence,

        /// <summary>
        /// The data in the licence file is invalid and cooltweak won't run. This can happen if by accident
        /// someone tampered the licence file.
        /// </summary>
        InvalidData = 10,

        /// <summary>
        /// The token predefined in the application does not match the one in the file.
        /// This can happen if someone copied the license file from another cooltweak installation.
        /// </summary>
        InvalidAppToken,

        /// <summary>
        /// The version of the licence file is not supported by the installed cooltweak application. This can happen
        /// if there are older versions of the binaries and a newer licence file is used.
        /// </summary>
        InvalidVersion,

        /// <summary>
        /// The licence is not valid anymore because the period of time ended. It's time to buy or renew a subscription!
        /// </summary>
        InvalidPeriod,

        /// <summary>
        /// This happens if the device within the licence file does not match the currently running device. This can happen if you did
        /// a harddrive swap or ported your os-installation to another computer.
        /// </summary>
        InvalidDevice,

        /// <summary>
        /// The maximum amount of engine uses is reached.
        /// </summary>
        MaxEngineUseReached,

        /// <summary>
        /// The maximum amount of processed files is reached.
        /// </summary>
        MaxProcessedFileUseReached,

        /// <summary>
        /// This happens when the serial-key does not exist in our system or it is - for any reason - deleted. In both
        /// cases, the licence and the application won't run. If you have a valid licence and this happens anyway: Please contact
        /// our support.
        /// </summary>
        InvalidId = 100,

        /// <summary>
        /// This happens if the account linked to the licence was deactivated.
        /// </summary>
        Deactivated,
    }
}
