/*
 * A WPF user control keeps a string Text property in sync with an inner RichTextBox (InnerTBox).
 * It gives the whole text one default style, then repaints each occurrence of the configured
 * keyword strings in that keyword's font and brushes. Typing raises RichTextBox_TextChanged, which
 * reads the document's plain text, clips it to MaxLength and assigns Text. Assigning Text runs
 * OnTextPropertyChanged, which detaches that handler, rebuilds the document when needed, calls
 * FormatCurrentText and then reattaches it. FormatCurrentText merges the first paragraph into one
 * Run, puts the caret back by counting insertion positions, and styles the matches that
 * GetDocumentKeyWordInfoInRun returns. A placeholder label is visible while Text is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Ixviro.Core;
using Ixviro.Core.Utils;

namespace Ixviro.Wpf.Controls
{
    /// <summary>
    /// Interaction logic for ColorTextBox.xaml
    /// </summary>
    public partial class ColorTextBox
    {
        /// <summary>
        /// Raised through OnTextChange, which OnTextPropertyChanged calls only when it rebuilds the
        /// document, for example when typed text was clipped to MaxLength or when Text was set to
        /// something other than what the document shows.
        /// </summary>
        public event EventHandler<EventArgs<string>> TextChange;

        /// <summary>
        /// Every change runs OnTextPropertyChanged, which rewrites and restyles the inner document.
        /// </summary>
        public static readonly DependencyProperty TextProperty
            = DependencyProperty.Register("Text", typeof(string), typeof(ColorTextBox),
                                          new FrameworkPropertyMetadata(
                                              string.Empty,
                                              OnTextPropertyChanged));



        /// <summary>
        /// The value is copied straight into LblPlaceHolder.Text.
        /// </summary>
        public static readonly DependencyProperty PlaceHolderTextProperty
            = DependencyProperty.Register("PlaceHolderText", typeof(string), typeof(ColorTextBox),
                                          new FrameworkPropertyMetadata(
                                              string.Empty,
                                              OnPlaceHolderTextPropertyChanged));



        /// <summary>
        /// The default list comes from metadata; each ColorTextBox puts its own empty list in its
        /// place when constructed.
        /// </summary>
        public static readonly DependencyProperty KeywordsProperty =
            DependencyProperty.Register("Keywords", typeof(IList<KeyWordStyleInfo>),
                                        typeof(ColorTextBox),
                                        new FrameworkPropertyMetadata(
                                            new List<KeyWordStyleInfo>()));

        /// <summary>
        /// A non-null style is applied to InnerTBox and also refreshes the cached default text
        /// style. A null style is ignored.
        /// </summary>
        public static readonly DependencyProperty TextBoxStyleProperty
            = DependencyProperty.Register("TextBoxStyle", typeof(Style), typeof(ColorTextBox),
                                          new FrameworkPropertyMetadata(null, OnTextBoxStylePropertyChanged));


        /// <summary>
        /// Defaults to int.MaxValue. Lowering it trims the current Text.
        /// </summary>
        public static readonly DependencyProperty MaxLengthProperty =
            DependencyProperty.Register("MaxLength", typeof(int), typeof(ColorTextBox),
                                        new FrameworkPropertyMetadata(int.MaxValue, OnMaxLengthPropertyChanged));

        /// <summary>
        /// Decides whether line breaks survive in the raw and merged text and whether the Return
        /// key reaches the inner box.
        /// </summary>
        public static readonly DependencyProperty IsMultilineProperty =
            DependencyProperty.Register("IsMultiline", typeof(bool), typeof(ColorTextBox),
                                        new FrameworkPropertyMetadata(false, OnIsMultilinePropertyChanged));



        /// <summary>
        /// Stays null until a non-null TextBoxStyle is set. Until then DefaultTextStyle builds a
        /// new value on every read.
        /// </summary>
        private KeyWordStyleInfo defaultTextStyle;



        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }



        public string PlaceHolderText
        {
            get { return (string)GetValue(PlaceHolderTextProperty); }
            set { SetValue(PlaceHolderTextProperty, value); }
        }



        public IList<KeyWordStyleInfo> Keywords
        {
            // The getter never returns null, and the setter stores an empty list in place of null.
            get { return (IList<KeyWordStyleInfo>)GetValue(KeywordsProperty) ?? new List<KeyWordStyleInfo>(); }
            set { SetValue(KeywordsProperty, value ?? new List<KeyWordStyleInfo>()); }
        }


        public Style TextBoxStyle
        {
            get { return (Style)GetValue(TextBoxStyleProperty); }
            set { SetValue(TextBoxStyleProperty, value); }
        }

        public int MaxLength
        {
            get { return (int)GetValue(MaxLengthProperty); }
            set { SetValue(MaxLengthProperty, value); }
        }

        /// <summary>
        /// Has no dependency property behind it and reads or writes the label's Style directly.
        /// </summary>
        public Style PlaceHolderTextStyle
        {
            get { return LblPlaceHolder.Style; }
            set { LblPlaceHolder.Style = value; }
        }



        /// <summary>
        /// The fallback takes background, weight and foreground from InnerTBox at the moment it is
        /// read, with a fixed font family and a size of 12.1. It is never stored in
        /// defaultTextStyle.
        /// </summary>
        protected KeyWordStyleInfo DefaultTextStyle
        {
            get
            {
                return defaultTextStyle ?? new KeyWordStyleInfo
                                               {
                                                   Background = InnerTBox.Background,
                                                   FontFamilyName = "Courier New",
                                                   FontSize = 12.1,
                                                   FontWeight = InnerTBox.FontWeight,
                                                   Foreground = InnerTBox.Foreground
                                               };
            }
        }


        public bool IsMultiline
        {
            get { return (bool)GetValue(IsMultilineProperty); }
            set { SetValue(IsMultilineProperty, value); }
        }



        #region Life cycle

        public ColorTextBox()
        {
            // Must run first so that InnerTBox and LblPlaceHolder exist before they are used
            // below.
            InitializeComponent();
            SetCurrentValue(KeywordsProperty, new List<KeyWordStyleInfo>());
            // The handler is detached while the document is replaced, so no TextChanged raised by
            // the swap reaches RichTextBox_TextChanged and writes to Text.
            InnerTBox.TextChanged -= RichTextBox_TextChanged;
            InnerTBox.Document = new FlowDocument(new Paragraph(new Run(string.Empty)));
            InnerTBox.TextChanged += RichTextBox_TextChanged;
            // Block.LineHeight is set on the box itself rather than on any single paragraph.
            InnerTBox.SetValue(Block.LineHeightProperty, 1D);
        }

        #endregion Life cycle



        public void OnTextChange()
        {
            // Passes the current Text value, read at the moment of the call.
            if (TextChange != null)
                TextChange(this, new EventArgs<string>(Text));
        }



        #region Event Handlers

        #region Property watchers

        private static void OnTextPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ColorTextBox owner = source as ColorTextBox;
            string newValue = (string)e.NewValue;
            // The rebuild and FormatCurrentText both edit the document. With the handler attached,
            // those edits would re-enter RichTextBox_TextChanged and assign Text again.
            owner.InnerTBox.TextChanged -= owner.RichTextBox_TextChanged;
            try
            {
                // Null or empty text removes every block. FormatCurrentText then finds no first
                // paragraph and returns at once.
                if (string.IsNullOrEmpty(newValue))
                {
                    owner.InnerTBox.Document.Blocks.Clear();
                }
                else if (newValue != owner.GetCurrentRawText() ||
                         (!owner.IsMultiline && owner.InnerTBox.Document.Blocks.Count > 1))
                {
                    // The document is rebuilt when the value differs from what it shows, or in
                    // single-line mode when it holds several blocks, which collapses them into one
                    // paragraph. The caret pointer taken before the clear is put back afterwards.
                    var pointer = owner.InnerTBox.CaretPosition;
                    owner.InnerTBox.Document.Blocks.Clear();
                    owner.InnerTBox.Document.Blocks.Add(new Paragraph(new Run(newValue)));
                    owner.InnerTBox.CaretPosition = pointer;
                    owner.OnTextChange();
                }
                // Runs even when the text already matched, so keyword styling follows each
                // keystroke.
                owner.FormatCurrentText();
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed. The lines after the catch still reattach the
                // handler and update the placeholder.
                LogManager.LogError("TextPropertyChanged", ex, "ColorTextBox");
            }
            owner.InnerTBox.TextChanged += owner.RichTextBox_TextChanged;
            owner.UpdateTextPlaceholderVisibility();
        }


        private static void OnPlaceHolderTextPropertyChanged(DependencyObject source,
                                                             DependencyPropertyChangedEventArgs e)
        {
            ColorTextBox owner = source as ColorTextBox;
            string newValue = (string)e.NewValue;
            // Only the label text changes. Its visibility is left to
            // UpdateTextPlaceholderVisibility.
            owner.LblPlaceHolder.Text = newValue;
        }

        private static void OnTextBoxStylePropertyChanged(DependencyObject source,
                                                          DependencyPropertyChangedEventArgs e)
        {
            ColorTextBox owner = source as ColorTextBox;
            Style newValue = (Style)e.NewValue;
            if (newValue != null)
            {
                owner.InnerTBox.Style = newValue;
                // Snapshots the inner box's brushes and weight as they are after the new style is
                // applied, for use by FormatCurrentText.
                owner.defaultTextStyle = new KeyWordStyleInfo
                                             {
                                                 Background = owner.InnerTBox.Background,
                                                 FontFamilyName = "Courier New",
                                                 FontSize = 12.1,
                                                 FontWeight = owner.InnerTBox.FontWeight,
                                                 Foreground = owner.InnerTBox.Foreground
                                             };
            }
        }

        private static void OnMaxLengthPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ColorTextBox owner = source as ColorTextBox;
            int newValue = (int)e.NewValue;
            // The length is compared against the document's raw text, but Text is what gets
            // trimmed. For example, "abcdefg" with a new value of 5 becomes "abcde", and that
            // assignment rebuilds the document.
            if ((owner.GetCurrentRawText() ?? "").Length > newValue)
            {
                owner.Text = owner.Text.Substring(0, newValue);
            }
        }


        private static void OnIsMultilinePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            // Only the value is read here. Nothing is reformatted until the next text change.
            bool newValue = (bool)e.NewValue;
        }

        #endregion Property watchers


        #region Control events


        private void RichTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            string text;
            var rtb = sender as RichTextBox;
            if (rtb != null)
            {
                if (rtb.Document == null) return;
                // Example: with MaxLength 3, typing "abcd" sets Text to "abc". That no longer
                // matches the document, so OnTextPropertyChanged rebuilds it and raises
                // TextChange.
                text = GetCurrentRawText() ?? "";
                if (text.Length > MaxLength)
                {
                    text = text.Substring(0, MaxLength);
                }

                Text = text;
                // Text has already triggered the placeholder update through OnTextPropertyChanged.
                // This call repeats it after the assignment returns.
                UpdateTextPlaceholderVisibility();
            }
        }


        private void RichTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Return is swallowed in single-line mode, so no new paragraph is created.
            if (e.Key == Key.Return)
            {
                if (IsMultiline)
                {
                    e.Handled = false;
                }
                else
                {
                    e.Handled = true;
                }
            }
            else if (new[] { Key.Delete, Key.Back, Key.Up, Key.Down, Key.Left, Key.Right, Key.Next, Key.Prior }.Contains(e.Key))
            {
                // Deletion and navigation keys always pass, including when the text is over the
                // limit.
                e.Handled = false;
            }
            else if ((GetCurrentRawText() ?? "").Length > MaxLength &&
                     char.IsLetterOrDigit(e.Key.ToString(), 0))
            {
                // The check uses the first character of the key's name. Key.A gives "A" and Key.D1
                // gives "D", and Key.Space gives "S", so it is blocked as well once the raw text
                // is longer than MaxLength.
                e.Handled = true;
            }
        }


        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the control while the placeholder shows hides the label and moves focus
            // into the inner box.
            if (LblPlaceHolder.Visibility == Visibility.Visible)
            {
                LblPlaceHolder.Visibility = Visibility.Hidden;
                InnerTBox.FocusElement();
            }
        }


        private void UserControl_LostFocus(object sender, RoutedEventArgs e)
        {
            // Shows the label again if the box was left empty.
            UpdateTextPlaceholderVisibility();
        }

        #endregion Control events

        #endregion Event Handlers



        #region Public cool methods

        public void InsertTextAtCurrentLocation(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            // The insertion edits the document, so the change reaches Text through
            // RichTextBox_TextChanged.
            InnerTBox.CaretPosition.InsertTextInRun(text);
        }

        #endregion Public cool methods



        #region Private gloomy methods

        protected string GetCurrentRawText()
        {
            string text;
            if (InnerTBox.Document == null) return null;
            // Returns null only when there is no document. A TextRange over a FlowDocument ends
            // each paragraph with "\r\n", so the text usually carries a trailing line break.
            text = new TextRange(InnerTBox.Document.ContentStart, InnerTBox.Document.ContentEnd).Text ?? "";
            if (!IsMultiline)
            {
                // Single-line mode removes every CR and LF character. For example, "ab\r\ncd\r\n"
                // becomes "abcd".
                return text.Replace("\n", string.Empty).Replace("\r", string.Empty);
            }
            if (text.EndsWith("\r\n"))
            {
                // Trims every trailing CR and LF character, not just one pair, so "ab\r\n\r\n"
                // becomes "ab".
                return text.TrimEnd(new[] { '\n', '\r' });
            }
            return text;
        }


        protected void FormatCurrentText()
        {
            Paragraph paragraph;
            TextPointer startMarker, endMarker, selectionPointer;
            int index, dc;
            Run r;
            IList<DocumentKeyWordInfo> textList;

            if (InnerTBox.Document == null) return;
            paragraph = InnerTBox.Document.Blocks.FirstBlock as Paragraph;
            if (paragraph == null) return;

            // The caret's offset is measured by stepping backward through insertion positions
            // until the step returns null or reaches the document start. Index counts the steps
            // taken before that last one.
            endMarker = InnerTBox.CaretPosition.DocumentStart;
            startMarker = InnerTBox.CaretPosition;
            index = -1;
            do
            {
                startMarker = startMarker.GetNextInsertionPosition(LogicalDirection.Backward);
                index++;
            } while (startMarker != null && startMarker != endMarker);

            // Only the first block is processed. Any later blocks keep their content but are not
            // restyled.
            r = new Run();
            // Only the first block is read, and every inline is merged into one Run. An inline
            // that is not a Run contributes its plain text.
            foreach (var inline in paragraph.Inlines)
            {
                Run x = inline as Run ?? new Run(new TextRange(inline.ElementStart, inline.ElementEnd).Text);
                string text;
                if (!IsMultiline)
                    text = (x.Text ?? "").Replace("\n", "").Replace("\r", "");
                else
                    text = x.Text ?? "";
                r.Text = r.Text + text;
            }

            // Replacing all inlines with the single merged Run discards earlier keyword
            // formatting, so styling is rebuilt from scratch on each call.
            paragraph.Inlines.Clear();

            paragraph.Inlines.Add(r);
            selectionPointer = InnerTBox.CaretPosition.DocumentStart;
            // The caret is restored by stepping forward index + 1 insertion positions from the
            // document start. If the counted offset exceeds the merged text length, the caret goes
            // to the document end instead.
            if (index <= r.Text.Length)
            {
                dc = 0;
                while (dc <= index)
                {
                    selectionPointer = selectionPointer.GetNextInsertionPosition(LogicalDirection.Forward);
                    dc++;
                }
            }
            else
            {
                selectionPointer = InnerTBox.CaretPosition.DocumentEnd;
            }

            InnerTBox.CaretPosition = selectionPointer;
            // Matches are searched after the merge, so their pointers all refer to Run r.
            textList = GetDocumentKeyWordInfoInRun(r);
            TextRange textRange = new TextRange(InnerTBox.Document.ContentStart, InnerTBox.Document.ContentEnd);
            KeyWordStyleInfo currentStyle = DefaultTextStyle;
            // The whole range is cleared and given the default style first. Each match then
            // overrides it in Keywords order, so a later keyword wins where matches overlap.
            textRange.ClearAllProperties();
            textRange.ApplyPropertyValue(FontSizeProperty, currentStyle.FontSize);
            textRange.ApplyPropertyValue(FontFamilyProperty, currentStyle.FontFamilyName);
            textRange.ApplyPropertyValue(ForegroundProperty, currentStyle.Foreground);
            textRange.ApplyPropertyValue(TextElement.BackgroundProperty, currentStyle.Background);
            textRange.ApplyPropertyValue(FontWeightProperty, currentStyle.FontWeight);

            if (textList.Count <= 0) return;

            foreach (DocumentKeyWordInfo documentKeyWordInfo in textList)
            {
                TextRange keyWordRange = new TextRange(documentKeyWordInfo.StartPosition, documentKeyWordInfo.EndPosition);
                keyWordRange.ApplyPropertyValue(FontSizeProperty, documentKeyWordInfo.KeyWord.FontSize);
                keyWordRange.ApplyPropertyValue(FontFamilyProperty, documentKeyWordInfo.KeyWord.FontFamilyName);
                keyWordRange.ApplyPropertyValue(ForegroundProperty, documentKeyWordInfo.KeyWord.Foreground);
                keyWordRange.ApplyPropertyValue(TextElement.BackgroundProperty, documentKeyWordInfo.KeyWord.Background);
                keyWordRange.ApplyPropertyValue(FontWeightProperty, documentKeyWordInfo.KeyWord.FontWeight);
            }
        }


        /// <summary>
        /// For each keyword, the method repeatedly finds the literal, case-sensitive text in the
        /// remaining part of the run. It turns character offsets into TextPointers by stepping
        /// insertion positions from run.ContentStart, and a step that runs out falls back to
        /// run.ContentEnd. The value relativeOffset holds the characters consumed so far, so
        /// matches do not overlap. Example: "abab" with keyword "ab" first matches offsets 0–2,
        /// leaving "ab" with relativeOffset 2, then matches 2–4. "aaa" with "aa" yields a single
        /// match.
        /// </summary>
        protected IList<DocumentKeyWordInfo> GetDocumentKeyWordInfoInRun(Run run)
        {
            IList<DocumentKeyWordInfo> result = new List<DocumentKeyWordInfo>();
            string runText = run.Text;
            foreach (KeyWordStyleInfo keyWordStyleInfo in Keywords)
            {
                int wordIndex;
                TextPointer start, end;
                int relativeOffset = 0;
                string runTextCopy = runText;
                while (runTextCopy.Contains(keyWordStyleInfo.Text))
                {
                    wordIndex = runTextCopy.IndexOf(keyWordStyleInfo.Text);
                    start = run.ContentStart;
                    int keyCount = 0;
                    while (keyCount < relativeOffset + wordIndex)
                    {
                        keyCount++;
                        start = start.GetNextInsertionPosition(LogicalDirection.Forward);
                    }

                    if (start == null)
                        start = run.ContentEnd;

                    end = run.ContentStart;
                    int y = 0;
                    while (y < relativeOffset + wordIndex + keyWordStyleInfo.Text.Length)
                    {
                        y++;
                        end = end.GetNextInsertionPosition(LogicalDirection.Forward);
                    }

                    if (end == null)
                        end = run.ContentEnd;

                    result.Add(new DocumentKeyWordInfo { KeyWord = keyWordStyleInfo, StartPosition = start, EndPosition = end });
                    if (wordIndex + keyWordStyleInfo.Text.Length > runTextCopy.Length) break;
                    runTextCopy = runTextCopy.Substring(wordIndex + keyWordStyleInfo.Text.Length);
                    // Advances past the whole match, so the next search starts after it.
                    relativeOffset += wordIndex + keyWordStyleInfo.Text.Length;
                }
            }

            return result;
        }





        protected void UpdateTextPlaceholderVisibility()
        {
            // Hidden rather than Collapsed, so the label keeps its layout space.
            LblPlaceHolder.Visibility = string.IsNullOrEmpty(Text) ? Visibility.Visible : Visibility.Hidden;
        }

        #endregion Private gloomy methods



        #region Inner types

        /// <summary>
        /// Text is the literal substring to highlight. The other members are applied to each match.
        /// When used as the default style, Text is left unset.
        /// </summary>
        public class KeyWordStyleInfo
        {
            #region Properties

            public string Text { get; set; }
            public string FontFamilyName { get; set; }
            public double FontSize { get; set; }
            public FontWeight FontWeight { get; set; }
            public Brush Foreground { get; set; }
            public Brush Background { get; set; }

            #endregion Properties
        }

        /// <summary>
        /// Both pointers lie inside the merged Run and describe it only until the next
        /// FormatCurrentText clears the paragraph's inlines.
        /// </summary>
        protected class DocumentKeyWordInfo
        {
            #region Properties

            public TextPointer StartPosition;
            public TextPointer EndPosition;
            public KeyWordStyleInfo KeyWord;

            #endregion Properties
        }

        #endregion Inner types
    }
}
