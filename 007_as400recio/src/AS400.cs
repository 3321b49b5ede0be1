/*
 * Holds one host connection profile (system name, user id, password, port, secure flag, CCSID) and
 * the DDM record-access servers opened with it. connect reuses a live server listed in
 * existingServers_ under the service name. Otherwise it opens a DRDA socket through TcpRpc and the
 * supplied TcpClient callback, wraps or reattaches it in an AS400Server, and runs the EXCSAT,
 * ACCSEC and SECCHK exchange before returning. The setters for system name, user id, password and
 * port throw while any server is listed, so they must be called before connecting.
 */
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

public class AS400 : Object {

	/// <summary>
	/// Static and shared by every instance: servers are added only while TESTING_ is set, and every
	/// constructor empties it through initVariables.
	/// </summary>
	public static Vector tServerObjects_ = new Vector(10, 10);
	private CString systemName_ = new CString();
	private CString userId_ = new CString();

	private CString password_ = new CString();

	private CByteArray encryptedPassword_ = new CByteArray();

	/// <summary>
	/// Maps a service name to the Vector of its AS400Server objects; initVariables registers an
	/// empty list under "as-ddm", and connect only adds to a list that is already registered.
	/// </summary>
	private readonly Hashtable existingServers_ = new Hashtable();
	public const int RECORDACCESS = 0;
	private readonly CByteArray clientSeed_ = new CByteArray();   // [8];
	private readonly CByteArray serverSeed_ = new CByteArray();   // [8];
	public const int AS400_DRDA_PORT = 446;
	private static Monitor m_Monitor = new Monitor();
	private static bool TESTING_ = false;
	private int nPort_;
	private int lastError_;
	private int ccsid_;
	private bool secure_;
	private static int REASONABLE_SERVERS = 6;
	private Vector pDdmList;
	private int vrm_;

	private readonly CreateTcpClientDelegate m_CreateTcpClientCallback;

	public AS400(CreateTcpClientDelegate createTcpClientCallback) {
		m_CreateTcpClientCallback = createTcpClientCallback;
		initVariables();
	}

	/// <summary>
	/// Copies the connection settings but not the server lists, so the new object starts with its
	/// own empty "as-ddm" list; a null argument throws only after initVariables has already cleared
	/// the static tServerObjects_.
	/// </summary>
	public AS400(AS400 systemObject) {
		initVariables();
		if (systemObject == null) {
			if (Trace.isTraceOn() && Trace.isTraceErrorOn()) {
				Trace.log(Trace.ERROR, "system object is null");
			}
			throw new NullPointerException("systemObject");
		}

		systemName_ = systemObject.getSystemName();
		userId_ = systemObject.getUserId();
		password_ = systemObject.password_;
		vrm_ = systemObject.vrm_;
		ccsid_ = systemObject.ccsid_;
		nPort_ = systemObject.nPort_;
		secure_ = systemObject.secure_;
		m_CreateTcpClientCallback = systemObject.m_CreateTcpClientCallback;
	}

	public override void Dispose() {
		disconnectAllServices();
		if (Trace.isTraceOn() && Trace.isTraceDiagnosticOn()) {
			Trace.log(1, "finalize method for AS400 invoked");
		}
		base.Dispose();
	}

	public AS400Server connect(string serviceName) {
		return connect(new CString(serviceName));
	}

