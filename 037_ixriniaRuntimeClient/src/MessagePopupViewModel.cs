using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.RuntimeClient
{
	/// <summary>
	/// One message of the message popup: title, image, content and, for runtime errors, the code.
	/// </summary>
	public class MessageViewModel : ObservableObject
	{
		private string m_ErrorCode;

		public MessageViewModel(string title, string image, object content)
		{
			Title = title;
			Image = image;
			Content = content;
			Time = System.DateTime.Now;
		}

		public string Title { get; }

		/// <summary>
		/// An image resource key in braces ("{lookErrorImage}"), a pack URI, or a plain name ("Error").
		/// </summary>
		public string Image { get; }

		public object Content { get; }

		public System.DateTime Time { get; }

		public string ErrorCode
		{
			get => m_ErrorCode;
			set => SetProperty(ref m_ErrorCode, value);
		}

		public override string ToString() => Title + "\r\n" + Content;
	}

	/// <summary>
	/// The messages shown in the session's message popup, shared by every session of the window.
	/// New messages open the popup; the popup pages through them.
	/// </summary>
	public class MessagePopupViewModel : ObservableObject, IMessagePopup
	{
		private bool m_IsOpen;
		private int m_CurrentIndex = -1;

		public MessagePopupViewModel()
		{
			PreviousCommand = new DelegateCommand(() => CurrentIndex--, () => CurrentIndex > 0);
			NextCommand = new DelegateCommand(() => CurrentIndex++, () => CurrentIndex < Messages.Count - 1);
			CloseCommand = new DelegateCommand(() => IsOpen = false);
			ClearCommand = new DelegateCommand(Clear);
		}

		public ObservableCollection<MessageViewModel> Messages { get; } = new ObservableCollection<MessageViewModel>();

		public bool IsOpen
		{
			get => m_IsOpen;
			set => SetProperty(ref m_IsOpen, value);
		}

		public int CurrentIndex
		{
			get => m_CurrentIndex;
			set
			{
				if (SetProperty(ref m_CurrentIndex, Math.Max(-1, Math.Min(value, Messages.Count - 1)), nameof(CurrentIndex), nameof(CurrentMessage)))
				{
					CommandManager.InvalidateRequerySuggested();
				}
			}
		}

		public MessageViewModel CurrentMessage => CurrentIndex >= 0 ? Messages[CurrentIndex] : null;

		public ICommand PreviousCommand { get; }

		public ICommand NextCommand { get; }

		public ICommand CloseCommand { get; }

		public ICommand ClearCommand { get; }

		/// <summary>
		/// Appends the message, shows it and opens the popup.
		/// </summary>
		public MessageViewModel Add(string title, string image, object content)
		{
			var message = new MessageViewModel(title, image, content);
			Messages.Add(message);
			CurrentIndex = Messages.Count - 1;
			IsOpen = true;
			return message;
		}

		/// <summary>
		/// Replaces the message shown with this one (the others stay) and opens the popup.
		/// </summary>
		public MessageViewModel Replace(string title, string image, object content)
		{
			var message = new MessageViewModel(title, image, content);
			if (CurrentIndex >= 0)
			{
				Messages[CurrentIndex] = message;
				OnPropertyChanged(nameof(CurrentMessage));
			}
			else
			{
				Messages.Add(message);
				CurrentIndex = Messages.Count - 1;
			}

			IsOpen = true;
			return message;
		}

		public void Clear()
		{
			Messages.Clear();
			CurrentIndex = -1;
			IsOpen = false;
		}
	}
}
