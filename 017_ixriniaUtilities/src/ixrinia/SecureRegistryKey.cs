/*
 * Changes the access list of the Perflib key under HKEY_LOCAL_MACHINE\Software\Microsoft\Windows
 * NT\CurrentVersion so a named account gains access, by either of two routes. addUser works
 * through advapi32: it resolves the account to a text SID held in m_pUserSID, reads the key's
 * DACL, merges in a KEY_READ entry with SetEntriesInAcl, and writes the new ACL, kept in m_pACL,
 * back with SetNamedSecurityInfo. AddUser instead uses RegistrySecurity and adds an ExecuteKey
 * allow rule. The enums and structs mirror the Win32 declarations these imports take, and the
 * finalizer releases the native buffers held in the fields.
 */
using System;
using System.Runtime.InteropServices;

namespace ixrinia
{
    public class SecureRegistryKey
    {
        private const CharSet DefaultCharSet = CharSet.Unicode;
        /// <summary>
        /// The Win32 calls used here return 0 on success; any other value is an error code.
        /// </summary>
        private const int ERROR_SUCCESS = 0;
        #region Enums
        // http://msdn.microsoft.com/en-gb/library/windows/desktop/aa379593(v=vs.85).aspx
        public enum MULTIPLE_TRUSTEE_OPERATION
        {
            NO_MULTIPLE_TRUSTEE,
            /// <summary>
            /// Enum values count from 0 in declaration order and are passed as raw integers, so the
            /// order must match the native numbering.
            /// </summary>
            TRUSTEE_IS_IMPERSONATE,
        }
        // http://msdn.microsoft.com/en-gb/library/windows/desktop/aa379636(v=vs.85).aspx
        public enum TRUSTEE_FORM
        {
            TRUSTEE_IS_SID,
            /// <summary>
            /// TRUSTEE_IS_NAME, value 1, tells the native side that ptstrName holds an account name
            /// rather than a SID.
            /// </summary>
            TRUSTEE_IS_NAME,
            TRUSTEE_BAD_FORM,
            TRUSTEE_IS_OBJECTS_AND_SID,
            TRUSTEE_IS_OBJECTS_AND_NAME
        };
        // http://msdn.microsoft.com/en-gb/library/windows/desktop/aa379639(v=vs.85).aspx
        public enum TRUSTEE_TYPE
        {
            TRUSTEE_IS_UNKNOWN,
            TRUSTEE_IS_USER,
            TRUSTEE_IS_GROUP,
            TRUSTEE_IS_DOMAIN,
            TRUSTEE_IS_ALIAS,
            TRUSTEE_IS_WELL_KNOWN_GROUP,
            TRUSTEE_IS_DELETED,
            TRUSTEE_IS_INVALID,
            TRUSTEE_IS_COMPUTER
        }

        // http://msdn.microsoft.com/en-gb/library/windows/desktop/aa379600(v=vs.85).aspx
        // http://msdn.microsoft.com/en-gb/library/windows/desktop/ms724878(v=vs.85).aspx
        // http://msdn.microsoft.com/en-gb/library/windows/desktop/ms724890(v=vs.85).aspx
        public enum ACCESS_INHERITANCE : uint
        {
            /// <summary>
            /// These are flag bits; SUB_CONTAINERS_AND_OBJECTS_INHERIT is the two bits above it
            /// combined, 0x1 | 0x2.
            /// </summary>
            NO_INHERITANCE = 0x0,
            SUB_OBJECTS_ONLY_INHERIT = 0x1,
            SUB_CONTAINERS_ONLY_INHERIT = 0x2,
            SUB_CONTAINERS_AND_OBJECTS_INHERIT = 0x3,
            INHERIT_NO_PROPAGATE = 0x4,
            INHERIT_ONLY = 0x8,
            INHERITED_ACCESS_ENTRY = 0x10,
        };

        // http://msdn.microsoft.com/en-GB/library/windows/desktop/ms724878(v=vs.85).aspx
        // http://msdn.microsoft.com/en-GB/library/windows/desktop/ms724890(v=vs.85).aspx
        // http://msdn.microsoft.com/en-us/library/windows/desktop/ms724878(v=VS.85).aspx
        public enum ACCESS_MODE : uint
        {
            NOT_USED_ACCESS = 0,
            /// <summary>
            /// Counting from NOT_USED_ACCESS, GRANT_ACCESS is 1 and SET_ACCESS is 2.
            /// </summary>
            GRANT_ACCESS,
            SET_ACCESS,
            DENY_ACCESS,
            REVOKE_ACCESS,
            SET_AUDIT_SUCCESS,
            SET_AUDIT_FAILURE
        };