	/// <summary>
	/// Only the first listed server is checked for reuse; a reused server is returned without
	/// repeating the security exchange.
	/// </summary>
	public AS400Server connect(CString serviceName) {
		AS400Server server = null;
		Vector serverList = (Vector) existingServers_.get(new CString(serviceName));
		if (serverList != null && !serverList.isEmpty()) {
			server = (AS400Server) serverList.firstElement();
			if (server.connected()) {
				if (Trace.isTraceOn() && Trace.isTraceDiagnosticOn()) {
					Trace.log(1, "reusing previous server object...");
				}
				server.connect();
				return server;
			}
		}

		// Reached when there is no list, the list is empty, or the first server is no longer
		// connected; in that last case server still holds it and it is reattached below.
		TcpRpc rpc = new TcpRpc(systemName_.c_str(), m_CreateTcpClientCallback);

		rpc.setUserId(new CString(userId_));
		rpc.setPassword(new CString(password_));
		rpc.setControlPort(nPort_);
		rpc.connectDRDA(getSecure());
		CTCSocket socket = rpc.getSocket();
		// With no socket the result is null for a fresh connect, or the still-disconnected server
		// for a reconnect attempt.
		if (socket == null) {
			return server;
		}

		if (Trace.isTraceOn() && Trace.isTraceDiagnosticOn()) {
			Trace.log(1, "Server started");
		}

		if (server == null) {
			server = new AS400Server(serviceName, socket);
			server.setSystem(this);
			// A new server is registered only when a list already exists for the name, and
			// isConnected and the disconnect methods read only that list.
			if (serverList != null) {
				serverList.addElement(server);
			}
			if (TESTING_) {
				tServerObjects_.addElement(server);
			}
		} else {
			server.connect(socket);
		}
		// On a failed step the exchange disconnects the server and throws, so the caller never
		// receives a server that failed sign-on.
		exchangeDDMSecurityInfo(server);
		return server;
	}

	public void connectService(int service) {
		CString serviceName = getServerName(service);
		connect(new CString(serviceName));
		if (Trace.isTraceOn() && Trace.isTraceDiagnosticOn()) {
			Trace.log(1, "service connected");
		}
	}

	/// <summary>
	/// Only the "as-ddm" list is drained, and each server is removed before it is disconnected, so
	/// every pass shortens the list.
	/// </summary>
	public void disconnectAllServices() {
		AS400Server server;
		Vector serverList = (Vector) existingServers_.get(new CString("as-ddm"));
		while (serverList != null && !serverList.isEmpty()) {
			server = (AS400Server) serverList.elementAt(0);
			serverList.removeElementAt(0);
			server.forceDisconnect();
            if (server != null) {
                server.Dispose();
            }
			if (Trace.isTraceOn() && Trace.isTraceDiagnosticOn()) {
				Trace.log(1, "record level access service disconnected");
			}
		}
	}

	public void disconnectServer(AS400Server server) {
		server.forceDisconnect();
		Vector serverList = (Vector) existingServers_.get(server.getServiceName());
		if (!serverList.isEmpty()) {
			serverList.removeElement(server);
        }
		if (Trace.isTraceOn() && Trace.isTraceDiagnosticOn()) {
			Trace.log(1, "server disconnected");
		}
	}

	public void disconnectService(int service) {
		CString serviceName = getServerName(service);
		Vector serverList = (Vector) existingServers_.get(new CString(serviceName));
		while (!serverList.isEmpty()) {
			AS400Server server = (AS400Server) serverList.elementAt(0);
			serverList.removeElementAt(0);
			server.forceDisconnect();
			if (server != null) {
				server.Dispose();
			}
		}
		if (Trace.isTraceOn() && Trace.isTraceDiagnosticOn()) {
			Trace.log(1, " service disconnected");
		}
	}

	/// <summary>
	/// Masks each part and packs version into the high 16 bits, release into bits 8-15 and
	/// modification into the low 8; version 4, release 2, modification 0 gives 0x00040200 (262656),
	/// and a release of 300 is cut to 44.
	/// </summary>
	public static int generateVRM(int version, int release, int modification) {
		int retVal = (version & 0xffff) << 16, t1 = (release & 0xff) << 8, t2 = modification & 0xff;
		retVal += t1 + t2;
		return retVal;
	}

	public int getCcsid() {
		return ccsid_;
	}

	public CString getSystemName() {
		if (Trace.isTraceOn() && Trace.isTraceDiagnosticOn()) {
			Trace.log(1, "enter/exit getSystemName()");
		}
		return new CString(systemName_);
	}

	public int getTbCcsid() {
		return ccsid_;
	}

