/*
 * Builds record format descriptions for a physical or logical file on an IBM i system by running
 * two display commands whose output goes to QTEMP work files, then reading those files back. The
 * path given to the constructor or setPath supplies library, file and member names, and a system
 * must also be set. retrieveNewRecordFormat opens the DDM connection through connect and runs
 * DSPFFD for field layouts and DSPFD *ACCPTH for key fields. addFieldDescription turns each field
 * row into a typed field description. Field rows and key rows are consumed in order by running
 * indexes, producing one RecordFormat per format.
 */
namespace as400recio;


using ixrinia.Communications;
using ixrinia.Utilities;

/// <summary>
/// Holds the parsed parts of one file path, the system, and the DDM server object that connect
/// fills in when retrieval starts.
/// </summary>
public class AS400FileRecordDescription 
{
    // Synchronizer object for class.
    private static Monitor m_Monitor = new Monitor();
    
    /**
	Constructs an AS400FileRecordDescription object.
	**/
    public AS400FileRecordDescription()
    {
        // Both references start null: setSystem supplies system_ and connect supplies server_, so
        // retrieval fails in connect until a system has been given.
        system_ = null;
        server_ = null;
    }
    
    /**
	Constructs an AS400FileRecordDescription object for a file on a system.  
	Only physical files and logical files are supported for the name parameter.
	
	@param system  The AS/400 that the record format is defined on.
	@param filename  The fully qualified integrated file system path name of the file, which may be a physical file or logical file.
	**/
    public AS400FileRecordDescription(AS400 system, CString name)
    {
        system_ = null;
        server_ = null;
        
        // QSYSObjectPathName splits the name into library, object and member parts, and its object
        // type decides how the member is chosen below.
        QSYSObjectPathName pn = new QSYSObjectPathName(name);
        if (!pn.getObjectType().Equals("FILE") && !pn.getObjectType().Equals("MBR")) 
        {
            throw new IllegalPathNameException(name, 1);
        }
        library_ = pn.getLibraryName();
        file_ = pn.getObjectName();
        // A FILE path selects member *FIRST. A MBR path keeps its member name, except that the
        // special name *FILE is replaced by the file name, so member *FILE of file ORDERS becomes
        // ORDERS.
        if (pn.getObjectType().Equals("FILE"))
        {
            member_ = new CString("*FIRST");
        }
        else
        {
            member_ = pn.getMemberName().EqualsIgnoreCase("*FILE") ? file_ : pn.getMemberName();
        }
        
        // name_ keeps the full path text as given, and connect refuses to run while it is empty.
        name_ = name;
        system_ = system;
    }
    