        // http://msdn.microsoft.com/en-GB/library/windows/desktop/ms724878(v=vs.85).aspx
        // http://msdn.microsoft.com/en-GB/library/ms724875.aspx
        // http://msdn.microsoft.com/en-GB/library/ms724890(v=vs.85).aspx
        // http://msdn.microsoft.com/en-US/library/windows/desktop/ms724932(v=VS.85).aspx
        public enum ACCESS_MASK : uint
        {
            /////////////////////////////////////////////////////////////////////
            // Registry Specific Access Rights.
            /////////////////////////////////////////////////////////////////////
            KEY_QUERY_VALUE = (0x0001),
            KEY_SET_VALUE = (0x0002),
            KEY_CREATE_SUB_KEY = (0x0004),
            KEY_ENUMERATE_SUB_KEYS = (0x0008),
            KEY_NOTIFY = (0x0010),
            KEY_CREATE_LINK = (0x0020),
            /// <summary>
            /// The WOW64 bits pick the 32- or 64-bit registry view; KEY_WOW64_RES is both bits
            /// together, 0x200 | 0x100.
            /// </summary>
            KEY_WOW64_32KEY = (0x0200),
            KEY_WOW64_64KEY = (0x0100),
            KEY_WOW64_RES = (0x0300),

            /////////////////////////////////////////////////////////////////////
            // Standard Access Rights.
            /////////////////////////////////////////////////////////////////////
            DELETE = (0x00010000),
            READ_CONTROL = (0x00020000),
            SYNCHRONIZE = (0x00100000),
            /// <summary>
            /// All three STANDARD_RIGHTS names equal READ_CONTROL, 0x20000; C# allows enum members
            /// to share a value.
            /// </summary>
            STANDARD_RIGHTS_READ = (0x00020000),
            STANDARD_RIGHTS_WRITE = (0x00020000),
            STANDARD_RIGHTS_EXECUTE = (0x00020000),

            /// <summary>
            /// Worked value: 0x20000 | 0x1 | 0x8 | 0x10 = 0x20019.
            /// </summary>
            KEY_READ = ((STANDARD_RIGHTS_READ | KEY_QUERY_VALUE |
                KEY_ENUMERATE_SUB_KEYS | KEY_NOTIFY)
            ),

            /// <summary>
            /// Worked value: 0x20000 | 0x2 | 0x4 = 0x20006.
            /// </summary>
            KEY_WRITE = ((STANDARD_RIGHTS_WRITE | KEY_SET_VALUE | KEY_CREATE_SUB_KEY)
            ),

        };

        // http://msdn.microsoft.com/en-gb/library/windows/desktop/aa379630(v=vs.85).aspx
        public enum SE_OBJECT_TYPE
        {
            SE_UNKNOWN_OBJECT_TYPE = 0,
            SE_FILE_OBJECT,
            SE_SERVICE,
            SE_PRINTER,
            /// <summary>
            /// SE_REGISTRY_KEY counts to 4 from SE_UNKNOWN_OBJECT_TYPE.
            /// </summary>
            SE_REGISTRY_KEY,
            SE_LMSHARE,
            SE_KERNEL_OBJECT,
            SE_WINDOW_OBJECT,
            SE_DS_OBJECT,
            SE_DS_OBJECT_ALL,
            SE_PROVIDER_DEFINED_OBJECT,
            SE_WMIGUID_OBJECT,
            SE_REGISTRY_WOW64_32KEY
        }

