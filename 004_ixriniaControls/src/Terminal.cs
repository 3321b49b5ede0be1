/*
 * A RichTextBox that appends items from an observable collection and searches its own text.
 * Setting ItemsSource subscribes to CollectionChanged: strings are split into paragraphs at line
 * breaks, Paragraph objects are added as they are, and Reset clears the document. To search, set
 * FindText and FindMatchCase, then write FindRequest. The callback runs DoFind, reports through
 * FindError, and sets FindRequest back to null so the same request can be raised again.
 * m_FindOffset keeps the last match position between requests, so repeated requests step through
 * the matches and wrap around the document.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows.Controls;
using ixrinia.Utilities.UI;
using ixrinia.Resources;

namespace ixrinia.Controls
{
	public class Terminal : RichTextBox
	{
		public static readonly DependencyProperty FindErrorProperty = DependencyProperty.Register("FindError", typeof(string), typeof(Terminal),
			new PropertyMetadata(null));
		public static readonly DependencyProperty FindMatchCaseProperty = DependencyProperty.Register("FindMatchCase", typeof(Boolean), typeof(Terminal),
			new PropertyMetadata(false));
		/// <summary>
		/// Two-way by default, so resetting the value to null after a search also flows back to the
		/// bound source.
		/// </summary>
		public static readonly DependencyProperty FindRequestProperty = DependencyProperty.Register("FindRequest", typeof(string), typeof(Terminal),
			new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnFindRequestChanged));
		public static readonly DependencyProperty FindTextProperty = DependencyProperty.Register("FindText", typeof(string), typeof(Terminal),
			new PropertyMetadata(null));
		public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource",
			typeof(INotifyCollectionChanged), typeof(Terminal), new PropertyMetadata(null, OnItemsSourceChanged));

		public Terminal()
		{
			// Clears the blocks the default document starts with, so output begins at the top.
			Document.Blocks.Clear();
			SizeChanged += new SizeChangedEventHandler(OnSizeChanged);
		}

		public string FindError
        {
			get { return (string)GetValue(FindErrorProperty); }
			set { SetValue(FindErrorProperty, value); }
        }

		public Boolean FindMatchCase
		{
			get { return (Boolean)GetValue(FindMatchCaseProperty); }
			set { SetValue(FindMatchCaseProperty, value); }
		}

		public string FindRequest
        {
			get { return (string)GetValue(FindRequestProperty); }
			set { SetValue(FindRequestProperty, value); }
		}

		private static void OnFindRequestChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
			Terminal o = obj as Terminal;
			if (o != null)
            {
				string value = e.NewValue as string;
				if (value != null && !string.IsNullOrEmpty(value))
				{
					o.FindError = null;
					// "Previous" searches backward, and any other non-empty value searches
					// forward.
					LogicalDirection direction = (value == "Previous") ? LogicalDirection.Backward : LogicalDirection.Forward;
					using (new WaitCursor())
						o.DoFind(direction);
					// The change this triggers arrives with a null value and is ignored by the
					// check above.
					o.FindRequest = null;
				}
			}
        }

		public string FindText
        {
			get { return (string)GetValue(FindTextProperty); }
			set { SetValue(FindTextProperty, value); }
		}

		public INotifyCollectionChanged ItemsSource
        {
			get { return (INotifyCollectionChanged)GetValue(ItemsSourceProperty); }
			set { SetValue(ItemsSourceProperty, value); }
		}

		private static void OnItemsSourceChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
			Terminal o = obj as Terminal;
			if (o != null)
            {
				// Detaching from the old source stops a replaced collection from feeding this
				// terminal.
				if (e.OldValue is INotifyCollectionChanged old)
					old.CollectionChanged -= o.OnItemsChanged;

				if (e.NewValue is INotifyCollectionChanged collection)
					collection.CollectionChanged += o.OnItemsChanged;
				// Items already in the new source are appended after whatever the document already
				// holds.
				if (e.NewValue is IEnumerable items)
					foreach (var item in items)
						o.AddItem(item);
			}
        }

		private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
			switch(e.Action)
            {
				case NotifyCollectionChangedAction.Add:
					foreach (var item in e.NewItems)
						AddItem(item);
					break;

				// Remove, Replace and Move are not handled, so the document only grows until a
				// Reset.
				case NotifyCollectionChangedAction.Reset:
					Document.Blocks.Clear();
					break;
            }
        }


        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
			// Tying PageWidth to the control's width makes the text wrap at the visible width.
			Document.PageWidth = ActualWidth;
        }

        private void AddItem(object item)
        {
			// If
			//	the scroll view is at the end, or
			//	the terminal hasn't been scrolled yet
			Double offset = VerticalOffset;
			// Checked before the item is added. With extent 500, viewport 200 and offset 295, 295
			// >= 290, so the view follows the new output. A user scrolled further up keeps their
			// position.
			bool didScroll =	(offset == 0 && ExtentHeight == ViewportHeight) ||
								(offset >= (ExtentHeight - ViewportHeight - 10));

			// Items that are neither a string nor a Paragraph are dropped.
			if (item is string text)
				Add(text);
			else if (item is Paragraph paragraph)
				Add(paragraph);

			if (didScroll)
				ScrollToEnd();
		}

		private void Add(string text)
        {
			if (!string.IsNullOrEmpty(text))
            {
				while (true)
                {
					// "a\r\nb\nc" becomes paragraphs "a" and "b", with a trailing "\r" stripped
					// from each. The "c" after the last break is passed to AppendText.
					int carriageReturnIndex = text.IndexOf('\n');
					if (carriageReturnIndex < 0)
						break;

					string head = text.Substring(0, carriageReturnIndex);
					if (head.EndsWith("\r", StringComparison.Ordinal))
						head = head.Substring(0, head.Length - 1);

					Paragraph paragraph = new Paragraph();
					paragraph.Inlines.Add(head);
					Add(paragraph);
					text = text.Substring(carriageReturnIndex + 1);
                }
				AppendText(text);
			}
        }

		private void Add(Paragraph paragraph)
        {
			// Every added paragraph, including caller-supplied ones, gets 2-unit top and bottom
			// margins.
			paragraph.Margin = new Thickness(0, 2, 0, 2);
			Document.Blocks.Add(paragraph);
		}

		private void DoFind(LogicalDirection direction)
        {
			StringComparison comparison = FindMatchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
			TextRange documentRange = new TextRange(Document.ContentStart, Document.ContentEnd);
			string documentText = documentRange.Text;
			if (documentText.Length == 0)
            {
				FindError = UIStrings.SearchTextNotFound;
				return;
			}

			// Removes the previous match's yellow background, along with any other formatting on
			// the text.
			documentRange.ClearAllProperties();

            // A stored offset past the end, for example after a Reset, restarts the search as if
            // no match had been found yet.
            if (m_FindOffset >= documentText.Length)
                m_FindOffset = -1;
            // A backward search with no previous match, or one at the start, begins at the last
            // character.
            if (direction == LogicalDirection.Backward && m_FindOffset <= 0)
            {
				m_FindOffset = documentText.Length - 1;
            }

			// Searching from one past the previous match, or one before it, keeps the current
			// match from being found again. A previous match at 10 searches forward from 11 or
			// backward from 9.
			int offset = direction == LogicalDirection.Forward ?
				documentText.IndexOf(FindText, m_FindOffset + 1, comparison) : 
				documentText.LastIndexOf(FindText, Math.Max(0, m_FindOffset - 1), comparison);

			if (offset < 0)
			{
				// Forward wrap: with matches at 5 and 20 and the previous match at 20, the search
				// restarts from 0 and finds 5. If the only match is at 20, then 20 >= 20 gives
				// "not found".
				if(direction == LogicalDirection.Forward && m_FindOffset > 0)
                {
					offset = documentText.IndexOf(FindText, 0, comparison);
					if (offset >= m_FindOffset)
						offset = -1;
                }
				// Backward wrap searches from the end and accepts only a match after the previous
				// offset.
				if (direction == LogicalDirection.Backward)
				{
					offset = documentText.LastIndexOf(FindText, documentText.Length - 1, comparison);
					if (offset <= m_FindOffset)
						offset = -1;
				}
			}

			TextRange match = GetTextRangeFromOffset(documentRange, offset, FindText, comparison);
			if (match == null)
			{
				// A failed search resets the offset, so the next request starts fresh.
				offset = -1;
				FindError = UIStrings.SearchTextNotFound;
			}
			else
			{
				match.ApplyPropertyValue(TextElement.BackgroundProperty, new SolidColorBrush(Colors.Yellow));
				
				(match.Start.Parent as FrameworkContentElement)?.BringIntoView();
				Rect charRect = match.Start.GetCharacterRect(LogicalDirection.Forward);
				// Scrolls so the top of the match sits at mid-height. With offset 1000, match top
				// 650 and height 400, the new offset is 1450.
				ScrollToVerticalOffset(VerticalOffset + charRect.Top - (ActualHeight / 2));
				FindError = null;
			}

			m_FindOffset = offset;
		}

		private TextRange GetTextRangeFromOffset(TextRange textRange,
			int offset, string text, StringComparison comparison)
		{
			if (offset < 0)
				return null;

			// TextPointer.GetOffsetFromUnicodeCharacterOffset appears to be broken.  In the documentation:
			//		Returns the logical character offset between this text position and a position of a different unicode character.
			// However, it looks like VisualDirection isn't implemented.
			//
			// Instead, just determine number of ENTER characters preceeding the offset
			int linefeeds = 0;
			string documentText = textRange.Text;
			// Line-break characters in the plain text don't line up with TextPointer positions at
			// paragraph boundaries. The code adds one per '\r' or '\n' before the offset to
			// estimate a start position.
			for (int i = 0; i < offset; ++i)
			{
				if (documentText[i] == '\n' || documentText[i] == '\r')
					++linefeeds;
			}

			TextPointer start = textRange.Start.GetPositionAtOffset(offset + linefeeds);
			// From that estimate, the loop moves forward one position at a time. It compares
			// text.Length positions against the search text until they match or the document ends.
			while (start != null && start != textRange.End)
			{
				TextPointer end = start.GetPositionAtOffset(text.Length);
				if (end == null)
					break;

				TextRange match = new TextRange(start, end);
				if (string.Compare(text, match.Text, comparison) == 0)
					return match;

				start = start.GetPositionAtOffset(1);
			}
			return null;
		}

		/// <summary>
		/// -1 means there is no previous match, so a forward search starts at index 0.
		/// </summary>
		private int m_FindOffset = -1;
	}
}
