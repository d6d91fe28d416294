/*
 * Turns typed words in a rich text box into inline tag elements. Each tag is a ContentPresenter
 * that shows the tag string through TagTemplate, wrapped in an InlineUIContainer inside the
 * caret's paragraph. The text before the caret goes to TagDetector after every change, and Return
 * or Tab accepts it directly. Both paths, like AddTag, go through OnTextValidated, which drops an
 * existing copy of the tag and calls ReplaceTextWithTag to swap the typed text for the element.
 * GetTagList and RemoveTag find tags by reading the string content back out of those containers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Ixviro.Wpf.Controls
{
    public class TagTextBox : RichTextBox
    {
        public static readonly DependencyProperty TagTemplateProperty = DependencyProperty.Register(nameof(TagTemplate), typeof(DataTemplate), typeof(TagTextBox));

        public DataTemplate TagTemplate
        {
            get => (DataTemplate)GetValue(TagTemplateProperty);
            set => SetValue(TagTemplateProperty, value);
        }

        /// <summary>
        /// Maps the text before the caret to a tag string, and a null or empty result means no tag
        /// yet. When it is unset, only Return, Tab and AddTag create tags.
        /// </summary>
        public Func<string, string> TagDetector { get; set; }

        /// <summary>
        /// Character that separates the tags when the list is written out as one text.
        /// </summary>
        public char DefaultTagDelimiter { get; } = ',';

        public TagTextBox()
        {
            // Keeps Enter from starting a new paragraph, since tag lookup only searches the
            // paragraph that holds the caret.
            AcceptsReturn = false;
            AcceptsTab = false;
            TextChanged += new TextChangedEventHandler(TagTextBox_TextChanged);
            PreviewKeyDown += new KeyEventHandler(TagTextBox_PreviewKeyDown);
        }

        protected void TagTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            string tagText;
            // Reads only the current run up to the caret, so text before an earlier tag element is
            // left out: typing "foo" after a tag yields "foo".
            string inputText = CaretPosition.GetTextInRun(LogicalDirection.Backward);
            if (TagDetector != null)
            {
                tagText = TagDetector(inputText);
                if (!String.IsNullOrEmpty(tagText))
                    OnTextValidated(inputText, tagText);
            }
        }

        protected void TagTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            string inputText;

            // Accepts the typed text unchanged as the tag; an empty run is ignored later because
            // OnTextValidated needs a non-empty tag text.
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                inputText = CaretPosition.GetTextInRun(LogicalDirection.Backward);
                OnTextValidated(inputText, inputText);
            }
        }

        public IList<string> GetTagList(bool includeRawText)
        {
            IList<string> result = new List<string>();
            Paragraph paragraph = CaretPosition.Paragraph;

            if (paragraph == null)
                return result;

            foreach (Inline inline in paragraph.Inlines)
            {
                InlineUIContainer comboBoxContainer = inline as InlineUIContainer;
                Run inputText;

                if (comboBoxContainer != null)
                    result.Add((string)((ContentPresenter)comboBoxContainer.Child).Content);
                else if (includeRawText)
                {
                    inputText = inline as Run;
                    if (inputText != null && !String.IsNullOrEmpty(inputText.Text))
                        result.Add(inputText.Text);
                }
            }
            return result;
        }

        public string GetCurrentText()
        {
            return CaretPosition.GetTextInRun(LogicalDirection.Backward);
        }

        public virtual void SetTagList(IList<string> tags)
        {
            // Discards any typed text and rebuilds one paragraph of tag elements in list order.
            Document.Blocks.Clear();

            Paragraph paragraph = new Paragraph();
            foreach (string tag in tags)
                paragraph.Inlines.Add(CreateTagContainer(tag));
            
            Document.Blocks.Add(paragraph);
        }

        public void AddTag(string tag)
        {
            OnTextValidated(GetCurrentText(), tag);
        }

        public void RemoveTag(string tagText)
        {
            Paragraph paragraph = CaretPosition.Paragraph;
            // ToList collects the matches before any removal, so Inlines is not changed while the
            // query is still enumerating it.
            var comboBoxContainers = paragraph.Inlines.Where(inline =>
            {
                InlineUIContainer comboBoxContainer = inline as InlineUIContainer;
                return comboBoxContainer != null && (string)((ContentPresenter)comboBoxContainer.Child).Content == tagText;
            }).Select(inline => 
            {
                return inline as InlineUIContainer;
            }).ToList();

            foreach (InlineUIContainer comboBoxContainer in comboBoxContainers)
                if (comboBoxContainer != null)
                    paragraph.Inlines.Remove(comboBoxContainer);
        }

        protected void OnTextValidated(string inputText, string tagText)
        {
            if (!String.IsNullOrEmpty(tagText))
            {
                if (String.IsNullOrEmpty(inputText))
                {
                    // Kein Textinput, füge ein Leerzeichen ein:
                    inputText = " ";
                    // The space gives ReplaceTextWithTag a run holding the input, so a tag can be
                    // added with nothing typed.
                    CaretPosition.InsertTextInRun(inputText);
                }

                // Removing the earlier copy keeps each tag once, moved to the new position.
                if (GetTagList(false).Contains(tagText))
                    RemoveTag(tagText);

                ReplaceTextWithTag(inputText, tagText);
            }
        }

        protected void ReplaceTextWithTag(string inputText, string tagText)
        {
            Paragraph paragraph;
            Run run;
            int index;
            Run inputWordRun;
            InlineUIContainer comboBoxContainer;

            if (String.IsNullOrEmpty(tagText) || String.IsNullOrEmpty(inputText))
                return;

            // Detached during the edit so the inline changes below are not fed back into
            // TagDetector.
            this.TextChanged -= new TextChangedEventHandler(TagTextBox_TextChanged);

            paragraph = CaretPosition.Paragraph;
            // Takes the run at the caret when inputText is its text up to the caret, or starts it
            // with the caret at its start; otherwise the first run whose text ends with inputText.
            // If no run matches, nothing is replaced, but the handler is still reattached.
            run = CaretPosition.Parent as Run;
            index = run != null && run.Parent == paragraph ? GetInputEndIndex(run, inputText) : -1;
            if (index < 0)
            {
                run = paragraph.Inlines.FirstOrDefault(inline => (inline as Run)?.Text.EndsWith(inputText) == true) as Run;
                index = run?.Text.Length ?? 0;
            }

            if (run != null)
            {
                comboBoxContainer = CreateTagContainer(tagText);
                // The tag takes the input's place, and the old run is then removed or split around
                // it.
                paragraph.Inlines.InsertBefore(run, comboBoxContainer);

                if (run.Text == inputText)
                    paragraph.Inlines.Remove(run);
                else
                {
                    // Keeps the text before and after the replaced inputText as separate runs.
                    // Example: run "foo" with input "foo" is removed whole; run "foo bar" with
                    // input "bar" at the end keeps "foo " before the tag and "" after it.
                    if (index > inputText.Length)
                        paragraph.Inlines.InsertBefore(comboBoxContainer, new Run(run.Text.Substring(0, index - inputText.Length)));
                    inputWordRun = new Run(run.Text.Substring(index));

                    // Inserting the remainder before removing the old run keeps its position. Run
                    // "ab|cd" with the caret at 2 and input "ab" gives index 2, no prefix run, the
                    // tag, then run "cd".
                    paragraph.Inlines.InsertAfter(run, inputWordRun);
                    paragraph.Inlines.Remove(run);
                }
            }

            this.TextChanged += new TextChangedEventHandler(TagTextBox_TextChanged);
        }

        private int GetInputEndIndex(Run run, string inputText)
        {
            // Offset in symbols from the run start to the caret; inside a run each character is
            // one symbol, so it indexes run.Text directly.
            int caretIndex = run.ContentStart.GetOffsetToPosition(CaretPosition);
            if (run.Text.Substring(0, caretIndex) == inputText)
                return caretIndex;
            // Covers a caret at the run start: run "bar baz" with input "bar" returns 3.
            if (caretIndex == 0 && run.Text.StartsWith(inputText, StringComparison.Ordinal))
                return inputText.Length;
            return -1;
        }

        protected InlineUIContainer CreateTagContainer(string tagText)
        {
            ContentPresenter tagContainer;
            InlineUIContainer comboBoxContainer;

            // Content must stay the tag string, because GetTagList and RemoveTag cast it back to
            // string to find tags.
            tagContainer = new ContentPresenter() { Content = tagText, ContentTemplate = TagTemplate };

            comboBoxContainer = new InlineUIContainer(tagContainer)
            {
                BaselineAlignment = BaselineAlignment.TextBottom
            };

            comboBoxContainer.FontFamily = FontFamily;

            return comboBoxContainer;
        }
    }
}
