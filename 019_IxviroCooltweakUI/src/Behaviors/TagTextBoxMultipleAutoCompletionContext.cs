/*
 * Carries one auto-completion request for a tag text box: the behavior that raised it, the text to
 * complete, and a Words list that starts empty. Only the list reference is read-only; any holder
 * can change its contents.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interactivity;
using Ixviro.Cooltweak.UI.Controls;

namespace Ixviro.Cooltweak.UI.Behaviors
{
    public class TagTextBoxMultipleAutoCompletionContext
    {
        public TagTextBoxMultipleAutoCompleteBehavior Behavior { get; protected set; }
        public string Text { get; protected set; }
        private readonly IList<string> words = new List<string>();
        public IList<string> Words { get { return words; } }

        public TagTextBoxMultipleAutoCompletionContext(TagTextBoxMultipleAutoCompleteBehavior behavior, string text)
        {
            this.Behavior = behavior;
            this.Text = text;
        }
    }
}
