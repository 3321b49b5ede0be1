/*
 * Adapts the application object's dialog, connection and web-service calls to a Web session.
 * MsgBox and InputBox build modal popups through the display manager and screen factory. They then
 * block on the session state manager for the user's reply and return Windows-style result codes,
 * or return cancel at once when the state manager forbids waiting. Connect and OpenFile wait for a
 * screen after the base call succeeds, and Disconnect drops the host session only for certain
 * option and device pairs. WebDescription and WebCallEx share one dynamic web-service proxy, and
 * records are converted to proxy objects by reflection on the way in and back on the way out.
 */
#nullable enable

using ixrinia.ApplicationContext;
using ixrinia.Communications;
using ixrinia.Fields;
using ixrinia.Fields.Interfaces;
using ixrinia.License;
using ixrinia.Objects;
using ixrinia.Recognition;
using ixrinia.Repository;
using ixrinia.Repository.Interfaces;
using ixrinia.Runtime;
using ixrinia.Tools.Web.Services.DynamicProxy;
using ixrinia.Utilities;
using obderio.Web.Helpers;
using System;
using System.Web;

namespace obderio.Web
{
	/// <summary>
	/// Provides functionality for an application object used by Web applications. 
	/// </summary>
	public class HttpAppObject : ApplicationObject
	{
		private DisplayManager DisplayManager { get; }
		/// <summary>
		/// Decides whether a dialog may block at all (WaitForInputAllowed) and supplies the user's
		/// reply (WaitForInput) to MsgBox and InputBox.
		/// </summary>
		private ISessionRequestStateManager StateManager { get; }
		private IScreenFactory ScreenFactory { get; }
		/// <summary>
		/// One proxy per instance, shared by WebDescription and WebCallEx, so operations described
		/// on it stay available to later calls on the same object.
		/// </summary>
		private readonly DynamicWebServiceProxy m_WebServiceProxy;

		/// <summary>
		/// Initializes a new instance of the <see cref="HttpAppObject"/> class.
		/// </summary>
		public HttpAppObject(
			DisplayManager displayManager,
			RecognitionConfiguration hostInstance,
			ISessionRequestStateManager stateManager,
			IScreenFactory screenFactory,
			ixrinia.Runtime.IRuntimeEnvironment runtimeEnvironment,
			ILicenseProvider licenseProvider,
			IDispatcher dispatcher,
			Func<FtpObject> createFtpObject,
			Func<RpcObject> createRpcObject,
			CreateTransactionPlayerDelegate createTransactionPlayer,
			CreateDbConnectionObjectDelegate createDbObject) :
				base(displayManager, null, hostInstance, displayManager.Settings, displayManager.Repository, displayManager.EventQueue, runtimeEnvironment, licenseProvider, dispatcher, createFtpObject, createRpcObject, createTransactionPlayer, createDbObject)
		{
			this.DisplayManager = displayManager;
			this.StateManager = stateManager;
			this.ScreenFactory = screenFactory;
			this.m_WebServiceProxy = new DynamicWebServiceProxy();
		}

		/// <summary>
		/// Result codes and style flags in the Windows message-box numbering; the result codes have
		/// the same values as those in PopupContentCreator, so codes registered there come back
		/// unchanged from MsgBox.
		/// </summary>
		private const int IDOK = 1;
		public const int IDCANCEL = 2;
		private const int IDABORT = 3;
		private const int IDRETRY = 4;
		private const int IDIGNORE = 5;
		private const int IDYES = 6;
		private const int IDNO = 7;
		private const int MB_ICONSTOP = 16;
		private const int MB_ICONQUESTION = 32;
		private const int MB_ICONEXCLAMATION = 48;
		private const int MB_ICONINFORMATION = 64;
		/// <summary>
		/// Button styles occupy the low four bits of iButtons; icon flags are separate values
		/// passed through to ShowPopup.
		/// </summary>
		private const int MB_OK = 0;
		private const int MB_OKCANCEL = 1;
		private const int MB_ABORTRETRYIGNORE = 2;
		private const int MB_YESNOCANCEL = 3;
		private const int MB_YESNO = 4;
		private const int MB_RETRYCANCEL = 5;
		private const int MB_CONTINUECLOSESESSION = 7;