        // http://msdn.microsoft.com/en-gb/library/windows/desktop/aa772281(v=vs.85).aspx
        [Flags]
        public enum SECURITY_INFORMATION : uint
        {
            /// <summary>
            /// Marked [Flags] so the values combine with |; addUser asks only for the DACL bit,
            /// 0x4.
            /// </summary>
            OWNER_SECURITY_INFORMATION = (0x00000001),
            GROUP_SECURITY_INFORMATION = (0x00000002),
            DACL_SECURITY_INFORMATION = (0x00000004),
            SACL_SECURITY_INFORMATION = (0x00000008),
            UNPROTECTED_SACL_SECURITY_INFORMATION = (0x10000000),
            UNPROTECTED_DACL_SECURITY_INFORMATION = (0x20000000),
            PROTECTED_SACL_SECURITY_INFORMATION = (0x40000000),
            PROTECTED_DACL_SECURITY_INFORMATION = (0x80000000)
        };

        // http://msdn.microsoft.com/en-gb/library/cc234241.aspx
        public enum SID_NAME_USE
        {
            /// <summary>
            /// Numbering starts at 1, so SidTypeGroup is 2 and SidTypeComputer is 9.
            /// </summary>
            SidTypeUser = 1,
            SidTypeGroup,
            SidTypeDomain,
            SidTypeAlias,
            SidTypeWellKnownGroup,
            SidTypeDeletedAccount,
            SidTypeInvalid,
            SidTypeUnknown,
            SidTypeComputer
        }
        #endregion
        #region Structures
        // http://msdn.microsoft.com/en-gb/library/windows/desktop/aa446627(v=vs.85).aspx
        public struct EXPLICIT_ACCESS
        {
            /// <summary>
            /// Plain uints carry the ACCESS_MASK, ACCESS_MODE and ACCESS_INHERITANCE values. Field
            /// order is the native layout, since a C# struct is laid out sequentially by default.
            /// </summary>
            public uint grfAccessPermissions;
            public uint grfAccessMode;
            public uint grfInheritance;
            /// <summary>
            /// Embedded by value, so the TRUSTEE fields sit inline in the native structure.
            /// </summary>
            public TRUSTEE Trustee;
        };

        // http://msdn.microsoft.com/en-gb/library/windows/desktop/aa379636(v=vs.85).aspx
        public struct TRUSTEE : IDisposable
        {
            public IntPtr pMultipleTrustee;
            public MULTIPLE_TRUSTEE_OPERATION MultipleTrusteeOperation;
            public TRUSTEE_FORM TrusteeForm;
            public TRUSTEE_TYPE TrusteeType;
            /// <summary>
            /// An unmanaged string pointer, written only through the Name setter.
            /// </summary>
            private IntPtr ptstrName;

            /// <summary>
            /// Frees the string set through Name. As an explicit interface member, it runs only
            /// through an IDisposable reference, which boxes the struct. Copies of the struct hold
            /// the same pointer, so only one of them may free it.
            /// </summary>
            void System.IDisposable.Dispose()
            {
                if (ptstrName != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(ptstrName);
                }
            }
            public string Name
            {
                get { return Marshal.PtrToStringAuto(ptstrName); }
                // StringToHGlobalAuto allocates a new unmanaged copy of the string in the
                // platform's default character set on each set and stores its address.
                set { ptstrName = Marshal.StringToHGlobalAuto(value); }
            }
        }
        #endregion

        #region reg perms

        /// <summary>
        /// Returns a Win32 error code directly, which callers compare against ERROR_SUCCESS.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        private static extern uint SetNamedSecurityInfo(
         string pObjectName,
         SE_OBJECT_TYPE ObjectType,
         SECURITY_INFORMATION SecurityInfo,
         IntPtr psidOwner,
         IntPtr psidGroup,
         IntPtr pDacl,
         IntPtr pSacl);