    /// <summary>
    /// Turns one DSPFFD output row into a field description and appends it to the format. The
    /// WHFLDT type letter picks the description class and converter, and the other W columns supply
    /// length, CCSID, default value, null capability and column heading.
    /// </summary>
    private void addFieldDescription(RecordFormat rf, Record record)
    {
        int fieldLen=0, fieldDecPos=0;
        FieldDescription wf = null;   
        int serverCCSID;
        
        // Only the first character of WHFLDT is used as the type code, and each case below matches
        // one letter.
        char wfldType = ((CString)record.getField("WHFLDT")).AsciiCharAt(0);
        
        // Get column heading information and trim it always.
        CString heading = ((CString)record.getField("WHFLDE")).Trim();
        
        // Create the appropriate field description
        switch(wfldType)
        {
            case 'A':  // Character field
                // The column's CCSID is kept only when CodePage.IsECP accepts it; otherwise the
                // system's CCSID is used. The same fallback is repeated in the E, J, L, O, T and Z
                // cases but not in the G case.
                serverCCSID = ((Decimal)record.getField("WHCCSID")).intValue();
                if (!ixrinia.Utilities.CodePage.IsECP(serverCCSID))
                {
                    serverCCSID = system_.getCcsid();  
                }
                // For a variable-length column the text length is WHFLDB minus 2, so WHFLDB 12
                // gives a 10-character text object. Fixed-length columns use WHFLDB unchanged.
                wf = new CharacterFieldDescription(  
                    new AS400Text( ((CString)record.getField("WHVARL")).Equals("Y") ?  
                                         ((Decimal)record.getField("WHFLDB")).intValue() - 2 :
                                           ((Decimal)record.getField("WHFLDB")).intValue(), 
                                          serverCCSID,
                                          wfldType ),  
                    heading ); //single-byte char    
                // The length field has been set in the text object.
                // We do not additionally set the length in the field description.
                if (((CString)record.getField("WHVARL")).Equals("Y"))
                {
                    ((CharacterFieldDescription)wf).setVariableLength(true);
                }
                // A WHDFTL greater than zero marks a column default. The value is cut out of WHDFT
                // using the positions of its first and last apostrophe, the same way in every
                // text-like case.
                if (((Decimal)record.getField("WHDFTL")).intValue() > 0)
                {
                    CString dft = ((CString)record.getField("WHDFT"));
                    CString wDFT = new CString(dft.Substring(dft.IndexOf("'", 0) + 1, dft.LastIndexOf("'")));
                    ((CharacterFieldDescription)wf).setDFT(wDFT);     
                }
                break;  
                
            case 'B': // Binary field
            case 'b': // Binary field
                // WHFLDO is passed as the field length of the binary description, while the byte
                // length WHFLDB chooses the converter.
                fieldLen = ((Decimal)record.getField("WHFLDO")).intValue(); 
                // A byte length below 4 selects a two-byte integer with a Short default, and 4 or
                // more selects a four-byte integer with an Integer default. For example, WHFLDB 2
                // gives AS400Bin2 and WHFLDB 4 gives AS400Bin4.
                if (((Decimal)record.getField("WHFLDB")).intValue() < 4) 
                {
                    wf = new BinaryFieldDescription(new AS400Bin2(), heading, heading, fieldLen);
                    
                    if (((Decimal)record.getField("WHDFTL")).intValue() > 0)  
                    {
                        // Numeric defaults are trimmed and lose one leading plus sign before
                        // parsing, so a stored +15 is parsed as 15. The float, packed and zoned
                        // cases handle defaults the same way.
                        CString dft = ((CString)record.getField("WHDFT")).Trim();
                        if (dft.GetAt(0) == '+')
                        {
                            dft = dft.Substring(1);
                        }
                        ((BinaryFieldDescription)wf).setDFT(new Short(dft));
                    }
                }
                else 
                {
                    wf = new BinaryFieldDescription(new AS400Bin4(), heading, heading, fieldLen);
                    
                    if (((Decimal)record.getField("WHDFTL")).intValue() > 0)  
                    {
                        CString dft = ((CString)record.getField("WHDFT")).Trim();
                        if (dft.GetAt(0) == '+')
                        {
                            dft = dft.Substring(1);
                        }
                        ((BinaryFieldDescription)wf).setDFT(new Integer(dft));
                    }
                }
                break;     
                
            case 'E': // DBCS-either field
                serverCCSID = ((Decimal)record.getField("WHCCSID")).intValue();
                if (!ixrinia.Utilities.CodePage.IsECP(serverCCSID))
                {
                    serverCCSID = system_.getCcsid();  
                }
                wf = new DBCSEitherFieldDescription(  
                    new AS400Text( ((CString)record.getField("WHVARL")).Equals("Y") ?  
                                         ((Decimal)record.getField("WHFLDB")).intValue() - 2 :
                                           ((Decimal)record.getField("WHFLDB")).intValue(), 
                                          serverCCSID,
                                          wfldType ),  
                    heading );    
                // The length field has been set in the text object.
                // We do not additionally set the length in the field description.
                if (((CString)record.getField("WHVARL")).Equals("Y"))
                {
                    ((DBCSEitherFieldDescription)wf).setVariableLength(true);
                }
                if (((Decimal)record.getField("WHDFTL")).intValue() > 0)
                {
                    CString dft = ((CString)record.getField("WHDFT"));
                    CString wDFT = new CString(dft.Substring(dft.IndexOf("'", 0) + 1, dft.LastIndexOf("'")));
                    ((DBCSEitherFieldDescription)wf).setDFT(wDFT);     
                }
                break; 
                
                
            case 'F': // Floating point field
            case 'f': // Floating point field
                // WHFLDO and WHFLDP give the digit count and decimal positions that are handed to
                // the float description.
                fieldLen = ((Decimal)record.getField("WHFLDO")).intValue();    
                fieldDecPos = ((Decimal)record.getField("WHFLDP")).intValue();     
                // A byte length below 8 selects the four-byte float with a Float default;
                // otherwise the eight-byte float with a Double default is used. WHFLDB 4 gives
                // AS400Float4 and WHFLDB 8 gives AS400Float8.
                if (((Decimal)record.getField("WHFLDB")).intValue() < 8) 
                {
                    wf = new FloatFieldDescription(new AS400Float4(), heading, heading, fieldLen, fieldDecPos);
                    
                    if (((Decimal)record.getField("WHDFTL")).intValue() > 0)  
                    {
                        CString dft = ((CString)record.getField("WHDFT")).Trim();
                        if (dft.GetAt(0) == '+')
                        {
                            dft = dft.Substring(1);
                        }
                        ((FloatFieldDescription)wf).setDFT(new Float(dft));
                    }
                }
                else 
                {
                    wf = new FloatFieldDescription(new AS400Float8(), heading, heading, fieldLen, fieldDecPos);
                    
                    if (((Decimal)record.getField("WHDFTL")).intValue() > 0)  
                    {
                        CString dft = ((CString)record.getField("WHDFT")).Trim();
                        if (dft.GetAt(0) == '+')
                        {
                            dft = dft.Substring(1);
                        }
                        ((FloatFieldDescription)wf).setDFT(new Double(dft));
                    }
                }
                break;     
                
            case 'G': // Graphic-DBCS field     
                // Graphic fields pass WHCCSID straight to the text object, without the IsECP
                // fallback used by the other text cases.
                wf = new DBCSGraphicFieldDescription( 
                    new AS400Text( ((CString)record.getField("WHVARL")).Equals("Y") ?  
                                         ((Decimal)record.getField("WHFLDB")).intValue() - 2 :
                                           ((Decimal)record.getField("WHFLDB")).intValue(), 
                                         ((Decimal)record.getField("WHCCSID")).intValue(), 
                                         wfldType ), heading); 
                if (((CString)record.getField("WHVARL")).Equals("Y"))
                {
                    ((DBCSGraphicFieldDescription)wf).setVariableLength(true);
                }
                if (((Decimal)record.getField("WHDFTL")).intValue() > 0)
                {
                    CString dft = ((CString)record.getField("WHDFT"));
                    CString wDFT = new CString(dft.Substring(dft.IndexOf("'", 0) + 1, dft.LastIndexOf("'")));
                    ((DBCSGraphicFieldDescription)wf).setDFT(wDFT);
                }
                break; 
                
            case 'H': // Hex field
                // Hex columns become raw byte arrays with no CCSID, and no default value is read
                // for them.
                wf = new HexFieldDescription(
                    new AS400ByteArray( ((CString)record.getField("WHVARL")).Equals("Y") ?  
                                               ((Decimal)record.getField("WHFLDB")).intValue() - 2 :
                                                 ((Decimal)record.getField("WHFLDB")).intValue() ),    
                    heading );  
                // The length field has been set in the AS400ByteArray object.
                // We do not additionally set the length in the field description.
                if (((CString)record.getField("WHVARL")).Equals("Y"))
                {
                    ((HexFieldDescription)wf).setVariableLength(true);
                }
                break; 
                
            case 'J': // Double-byte Only
                serverCCSID = ((Decimal)record.getField("WHCCSID")).intValue();
                if (!ixrinia.Utilities.CodePage.IsECP(serverCCSID))
                {
                    serverCCSID = system_.getCcsid();  
                }
                wf = new DBCSOnlyFieldDescription(  
                    new AS400Text( ((CString)record.getField("WHVARL")).Equals("Y") ?  
                                         ((Decimal)record.getField("WHFLDB")).intValue() - 2 :
                                           ((Decimal)record.getField("WHFLDB")).intValue(), 
                                          serverCCSID,
                                          wfldType ),  
                    heading ); 
                // The length field has been set in the text object.
                // We do not additionally set the length in the field description.
                if (((CString)record.getField("WHVARL")).Equals("Y"))
                {
                    ((DBCSOnlyFieldDescription)wf).setVariableLength(true);
                }
                if (((Decimal)record.getField("WHDFTL")).intValue() > 0)
                {
                    CString dft = ((CString)record.getField("WHDFT"));
                    CString wDFT = new CString(dft.Substring(dft.IndexOf("'", 0) + 1, dft.LastIndexOf("'"))); 
                    ((DBCSOnlyFieldDescription)wf).setDFT(wDFT);     
                }
                break; 
                
            case 'L': // Date
                serverCCSID = ((Decimal)record.getField("WHCCSID")).intValue();
                if (!ixrinia.Utilities.CodePage.IsECP(serverCCSID))
                {
                    serverCCSID = system_.getCcsid();  
                }
                // Date, time and timestamp text objects take WHFLDB as their length with no
                // variable-length adjustment.
                wf = new DateFieldDescription(  
                    new AS400Text(((Decimal)record.getField("WHFLDB")).intValue(), serverCCSID, 
                                   wfldType ), heading);  
                ((DateFieldDescription)wf).setDATFMT((CString)record.getField("WHFMT") );
                // The date format is always stored, but the separator is stored only when WHFMT is
                // not a single blank; the time case below follows the same rule.
                if (!((CString)record.getField("WHFMT")).Equals(" "))
                {
                    ((DateFieldDescription)wf).setDATSEP((CString)record.getField("WHSEP"));
                }
                if (((Decimal)record.getField("WHDFTL")).intValue() > 0)
                {
                    CString dft = ((CString)record.getField("WHDFT"));
                    CString wDFT = new CString(dft.Substring(dft.IndexOf("'", 0) + 1, dft.LastIndexOf("'")));
                    ((DateFieldDescription)wf).setDFT(wDFT);     
                }
                break; 
                
            case 'O': // DBCS-open field
                serverCCSID = ((Decimal)record.getField("WHCCSID")).intValue();
                if (!ixrinia.Utilities.CodePage.IsECP(serverCCSID))
                {
                    serverCCSID = system_.getCcsid();  
                }
                wf = new DBCSOpenFieldDescription(  
                    new AS400Text( ((CString)record.getField("WHVARL")).Equals("Y") ?  
                                         ((Decimal)record.getField("WHFLDB")).intValue() - 2 :
                                           ((Decimal)record.getField("WHFLDB")).intValue(), 
                                          serverCCSID,
                                          wfldType ),  
                    heading );  
                // The length field has been set in the text object.
                // We do not additionally set the length in the field description.
                if (((CString)record.getField("WHVARL")).Equals("Y"))
                {
                    ((DBCSOpenFieldDescription)wf).setVariableLength(true);
                }
                if (((Decimal)record.getField("WHDFTL")).intValue() > 0)
                {
                    CString dft = ((CString)record.getField("WHDFT"));
                    CString wDFT = new CString(dft.Substring(dft.IndexOf("'", 0) + 1, dft.LastIndexOf("'")));
                    ((DBCSOpenFieldDescription)wf).setDFT(wDFT);     
                }
                break; 
                
            case 'P': // Packed decimal field 
                fieldLen = ((Decimal)record.getField("WHFLDO")).intValue();    
                fieldDecPos = ((Decimal)record.getField("WHFLDP")).intValue();     
                // WHFLDO and WHFLDP become the digits and scale of the packed converter, which
                // rejects a digit count outside 1 to 31 or a scale larger than the digit count.
                wf = new PackedDecimalFieldDescription(new AS400PackedDecimal(fieldLen, fieldDecPos), heading);   
                if (((Decimal)record.getField("WHDFTL")).intValue() > 0)
                {
                    CString dft = ((CString)record.getField("WHDFT")).Trim();
                    if (dft.GetAt(0) == '+')
                    {
                        dft = dft.Substring(1);
                    }
                    ((PackedDecimalFieldDescription)wf).setDFT(new Decimal(dft));
                }
                break;
                
            case 'S': // Zoned decimal field 
                fieldLen = ((Decimal)record.getField("WHFLDO")).intValue();    
                fieldDecPos = ((Decimal)record.getField("WHFLDP")).intValue();     
                // Zoned decimals follow the packed case exactly, with AS400ZonedDecimal as the
                // converter.
                wf = new ZonedDecimalFieldDescription(new AS400ZonedDecimal(fieldLen, fieldDecPos), heading);    
                if (((Decimal)record.getField("WHDFTL")).intValue() > 0)
                {
                    CString dft = ((CString)record.getField("WHDFT")).Trim();
                    if (dft.GetAt(0) == '+')
                    {
                        dft = dft.Substring(1);
                    }
                    ((ZonedDecimalFieldDescription)wf).setDFT(new Decimal(dft));
                }
                break;
                
            case 'T': // Time field
                serverCCSID = ((Decimal)record.getField("WHCCSID")).intValue();
                if (!ixrinia.Utilities.CodePage.IsECP(serverCCSID))
                {
                    serverCCSID = system_.getCcsid();  
                }
                wf = new TimeFieldDescription(  
                    new AS400Text(((Decimal)record.getField("WHFLDB")).intValue(), serverCCSID, 
                                   wfldType ), heading);  
                ((TimeFieldDescription)wf).setTIMFMT((CString)record.getField("WHFMT") );
                if (!((CString)record.getField("WHFMT")).Equals(" "))
                {
                    ((TimeFieldDescription)wf).setTIMSEP((CString)record.getField("WHSEP"));
                }
                if (((Decimal)record.getField("WHDFTL")).intValue() > 0)
                {
                    CString dft = ((CString)record.getField("WHDFT"));
                    CString wDFT = new CString(dft.Substring(dft.IndexOf("'", 0) + 1, dft.LastIndexOf("'")));
                    ((TimeFieldDescription)wf).setDFT(wDFT);     
                }
                break; 
                
            case 'Z': // Timestamp
                serverCCSID = ((Decimal)record.getField("WHCCSID")).intValue();
                if (!ixrinia.Utilities.CodePage.IsECP(serverCCSID))
                {
                    serverCCSID = system_.getCcsid();  
                }
                // Timestamps get no format or separator, only a length, a CCSID and an optional
                // default.
                wf = new TimestampFieldDescription(  
                    new AS400Text(((Decimal)record.getField("WHFLDB")).intValue(), serverCCSID, 
                                   wfldType ), heading);  
                if (((Decimal)record.getField("WHDFTL")).intValue() > 0)
                {
                    CString dft = ((CString)record.getField("WHDFT"));
                    CString wDFT = new CString(dft.Substring(dft.IndexOf("'", 0) + 1, dft.LastIndexOf("'")));
                    ((TimestampFieldDescription)wf).setDFT(wDFT);     
                }
                break; 
        } // end of case

        
        
        // Null capability and column heading are applied after the switch, so they apply to
        // whichever description the type letter produced.
        if (((CString)record.getField("WHNULL")).Equals("Y"))
        {
            wf.setALWNULL(true);
        }
        
        // Set data for Column header
        CString wfldChd1 = (CString)record.getField("WHCHD1");
        // An empty WHCHD1 leaves the column heading unset.
        if (wfldChd1.GetLength() > 0)
        {
            wf.setCOLHDG(new CString(wfldChd1));
        }
        
        // Fields are appended in call order, so the field order of the format follows the row
        // order of the DSPFFD output.
        rf.addFieldDescription(wf);
    }
    