		/// <summary>
		/// Displays a message box and waits for Ok or Cancel.
		/// </summary>
		/// <param name="sPrompt"></param>
		/// <param name="sTitle"></param>
		/// <param name="iIcons"></param>
		/// <param name="iButtons"></param>
		/// <returns></returns>
		public override int MsgBox(string sPrompt, string sTitle, int iIcons = 0, int iButtons = 0)
		{
			if (!this.StateManager.WaitForInputAllowed)
			{
				return IDCANCEL; // Behave as the user closed the popup on the client without responding
			}

			// A fresh creator per call, so its button-to-code map holds only the buttons of this
			// popup.
			PopupContentCreator popupCreator = new PopupContentCreator();
			string strSelectedButton = String.Empty;
			// Masking keeps the button style and drops icon bits, e.g. 36 (MB_YESNO |
			// MB_ICONQUESTION) & 15 = 4, giving a Yes/No popup; a style with no case here, such as
			// 7, leaves the empty string.
			switch (iButtons & 15)
			{
				case MB_ABORTRETRYIGNORE:
					strSelectedButton = this.DisplayManager.ShowPopup(this.StateManager, this.ScreenFactory, sTitle, sPrompt, iIcons, popupCreator.CreateAbortRetryIgnorePopupContent);
					break;
				case MB_OK:
					strSelectedButton = this.DisplayManager.ShowPopup(this.StateManager, this.ScreenFactory, sTitle, sPrompt, iIcons, popupCreator.CreateOkPopupContent);
					break;
				case MB_OKCANCEL:
					strSelectedButton = this.DisplayManager.ShowPopup(this.StateManager, this.ScreenFactory, sTitle, sPrompt, iIcons, popupCreator.CreateOkCancelPopupContent);
					break;
				case MB_RETRYCANCEL:
					strSelectedButton = this.DisplayManager.ShowPopup(this.StateManager, this.ScreenFactory, sTitle, sPrompt, iIcons, popupCreator.CreateRetryCancelPopupContent);
					break;
				case MB_YESNO:
					strSelectedButton = this.DisplayManager.ShowPopup(this.StateManager, this.ScreenFactory, sTitle, sPrompt, iIcons, popupCreator.CreateYesNoPopupContent);
					break;
				case MB_YESNOCANCEL:
					strSelectedButton = this.DisplayManager.ShowPopup(this.StateManager, this.ScreenFactory, sTitle, sPrompt, iIcons, popupCreator.CreateYesNoCancelPopupContent);
					break;
			}

			int nSelectedButton;

			// The string ShowPopup returns is looked up among the control names the content
			// callback registered; an empty or unknown name maps to IDCANCEL.
			if (!popupCreator.ButtonsToOutput.TryGetValue(strSelectedButton, out nSelectedButton))
			{
				nSelectedButton = IDCANCEL;
			}

			return nSelectedButton;
		}