        /// <summary>
        /// Builds a new ACL holding OldAcl's entries plus the given ones; the system allocates the
        /// new ACL, and it is released with LocalFree.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern uint SetEntriesInAcl(
         Int32 cCountOfExplicitEntries,
         ref EXPLICIT_ACCESS pListOfExplicitEntries,
         IntPtr OldAcl,
         out IntPtr NewAcl);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        private static extern bool IsValidSid([MarshalAs(UnmanagedType.LPArray)] byte[] pSid);

        /// <summary>
        /// Called twice: a first call with null buffers fails and reports the sizes needed in cbSid
        /// and cchReferencedDomainName, and a second call fills the buffers.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool LookupAccountName(
          string lpSystemName,
          string lpAccountName,
          [MarshalAs(UnmanagedType.LPArray)] byte[] sid,
          ref uint cbSid,
          System.Text.StringBuilder referencedDomainName,
          ref uint cchReferencedDomainName,
          out SID_NAME_USE peUse);

        /// <summary>
        /// pDacl points into the returned security descriptor, which is released with LocalFree, so
        /// the DACL stays usable only while that descriptor lives.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        private static extern uint GetNamedSecurityInfo(
        string pObjectName,
        SE_OBJECT_TYPE ObjectType,
        SECURITY_INFORMATION SecurityInfo,
        out IntPtr pSidOwner,
        out IntPtr pSidGroup,
        out IntPtr pDacl,
        out IntPtr pSacl,
        out IntPtr pSecurityDescriptor);

        /// <summary>
        /// Writes a pointer to a newly allocated text form of the SID, which is released with
        /// LocalFree.
        /// </summary>
        [DllImport("advapi32", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool ConvertSidToStringSid(
        [MarshalAs(UnmanagedType.LPArray)] byte[] pSID,
        out IntPtr ptrSid);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FreeSid(IntPtr pSid);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr LocalFree(IntPtr hMem);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern void BuildExplicitAccessWithName(
         ref EXPLICIT_ACCESS pExplicitAccess,
         string pTrusteeName,
         uint AccessPermissions,
         uint AccessMode,
         uint Inheritance
        );

        /// <summary>
        /// Holds the text SID from FindSidForUserAccount; the finalizer releases it.
        /// </summary>
        IntPtr m_pUserSID;

        /// <summary>
        /// Holds the ACL built in addUser and applied to the key; the finalizer releases it.
        /// </summary>
        IntPtr m_pACL;
        public SecureRegistryKey()
        {
            this.m_pUserSID = IntPtr.Zero;
            this.m_pACL = IntPtr.Zero;
        }

        /// <summary>
        /// Runs on the finalizer thread. Each pointer is freed only when non-zero, so an instance
        /// that never ran addUser frees nothing.
        /// </summary>
        ~SecureRegistryKey()
        {
            if (this.m_pUserSID != IntPtr.Zero)
            {
                LocalFree(this.m_pUserSID);
            }
            if (this.m_pACL != IntPtr.Zero)
            {
                LocalFree(this.m_pACL);
            }
        }
        /// <summary>
        /// Returns true only when all three native calls report success. It reads the key's DACL,
        /// merges one KEY_READ entry for the named user into it and writes the result back; each
        /// failure prints the error code and returns false.
        /// </summary>
        public bool addUser(string user)
        {
            uint res = 0;
            IntPtr pACLPrev = IntPtr.Zero;			
            IntPtr pACLNew = IntPtr.Zero;
            IntPtr ownerprec = IntPtr.Zero;
            IntPtr secdesc = IntPtr.Zero;
            IntPtr groudprec = IntPtr.Zero;
            IntPtr saclprec = IntPtr.Zero;

            EXPLICIT_ACCESS EA = new EXPLICIT_ACCESS();

            // Fills m_pUserSID; the entry below names the trustee by name, so the SID found here
            // does not feed it.
            this.FindSidForUserAccount(user);

            // Only the DACL is requested; pACLPrev becomes the base that the new entry is merged
            // into.
            res = GetNamedSecurityInfo(
              @"MACHINE\Software\Microsoft\Windows NT\CurrentVersion\Perflib",
              SE_OBJECT_TYPE.SE_REGISTRY_KEY,
              SECURITY_INFORMATION.DACL_SECURITY_INFORMATION,
              out ownerprec,
              out groudprec,
              out pACLPrev,
              out saclprec,
              out secdesc
              );

            if (res != ERROR_SUCCESS)
            {
                System.Console.WriteLine("GetNamedSecurityInfo Error {0}\n", res);
                return false;
            }

            // Initialize an EXPLICIT_ACCESS structure for the new ACE.
            // we want to grant the ReadKey to the user
            EA.grfAccessPermissions =
                (UInt32)(ACCESS_MASK.KEY_READ);
            // SET_ACCESS replaces any access the user already held through explicit entries with
            // exactly KEY_READ, rather than adding to it.
            EA.grfAccessMode = (UInt32)ACCESS_MODE.SET_ACCESS;
            // NO_INHERITANCE keeps the entry on Perflib itself; its subkeys gain nothing from it.
            EA.grfInheritance = (UInt32)ACCESS_INHERITANCE.NO_INHERITANCE;
            EA.Trustee = new TRUSTEE();
            EA.Trustee.TrusteeForm = TRUSTEE_FORM.TRUSTEE_IS_NAME;
            EA.Trustee.TrusteeType = TRUSTEE_TYPE.TRUSTEE_IS_USER;
            EA.Trustee.Name = user;
            EA.Trustee.MultipleTrusteeOperation = SecureRegistryKey.MULTIPLE_TRUSTEE_OPERATION.NO_MULTIPLE_TRUSTEE;
            EA.Trustee.pMultipleTrustee = IntPtr.Zero;


            // The count is 1 because a single EXPLICIT_ACCESS is passed by ref.
            res = SetEntriesInAcl(1, ref EA, pACLPrev, out pACLNew);

            if (res != ERROR_SUCCESS)
            {
                System.Console.WriteLine("trusstee - {0}",EA.Trustee.Name);
                System.Console.WriteLine("Unable to set entries in ACL - {0}",res);
                return false;
            }

            // Stored in the field so the finalizer frees it; it has to stay alive through the
            // SetNamedSecurityInfo call below.
            this.m_pACL = pACLNew;
            res = SetNamedSecurityInfo(
              @"MACHINE\Software\Microsoft\Windows NT\CurrentVersion\Perflib",
              SE_OBJECT_TYPE.SE_REGISTRY_KEY,
              SecureRegistryKey.SECURITY_INFORMATION.DACL_SECURITY_INFORMATION,
              IntPtr.Zero,
              IntPtr.Zero,
              this.m_pACL,
              IntPtr.Zero);

            return (res == ERROR_SUCCESS);
        }

        /* Find User's SID */
        public void FindSidForUserAccount(string account)
        {
            SID_NAME_USE SidType;

            uint cbSid = 0;
            uint cchReferencedDomainName = 0;

            byte[] Sid = null;

            // Initial call to LookupAccountName is to set cbSid.

            if (!LookupAccountName(null, account, null, ref cbSid,
              null, ref cchReferencedDomainName, out SidType))
            {
                // cbSid now holds the size the first call asked for.
                Sid = new byte[cbSid];
                // The domain buffer is created with capacity 128, while cchReferencedDomainName
                // carries the length the first call reported.
                System.Text.StringBuilder ReferencedDomainName =
                    new System.Text.StringBuilder(128);

                if (!LookupAccountName(null, account, Sid,
                        ref cbSid, ReferencedDomainName, ref cchReferencedDomainName,
                        out SidType))
                {
                    // GetLastWin32Error gives the failure code here because the import sets
                    // SetLastError.
                    System.Console.WriteLine("Unable to initialize User SID - {0}",
                        Marshal.GetLastWin32Error());
                }
            }

            //
            // Verify that the user SID is valid

            if (!IsValidSid(Sid))
            {
                // This only logs; execution continues to the conversion.
                System.Console.WriteLine("Invalid UserSID");
            }

            // Writes the pointer to the text SID straight into m_pUserSID.
            ConvertSidToStringSid(Sid, out this.m_pUserSID);
        }

        /// <summary>
        /// Opens the Perflib key for writing, adds an Allow rule for ExecuteKey with no inheritance
        /// or propagation, and stores the updated security. Any exception is printed and turned
        /// into false; this includes a missing key, for which OpenSubKey returns null.
        /// </summary>
        public bool AddUser(string user)
        {
            try
            {
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
                    @"Software\Microsoft\Windows NT\CurrentVersion\Perflib", true))
                {
                    System.Security.AccessControl.RegistrySecurity sec = key.GetAccessControl();

                    // change the access
                    sec.AddAccessRule(new System.Security.AccessControl.RegistryAccessRule(user,
                                                                                         System.Security.AccessControl.RegistryRights.ExecuteKey,
                                                                                         System.Security.AccessControl.InheritanceFlags.None,
                                                                                         System.Security.AccessControl.PropagationFlags.None,
                                                                                         System.Security.AccessControl.AccessControlType.Allow));
                    // Writes the whole modified RegistrySecurity back to the key; until this call
                    // the new rule exists only in sec.
                    key.SetAccessControl(sec);
                }
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                return false;
            }
            return true;
        }
        #endregion
    }
}
