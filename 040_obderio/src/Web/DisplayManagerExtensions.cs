/*
 * Builds and shows a modal message popup and returns the name of the control the user activated.
 * The message is normalized, and its line count sets both the popup height and the kind of text
 * box. An icon is picked from the flag bits, and the caller's delegate adds the buttons at a
 * computed position. The method then shows the dialog, blocks on the state manager for input, maps
 * the input field ID back to a control name and closes the dialog.
 */
using ixrinia.ApplicationContext;
using ixrinia.Fields;
using ixrinia.Objects;

namespace obderio.Web
{
	public static class DisplayManagerExtensions
	{
		private const int CX_POPUP = 400;
		private const int CX_GAP = 10;
		private const int CY_GAP = 10;

		private const int CX_ICON = 32;
		private const int CY_ICON = 32;

		private const int CX_MESSAGE = 342;
		private const int CY_MESSAGE = 13;

		private const int CX_BUTTON = 70;
		private const int CX_LONGBUTTON = 90;
		private const int CY_BUTTON = 25;

		/// <summary>
		/// Temporary method, so standalone may compile com code with same method
		/// </summary>
		/// <param name="title">Popup Title</param>
		/// <param name="message">Popup Messasge</param>
		/// <param name="icons">Popup Icon</param>
		/// <returns>The name of the pushed button. Empty if none found</returns>
		public static string ShowPopup(this DisplayManager displayManager, ISessionRequestStateManager stateManager, IScreenFactory screenFactory, string title, string message, int icons, CreatePopupContentDelegate delegateCreatePopup)
		{
			// Every '¶' becomes a newline; the search restarts just after the inserted character.
			var index = message.IndexOf('¶');
			while (index >= 0)
			{
				message = message.Remove(index, 1);
				message = message.Insert(index, "\n");
				index = message.IndexOf('¶', index + 1);
			}

			var numLines = 1;
			index = message.IndexOf('\n');
			while (index >= 0)
			{
				numLines++;
				index = message.IndexOf('\n', index + 1);
			}

			if (numLines == 1)
			{
				// A single line is estimated at 50 characters per row, so a 120-character message
				// without newlines gives 120/50+1 = 3 lines.
				numLines = System.Math.Max(numLines, (message.Length / 50) + 1);
			}

			// Adds one extra row. In the 120-character example numLines becomes 4, the popup
			// height 20+52+25+12 = 109, and cyMessage 58.
			numLines++;

			var modalPopup = screenFactory.CreateModalPopup(100, 200, CX_POPUP, (CY_GAP * 2) + (CY_MESSAGE * numLines) + CY_BUTTON + 12);
			modalPopup.Title = title;

			var controlCollection = modalPopup.Controls;
			var iconBox = (IPictureBoxField)controlCollection.Add("PictureBox", ControlType.PictureBox, "", 5, 5, CX_ICON, CY_ICON);

			// Only the icon nibble is compared, because the low nibble holds the button-style
			// values; any other icon value leaves the picture box empty.
			switch (icons & 0xF0)
			{
				case MB_ICONSTOP:
					iconBox.Picture = "Images/Stop.png";
					break;
				case MB_ICONQUESTION:
					iconBox.Picture = "Images/Question.png";
					break;
				case MB_ICONEXCLAMATION:
					iconBox.Picture = "Images/Exclamation.png";
					break;
				case MB_ICONINFORMATION:
					iconBox.Picture = "Images/Information.png";
					break;
			}

			var xOffset = CX_GAP + CX_ICON;
			var yOffset = 5;
			var cyMessage = CY_MESSAGE * numLines + 6;

			// More than three rows, counting the extra row, switches to a read-only multiline text
			// box.
			if (numLines > 3)
			{
				var messageBox = controlCollection.Add("MultilineTextbox", ControlType.MultilineTextBox, message, xOffset, yOffset, CX_MESSAGE, cyMessage) as ITextBoxField;
				messageBox.MultiLine = true;
				messageBox.ReadOnly = true;
				messageBox.FontName = DEFAULT_FONT;
			}
			else
			{
				controlCollection.Add("MessageTextbox", ControlType.Textbox, message, xOffset, yOffset, CX_MESSAGE, cyMessage);
			}

			// Add buttons

			var buttonXOffset = xOffset;
			// Buttons start below the message: 5 + 58 + 10 = 73 in the 120-character example.
			var buttonYOffset = yOffset + cyMessage + CY_GAP;
			delegateCreatePopup.Invoke(modalPopup, iconBox, buttonXOffset, buttonYOffset);

			displayManager.ProcessDialogBox(modalPopup);

			// Blocks until input arrives. The dialog stays open until the pushed control has been
			// looked up, and an unknown field ID yields an empty name.
			var sessionInput = stateManager.WaitForInput();
			var actionField = modalPopup.FindFieldById((uint)sessionInput.FieldID);
			var pushedName = actionField != null ? actionField.Name : string.Empty;

			displayManager.CloseDialogBox();

			return pushedName;
		}

		/// <summary>
		/// Default font
		/// </summary>
		private static string DEFAULT_FONT = "Arial";

		#region Flags

		/// <summary>
		/// os/2: MB_ICONHAND
		/// </summary>
		private const int MB_ICONSTOP = 0x00000010;

		private const int MB_ICONQUESTION = 0x00000020;

		private const int MB_ICONEXCLAMATION = 0x00000030;

		/// <summary>
		/// os/2: MB_ICONASTERISK
		/// </summary>
		private const int MB_ICONINFORMATION = 0x00000040;

		/// <summary>
		/// windows: OK button
		/// </summary>
		private const int MB_OK = 0x00000000;

		/// <summary>
		/// windows: OK and Cancel buttons
		/// </summary>
		private const int MB_OKCANCEL = 0x00000001;

		private const int MB_ABORTRETRYIGNORE = 0x00000002;

		private const int MB_YESNOCANCEL = 0x00000003;

		/// <summary>
		/// windows: Yes and No buttons
		/// </summary>
		private const int MB_YESNO = 0x00000004;

		/// <summary>
		/// component: "Retry" "Cancel"
		/// </summary>
		private const int MB_RETRYCANCEL = 0x00000005;

		private const int MB_CONTINUECLOSESESSION = 0x00000007;

		#endregion
	}
}