		/// <summary>
		/// Displays an Input Box dialog and returns the users input. 
		/// </summary>
		/// <param name="sPrompt"></param>
		/// <param name="sTitle"></param>
		/// <param name="sValue"></param>
		/// <param name="helpFile"></param>
		/// <param name="helpContext"></param>
		/// <returns></returns>
		public override int InputBox(string sPrompt, string sTitle, ref string sValue, string helpFile = "", int helpContext = 0)
		{
			if (!this.StateManager.WaitForInputAllowed)
			{
				return IDCANCEL;
			}

			// The 300 by 140 popup holds the prompt at y 30, the text box at y 60 and both buttons
			// at y 90, each step 30 units.
			Screen popupScreen = this.CreatePopup(100, 200, 300, 140);
			ixrinia.ApplicationContext.ControlCollection popupControls = popupScreen.Controls;
			popupScreen.CssClass = string.Join(" ", popupScreen.CssClass, "look-inputbox");

			int yControl = popupScreen.Top + popupScreen.Height;

			// Form Title
			popupScreen.Title = sTitle;
			popupScreen.Name = "A";
			yControl = 30;

			// Prompt

			IField staticField = popupControls.Add("B", ixrinia.Objects.ControlType.Static, sPrompt, 60, yControl, 200, 20);
			staticField.CssClass = string.Join(" ", staticField.CssClass, "look-inputbox-static");
			yControl += 30;

			IField inputField = popupControls.Add("C", ixrinia.Objects.ControlType.Text, sValue, 60, yControl, 200, 20);
			yControl += 30;

			// Ok Button

			ICommandButtonField okButton = (ICommandButtonField)popupControls.Add("D", ixrinia.Objects.ControlType.Button, "Ok", 60, yControl, 50, 20);
			okButton.OnClick = "OnOk";

			// Cancel Button

			ICommandButtonField? cancelButton = (ICommandButtonField)popupControls.Add("E", ixrinia.Objects.ControlType.Button, "Cancel", 160, yControl, 50, 20);
			cancelButton.OnClick = "OnCancel";

			// The dialog must be processed before WaitForInput, which blocks until the user acts
			// on one of its fields.
			this.DisplayManager.ProcessDialogBox(popupScreen);

			int chosenFieldID = this.StateManager.WaitForInput().FieldID;
			int ret = IDCANCEL;

			// Only the Ok button's field ID counts as acceptance; the Cancel button or any other
			// field leaves IDCANCEL and sValue unchanged.
			if (chosenFieldID == okButton.ID)
			{
				ret = IDOK;
				object? value;
				// sValue is overwritten only when the input field yields a non-null Text value, so
				// otherwise the caller keeps its original text.
				if (ixrinia.Objects.ObjectMetaInfo.TryGetProperty(inputField, "Text", out value) && value != null)
				{
					sValue = value.ToString();
				}
			}

			// Closed on both the Ok and the cancel path, after the reply has been read.
			this.DisplayManager.CloseDialogBox();

			return ret;
		}