    /// <summary>
    /// Opens the DDM server for the stored system. The attribute exchange is performed only when
    /// the server has no stored exchange-attributes reply; a server that already holds one is used
    /// as it is.
    /// </summary>
    private void connect()
    {
        // Both checks raise ExtendedIllegalStateException before any connection is attempted.
        if (system_ == null)
        {
            throw new ExtendedIllegalStateException("system", 4);
        }
        if (name_ == new CString(""))
        {
            throw new ExtendedIllegalStateException("name", 4);
        }
        // Both commands and all of their replies in retrieveNewRecordFormat travel over this one
        // server object.
        server_ = system_.connect("as-ddm"); 
        
        if (server_.getExchangeAttrReply() == null)
        {  
            DDMDataStream ds;
            // If sending the exchange request fails with an I/O error, the server is disconnected
            // through the system and the same exception is rethrown.
            try
            {
                DDMDataStream request = DDMRequestDataStream.getRequestEXCSAT("PREV4R2", system_);  
                server_.sendExchangeAttrRequest(request);
                request = null;
            }
            catch(IOException e)
            {
                if (Trace.isTraceOn() && Trace.isTraceErrorOn())
                {
                    Trace.log(2, "IOException on EXCSAT for pre-v4r2 system.");
                }
                system_.disconnectServer(server_);
                throw e;
            }
            
            ds = server_.getExchangeAttrReply(); 
            // Any reply code point other than 5187 counts as failure: the server is disconnected
            // and InternalErrorException carries the received code point.
            if (ds.getCodePoint() != 5187 )
            {
                if (Trace.isTraceOn() && Trace.isTraceErrorOn())
                {
                    Trace.log(2, "EXCSAT for pre-v4r2 system failed:", ds.data_);
                }
                int rcvedCodePoint = ds.getCodePoint();
                ds = null;
                system_.disconnectServer(server_);
                throw new InternalErrorException(6, rcvedCodePoint);
                
            }
            ds = null;
            
        }
        
    }

