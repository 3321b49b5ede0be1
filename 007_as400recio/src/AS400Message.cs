namespace as400recio;

using  ixrinia.Communications;
using  ixrinia.Utilities;

/// <summary>
/// Holds one host message: its ID, text, message file and library, severity, type, substitution
/// bytes, help, reply and the time it was created.
/// </summary>
public class AS400Message : Object 
{
	/**
	Constructs an AS400Message object.
	**/ 
	public AS400Message()
	{
		calendar_ = CTime.GetCurrentTime();
		// -1 means severity and type were not set. setSeverity cannot restore -1, because it
		// accepts only 0..99.
		msgSeverity_ = -1;  
		msgType_ = -1;     
	}

	/**
	Constructs an AS400Message object.
	
	@param id The message ID.
	@param text The message text.
	**/
	public AS400Message(CString id, CString text)
	{
		msgID_ = id;
		msgTxt_ = text;
		calendar_ = CTime.GetCurrentTime();
		msgSeverity_ = -1;  
		msgType_ = -1;     
	}

	/**
	Constructs an AS400Message object.
	
	@param id The message ID.
	@param text The message text.

	@param file The name of the message file.
	
	@param lib The library where the message file is located.
	
	@param severity  Severity of the message.  Valid values range from 00 through 99.  The default value is -1,
							meaning the severity was not set.
	@param type Type of message.  The default value is -1, meaning the message type was not set.
	@param substitute The substitution text for the message.  Substitution variables will be replaced with the elements of this object.
	@param help  The message help.	
	**/
	public AS400Message(CString id, CString text, CString file, CString lib, int severity, int type, CArray<byte> substitute, CString help)
	{
		msgFile_ = file;
		msgID_ = id;
		msgLib_ = lib;
		msgSeverity_ = severity;
		// The substitution bytes are copied, so later changes to the caller's array do not reach
		// this message.
		msgSubstData_.Copy(substitute); 
		msgTxt_ = text;
		msgType_ = type;
		msgHelp_ = help;
		calendar_ = CTime.GetCurrentTime();
	}
	
	/**
	Constructs an AS400Message object.
	
	@param message  The message.
	**/
	public AS400Message(AS400Message message)
	{
		// The CString and CTime references are shared with the source, while the substitution
		// bytes are copied.
		msgFile_         = message.msgFile_;
		msgReply_        = message.msgReply_;
		msgID_           = message.msgID_;
		msgLib_          = message.msgLib_;
		msgSeverity_     = message.msgSeverity_;
		msgSubstData_.Copy(message.msgSubstData_);
		msgTxt_          = message.msgTxt_;
		msgType_         = message.msgType_;
		msgHelp_         = message.msgHelp_;
		calendar_        = message.calendar_;
	}

	public AS400Message CopyFrom(AS400Message message)
	{
		msgFile_         = message.msgFile_;
		msgID_           = message.msgID_;
		msgLib_          = message.msgLib_;
		msgSeverity_     = message.msgSeverity_;
		msgSubstData_.Copy(message.msgSubstData_);
		msgTxt_          = message.msgTxt_;
		msgType_         = message.msgType_;
		msgHelp_         = message.msgHelp_;
		calendar_        = message.calendar_;
		msgReply_        = message.msgReply_;
		return this;
	}

	/**
	Constructs an AS400Message object.
	
	@param id The message ID.
	@param text The message text.

	@param file The 'qualified' name of the file containing the message used to create this message.
	Format of 'qualified' is "filename:membername" where, filename
	is the name of the message file, and the membername is the name
	of the member within the file containing the message template used 
	for creating this message.

	@param lib The library where the message file is located.
	
	@param severity  Severity of the message.  Valid values range from 00 through 99.  
	
	@param type Type of message. Valid values are:
	<ul>
	<li> 1 Pertinent information
	<li> 2 Completion
	<li> 3 Diagnostic
	<li> 4 Informational
	<li> 15 Status
	<li> 21 Inquiry (message queue only)
	<li> 23 Escape (message queue only)
	<li> 24 Notifying (message queue only)
	<li> 25 Reminder (message queue only)
	<li> 26 Sender's copy (message queue only)
	</ul>
		
	@param substitute The substitution text for the message.  Substitution variables will be replaced with the elements of this object.
	@param help  The message help.	
	@param date The date the message was generated.	
	@param time The time the message was generated.	
	@param reply The default reply for the message.	
	**/
	public AS400Message(CString id, CString text, CString file, CString lib, int severity, int type, 
						CArray<byte> substitute, CString help, CString date, CString time, CString reply)
	
	{
		// Only the file name is trimmed here. setLibraryName trims the library, but this
		// constructor stores lib unchanged.
		msgFile_ = file.Trim();
		msgID_ = id;
		msgLib_ = lib;
		msgSeverity_ = severity;
		msgSubstData_.Copy(substitute);
		msgTxt_ = text;
		msgType_ = type;
		msgHelp_ = help;
		calendar_ = CTime.GetCurrentTime();
		// The creation time is first set to now and then replaced by the parsed date and time.
		setDate(new CString(date), new CString(time));
		msgReply_ = reply;
	}
	

	/**
	Returns the date that this message was created.
	**/
	public CTime getDate()
	{
		return this.calendar_; 
	}


	/**
	Returns the default reply.

	@return The message default reply.
	**/
	public CString getDefaultReply()
	{
		return msgReply_; 
	}


