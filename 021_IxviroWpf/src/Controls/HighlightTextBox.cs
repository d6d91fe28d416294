/*
 * Provides a user control that edits plain text in an inner RichTextBox, keeps a Text dependency
 * property in step with it, and colours or restyles every occurrence of configured keywords. Each
 * edit raises TextChanged, whose handler clears old formatting, flattens the document into one
 * paragraph holding one run while keeping the caret, pushes the cleaned text into Text, finds
 * keyword spans and applies their styles. Edits made by the control itself go through
 * PerformUnmonitoredTextBoxChanges, which detaches that handler so they do not start another pass.
 * A change to Text from outside rewrites the document only when it differs from BindingText, the
 * last text the control produced itself, which stops a binding round trip from rebuilding the
 * document. IsMultiline and IsTextWrap switch page width and scroll bars between a single long
 * line and wrapped text.
 */
namespace Ixviro.Wpf.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Documents;
    using System.Windows.Media;
    using Core;
    using TextBox = System.Windows.Controls.TextBox;

    [TemplatePart(Name = "PART_RichTextBox", Type = typeof(RichTextBox))]
    public partial class HighlightTextBox : System.Windows.Controls.UserControl
    {
        #region Properties

        #region Dependency Properties

        /// <summary>
        /// By default a two-way binding on Text updates its source only when focus leaves, and the
        /// change callback rewrites the document from the new value.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(HighlightTextBox),
                new FrameworkPropertyMetadata(
                    string.Empty,
                    FrameworkPropertyMetadataOptions.None,
                    OnTextPropertyChanged, null, false,
                    UpdateSourceTrigger.LostFocus));

        /// <summary>
        /// There is no change callback, so a new keyword list only takes effect on the next
        /// TextChanged pass. Each control starts with its own empty list, set in the constructor.
        /// </summary>
        public static readonly DependencyProperty KeywordsProperty =
            DependencyProperty.Register("Keywords", typeof(IList<KeywordStyleInfo>), typeof(HighlightTextBox),
                new FrameworkPropertyMetadata(new List<KeywordStyleInfo>()));

        /// <summary>
        /// When false, line breaks and tabs are stripped from the text that reaches Text; a change
        /// also resets the scroll and page layout and rebuilds the document from Text.
        /// </summary>
        public static readonly DependencyProperty IsMultilineProperty =
            DependencyProperty.Register("IsMultiline", typeof(bool), typeof(HighlightTextBox),
                                        new FrameworkPropertyMetadata(false, OnIsMultilinePropertyChanged));

        /// <summary>
        /// Only affects layout: wrapping is turned off just when both this and IsMultiline are
        /// false.
        /// </summary>
        public static readonly DependencyProperty IsTextWrapProperty =
           DependencyProperty.Register("IsTextWrap", typeof(bool), typeof(HighlightTextBox),
                                       new FrameworkPropertyMetadata(false, OnIsTextWrapPropertyChanged));

        /// <summary>
        /// Each string here is deleted from the document text before it is copied to Text, so typed
        /// or pasted tokens never reach the bound value.
        /// </summary>
        public static readonly DependencyProperty InvalidTokensProperty =
            DependencyProperty.Register("InvalidTokens", typeof(IList<string>), typeof(HighlightTextBox),
                new FrameworkPropertyMetadata(new List<string>()));

        /// <summary>
        /// Defaults to true; when false, both the run text and each keyword are lowercased with the
        /// invariant culture before matching.
        /// </summary>
        public static readonly DependencyProperty IsCaseSensitiveProperty =
            DependencyProperty.Register("IsCaseSensitive", typeof(bool), typeof(HighlightTextBox),
                                        new FrameworkPropertyMetadata(true));
        #region Text

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        #endregion

        #region IsTextWrap

        public bool IsTextWrap
        {
            get { return (bool)GetValue(IsTextWrapProperty); }
            set { SetValue(IsTextWrapProperty, value); }
        }

        #endregion

        #region IsMultiline

        public bool IsMultiline
        {
            get { return (bool)GetValue(IsMultilineProperty); }
            set { SetValue(IsMultilineProperty, value); }
        }

        #endregion

        #region IsCaseSensitive

        public bool IsCaseSensitive
        {
            get { return (bool)GetValue(IsCaseSensitiveProperty); }
            set { SetValue(IsCaseSensitiveProperty, value); }
        }

        #endregion

        public IList<KeywordStyleInfo> Keywords
        {
            // Never returns null: a null stored value falls back to a fresh empty list.
            get { return (IList<KeywordStyleInfo>)GetValue(KeywordsProperty) ?? new List<KeywordStyleInfo>(); }
            set { SetValue(KeywordsProperty, value ?? new List<KeywordStyleInfo>()); }
        }

        public IList<string> InvalidTokens
        {
            get { return (IList<string>)GetValue(InvalidTokensProperty) ?? new List<string>(); }
            set { SetValue(InvalidTokensProperty, value ?? new List<string>()); }
        }

        #endregion

        /// <summary>
        /// Rebuilt from scratch on each TextChanged pass and read by UpdateTextFormat in the same
        /// pass, so its pointers always refer to the freshly flattened document.
        /// </summary>
        protected readonly List<KeywordOccurenceInfo> keywordOccurences = new List<KeywordOccurenceInfo>();
        /// <summary>
        /// Guards the block edits in PerformUnmonitoredTextBoxChanges and the paragraph clean-up
        /// helpers; the lock is re-entrant on one thread.
        /// </summary>
        private readonly object blockSyncLock = new object();
        #endregion

        /// <summary>
        /// Gives each instance its own lists instead of the single list shared through the metadata
        /// defaults, then sets the layout once the XAML has created PART_RichTextBox.
        /// </summary>
        public HighlightTextBox()
        {
            SetCurrentValue(KeywordsProperty, new List<KeywordStyleInfo>());
            SetCurrentValue(InvalidTokensProperty, new List<string>());
            InitializeComponent();
            UpdateMultilineDisplay();

            // Turned off so a mouse selection grows one character at a time rather than snapping
            // to whole words.
            PART_RichTextBox.AutoWordSelection = false;
        }

        private static void OnTextPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            HighlightTextBox highlightRichTextBox = source as HighlightTextBox;
            
            var propertyMetaData = e.Property.GetMetadata(source);

            if (highlightRichTextBox != null
                && highlightRichTextBox.PART_RichTextBox.Document != null
                && highlightRichTextBox.BindingText != (e.NewValue ?? "").ToString())
            {
                // Update the rich text box text
                highlightRichTextBox.SetSingleRunTextContent((e.NewValue ?? "").ToString());
            }
        }

        private static void OnIsMultilinePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var highlightRichTextBox = source as HighlightTextBox;
            if (highlightRichTextBox != null)
            {
                highlightRichTextBox.UpdateMultilineDisplay();
                // Rebuilding from Text reruns the TextChanged pass, so line breaks are stripped or
                // kept under the new mode.
                highlightRichTextBox.ForceLayoutRefresh();
            }
        }

        private static void OnIsTextWrapPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var highlightRichTextBox = source as HighlightTextBox;
            if (highlightRichTextBox == null)
            {
                return;
            }

            highlightRichTextBox.UpdateMultilineDisplay();
        }

        private void TextInput_TextChangedEvent(object sender, TextChangedEventArgs e)
        {
            if (PART_RichTextBox.Document == null)
            {
                return;
            }

            // Clears every earlier highlight first so text that no longer matches a keyword loses
            // its style.
            new TextRange(PART_RichTextBox.Document.ContentStart, PART_RichTextBox.Document.ContentEnd).ClearAllProperties();
            FlattenText();

            TextPointer tp = PART_RichTextBox.Document.ContentStart;

            keywordOccurences.Clear();
            BindingText = GetCurrentRawText();
            // Setting Text here raises OnTextPropertyChanged, but BindingText already matches, so
            // the document is not rewritten.
            if (Text != BindingText)
            {
                Text = BindingText;
            }

            // Collect the keyword occurences of every run in the document
            while (tp.CompareTo(PART_RichTextBox.Document.ContentEnd) < 0)
            {
                // True only right after a Run's start tag, so each run is scanned once, from its
                // first character.
                if (tp.GetPointerContext(LogicalDirection.Backward) == TextPointerContext.ElementStart
                    && tp.Parent is Run)
                {
                    UpdateKeyWordOccurencesFromRun((Run)tp.Parent);
                }

                tp = tp.GetNextContextPosition(LogicalDirection.Forward);
            }

            // Styles are applied only after all occurrences are collected, because applying them
            // may split runs.
            UpdateTextFormat();
        }

        /// <summary>
        /// Rebuilding the content when the control becomes visible lets the inner box lay out its
        /// text again.
        /// </summary>
        private void Root_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
                ForceLayoutRefresh();
        }

        private void Root_GotFocus(object sender, RoutedEventArgs e)
        {
            // The flag marks the focus move into the inner box, so a LostFocus raised during it is
            // handled and goes no further.
            isFocusing = true;
            PART_RichTextBox.Focus();
            isFocusing = false;
        }

        void Root_LostFocus(object sender, RoutedEventArgs e)
        {
            // Losing focus to the inner box is not a real loss of focus for the control, so the
            // event is marked handled.
            if (isFocusing || PART_RichTextBox.IsFocused)
                e.Handled = true;
        }

        private bool isFocusing = false;
        /// <summary>
        /// Holds the text the control last pushed into Text; OnTextPropertyChanged compares against
        /// it.
        /// </summary>
        private string BindingText;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            var rtb = GetTemplateChild("PART_RichTextBox") as RichTextBox;
            if (rtb != null)
            {
                var text = GetCurrentRawText();

                // Swapping the box inside the unmonitored call detaches the handler from the old
                // box and attaches it to the new one.
                PerformUnmonitoredTextBoxChanges(() =>
                {
                    PART_RichTextBox = rtb;

                    // A fresh GUID string is not expected to match any real Text, so the next
                    // outside Text change rewrites the document.
                    BindingText = Guid.NewGuid().ToString();
                });

                // Create a Run containing the text to display.
                SetSingleRunTextContent(text);

                UpdateMultilineDisplay();
            }
        }

        public int GetCaretPosition()
        {
            TextPointer tpStart = PART_RichTextBox.Document.ContentStart;
            TextPointer tpCaret = PART_RichTextBox.CaretPosition;

            // Counts characters as TextRange reports them, so a paragraph boundary adds its line
            // break to the count.
            return new TextRange(tpStart, tpCaret).Text.Length;
        }

        /// <summary>
        /// Walks the document's context positions, adding each text run's length until the target
        /// index falls inside a run, then offsets into that run; e.g. with one run "hello" and
        /// index 3, the walk passes the paragraph and run starts, sees 0 + 5 is not below 3, and
        /// places the caret after "hel". Index 0 leaves the caret at the document start. An
        /// exception ends the call before the caret is set.
        /// </summary>
        public void SetCaretPosition(int index)
        {
            try
            {
                TextPointer tpStart = PART_RichTextBox.Document.ContentStart;
                TextPointer tpCaret = tpStart;

                if (tpCaret != PART_RichTextBox.Document.ContentEnd)
                {
                    int currentIndex = 0;
                    while (currentIndex < index)
                    {
                        tpCaret = tpCaret.GetNextContextPosition(LogicalDirection.Forward);

                        if (tpCaret == PART_RichTextBox.Document.ContentEnd)
                            break;

                        if (tpCaret.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text)
                        {
                            var currentText = tpCaret.GetTextInRun(LogicalDirection.Forward) ?? "";
                            if (currentIndex + currentText.Length < index)
                            {
                                currentIndex += currentText.Length;
                            }
                            else
                            {
                                tpCaret = tpCaret.GetPositionAtOffset(index - currentIndex, LogicalDirection.Forward);
                                break;
                            }
                        }
                    }
                }

                PART_RichTextBox.CaretPosition = tpCaret;
            }
            catch (Exception)
            {

            }
        }

        public void SetCaretToEnd()
        {
            try
            {
                PART_RichTextBox.Selection.Select(PART_RichTextBox.Document.ContentEnd, PART_RichTextBox.Document.ContentEnd);
                PART_RichTextBox.Focus();
            }
            catch (Exception ex)
            {
                LogManager.LogError(this.GetType().FullName, ex, MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Focuses the inner text box; the control itself takes no focus.
        /// </summary>
        public void FocusElement()
        {
            PART_RichTextBox.FocusElement();
        }

        public void SelectAllText()
        {
            try
            {
                PART_RichTextBox.Selection.Select(PART_RichTextBox.Document.ContentStart, PART_RichTextBox.Document.ContentEnd);
                PART_RichTextBox.Focus();
            }
            catch (Exception ex)
            {
                LogManager.LogError(this.GetType().FullName, ex, MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Only the clear is unmonitored; adding the paragraph raises TextChanged, which flattens,
        /// syncs Text and highlights the new content.
        /// </summary>
        protected void SetSingleRunTextContent(string text)
        {
            PerformUnmonitoredTextBoxChanges(() =>
                {
                    PART_RichTextBox.Document.Blocks.Clear();
                });

            // Tabs become four spaces and carriage returns are dropped, so "a\tb\r\n" is shown as
            // "a    b\n".
            var textToDisplay = (text ?? "").Replace("\t", "    ").Replace("\r", "");
            PART_RichTextBox.Document.Blocks.Add(new Paragraph(new Run(textToDisplay)));
        }

        /// <summary>
        /// Detaches the TextChanged handler, runs the action, then attaches the handler again, so
        /// edits made inside the action do not start another highlighting pass.
        /// </summary>
        protected void PerformUnmonitoredTextBoxChanges(Action action)
        {
            if (action == null)
            {
                return;
            }

            lock (blockSyncLock)
            {
                // First remove the TextChanged event handler
                PART_RichTextBox.TextChanged -= TextInput_TextChangedEvent;

                action();

                // Add back the TextChanged event handler
                PART_RichTextBox.TextChanged += TextInput_TextChangedEvent;
            }
        }

        private void ForceLayoutRefresh()
        {
            SetSingleRunTextContent(Text);
        }

        /// <summary>
        /// Returns null only when there is no document; otherwise the document text with the
        /// invalid tokens removed.
        /// </summary>
        private string GetCurrentRawText()
        {
            string text = null;

            if (PART_RichTextBox.Document == null)
            {
                return null;
            }

            // Get the current text in the rich text box
            text = new TextRange(PART_RichTextBox.Document.ContentStart, PART_RichTextBox.Document.ContentEnd).Text ?? "";

            if (InvalidTokens != null && InvalidTokens.Count > 0)
            {
                foreach (var token in InvalidTokens)
                {
                    text = text.Replace(token, "");
                }
            }

            if (!IsMultiline)
            {
                // In single-line mode a paragraph that reads "abc" plus its trailing line break
                // comes back as "abc", and any inner line breaks and tabs are removed too.
                return text.Replace(Environment.NewLine, "").Replace("\t", "");
            }

            // In multiline mode only the trailing line break that ends the last paragraph is
            // trimmed; inner breaks stay.
            if (text.EndsWith(Environment.NewLine))
            {
                return text.TrimEnd('\n', '\r');
            }

            return text;
        }

        /// <summary>
        /// Sanitizes the text content to only have the most stripped down content of the paragraphs
        /// </summary>
        /// <param name="isStrict">Also removes blocks that are not paragraphs and inlines that are not runs.</param>
        private void SanitizeContent(bool isStrict)
        {
            lock (blockSyncLock)
            {
                // Remove unnecessary blocks
                var blocksToRemove = new List<Block>();
                foreach (var block in PART_RichTextBox.Document.Blocks.ToList())
                {
                    var paragraph = block as Paragraph;
                    if (paragraph == null)
                    {
                        if (isStrict)
                            blocksToRemove.Add(block);
                        continue;
                    }
                    if (paragraph.Inlines.Count == 0)
                    {
                        blocksToRemove.Add(block);
                        continue;
                    }

                    // Remove unnecessary inlines
                    var inlineToRemove = new List<Inline>();
                    foreach (var inline in paragraph.Inlines)
                    {
                        var run = inline as Run;
                        if (run == null)
                        {
                            if (isStrict)
                                inlineToRemove.Add(inline);
                            continue;
                        }

                        if (string.IsNullOrEmpty(run.Text))
                        {
                            inlineToRemove.Add(inline);
                        }
                    }

                    foreach (var inline in inlineToRemove)
                        paragraph.Inlines.Remove(inline);

                    if (paragraph.Inlines.Count == 0)
                        blocksToRemove.Add(block);
                }

                foreach (var block in blocksToRemove)
                    PART_RichTextBox.Document.Blocks.Remove(block);
            }
        }

        /// <summary>
        /// Returns true for null, for a paragraph with no inlines, or when no Run in it has text;
        /// inlines that are not runs are ignored, so a paragraph holding only a line break counts
        /// as empty.
        /// </summary>
        private bool IsEmptyParagraph(Paragraph paragraph)
        {
            if (paragraph == null) return true;

            if (paragraph.Inlines.Count == 0)
                return true;
            Run run = null;
            foreach (var inline in paragraph.Inlines)
            {
                run = inline as Run;
                if (run == null) continue;
                if (!String.IsNullOrEmpty(run.Text))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Drops at most one empty paragraph from each end; with a single empty paragraph it is
        /// removed as the first block and the last-block check then finds nothing.
        /// </summary>
        private void TrimEmptyParagraphs()
        {
            lock (blockSyncLock)
            {
                var firstBlock = PART_RichTextBox.Document.Blocks.FirstOrDefault();
                var firstParagraph = firstBlock as Paragraph;
                if (firstParagraph != null && IsEmptyParagraph(firstParagraph))
                {
                    PART_RichTextBox.Document.Blocks.Remove(firstBlock);
                }

                var lastBlock = PART_RichTextBox.Document.Blocks.LastOrDefault();
                var lastParagraph = lastBlock as Paragraph;
                if (lastParagraph != null && IsEmptyParagraph(lastParagraph))
                {
                    PART_RichTextBox.Document.Blocks.Remove(lastBlock);
                }
            }
        }

        /// <summary>
        /// Marks the caret with a delimiter string, rebuilds the document as one paragraph with one
        /// run from the cleaned text, finds the delimiter's index, then rebuilds again without it
        /// and puts the caret back at that index.
        /// </summary>
        private void FlattenText()
        {
            PerformUnmonitoredTextBoxChanges(() =>
            {
                // Delimiter to identify the caret and preserve its position
                var delimiter = "$$%%##6F79E276B09D2565D6255A1967BFE6C2##%%$$";

                var tpCurrentCaret = PART_RichTextBox.CaretPosition;
                tpCurrentCaret.InsertTextInRun(delimiter);

                // Loses it when we change the block
                var r = new Run(GetCurrentRawText());

                PART_RichTextBox.Document.Blocks.Clear();
                PART_RichTextBox.Document.Blocks.Add(new Paragraph(r));

                // The added 2 skips the paragraph and run start tags, which GetPositionAtOffset
                // counts as symbols; e.g. with the caret after "ab" in "abc", the delimiter sits
                // at index 2 and the caret goes to offset 4, between "b" and "c".
                var currentIndex = GetCurrentRawText().IndexOf(delimiter) + 2;
                r = new Run(GetCurrentRawText().Replace(delimiter, ""));
                PART_RichTextBox.Document.Blocks.Clear();

                PART_RichTextBox.Document.Blocks.Add(new Paragraph(r));

                // If the offset falls beyond the document the caret is left where the rebuild put
                // it.
                if ((tpCurrentCaret = PART_RichTextBox.Document.ContentStart.GetPositionAtOffset(currentIndex, tpCurrentCaret.LogicalDirection)) != null)
                    PART_RichTextBox.CaretPosition = tpCurrentCaret;
            });
        }

        /// <summary>
        /// Runs unmonitored so that applying styles does not start another TextChanged pass; only
        /// the style values that are set on a keyword are applied.
        /// </summary>
        private void UpdateTextFormat()
        {
            PerformUnmonitoredTextBoxChanges(() =>
            {
                foreach (var info in keywordOccurences)
                {
                    var textRange = new TextRange(info.StartPosition, info.EndPosition);

                    if (info.Keyword.Foreground != null)
                        textRange.ApplyPropertyValue(TextElement.ForegroundProperty, info.Keyword.Foreground);

                    if (info.Keyword.Background != null)
                        textRange.ApplyPropertyValue(TextElement.BackgroundProperty, info.Keyword.Background);

                    if (info.Keyword.FontSize != null)
                        textRange.ApplyPropertyValue(TextElement.FontSizeProperty, info.Keyword.FontSize.Value);

                    if (info.Keyword.FontFamilyName != null)
                        textRange.ApplyPropertyValue(TextElement.FontFamilyProperty, info.Keyword.FontFamilyName);

                    if (info.Keyword.FontWeight != null)
                        textRange.ApplyPropertyValue(TextElement.FontWeightProperty, info.Keyword.FontWeight.Value);
                }
            });
        }

        /// <summary>
        /// Finds non-overlapping matches by searching the remaining tail of the text and adding
        /// idx, the number of characters already consumed; e.g. for run text "abcab" and keyword
        /// "ab", the first match spans offsets 0 to 2, the tail becomes "cab" with idx 2, the
        /// second match is found at tail index 1 and spans offsets 3 to 5, and the empty tail ends
        /// the loop. "aaa" with "aa" gives a single match.
        /// </summary>
        private void UpdateKeyWordOccurencesFromRun(Run run)
        {
            var text = (run.Text ?? "");
            int idx = 0;
            if (!IsCaseSensitive)
                text = text.ToLowerInvariant();

            foreach (var kw in Keywords)
            {
                idx = 0;
                var currentText = text;
                var currentToken = kw.Text;

                // An empty keyword is skipped; since every string contains the empty string, the
                // search loop below would otherwise never end.
                if (string.IsNullOrEmpty(currentToken))
                    continue;

                if (!IsCaseSensitive)
                    currentToken = currentToken.ToLowerInvariant();

                while (currentText.Contains(currentToken))
                {
                    var foundIndex = currentText.IndexOf(currentToken);
                    var offset = idx + foundIndex;
                    // Offsets count within this run only, and a position past its end falls back
                    // to the run's end.
                    TextPointer startIndex = run.ContentStart.GetPositionAtOffset(offset)
                        ?? run.ContentEnd;
                    TextPointer endIndex = startIndex.GetPositionAtOffset(currentToken.Length)
                        ?? run.ContentEnd;

                    keywordOccurences.Add(new KeywordOccurenceInfo
                    {
                        Keyword = kw,
                        StartPosition = startIndex,
                        EndPosition = endIndex
                    });

                    if (foundIndex + currentToken.Length > currentText.Length)
                        break;

                    currentText = currentText.Substring(foundIndex + currentToken.Length);
                    idx += foundIndex + currentToken.Length;
                }
            }
        }

        /// <summary>
        /// Resets page height and scroll bars, then either fixes the page at a width of 10000 so
        /// single-line text stays on one line with the vertical bar hidden, or sets the width to
        /// NaN so text wraps to the control's width.
        /// </summary>
        private void UpdateMultilineDisplay()
        {
            // Does nothing before the inner box has a document.
            if (PART_RichTextBox.Document != null)
            {
                PART_RichTextBox.Document.PageHeight = double.NaN;
                PART_RichTextBox.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
                PART_RichTextBox.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;

                if (!IsMultiline && !IsTextWrap)
                {
                    PART_RichTextBox.Document.PageWidth = 10000;
                    PART_RichTextBox.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
                    return;
                }

                PART_RichTextBox.Document.PageWidth = double.NaN;
            }
        }

        /// <summary>
        /// Describes one keyword and its style; style values left null are not applied.
        /// </summary>
        public class KeywordStyleInfo
        {
            public string Text { get; set; }

            public string FontFamilyName { get; set; }

            public double? FontSize { get; set; }

            public FontWeight? FontWeight { get; set; }

            public Brush Foreground { get; set; }

            public Brush Background { get; set; }
        }

        /// <summary>
        /// Records one keyword match found in the current document.
        /// </summary>
        protected class KeywordOccurenceInfo
        {
            /// <summary>
            /// Start of the matched text in the flattened document.
            /// </summary>
            public TextPointer StartPosition;
            /// <summary>
            /// End of the matched text, or the run's end when the offset runs past it.
            /// </summary>
            public TextPointer EndPosition;
            /// <summary>
            /// The keyword whose style is applied to this match.
            /// </summary>
            public KeywordStyleInfo Keyword;
        }
    }
}
