/*
 * Shows tags only once the box has focus. While unfocused, SetRawTagTextList shows just the
 * placeholder in one new paragraph and keeps the tags in pendingTagsList. On GotFocus, pending
 * tags go through SetTagList, which drops blacklisted entries before calling the base. With
 * nothing pending, each Run in the first paragraph is either removed or passed to
 * ReplaceTextWithTag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Ixviro.Wpf.Controls
{
	public class TagFocusTextBox : TagTextBox
	{
		public static readonly DependencyProperty TagBlackListProperty = DependencyProperty.Register(nameof(TagBlackList), typeof(IEnumerable<string>), typeof(TagFocusTextBox));

		public IEnumerable<string> TagBlackList
		{
			get => (IEnumerable<string>)this.GetValue(TagFocusTextBox.TagBlackListProperty);
			set => this.SetValue(TagFocusTextBox.TagBlackListProperty, value);
		}

		public string PlaceholderLabel { get; set; }

		private IList<string> pendingTagsList { get; set; }

		/// <summary>Initializes a new instance of the <see cref="T:Ixviro.Wpf.Controls.TagFocusTextBox" /> class.</summary>
		public TagFocusTextBox()
		{
			this.pendingTagsList = new List<string>();
			this.GotFocus += new RoutedEventHandler(this.TagTextBox_GotFocus);
		}

		public void SetRawTagTextList(string placeholder, IList<string> tags)
		{
			Paragraph paragraph;
			// A focused box applies the tags at once, so nothing is kept pending.
			if (this.IsFocused)
			{
				SetTagList(tags);
				return;
			}
			this.Document.Blocks.Clear();
			this.pendingTagsList.Clear();
			Paragraph left = paragraph = new Paragraph();
			left.Inlines.Add(new Run(placeholder));
			// The tags are copied, so later edits to the caller's list don't change what is
			// applied on focus.
			foreach (string tag in (IEnumerable<string>)tags)
				this.pendingTagsList.Add(tag);
			this.Document.Blocks.Add(paragraph);
		}

		/// <summary>Sets the tag list.</summary>
		/// <param name="tags">The tags.</param>
		public override void SetTagList(IList<string> tags)
		{
			if (tags == null)
			{
				base.SetTagList(tags);
			}
			else
			{
				// The filter runs only when both lists are non-empty. For example, tags {"a","b"}
				// with blacklist {"b"} become {"a"}.
				if (tags.Count > 0 && this.TagBlackList != null && this.TagBlackList.Count<string>() > 0)
					tags = tags.Where<string>(t => !this.TagBlackList.Contains<string>(t)).ToList<string>();
				base.SetTagList(tags);
			}
		}

		private void TagTextBox_GotFocus(object sender, RoutedEventArgs e)
		{
			if (this.pendingTagsList.Count > 0)
			{
				this.SetTagList(this.pendingTagsList);
				// Clearing means the pending tags are applied only on the first focus after
				// SetRawTagTextList.
				this.pendingTagsList.Clear();
			}
			else
			{
				Paragraph paragraph = this.Document.Blocks.FirstBlock as Paragraph;
				// A snapshot, so the loop is unaffected if paragraph.Inlines changes while it
				// runs.
				List<Inline> list = Enumerable.ToList<Inline>(paragraph.Inlines);
				List<Run> runList = new List<Run>();
				foreach (Inline inline in list)
				{
					Run run = inline as Run;
					if (run != null)
					{
						// Unlike the filter in SetTagList, this match ignores case, so a run "Foo"
						// matches the entry "foo".
						if (this.TagBlackList != null && this.TagBlackList.Any<string>(t => string.Compare(t, run.Text, true) == 0))
							runList.Add(run);
						else
							this.ReplaceTextWithTag(run.Text, run.Text);
					}
				}
				foreach (Run run in runList)
					paragraph.Inlines.Remove(run);
			}
		}
	}
}