	/**
	Returns the 'qualified' name of the file containing the message used to create this message.
	
	@return The file name.
	**/
	public CString getFileName()
	{
		return msgFile_;
	}
	
	/**
	Returns the message help text.

	@return The message help text.
	**/
	public CString getHelp()
	{
		return msgHelp_;
	}

	/**
	Returns the message identifier.

	@return The message identifier.
	**/
	public CString getID()
	{
		return msgID_;
	}


	/**
	Returns the library containing the message file used to create this message.

	@return The library containing the message file.
	**/
	public CString getLibraryName()
	{ 
		return this.msgLib_;
	}
	
	/**
	Returns the message path name to this message file.
	If getFileName and getLibraryName return strings with length zero, then getPath
	also returns a string with length zero.
	
	@return The path name of this message file.
	**/
	public CString getPath()
	{
		// The path is built only when the file name and the library are both non-empty. Otherwise
		// an empty string is returned.
		if (getFileName() != new CString("") && getLibraryName() != new CString(""))
		{
			QSYSObjectPathName path = new QSYSObjectPathName(this.getLibraryName(), this.getFileName(), new CString("MSGF"));
			return new CString(path.getPath());
		}
		else
		{
			return new CString("");
		}
	}
	
	/**
	Returns the severity.

	@return The severity. 
	**/
	public int getSeverity()
	{
		return msgSeverity_;
	}


	/**
	Returns the substitution text of the message.

	@return The substitution text.
	**/
	public CArray<byte> getSubstitutionData()
	{
		// This returns the internal array itself, so changes made by the caller change this
		// message.
		return this.msgSubstData_;
	}

	/**
	Returns the message text.
	@return The message text.
	**/
	public CString getText()
	{
		return this.msgTxt_;
	}
	
	/**
	Returns the message type.
	
	@return The message type such as Completion or Diagnostic.
		Valid values:
		<ul> 
		<li>-1 Undefined
		<li>1 Pertinent information
		<li>2 Completion
		<li>3 Diagnostic
		<li>4 Informational
		<li>15 Status
		<li>21 Inquiry (message queue only)
		<li>23 Escape (message queue only)
		<li>24 Notifying (message queue only)
		<li>25 Reminder (message queue only)
		<li>26 Sender's copy (message queue only)
		</ul>
	**/
	public int getType()
	{
		return msgType_; 
	}

	/**
	Sets the date that this message was created.

	@param date The date this message was generated. 
	@param time The time the message was generated.  
	**/
	public void setDate(CString date, CString time)
	{
		CTime calendar = new CTime(date, time);
		calendar_ = calendar; 
	}


	/**
	Sets the default reply to this message.

	@param defaultReply The message default reply.
	**/
	public void setDefaultReply(CString defaultReply)
	{ 
		msgReply_ = defaultReply;
	} 


	/**
	Sets the 'qualified' name of the file containing the message used to create this message.
	
	@param file The name of the file.  Format of 'qualified' is "filename:membername" where, filename
	is the name of the message file, and the membername is the name
	of the member within the file containing the message template used 
	for creating this message.
	**/
	public void setFileName(CString file)
	{
		msgFile_ = file;
	}

	/** 
	Sets the message help.

	@param help The message help.
	**/
	public void setHelp(CString help)
	{
		msgHelp_ = help;
	} 


	/**
	Sets the message identifier.

	@param id The message identifier.
	**/
	public void setID(CString msgid)
	{
		msgID_ = msgid;
	}
	
	/**
	Sets the library containing the message file used to create this message.

	@param lib The library containing the message file.
	**/
	public void setLibraryName(CString lib)
	{
		msgLib_ = lib.Trim();
	} 
	
	/**
	Sets the message severity (0-99).

	@param severity The message severity. Valid values range from 00 through 99.
	**/
	public void setSeverity(int severity)
	{
		// Values outside 0..99 are ignored without an error, and the previous severity is kept.
		if (severity >= 0 && severity <= 99)
		msgSeverity_ = severity;
	}
	
	/**
	Sets the substitution text that is placed in the message.

	@param subst The substitution text for the message.  
	**/
	public void setSubstitutionData(CArray<byte> subst)
	{
		msgSubstData_.Copy(subst);
	}

	/**
	Sets the message text.

	@param txt The message text. 
	**/
	public void setText(CString txt)
	{
		msgTxt_ = txt;
	}

	/**
	Sets the message type.

	@param type The message type such as Completion or Diagnostic.
		Valid values:
		<ul> 
		<li>-1 Undefined
		<li>1 Pertinent information
		<li>2 Completion
		<li>3 Diagnostic
		<li>4 Informational
		<li>15 Status
		<li>21 Inquiry (message queue only)
		<li>23 Escape (message queue only)
		<li>24 Notifying (message queue only)
		<li>25 Reminder (message queue only)
		<li>26 Sender's copy (message queue only)
		</ul>
	**/	
	public void setType(int type)
	{
		msgType_ = type;
	}
	
	public override CString toString()
	{
		return getID() + " " + getText();
	}

	
	private int msgSeverity_;
	private int msgType_;

	private CTime calendar_ = new CTime();
	
	private CString msgFile_ = new CString();
	private CString msgID_ = new CString();
	private CString msgLib_ = new CString();
	private CString msgReply_ = new CString();
	
	// Must be a byte array because it must hold raw data for substitution.
	private CArray<byte> msgSubstData_ = new CArray<byte>();

	private CString msgTxt_ = new CString();	
	private CString msgHelp_ = new CString();

}