	public CString getUserId() {
		if (Trace.isTraceOn() && Trace.isTraceDiagnosticOn()) {
			Trace.log(1, "enter/exit getUserId()");
		}
		return new CString(userId_);
	}

	public int getLastError() {
		return lastError_;
	}

	public void setLastError(int iVal) {
		lastError_ = iVal;
	}

	/// <summary>
	/// Also passes the value to the static Converter.setHostCcsid, not only to this object's field.
	/// </summary>
	public void setCcsid(int ccsid) {
		ccsid_ = ccsid;
		Converter.setHostCcsid(ccsid);
	}

	public bool getSecure() {
		return secure_;
	}

	public void setSecure(bool secure) {
		secure_ = secure;
	}

	public bool isConnected() {
		return isConnected(0);
	}

	/// <summary>
	/// Returns true as soon as the service's list holds any server, without asking whether it is
	/// still connected; an unknown service number throws from getServerName.
	/// </summary>
	public bool isConnected(int service) {
		CString serviceName = getServerName(service);
		Vector serverList = (Vector) existingServers_.get(new CString(serviceName));
		if (serverList == null || serverList.isEmpty()) {
			return false;
		} else {
			return true;
		}
	}

	public void setPassword(CString password) {
		if (isConnected()) {
			throw new ExtendedIllegalStateException("password", 5);
		} else {
			password_ = password;
		}
	}

	public void setPort(int port) {
		if (isConnected()) {
			throw new ExtendedIllegalStateException("password", 5);
		} else {
			nPort_ = port;
		}
	}

	public void setSystemName(CString systemName) {
		if (isConnected()) {
			throw new ExtendedIllegalStateException("systemName", 5);
		} else {
			systemName_ = systemName;
		}
	}

	public void setUserId(CString user) {
		if (isConnected()) {
			throw new ExtendedIllegalStateException("user", 5);
		} else {
			// The user id is stored upper-cased, and that is the form later written into SECCHK.
			userId_ = user.MakeUpper();
		}
	}

	/// <summary>
	/// An empty system name gives an empty string even when a user id is set; otherwise the two are
	/// joined by two spaces.
	/// </summary>
	public override CString toString() {
		CString result;
		if (systemName_.GetLength() == 0) {
			result = new CString();
		} else if (userId_.GetLength() == 0) {
			result = new CString(systemName_);
		} else {
			result = systemName_ + new CString("  ") + userId_;
		}
		return result;
	}

	private static bool isClassInitDone = false;

	/// <summary>
	/// Both constructors run this; isClassInitDone is static, so the block guarded by it runs once
	/// per process, not once per instance.
	/// </summary>
	private void initVariables() {
		systemName_ = new CString();
		userId_ = new CString();
		password_ = new CString();
		ccsid_ = 2;
		// This is the default port number
		nPort_ = AS400_DRDA_PORT;
		vrm_ = 0;

		clientSeed_.SetSize(8, -1);
		serverSeed_.SetSize(8, -1);
		for (int i = 0; i < 8; i++) {
			clientSeed_[i] = serverSeed_[i] = 0;
		}
		ccsid_ = 0;

		TESTING_ = false;
		tServerObjects_.removeAllElements();
		pDdmList = new Vector(10, 10);
		existingServers_.put(new CString("as-ddm"), pDdmList);
		vrm_ = 0;

		// only do the following once and only if it is needed
		if (isClassInitDone == false) {
			isClassInitDone = true;
			if (TESTING_) {
				tServerObjects_.setSize(REASONABLE_SERVERS);
			}
		} //if
	}

