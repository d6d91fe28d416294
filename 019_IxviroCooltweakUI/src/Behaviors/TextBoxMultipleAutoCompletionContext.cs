namespace Ixviro.Cooltweak.UI.Behaviors
{
    /// <summary>
    /// Contains text box auto completion context data.
    /// </summary>
    public class TextBoxMultipleAutoCompletionContext
    {
        /// <summary>
        /// Gets the behavior, on which <see cref="TextBoxMultipleAutoCompleteBehavior"/>
        /// is attached.
        /// </summary>
        public TextBoxMultipleAutoCompleteBehavior Behavior { get; protected set; }

        /// <summary>
        /// Gets changed text in context.
        /// </summary>
        public string Text { get; protected set; }

        /// <summary>
        /// Initializes instance.
        /// </summary>
        /// <param name="behavior"></param>
        /// <param name="text"></param>
        public TextBoxMultipleAutoCompletionContext(
            TextBoxMultipleAutoCompleteBehavior behavior, string text)
        {
            // Both values are stored as given, with no null check, so consumers must handle a null
            // Behavior or Text.
            Behavior = behavior;
            Text = text;
        }
    }
}
