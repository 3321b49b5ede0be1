// Stand-in for Simple.Wpf.Terminal.Terminal (Simple.Wpf.Terminal package, not served here): a text
// console that shows the lines of ItemsSource, then a prompt line; ENTER hands the typed line to
// Command.
using System.Collections;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Simple.Wpf.Terminal
{
	public class Terminal : RichTextBox
	{
		public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
			"ItemsSource", typeof(IEnumerable), typeof(Terminal), new PropertyMetadata(null, OnItemsSourceChanged));

		public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
			"Command", typeof(ICommand), typeof(Terminal), new PropertyMetadata(null));

		private readonly Paragraph m_Output = new Paragraph();
		private readonly Paragraph m_Prompt = new Paragraph();

		public Terminal()
		{
			Document = new FlowDocument(m_Output);
			Document.Blocks.Add(m_Prompt);
			AcceptsReturn = false;
			VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
		}

		public IEnumerable ItemsSource
		{
			get { return (IEnumerable)GetValue(ItemsSourceProperty); }
			set { SetValue(ItemsSourceProperty, value); }
		}

		public ICommand Command
		{
			get { return (ICommand)GetValue(CommandProperty); }
			set { SetValue(CommandProperty, value); }
		}

		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			if (e.Key == Key.Enter)
			{
				var line = new TextRange(m_Prompt.ContentStart, m_Prompt.ContentEnd).Text;
				m_Prompt.Inlines.Clear();
				var command = Command;
				if (command != null && command.CanExecute(line))
				{
					command.Execute(line);
				}

				e.Handled = true;
				return;
			}

			// Typing goes into the prompt line only.
			if (CaretPosition.CompareTo(m_Prompt.ContentStart) < 0)
			{
				CaretPosition = m_Prompt.ContentEnd;
			}

			base.OnPreviewKeyDown(e);
		}

		private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var terminal = (Terminal)d;
			if (e.OldValue is INotifyCollectionChanged oldItems)
			{
				oldItems.CollectionChanged -= terminal.OnItemsChanged;
			}

			if (e.NewValue is INotifyCollectionChanged newItems)
			{
				newItems.CollectionChanged += terminal.OnItemsChanged;
			}

			terminal.ShowItems();
		}

		private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			ShowItems();
		}

		private void ShowItems()
		{
			m_Output.Inlines.Clear();
			if (ItemsSource != null)
			{
				var first = true;
				foreach (var item in ItemsSource)
				{
					if (!first)
					{
						m_Output.Inlines.Add(new LineBreak());
					}

					m_Output.Inlines.Add(new Run(item?.ToString() ?? string.Empty));
					first = false;
				}
			}

			CaretPosition = m_Prompt.ContentEnd;
			ScrollToEnd();
		}
	}
}