    /// <summary>
    /// The getters return new CString objects built from the stored parts. getMemberName can return
    /// *FIRST for a path that names the whole file.
    /// </summary>
    public CString getFileName()
    {
        return new CString(file_);
    }
    
    public CString getMemberName()
    {
        return new CString(member_);
    }
    
    public CString getPath()
    {
        return new CString(name_);
    }
    
    /**
    Returns the AS/400 system.
    **/
    public AS400 getSystem()
    {
        return system_;
    }
    
    /**
	Retrieves record format information from the file named in the constructor.
	
	@return  An array of record format objects that contain all record formats information for a file.
    @exception  AS400Exception  If the system returns an error message.
    @exception  InternalErrorException  If the system returns an unexpected reply.
	**/
    public CArray<RecordFormat> retrieveNewRecordFormat()       
    {
        // The lock is on a static monitor, so retrievals from all instances run one at a time. The
        // QTEMP outfile names NL4FFD and NL4FD are fixed and reused by each call.
        using (new Lock(m_Monitor))  
        {
            connect();
            // DSPFFD writes the field rows of every record format of the file into QTEMP/NL4FFD.
            // Only library_ and file_ go into the command.
            DDMRequestDataStream request = DDMRequestDataStream.getRequestS38CMD(
                new CString("DSPFFD FILE(") + library_ + "/" +    
                             file_ + ") OUTPUT(*OUTFILE) OUTFILE(QTEMP/NL4FFD)", 
                   system_); 
            DDMDataStream reply = server_.sendAndReceive(request);
            request = null;

            // Replies are read until one is not chained. The correlation id of a chained reply is
            // used to receive the next reply in the chain.
            while (reply != null)
            {
                // Replies with code point 53761 are parsed as system messages. The three listed
                // message IDs let the loop continue, and any other ID aborts with an
                // AS400Exception holding the full message list. A reply with any other code point
                // raises InternalErrorException.
                if (reply.getCodePoint() == 53761)
                {
                    DDMAS400MessageReply mr = new DDMAS400MessageReply(system_, reply.data_);
                    
                    // If the file is empty or zero length, an exception is
                    // expected but, in this case the condition is ignored. 
                    if (!mr.getAS400Message().getID().Equals("CPF9861") && 
                        !mr.getAS400Message().getID().Equals("CPF9862") && 
                        !mr.getAS400Message().getID().Equals("CPF3030"))   
                    {
                        CArray<AS400Message> list = new CArray<AS400Message>();
                        list.Copy(mr.getAS400MessageList());
                        reply = null;
                        mr = null;
                        throw new AS400Exception(list);
                    }
                    mr = null;
                    if (!reply.isChained())
                    {
                        break;
                    }
                    int corrid = reply.getCorrelation();
                    reply = null;
                    reply = server_.receive(corrid);                  
                }
                else
                {
                    int rcvxcp = reply.getCodePoint();
                    reply = null;
                    throw new InternalErrorException(6, rcvxcp);
                }
            } 
            // reply is still set here only when the loop ended through break on an unchained
            // reply.
            if (reply != null)
            {
                reply = null;
            }
        
            // The outfile is read through the record-level file class using the DSPFFD output
            // format and the system CCSID, and all rows are loaded into wffdData at once.
            SequentialFile wffdfile = new SequentialFile(
                            system_, "/QSYS.LIB/QTEMP.LIB/NL4FFD.FILE");  
            wffdfile.setRecordFormat(new QWHDRFFDFormat(system_.getCcsid())); 

            CArray<Record> wffdData = new CArray<Record>();
            wffdfile.readAll(wffdData);


            // logical file FD retrieval
            request = DDMRequestDataStream.getRequestS38CMD(
                new CString("DSPFD FILE(") + library_ + "/" +    
                             file_ + ") TYPE(*ACCPTH) OUTPUT(*OUTFILE) OUTFILE(QTEMP/NL4FD)",
                   system_); 
            // The access path listing runs only after the field rows have been read, and it writes
            // the key field rows to QTEMP/NL4FD.
            reply = server_.sendAndReceive(request);
            request = null;

            while (reply != null)
            {
                if (reply.getCodePoint() == 53761)
                {
                    DDMAS400MessageReply mr = new DDMAS400MessageReply(system_, reply.data_);
                    
                    // If the file is empty or zero length, an exception is
                    // expected but, in this case the condition is ignored. 
                    if (!mr.getAS400Message().getID().Equals("CPF9861") && 
                        !mr.getAS400Message().getID().Equals("CPF9862") && 
                        !mr.getAS400Message().getID().Equals("CPF3030"))   
                    {
                        // The first work file is already open at this point, so it is closed
                        // before either exception leaves the method.
                        wffdfile.close();
                        wffdfile = null;
                        CArray<AS400Message> list = new CArray<AS400Message>();
                        list.Copy(mr.getAS400MessageList());
                        mr = null;
                        reply = null;
                        throw new AS400Exception(list);
                    }
                    mr = null;
                    if (!reply.isChained())
                    {
                        break;
                    }
                    int corrid = reply.getCorrelation();
                    reply = null;
                    reply = server_.receive(corrid);                  
                }
                else
                {
                    wffdfile.close();
                    wffdfile = null;
                    int rcvxcp = reply.getCodePoint();
                    reply = null;
                    throw new InternalErrorException(6, rcvxcp);
                }
            } 
            if (reply != null)
            {
                reply = null;
            }
            
            SequentialFile wfdfile = new SequentialFile(
                            system_, "/QSYS.LIB/QTEMP.LIB/NL4FD.FILE"); 

            wfdfile.setRecordFormat(new QWHFDACPFormat(system_.getCcsid())); 

            CArray<Record> wfdData = new CArray<Record>();
            // The key rows are loaded in full before any format is built, so the walk below works
            // only on in-memory arrays.
            wfdfile.readAll(wfdData);


            // number of different formats
            int numberOfFormats = ((Decimal)wffdData[0].getField("WHCNT")).intValue();
            int numberOfFldsInFmt = 0;          // number of fields in format
            int indexIntoFFDArray = 0;          // index into FFD array.
            int indexIntoFDArray = 0;           // index into FD array

            // in fd file, number keys in format
            int numberOfKeysInFmt = 0;
            CString currentRCDFMTName = new CString();
            CString currentRCDFMTTextDescription = new CString();


            // The format count comes from WHCNT of the first field row, and the result array is
            // sized to that count before the loop fills each slot.
            CArray<RecordFormat> ret_wf = new CArray<RecordFormat>(); 
            ret_wf.SetSize(numberOfFormats, -1); 
            
            // Both outfiles are walked with running indexes. For each format, WHNAME and WHNFLD
            // are read from the row at the current field index, and that many rows are consumed as
            // fields. With two formats of 3 and 2 fields, rows 0 to 2 go to the first format and
            // rows 3 and 4 to the second.
            for (int i = 0; i < numberOfFormats; i++) 
            {
            
                currentRCDFMTName = ((CString)wffdData[indexIntoFFDArray].getField("WHNAME")).Trim();
                ret_wf[i] = new RecordFormat(currentRCDFMTName);

                // A format with zero fields gets an empty RecordFormat and consumes no field rows.
                numberOfFldsInFmt = ((Decimal)wffdData[indexIntoFFDArray].getField("WHNFLD")).intValue();
                if (numberOfFldsInFmt > 0)
                {
                    // add field to recordFormat
                    for (int j = 0; j < numberOfFldsInFmt; j++)
                    {
                        addFieldDescription(ret_wf[i], wffdData[indexIntoFFDArray]);
                        indexIntoFFDArray++;
                    }
                } // process fields in this format

                // in fd file, number keys in format
                numberOfKeysInFmt = ((Decimal)wfdData[indexIntoFDArray].getField("APNKYF")).intValue();


                // Key rows are consumed the same way: APNKYF gives the count and each row gives
                // one APKEYF name. When a format reports no keys, the key index stays put, and the
                // next format reads its count from the same row.
                if (numberOfKeysInFmt > 0)
                {
                    for (int j = 0; j < numberOfKeysInFmt; j++) 
                    {
                        // add key field to recordFormat
                        ret_wf[i].addKeyFieldDescription( ((CString)wfdData[indexIntoFDArray].getField("APKEYF")).Trim() ); 

                        indexIntoFDArray++;
                    }
                } // process keys for this format
            } // format for

            // The key-row file is closed first, then the field-row file, after all formats have
            // been built.
            wfdfile.close();
            wfdfile= null;    

            wffdfile.close();
            wffdfile= null;

            return ret_wf; 


        }
    } // synch object

