/*
 * Builds the button rows of message popups and records which result code each button stands for.
 * Each Create method is handed the popup screen and an origin, adds its buttons left to right at
 * that origin with a fixed size and font, and stores control name to result code in a shared
 * dictionary. A caller reads that dictionary through ButtonsToOutput to turn the name of the
 * clicked button into a code. Since the dictionary is keyed by control name, calling several
 * methods on one instance overwrites entries for names they share, such as okButton or
 * cancelButton.
 */
#nullable enable

using ixrinia.ApplicationContext;
using ixrinia.Fields;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace obderio.Web
{
	/// <summary>
	/// Provides functionality to create the content for the popup used by Web applications.
	/// </summary>
	public class PopupContentCreator
	{
		/// <summary>
		/// Returns a read-only dictionary of the buttons to output codes
		/// </summary>
		public ReadOnlyDictionary<string, int> ButtonsToOutput {
			get {
				// Each read wraps the live dictionary in a new read-only view, so later
				// registrations are visible through it.
				return new ReadOnlyDictionary<string, int>(m_ButtonsToOutput);
			}
		}

		/// <summary>
		/// Creates content for the Abort Retry Ignore popup.
		/// </summary>
		/// <param name="popupScreen"></param>
		/// <param name="iconField"></param>
		/// <param name="xOffset"></param>
		/// <param name="yOffset"></param>
		public void CreateAbortRetryIgnorePopupContent(Screen popupScreen, IField iconField, int xOffset, int yOffset)
		{
			// The control name given here is also the dictionary key, so the name the popup
			// reports back must match it exactly.
			ICommandButtonField abortButton = (ICommandButtonField)popupScreen.Controls.Add("abortButton", ixrinia.Objects.ControlType.Button, "Abort", xOffset, yOffset, CX_BUTTON, CY_BUTTON);
			abortButton.OnClick = "OnAbort";
			abortButton.FontName = DEFAULT_FONT;
			m_ButtonsToOutput["abortButton"] = IDABORT;

			// Buttons step by CX_BUTTON + CX_GAP = 80 units: with xOffset 100 they sit at 100, 180
			// and 260, and the row ends at 330.
			ICommandButtonField retryButton = (ICommandButtonField)popupScreen.Controls.Add("retryButton", ixrinia.Objects.ControlType.Button, "Retry", xOffset + CX_BUTTON + CX_GAP, yOffset, CX_BUTTON, CY_BUTTON);
			retryButton.OnClick = "OnRetry";
			retryButton.FontName = DEFAULT_FONT;
			m_ButtonsToOutput["retryButton"] = IDRETRY;

			ICommandButtonField ignoreButton = (ICommandButtonField)popupScreen.Controls.Add("ignoreButton", ixrinia.Objects.ControlType.Button, "Ignore", xOffset + (2 * (CX_BUTTON + CX_GAP)), yOffset, CX_BUTTON, CY_BUTTON);
			ignoreButton.OnClick = "OnIgnore";
			ignoreButton.FontName = DEFAULT_FONT;
			m_ButtonsToOutput["ignoreButton"] = IDIGNORE;
		}

		/// <summary>
		/// Creates content for the Ok popup.
		/// </summary>
		/// <param name="popupScreen"></param>
		/// <param name="iconField"></param>
		/// <param name="xOffset"></param>
		/// <param name="yOffset"></param>
		public void CreateOkPopupContent(Screen popupScreen, IField iconField, int xOffset, int yOffset)
		{
			// A single button row, so Ok is the only name that can map to a code; any other reply
			// falls outside the dictionary.
			ICommandButtonField okButton = (ICommandButtonField)popupScreen.Controls.Add("okButton", ixrinia.Objects.ControlType.Button, "Ok", xOffset, yOffset, CX_BUTTON, CY_BUTTON);
			okButton.OnClick = "OnOk";
			okButton.FontName = DEFAULT_FONT;
			m_ButtonsToOutput["okButton"] = IDOK;
		}

		/// <summary>
		/// Creates content for the Ok Cancel popup.
		/// </summary>
		/// <param name="popupScreen"></param>
		/// <param name="iconField"></param>
		/// <param name="xOffset"></param>
		/// <param name="yOffset"></param>
		public void CreateOkCancelPopupContent(Screen popupScreen, IField iconField, int xOffset, int yOffset)
		{
			ICommandButtonField okButton = (ICommandButtonField)popupScreen.Controls.Add("okButton", ixrinia.Objects.ControlType.Button, "Ok", xOffset, yOffset, CX_BUTTON, CY_BUTTON);
			okButton.OnClick = "OnOk";
			okButton.FontName = DEFAULT_FONT;
			m_ButtonsToOutput["okButton"] = IDOK;

			// Cancel is registered as IDCANCEL, the same code a caller falls back to when the
			// reply matches no key, so both outcomes look the same to it.
			ICommandButtonField cancelButton = (ICommandButtonField)popupScreen.Controls.Add("cancelButton", ixrinia.Objects.ControlType.Button, "Cancel", xOffset + CX_BUTTON + CX_GAP, yOffset, CX_BUTTON, CY_BUTTON);
			cancelButton.OnClick = "OnCancel";
			cancelButton.FontName = DEFAULT_FONT;
			m_ButtonsToOutput["cancelButton"] = IDCANCEL;
		}

		/// <summary>
		/// Creates content for the Retry Cancel popup.
		/// </summary>
		/// <param name="popupScreen"></param>
		/// <param name="iconField"></param>
		/// <param name="xOffset"></param>
		/// <param name="yOffset"></param>
		public void CreateRetryCancelPopupContent(Screen popupScreen, IField iconField, int xOffset, int yOffset)
		{
			ICommandButtonField retryButton = (ICommandButtonField)popupScreen.Controls.Add("retryButton", ixrinia.Objects.ControlType.Button, "Retry", xOffset, yOffset, CX_BUTTON, CY_BUTTON);
			retryButton.OnClick = "OnRetry";
			retryButton.FontName = DEFAULT_FONT;
			m_ButtonsToOutput["retryButton"] = IDRETRY;

			ICommandButtonField cancelButton = (ICommandButtonField)popupScreen.Controls.Add("cancelButton", ixrinia.Objects.ControlType.Button, "Cancel", xOffset + CX_BUTTON + CX_GAP, yOffset, CX_BUTTON, CY_BUTTON);
			cancelButton.OnClick = "OnCancel";
			cancelButton.FontName = DEFAULT_FONT;
			m_ButtonsToOutput["cancelButton"] = IDCANCEL;
		}

		/// <summary>
		/// Creates content for the Yes No popup.
		/// </summary>
		/// <param name="popupScreen"></param>
		/// <param name="iconField"></param>
		/// <param name="xOffset"></param>
		/// <param name="yOffset"></param>
		public void CreateYesNoPopupContent(Screen popupScreen, IField iconField, int xOffset, int yOffset)
		{
			// Unlike the three-button Yes/No/Cancel row, this row registers no cancel code, so
			// only the two names map to IDYES and IDNO.
			ICommandButtonField yesButton = (ICommandButtonField)popupScreen.Controls.Add("yesButton", ixrinia.Objects.ControlType.Button, "Yes", xOffset, yOffset, CX_BUTTON, CY_BUTTON);
			yesButton.OnClick = "OnYes";
			yesButton.FontName = DEFAULT_FONT;
			m_ButtonsToOutput["yesButton"] = IDYES;

			ICommandButtonField noButton = (ICommandButtonField)popupScreen.Controls.Add("noButton", ixrinia.Objects.ControlType.Button, "No", xOffset + CX_BUTTON + CX_GAP, yOffset, CX_BUTTON, CY_BUTTON);
			noButton.OnClick = "OnNo";
			noButton.FontName = DEFAULT_FONT;
			m_ButtonsToOutput["noButton"] = IDNO;
		}

		/// <summary>
		/// Creates content for the Yes No Cancel popup.
		/// </summary>
		/// <param name="popupScreen"></param>
		/// <param name="iconField"></param>
		/// <param name="xOffset"></param>
		/// <param name="yOffset"></param>
		public void CreateYesNoCancelPopupContent(Screen popupScreen, IField iconField, int xOffset, int yOffset)
		{
			ICommandButtonField yesButton = (ICommandButtonField)popupScreen.Controls.Add("yesButton", ixrinia.Objects.ControlType.Button, "Yes", xOffset, yOffset, CX_BUTTON, CY_BUTTON);
			yesButton.OnClick = "OnYes";
			yesButton.FontName = DEFAULT_FONT;
			m_ButtonsToOutput["yesButton"] = IDYES;

			ICommandButtonField noButton = (ICommandButtonField)popupScreen.Controls.Add("noButton", ixrinia.Objects.ControlType.Button, "No", xOffset + CX_BUTTON + CX_GAP, yOffset, CX_BUTTON, CY_BUTTON);
			noButton.OnClick = "OnNo";
			noButton.FontName = DEFAULT_FONT;
			m_ButtonsToOutput["noButton"] = IDNO;

			// Third position is xOffset + 160, as for Ignore in the Abort/Retry/Ignore row.
			ICommandButtonField cancelButton = (ICommandButtonField)popupScreen.Controls.Add("cancelButton", ixrinia.Objects.ControlType.Button, "Cancel", xOffset + (2 * (CX_BUTTON + CX_GAP)), yOffset, CX_BUTTON, CY_BUTTON);
			cancelButton.OnClick = "OnCancel";
			cancelButton.FontName = DEFAULT_FONT;
			m_ButtonsToOutput["cancelButton"] = IDCANCEL;
		}

		/// <summary>
		/// An instance field rather than a constant, applied to every button added by the Create
		/// methods.
		/// </summary>
		private string DEFAULT_FONT = "Arial";

		/// <summary>
		/// Public and mutable; ButtonsToOutput gives read-only access to this same map.
		/// </summary>
		public Dictionary<string, int> m_ButtonsToOutput = new Dictionary<string, int>();
		/// <summary>
		/// Same values as the result codes in HttpAppObject, so a looked-up code can be returned
		/// from MsgBox as is.
		/// </summary>
		private const int IDOK = 1;
		private const int IDCANCEL = 2;
		private const int IDABORT = 3;
		private const int IDRETRY = 4;
		private const int IDIGNORE = 5;
		private const int IDYES = 6;
		private const int IDNO = 7;
		private const int CX_POPUP = 400;
		private const int CX_GAP = 10;
		private const int CY_GAP = 10;
		private const int CX_ICON = 32;
		private const int CY_ICON = 32;
		private const int CX_MESSAGE = 342;
		private const int CY_MESSAGE = 13;
		/// <summary>
		/// Every button added here is 70 by 25 units.
		/// </summary>
		private const int CX_BUTTON = 70;
		private const int CX_LONGBUTTON = 90;
		private const int CY_BUTTON = 25;
		private const int FT_PUSHBUTTON = 9;
	}
}