	/// <summary>
	/// Sends EXCSAT, ACCSEC and SECCHK in that order; an unexpected reply code point at any step
	/// disconnects the server (removing it from its list) and throws InternalErrorException(6).
	/// </summary>
	private void exchangeDDMSecurityInfo(AS400Server server) {
		if (Trace.isTraceOn() && Trace.isTraceDiagnosticOn()) {
			Trace.log(1, "Exchanging attributes with a v4r2+ system.");
		}
		AS400 sys = server.getSystem();
		DDMDataStream request = DDMRequestDataStream.getRequestEXCSAT(new CString("V4R2"), sys);

		server.sendExchangeAttrRequest(request);
		DDMDataStream reply = server.getExchangeAttrReply();
		request = null;

		// EXCSATRD
		if (reply.getCodePoint() != 0x1443) {
			if (Trace.isTraceOn() && Trace.isTraceErrorOn()) {
				Trace.log(Trace.ERROR, "v4r2+ system: EXCSAT failed:", reply.data_);
			}
			reply = null;
			disconnectServer(server);
			throw new InternalErrorException(6);
		}

		reply = null;

		// Build the ACCSEC command. Limit to code points supported.
		request = DDMRequestDataStream.getRequestACCSEC();

		// Send the request to the server and receive the reply.
		reply = server.sendAndReceive(request);
		request = null;

		// ACCSECRD
		if (reply.getCodePoint() != 0x14AC) {
			if (Trace.isTraceOn() && Trace.isTraceErrorOn()) {
				Trace.log(Trace.ERROR, "v4r2 or newer system: ACCSEC failed:", reply.data_);
			}
			reply = null;
			disconnectServer(server);
			throw new InternalErrorException(6);
		}

		reply = null;

		int userIdPwdLength = userId_.GetLength() + password_.GetLength();
		// Sizes the buffer at 24 bytes plus one per user id and password character, assuming one
		// EBCDIC byte per character; with a 5-character user id and 8-character password it is 37
		// bytes, offset 6 holds 31, USRID has length 9 and text at 20-24, and the password
		// parameter starts at 25 with length 12 and text at 29-36.
		DDMRequestDataStream secchk = new DDMRequestDataStream(24 + userIdPwdLength);

		// Build SECCHK Data Stream for user id and password
		secchk.set16bit((ushort)(18 + userIdPwdLength), 6);
		secchk.set16bit(0x106E, 8);   // SECCHK
		secchk.set16bit(6, 10);
		secchk.set16bit(0x11A2, 12);  // SECMEC
		secchk.set16bit(3, 14);       // user id and password
		secchk.set16bit((ushort)(4 + userId_.GetLength()), 16);
		secchk.set16bit(0x11A0, 18);  // USRID
		EBCIDICTranslation.UnicodeToEbcdic(ccsid_, new CString(userId_), secchk.data_, 20);
		secchk.set16bit((ushort)(4 + password_.GetLength()), 20 + userId_.GetLength());
		secchk.set16bit(0x11A1, 22 + userId_.GetLength());  // PASSWORD
		EBCIDICTranslation.UnicodeToEbcdic(ccsid_, new CString(password_), secchk.data_, 24 + userId_.GetLength());

		reply = server.sendAndReceive(secchk);
		// SECCHKRD
		if (reply.getCodePoint() != 0x1219) {
			if (Trace.isTraceOn() && Trace.isTraceErrorOn()) {
				Trace.log(Trace.ERROR, "v4r2 or newer system: SECCHK failed:", reply.data_);
			}
			reply = null;
			disconnectServer(server);
			throw new InternalErrorException(6);
		}

		reply = null;
	} //exchangeDDMSecurityInfo

	/// <summary>
	/// Only RECORDACCESS (0) maps to a name, "as-ddm"; every other value throws
	/// IllegalArgumentException.
	/// </summary>
	private CString getServerName(int service) {
		CString serverName = new CString();
			if (service == RECORDACCESS) {
				serverName = new CString("as-ddm");
			} else {
			if (Trace.isTraceOn() && Trace.isTraceErrorOn()) {
				Trace.log(Trace.ERROR, new CString("invalid service - ") + Integer.toString(service));
			}
			throw new IllegalArgumentException("Invalid service name");
		} //if
		return new CString(serverName);
	}

	private int getServiceId(CString serviceName) {
		serviceName.Compare("as-ddm");
		return RECORDACCESS;
	}
};
}