    /// <summary>
    /// Re-parses a new path with the same rules as the constructor. It replaces library, file,
    /// member and name, but leaves the system and any existing server untouched.
    /// </summary>
    public void setPath(CString name)    
    {
        new CString(member_);
        new CString(file_);
            
        QSYSObjectPathName pn = new QSYSObjectPathName(name);
        if (!pn.getObjectType().Equals("FILE") && !pn.getObjectType().Equals("MBR")) 
        {
            throw new IllegalPathNameException(name, 1);
        }
     
        library_ = pn.getLibraryName();
        file_ = pn.getObjectName();
        if (pn.getObjectType().Equals("FILE")) 
        {   
            member_ = new CString("*FIRST");
        }
        else
        {
            member_ = (pn.getMemberName().EqualsIgnoreCase("*FILE") ? file_ : pn.getMemberName());
        }
        
        name_ = name;
    }
    
    /// <summary>
    /// A null system is rejected at once, whereas the default constructor leaves the system null.
    /// </summary>
    public void setSystem(AS400 system)
    {
        if (system == null)
        {
            throw new NullPointerException("system");
        }
        system_ = system;
    }
    
    AS400 system_ = null;
    /// <summary>
    /// Set by connect and used for every command and reply in retrieveNewRecordFormat.
    /// </summary>
    AS400Server server_ = null;
    
    CString file_ = new CString();
    CString library_ = new CString();
    /// <summary>
    /// Holds *FIRST, a real member name, or the file name when the path named member *FILE.
    /// </summary>
    CString member_ = new CString();
    CString name_=new CString();

} // end class AS400FileRecordDescription
