using _C = ixrinia.Communications;
using _D = ixrinia.Utilities;
using _E = System.Collections.Generic;
using _F = System.Collections;
using _G = System;
using _H = System.IO;
using _I = System.Text;
using _J = System.Threading;
using _K = System.Threading.Tasks;
using _L = System.Linq;

namespace as400recio {
/// <summary>
/// This class represents an AS/400 exception thrown when an API error occurs.
/// The list of messages describing the error on the server can be obtained
/// through getAS400MessageList.
/// <p>
/// The actual exception identifier and exception data are contained in
/// the first message of the list.
/// </p>
/// </summary>
/// <seealso cref="AS400Message"></seealso>
public class AS400Exception : ErrorCompletingRequestException {

	public CArray<AS400Message> msgList_ = new CArray<AS400Message>();

    /// <summary>
    /// Constructs an AS400Exception object.
    /// </summary>
    /// <param name="msgList">An array of server messages.</param>
    public AS400Exception (CArray<AS400Message> msgList) : base(1, msgList[0].getID() + " " + msgList[0].getText()) {
		msgList_.Copy(msgList);
	}

	public AS400Exception (AS400Message message) : base(1, message.getID() + " " + message.getText()) {
		// The list is sized to one before element 0 is assigned.
		msgList_.SetSize(1, -1);
		msgList_[0] = message;
	}

    public AS400Exception (AS400Exception srcValue) : base(srcValue.getReturnCode(), srcValue.getMessage()) {
        msgList_.Copy(srcValue.msgList_);
    }

    /// <summary>
    /// Returns the first AS/400 message from the server; this message
    /// contains the message identifier returned from the server.
    /// The message identifier appears in the standard format.
    /// i.e. CPE3402, CPF1234, CEE9901.
    /// </summary>
    /// <returns>The first message from the server.</returns>
    /// <see cref="AS400Message"></see>
    public AS400Message getAS400Message () {
		// Only valid when the list has at least one message.
		return msgList_[0];
	}

    /// <summary>
    /// Returns the list of AS/400 messages from the server.
    /// </summary>
    /// <returns>The list of AS/400 messages from the server.</returns>
    public CArray<AS400Message> getAS400MessageList () {
        return msgList_;
	}
}
}
