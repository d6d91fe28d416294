namespace Ixviro.Cooltweak.UI.Controls.Publishing
{
    /// <summary>
    /// Text pair used for capitalisation at the start and end of a word.
    /// </summary>
    public class DocumentEditionUserPreferenceInfo
    {
        /// <summary>
        /// Kelimenin ba븝ndaki bo뷶uk harfleri belirleyen metin
        /// </summary>
        public string Prefix { get; set; }

        /// <summary>
        /// Kelimenin sonundaki b칲y칲k harfleri belirleyen metin
        /// </summary>
        public string Suffix { get; set; }
    }
}
