namespace Ixviro.Wpf
{
    /// <summary>
    /// Default values of the controls.
    /// </summary>
    internal static class Consts
    {
        /// <summary>
        /// Date format of DateTimeInput until one is set; an empty format falls back to the
        /// culture's short date pattern.
        /// </summary>
        public const string DefaultDateFormatText = "dd/MM/yyyy";
    }
}