		/// <summary>
		/// Connect to the host using the specified connection,
		/// but maintain connection.
		/// </summary>
		/// <param name="connection"></param>
		/// <param name="iAlreadyConnected"></param>
		/// <returns></returns>
		public override bool Connect(string connection, int iAlreadyConnected = 0, string onFirstReceive = "")
		{
			// Only a successful base connect is followed by waiting for a screen, so a true result
			// means a screen was awaited.
			if (base.Connect(connection, iAlreadyConnected, onFirstReceive))
			{
				this.DisplayManager.WaitForScreen();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Disconnect
		/// </summary>
		/// <param name="disconnectOption"></param>
		public override void Disconnect(DisconnectOption disconnectOption = DisconnectOption.Default)
		{
			bool fDoIt = false;
			Connection? connection = this.DisplayManager.DisplayHostSession?.Connection;
			// With no host session or no connection there is nothing to drop, whatever the option.
			if (null == connection)
				return;

			// Login and Default drop TCP/IP 5250 and Expedite connections; Login and File drop LSH
			// and Lookmingled ones. Login thus covers all four device types, and other pairs leave
			// the connection open.
			if (((disconnectOption == DisconnectOption.Login) ||
					(disconnectOption == DisconnectOption.Default)))
			{
				if (((connection.DeviceType == ConnectionDevices.TcpIp5250) ||
						(connection.DeviceType == ConnectionDevices.TcpIpExpedite)))
				{
					fDoIt = true;
				}
			}

			if (((disconnectOption == DisconnectOption.Login) ||
					(disconnectOption == DisconnectOption.File)))
			{
				if (((connection.DeviceType == ConnectionDevices.LSH) ||
						(connection.DeviceType == ConnectionDevices.Lookmingled)))
				{
					fDoIt = true;
				}
			}

			if (fDoIt == true)
			{
				this.DisplayManager.DisplayHostSession.Disconnect();
				// Form properties are refreshed only when a disconnect actually happened.
				this.UpdateFormProperties();
			}
		}

		/// <summary>
		/// OpenFile
		/// </summary>
		/// <param name="fileName"></param>
		/// <param name="alreadyConnected"></param>
		/// <returns></returns>
		public override bool OpenFile(string fileName, int alreadyConnected = 1)
		{
			if (base.OpenFile(fileName, alreadyConnected))
			{
				this.DisplayManager.WaitForScreen();
				return true;
			}
			return false;
		}

		/// <summary>
		/// The name of the registered user
		/// </summary>
		public override string? RegisteredUser
		{
			get
			{
				// Null when there is no current HTTP context or no authenticated identity.
				return HttpContext.Current?.User?.Identity?.Name;
			}
		}

		/// <summary>
		/// The name of the registered company
		/// </summary>
		public override string? RegisteredCompany
		{
			get
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// WebCall
		/// </summary>
		/// <param name="sOperation"></param>
		/// <param name="dwTimeOut"></param>
		/// <param name="args"></param>
		/// <returns></returns>
		public override object[] WebCall(string sOperation, uint dwTimeOut, params object[] args)
		{
			// With no return arguments, WebCallEx always takes the branch that converts the call
			// result into the returned array.
			LValue[] returnValue = new LValue[] { };
			return WebCallEx(sOperation, dwTimeOut, args, returnValue);
		}

		/// <summary>
		/// WebCallEx
		/// </summary>
		/// <param name="sOperation"></param>
		/// <param name="dwTimeOut"></param>
		/// <param name="args"></param>
		/// <param name="returnArgs"></param>
		/// <returns></returns>
		public override object[] WebCallEx(string sOperation, uint dwTimeOut, object?[]? args, LValue[] returnArgs)
		{
			try
			{
				// The licence check runs before any argument conversion; a LicenseException from
				// it is rethrown as NewlookRuntimeException carrying the original as inner
				// exception.
				if (!ixrinia.License.LicenseSingleton.License.IsWebServiceSupportAllowed)
					throw new NewlookRuntimeEnumException<ixrinia.Resources.RuntimeErrors>(ixrinia.Resources.RuntimeErrors.OPTION_NOT_AVAILABLE);
			}
			catch (ixrinia.License.LicenseException e)
			{
				throw new NewlookRuntimeException(e.Message, e);
			}
			try
			{


				object[] targs = new object[args.Length];
				for (int i = 0; i < args.Length; i++)
				{
					object? arg = args[i];
					Value value = Value.Converter.ToValue(arg);
					object? targ = null;
					// Record arguments become instances of the operation's parameter type at the
					// same position, filled field by field; all other arguments are passed as
					// their string form.
					if (value.IsRecord)
					{
						String parameterTypeName = DynamicWebServiceProxyHelper.GetParameterTypeName(m_WebServiceProxy, sOperation, i);
						targ = m_WebServiceProxy.CreateObject(parameterTypeName);
						CopyRecordToObject(value, targ);
					}
					else
					{
						targ = arg.ToString();
					}
					targs.SetValue(targ, i);

				}

				// Any failure from here or from the conversions surfaces as
				// NewlookRuntimeException with only the original message.
				var obj = DynamicWebServiceProxyHelper.WebCall(m_WebServiceProxy, sOperation, targs);

				Type objType = obj.GetType();
				Value resultValue = default(Value);
				// Only types generated by the dynamic proxy live in this namespace, so a plain
				// result such as a string or number is returned directly even when return
				// arguments are supplied.
				string proxyNamespace = "ixrinia.Tools.Web.Services.DynamicProxy";

				// Only a proxy-generated result with a return argument is copied into that
				// argument. In that case resultValue stays default, so the returned array holds the
				// converted default value rather than the result.
				if (returnArgs.Length > 0 && string.Compare(proxyNamespace, objType.Namespace, StringComparison.Ordinal) == 0)
				{
					LValue returnArg = returnArgs[0];
					Value value = Value.Converter.ToValue(returnArg);
					if (value.IsRecord)
					{
						CopyObjectToRecord(obj, ref value);

					}
					// The first return argument receives the value, rebuilt from the object's
					// fields when it holds a record and otherwise set back unchanged.
					returnArg.Set(value);
				}
				else
				{
					resultValue = Value.Converter.ToValue(obj);
				}

				return new object[] { Value.Converter.ToObject(resultValue) };
			}
			catch (Exception e)
			{
				throw new NewlookRuntimeException(e.Message);
			}
		}

		/// <summary>
		/// WebDescription
		/// </summary>
		/// <param name="wsdl"></param>
		/// <param name="sOperation"></param>
		/// <param name="sAlias"></param>
		public override void WebDescription(string wsdl, string sOperation, string sAlias = "")
		{
			try
			{
				// The only member here that hands the shared proxy a WSDL; WebCallEx looks up
				// operations and their parameter types on that same proxy.
				DynamicWebServiceProxyHelper.WebDescription(m_WebServiceProxy, wsdl, sOperation, sAlias);
			}
			catch (Exception e)
			{
				throw new NewlookRuntimeException(e.Message);
			}
		}

		private Screen CreatePopup(int x, int y, int width, int height)
		{
			// Flags the context change before the modal popup screen is created.
			this.FlagContextWillChange();
			return this.ScreenFactory.CreateModalPopup(x, y, width, height);
		}

		private static void CopyRecordToObject(Value recordValue, object destinationObject)
		{
			if (!recordValue.IsRecord)
				throw new InvalidOperationException("Value is not a record.");

			// update copy of object with changes
			VRecord vrecord = (VRecord)recordValue;
			// Only string and integer elements are copied; elements of any other type leave the
			// matching field untouched. Each element's name must match a field on the destination
			// type, or the reflection call throws.
			for (int j = 0; j < vrecord.Count; j++)
			{
				object?[] value = new object?[] { null };
				VElement element = vrecord[j];

				value[0] = null;
				if (element.Value.IsString)
				{
					value[0] = (string)element.Value;
				}
				else if (element.Value.IsInteger)
				{
					value[0] = (Int32)element.Value;
				}

				if (value[0] != null)
				{
					destinationObject.GetType().InvokeMember(element.Definition.Name, System.Reflection.BindingFlags.SetField, null, destinationObject, value);
				}

			}
		}

		private static void CopyObjectToRecord(object sourceObject, ref Value recordValue)
		{
			if (!recordValue.IsRecord)
				throw new InvalidOperationException("Value is not a record.");

			VRecord fromDef = (VRecord)recordValue;
			if (null == fromDef || null == fromDef.Definition)
				return;
			// A new record is built from the same definition, and each element takes the string
			// form of the object's field of that name, with null becoming an empty string. Every
			// element value is therefore a string, whatever type the field had.
			VRecord vrecord = new VRecord(fromDef.Definition);

			foreach (VElementDefinition element in fromDef.Definition)
			{
				
				var val = sourceObject.GetType().InvokeMember(element.Name, System.Reflection.BindingFlags.GetField, null, sourceObject, null);
				vrecord.Set(element.Name, Value.From(val?.ToString() ?? string.Empty));
			}
			// Replaces the caller's value, so the original record instance is not modified.
			recordValue = Value.From(vrecord);
		}
	}
}
