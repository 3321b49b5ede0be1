/*
 * Provides raw-memory helpers that the script host uses to work with COM smart-pointer slots,
 * GCHandle-backed roots, critical-section locks, BSTR and VARIANT wrappers, a pointer vector and a
 * few dispatch entry points. Each wrapper is treated as a block of bytes: the Construct methods
 * either zero its leading words or allocate a handle, GetPointer, MemberAccess and AddressOf
 * reinterpret its first word as an interface pointer, and Detach hands the held value out while
 * clearing the slot. Root types keep a GCHandle stored as an IntPtr, so Construct must run before
 * GetTarget or SetTarget, and Free releases the handle and zeroes the slot. The byte offsets read
 * here must match the layouts of the structs passed in.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security;
using ixrinia.WindowsScriptHost;

internal unsafe partial class Module1
{
    /// <summary>
    /// Returns the slot itself, retyped as a pointer to an interface pointer, so a callee can write
    /// an out-parameter straight into the wrapper; any pointer already held there is overwritten
    /// without being released.
    /// </summary>
    internal static IDebugDocumentText**
    AddressOf(ATL.DebugDocumentTextPtr* a)
    {
        return (IDebugDocumentText**)a;
    }

    /// <summary>
    /// Only the first 32-bit word is zeroed, which marks the slot empty; any bytes after the first
    /// four keep their old values.
    /// </summary>
    internal static ATL.us*
    Construct(ATL.us* a)
    {
        *(int*)a = 0;

        return a;
    }

    /// <summary>
    /// Reads the held pointer and retypes it so members can be called through it; no reference
    /// count changes, and an empty slot yields null.
    /// </summary>
    internal static ATL.NoAddRefDebugDocument*
    MemberAccess(ATL.DebugDocumentPtr* a)
    {
        return *(ATL.NoAddRefDebugDocument**)a;
    }

    internal static IDebugDocument**
    AddressOf(ATL.DebugDocumentPtr* a)
    {
        return (IDebugDocument**)a;
    }

    internal static ATL.ur*
    Construct(ATL.ur* a)
    {
        *(int*)a = 0;

        return a;
    }

    internal static ATL.NoAddRefDebugDocumentContext*
    MemberAccess(ATL.DebugDocumentContextPtr* a)
    {
        return *(ATL.NoAddRefDebugDocumentContext**)a;
    }

    internal static IDebugDocumentContext**
    AddressOf(ATL.DebugDocumentContextPtr* a)
    {
        return (IDebugDocumentContext**)a;
    }

    /// <summary>
    /// A plain read of the held pointer with no AddRef, so the caller gains no reference of its
    /// own.
    /// </summary>
    internal static IDebugDocumentContext*
    GetPointer(ATL.DebugDocumentContextPtr* a)
    {
        return *(IDebugDocumentContext**)a;
    }

    internal static ATL.uq*
    Construct(ATL.uq* a)
    {
        *(int*)a = 0;

        return a;
    }

    internal static ATL.NoAddRefDebugCodeContext*
    MemberAccess(ATL.DebugCodeContextPtr* a)
    {
        return *(ATL.NoAddRefDebugCodeContext**)a;
    }

    internal static IDebugCodeContext**
    AddressOf(ATL.DebugCodeContextPtr* a)
    {
        return (IDebugCodeContext**)a;
    }

    internal static ATL.up*
    Construct(ATL.up* a)
    {
        *(int*)a = 0;

        return a;
    }

    internal static ATL.NoAddRefEnumDebugStackFrames*
    MemberAccess(ATL.EnumDebugStackFramesPtr* a)
    {
        return *(ATL.NoAddRefEnumDebugStackFrames**)a;
    }

    internal static IEnumDebugStackFrames**
    AddressOf(ATL.EnumDebugStackFramesPtr* a)
    {
        return (IEnumDebugStackFrames**)a;
    }

    /// <summary>
    /// Rebuilds the GCHandle from the IntPtr stored in the root and casts its target; a root built
    /// by Construct but never given a target returns null.
    /// </summary>
    [SecuritySafeCritical]
    internal static BreakCallback
    GetTarget(BreakCallbackRoot* a)
    {
        GCHandle handle = GCHandle.FromIntPtr(*(IntPtr*)a);

        return (BreakCallback)handle.Target;
    }

    /// <summary>
    /// Changes only the object the existing handle refers to; the stored IntPtr stays the same, so
    /// nothing new is allocated and repeated calls need no Free in between.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static BreakCallbackRoot*
    SetTarget(BreakCallbackRoot* a, BreakCallback t)
    {
        GCHandle handle = GCHandle.FromIntPtr(*(IntPtr*)a);
        handle.Target = t;

        return a;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void
    Free(BreakCallbackRoot* a)
    {
        // After Free the slot holds IntPtr.Zero, and GCHandle.FromIntPtr rejects zero, so
        // GetTarget, SetTarget or Free on a freed root throws instead of touching a stale handle.
        GCHandle handle = GCHandle.FromIntPtr(*(IntPtr*)a);
        handle.Free();
        *(IntPtr*)a = IntPtr.Zero;
    }

    /// <summary>
    /// Allocates a strong handle with a null target and stores its IntPtr; SetTarget fills it
    /// later, and only Free gives the handle back.
    /// </summary>
    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal static BreakCallbackRoot*
    Construct(BreakCallbackRoot* a)
    {
        *(IntPtr*)a = GCHandle.ToIntPtr(GCHandle.Alloc(null));

        return a;
    }

    /// <summary>
    /// Expects the root to already hold a live handle; the new dispatcher replaces the previous
    /// target in place.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static DispatcherRoot*
    SetTarget(DispatcherRoot* a, ixrinia.Utilities.IDispatcher t)
    {
        GCHandle handle = GCHandle.FromIntPtr(*(IntPtr*)a);
        handle.Target = t;

        return a;
    }

    internal static ATL.po*
    Construct(ATL.po* a)
    {
        *(int*)a = 0;

        return a;
    }

    /// <summary>
    /// Returns the raw thread pointer without AddRef; an empty slot yields null.
    /// </summary>
    internal static IRemoteDebugApplicationThread*
    GetPointer(ATL.RemoteDebugApplicationThreadPtr* a)
    {
        return *(IRemoteDebugApplicationThread**)a;
    }

    internal static ATL.DebugDocumentTextPtr*
    Construct(ATL.DebugDocumentTextPtr* a)
    {
        *(int*)a = 0;

        return a;
    }

    internal static ATL.DebugDocumentPtr*
    Construct(ATL.DebugDocumentPtr* a)
    {
        *(int*)a = 0;

        return a;
    }

    internal static ATL.DebugDocumentContextPtr*
    Construct(ATL.DebugDocumentContextPtr* a)
    {
        *(int*)a = 0;

        return a;
    }

    internal static ATL.DebugCodeContextPtr*
    Construct(ATL.DebugCodeContextPtr* a)
    {
        *(int*)a = 0;

        return a;
    }

    internal static ATL.EnumDebugStackFramesPtr*
    Construct(ATL.EnumDebugStackFramesPtr* a)
    {
        *(int*)a = 0;

        return a;
    }

    /// <summary>
    /// Exchanges the raw pointers of two wrappers without touching reference counts, so each
    /// reference moves along with its pointer and no net count changes.
    /// </summary>
    internal static void
    Swap(ATL.RemoteDebugApplicationThreadPtr* a, ATL.RemoteDebugApplicationThreadPtr* other)
    {
        IRemoteDebugApplicationThread* temp = *(IRemoteDebugApplicationThread**)a;

        *(IRemoteDebugApplicationThread**)a = *(IRemoteDebugApplicationThread**)other;
        *(IRemoteDebugApplicationThread**)other = temp;
    }

    internal static ATL.RemoteDebugApplicationThreadPtr*
    Construct(ATL.RemoteDebugApplicationThreadPtr* a)
    {
        *(int*)a = 0;

        return a;
    }

    /// <summary>
    /// Does no cleanup; nothing inside the callback object is released here.
    /// </summary>
    internal static void
    Destroy(CDebugExpressionCallback* a)
    {
    }

    internal static int
    onComplete(CDebugExpressionCallback* a)
    {
        // Treats the bytes at offset 36 of the callback object as an AutoResetEventRoot, recovers
        // the event and signals it, releasing a thread that waits on it; 0 is returned as success.
        GetTarget((AutoResetEventRoot*)((byte*)a + 36)).Set();
        return 0;
    }

    [SecuritySafeCritical]
    internal static System.Threading.AutoResetEvent
    GetTarget(AutoResetEventRoot* a)
    {
        GCHandle handle = GCHandle.FromIntPtr(*(IntPtr*)a);

        return (System.Threading.AutoResetEvent)handle.Target;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void
    Free(AutoResetEventRoot* a)
    {
        GCHandle handle = GCHandle.FromIntPtr(*(IntPtr*)a);
        handle.Free();
        *(IntPtr*)a = IntPtr.Zero;
    }

    /// <summary>
    /// Unlike the roots that start empty, this root takes its event at once in a strong handle, so
    /// the event stays reachable until Free is called on the root.
    /// </summary>
    internal static AutoResetEventRoot*
    Construct(AutoResetEventRoot* a, System.Threading.AutoResetEvent t)
    {
        *(IntPtr*)a = GCHandle.ToIntPtr(GCHandle.Alloc(t));

        return a;
    }

    internal static void
    Delete(void* p)
    {
        free(p);
    }

    /// <summary>
    /// Counts chars up to the first zero char, and a null pointer counts as 0; for "ab" followed by
    /// a zero, px stops two chars in and n is 2.
    /// </summary>
    internal static int
    ocslen(char* x)
    {
        char* px;
        uint n;

        if (x == null)
        {
            return 0;
        }

        for (px = x; *px != 0; ++px)
            ;
        n = (uint)(px - x);

        return ( (int)n);
    }

    /// <summary>
    /// Returns the input unchanged and ignores the second argument, so no copy is made and the
    /// result shares the caller's buffer.
    /// </summary>
    internal static char*
    T2OLE_EX(char* lp, uint __unnamed001)
    {
        return lp;
    }

    /* CComCriticalSection
     * Description: Enter the critical section
     */
    internal static int
    EnterCriticalSection(ATL.CComCriticalSection* a)
    {
        // The wrapper is cast directly to the native critical-section type, so that structure must
        // sit at its very start; 0 is always returned.
        EnterCriticalSection((_RTL_CRITICAL_SECTION*)a);
        return 0;
    }

    /* CComCriticalSection
     * Description: Leave the critical section
     */
    internal static int
    LeaveCriticalSection(ATL.CComCriticalSection* a)
    {
        LeaveCriticalSection((_RTL_CRITICAL_SECTION*)a);
        return 0;
    }

    /// <summary>
    /// Frees the currently held BSTR and takes ownership of src; when src is the pointer already
    /// held nothing happens, so re-attaching the same string does not free it.
    /// </summary>
    internal static void
    Attach(
        ATL.CComBSTR* a,
        char* src)
    {
        char* pTemp = *(char**)a;

        // Both pointers are compared through 32-bit int casts.
        if (!((int)pTemp == (int)src))
        {
            SysFreeString((uint)pTemp);
            *(char**)a = src;
        }
    }

    /// <summary>
    /// Clears the slot and returns the old value, so the caller now owns that BSTR and is
    /// responsible for freeing it.
    /// </summary>
    internal static char*
    Detach(ATL.CComBSTR* a)
    {
        char* s = *(char**)a;

        *(char**)a = null;

        return s;
    }

    /// <summary>
    /// No count is kept here: AddRef returns 0 and the external and internal add and release
    /// methods that follow do nothing.
    /// </summary>
    internal static int
    AddRef(ATL.CComObjectRootBase* a)
    {
        return 0;
    }

    internal static void
    ExternalAddRef(ATL.CComObjectRootBase* a)
    {
    }

    internal static void
    InternalAddRef(ATL.CComObjectRootBase* a)
    {
    }

    internal static void
    InternalRelease(ATL.CComObjectRootBase* a)
    {
    }

    /// <summary>
    /// LoadTypeInfo runs only while either the word at offset 12 or the word at offset 20 is still
    /// zero; once both are set, the call returns 0 without doing any work.
    /// </summary>
    internal static int
    EnsureTI(ATL.CComTypeInfoHolder* a, uint lcid)
    {
        int hr = 0;

        if (*(int*)((byte*)a + 12) == 0 || *(int*)((byte*)a + 20) == 0)
        {
            hr = LoadTypeInfo(a, lcid);
        }

        return hr;
    }

    /// <summary>
    /// Only index 0 is accepted; any other index returns a failure code and leaves pptinfo
    /// untouched.
    /// </summary>
    internal static int
    GetTypeInfo(ATL.CComTypeInfoHolder* a, uint itinfo, uint lcid, ITypeInfo** pptinfo)
    {
        if (itinfo != 0)
        {
            return -2147352565;
        }

        return LoadTypeInfo(a, lcid, pptinfo);
    }

    /// <summary>
    /// These ForceOpt overloads return their argument unchanged.
    /// </summary>
    internal static ATL.ql*
    ForceOpt(ATL.ql* a)
    {
        return a;
    }

    internal static IFunctions*
    ForceOpt(IFunctions* a)
    {
        return a;
    }

    internal static ATL.qk*
    ForceOpt(ATL.qk* a)
    {
        return a;
    }

    internal static IProvideClassInfo2*
    ForceOpt(IProvideClassInfo2* a)
    {
        return a;
    }

    internal static IProvideClassInfo*
    ForceOpt(IProvideClassInfo* a)
    {
        return a;
    }

    /// <summary>
    /// Writes a constant to pVal and never reads the object.
    /// </summary>
    internal static int
    get_Pi(CFunctions* a, double* pVal)
    {
        *pVal = 3.1415926535897931;

        return 0;
    }

    internal static int
    get_Module(CFunctions* a, char* bstrModuleName, IDispatch** pDispatch)
    {
        // The script runtime is read from the root at byte offset 40 of the object before any
        // argument is checked.
        ScriptRuntime host = GcRootGet((WeakScriptRuntimeRoot*)((byte*)a + 40)).Target;
        {
            // A null out pointer fails before any module lookup takes place.
            if (pDispatch == null)
            {
                return -2147024809;
            }

            // new string(char*) copies characters up to the first zero char, and a null name
            // becomes an empty string.
            IDispatch* module = host.ResolveScriptModule(new string(bstrModuleName));

            // When the lookup finds nothing, a separate failure code is returned and *pDispatch is
            // left unwritten.
            if (module == null)
            {
                return -2147467259;
            }

            *pDispatch = module;

            return 0;
        }
    }

    /// <summary>
    /// Reports exactly one type info; a null out pointer returns a failure code without writing.
    /// </summary>
    internal static int
    GetTypeInfoCount(ATL.ql* a, uint* pctinfo)
    {
        if (pctinfo == null)
        {
            return -2147467261;
        }

        *pctinfo = 1;

        return 0;
    }

    internal static ATL.hj*
    Construct(ATL.hj* a)
    {
        *(int*)a = 0;

        return a;
    }

    internal static ITypeInfo2**
    AddressOf(ATL.TypeInfo2Ptr* a)
    {
        return (ITypeInfo2**)a;
    }

    /// <summary>
    /// Clears the slot and returns the old pointer, so the reference it held now belongs to the
    /// caller.
    /// </summary>
    internal static ITypeInfo*
    Detach(ATL.TypeInfoPtr* a)
    {
        ITypeInfo* s = *(ITypeInfo**)a;

        *(ITypeInfo**)a = null;

        return s;
    }

    internal static ATL.NoAddRefTypeInfo*
    MemberAccess(ATL.TypeInfoPtr* a)
    {
        return *(ATL.NoAddRefTypeInfo**)a;
    }

    internal static ITypeInfo*
    GetPointer(ATL.TypeInfoPtr* a)
    {
        return *(ITypeInfo**)a;
    }

    /// <summary>
    /// Compares raw pointer values, not COM identity: two different interface pointers to one
    /// object compare unequal.
    /// </summary>
    internal static bool
    Equal(ATL.UnknownPtr* a, IUnknown* pT)
    {
        return (*(IUnknown**)a == pT);
    }

    internal static ATL._ATL_SAFE_ALLOCA_IMPL.je*
    Construct(ATL._ATL_SAFE_ALLOCA_IMPL.je* a)
    {
        *(int*)a = 0;

        return a;
    }

    internal static ATL.TypeInfo2Ptr*
    Construct(ATL.TypeInfo2Ptr* a)
    {
        *(int*)a = 0;

        return a;
    }

    /// <summary>
    /// The lock keeps the critical-section pointer in its first four bytes and, at byte 4, a flag
    /// that is true only while this lock has entered the section. Construct records cs, clears the
    /// flag, and enters straight away only when bInitialLock is set.
    /// </summary>
    internal static ATL.CritSecLock*
    Construct(ATL.CritSecLock* a, ATL.CComCriticalSection* cs, Boolean bInitialLock)
    {
        *(ATL.CComCriticalSection**)a = cs;
        *((Boolean*)a + 4) = false;

        if (bInitialLock)
        {
            EnterCriticalSection((_RTL_CRITICAL_SECTION*)cs);

            *((Boolean*)a + 4) = true;
        }

        return a;
    }

    internal static void
    Destroy(ATL.CritSecLock* a)
    {
        // Leaves the section only when the flag says it is held, so destroying a lock that was
        // never locked, or was already unlocked, does nothing.
        if (*((Boolean*)a + 4))
        {
            LeaveCriticalSection(*(ATL.CComCriticalSection**)a);

            *((Boolean*)a + 4) = false;
        }
    }

    /// <summary>
    /// Enters unconditionally and sets the flag; the flag records that the section is held, not how
    /// many times it was entered.
    /// </summary>
    internal static int
    Lock(ATL.CritSecLock* a)
    {
        EnterCriticalSection(*(ATL.CComCriticalSection**)a);
        *((Boolean*)a + 4) = true;

        return 0;
    }

    internal static ITypeInfo2*
    GetPointer(ATL.TypeInfo2Ptr* a)
    {
        return *(ITypeInfo2**)a;
    }

    /// <summary>
    /// Leaves unconditionally and clears the flag, so a later Destroy does not leave the section a
    /// second time.
    /// </summary>
    internal static void
    Unlock(ATL.CritSecLock* a)
    {
        LeaveCriticalSection(*(ATL.CComCriticalSection**)a);
        *((Boolean*)a + 4) = false;
    }

    /// <summary>
    /// Placement form: returns _Where as given, ignores the size and allocates nothing.
    /// </summary>
    internal static void*
    @new(uint size, void* _Where, q.__clr_placement_new_t placement)
    {
        return _Where;
    }

    /// <summary>
    /// Compares all 16 bytes in order and returns 0 at the first difference, otherwise 1; two GUIDs
    /// that differ only in their last byte run the loop up to i = 15 and return 0.
    /// </summary>
    internal static int
    IsEqualGUID(_GUID* rguid1, _GUID* rguid2)
    {
        byte* bytes1 = (byte*)rguid1;
        byte* bytes2 = (byte*)rguid2;

        for (int i = 0; i < 16; i++)
        {
            if (bytes1[i] != bytes2[i])
            {
                return 0;
            }
        }

        return 1;
    }

    internal static void*
    @new(uint _Size, void* _Where)
    {
        return _Where;
    }

    internal static int
    CrtErrorCheck(int nError)
    {
        // Codes 0 and 80 pass through as success; 12, 22 and 34 are raised as failures through
        // ThrowHResult; any other code raises a generic failure.
        switch (nError)
        {
            case 0:
            case 80:
                return nError;

            case 12:
                ThrowHResult(-2147024882);
                ThrowHResult(-2147024809);
                return nError;

            case 22:
            case 34:
                ThrowHResult(-2147024809);
                return nError;

            default:
                ThrowHResult(-2147467259);
                return 0;
        }
    }

    /// <summary>
    /// Copies _N bytes from _S2 into _S1, whose capacity is _S1max, through CopyBytesChecked, then
    /// maps the result code the same way as CrtErrorCheck: 0 and 80 pass silently and other codes
    /// go to ThrowHResult.
    /// </summary>
    internal static void
    CheckedMemCopy(void* _S1, uint _S1max, void* _S2, uint _N)
    {
        switch (CopyBytesChecked(_S1, _S1max, _S2, _N))
        {
            case 0:
            case 80:
                break;

            case 12:
                ThrowHResult(-2147024882);
                ThrowHResult(-2147024809);
                ThrowHResult(-2147467259);
                break;

            case 22:
            case 34:
                ThrowHResult(-2147024809);
                ThrowHResult(-2147467259);
                break;

            default:
                ThrowHResult(-2147467259);
                break;
        }
    }

    /// <summary>
    /// VariantClear releases whatever the variant owns; its result code is discarded here.
    /// </summary>
    internal static void
    Destroy(ATL.CComVariant* a)
    {
        VariantClear((tagVARIANT*)a);
    }

    /// <summary>
    /// Self-assignment is skipped; otherwise VariantCopy clears the destination and then makes a
    /// deep copy of the source into it.
    /// </summary>
    internal static ATL.CComVariant*
    Assign(ATL.CComVariant* a, ATL.CComVariant* varSrc)
    {
        if (a != varSrc)
        {
            int hr = VariantCopy((tagVARIANT*)a, (tagVARIANT*)varSrc);

            // On a failed copy the destination is set to type 10 holding the failure code before
            // ThrowHResult raises it, so the variant never keeps half-copied content.
            if (hr < 0)
            {
                *(short*)a = 10;
                *(int*)((byte*)a + 8) = hr;

                ThrowHResult(hr);
            }
        }

        return a;
    }

    internal static int
    Clear(ATL.CComVariant* a)
    {
        return VariantClear((tagVARIANT*)a);
    }

    /// <summary>
    /// Moves ownership from pSrc into this variant: this variant is cleared, the 16 bytes of pSrc
    /// are copied raw without any AddRef, and the type word of pSrc is zeroed so only this variant
    /// owns the data. A null pSrc returns a failure code, the same pointer returns 0 unchanged, and
    /// a failed clear is returned with nothing copied.
    /// </summary>
    internal static int
    Attach(ATL.CComVariant* a, tagVARIANT* pSrc)
    {
        if (pSrc == null)
        {
            return -2147024809;
        }

        int hr = 0;

        if ((void*)a != (void*)pSrc)
        {
            hr = VariantClear((tagVARIANT*)a);

            if (hr >= 0)
            {
                switch (CopyBytesChecked((void*)a, 16u, (void*)pSrc, 16u))
                {
                    case 0:
                    case 80:
                        break;

                    case 12:
                        ThrowHResult(-2147024882);
                        ThrowHResult(-2147024809);
                        break;

                    case 22:
                    case 34:
                        ThrowHResult(-2147024809);
                        break;

                    default:
                        ThrowHResult(-2147467259);
                        return hr;
                }

                *(short*)pSrc = 0;
                // After the move the result is reported as 0 whatever code the clear returned.
                hr = 0;
            }
        }

        return hr;
    }

    /// <summary>
    /// Mirror of Attach: pDest is cleared, this variant's 16 bytes are copied into it raw, and this
    /// variant's type word is zeroed so only pDest owns the data. A null pDest returns a different
    /// failure code from the one Attach uses.
    /// </summary>
    internal static int
    Detach(ATL.CComVariant* a, tagVARIANT* pDest)
    {
        if (pDest == null)
        {
            return -2147467261;
        }

        int hr = VariantClear(pDest);

        if (hr >= 0)
        {
            switch (CopyBytesChecked((void*)pDest, 16u, (void*)a, 16u))
            {
                case 0:
                case 80:
                    break;

                case 12:
                    ThrowHResult(-2147024882);
                    ThrowHResult(-2147024809);
                    break;

                case 22:
                case 34:
                    ThrowHResult(-2147024809);
                    break;

                default:
                    ThrowHResult(-2147467259);
                    return hr;
            }

            *(short*)a = 0;
            hr = 0;
        }

        return hr;
    }

    internal static void*
    Allocate(uint _Bytes)
    {
        return @new(_Bytes);
    }

    internal static void
    ResetContainer(std._Container_base0* a)
    {
    }

    internal static void
    AllocateProxy(std._Container_base0* a, std._Fake_allocator* allocator)
    {
    }

    /// <summary>
    /// Writes 0 to the count and still returns a failure code, so callers that check the result see
    /// a failure.
    /// </summary>
    internal static int
    GetTypeInfoCount(CGlobalDispatch* a, uint* pctinfo)
    {
        *pctinfo = 0;

        return -2147467263;
    }

    /// <summary>
    /// pTInfo is never written; index 0 and every other index get different failure codes.
    /// </summary>
    internal static int
    GetTypeInfo(CGlobalDispatch* a, uint iTInfo, uint lcid, ITypeInfo** ppTInfo)
    {
        if (iTInfo == 0)
        {
            return -2147467263;
        }
        else
        {
            return -2147352565;
        }
    }

    /// <summary>
    /// The vector's first word is its start address held as an int, and each element is 4 bytes;
    /// with the start at 0x1000 and _Pos 3, the address returned is 0x100C.
    /// </summary>
    internal static BasicString*
    _GetBuffer(std.StringVector* a, uint _Pos)
    {
        return (BasicString*)((nint)(*(int*)a + (_Pos << 2)));
    }

    internal static uint
    _GetBufferLength(std.StringVector* a)
    {
        // Subtraction binds tighter than the shift, so this computes (end - start) >> 2; with the
        // start at 0x1000 and the end at 0x1010 the length is 4.
        return (*(uint*)((nint)a + 4) - *(uint*)a >> 2);
    }

    internal static void
    _DestructBuffer(std.StringVector* a, BasicString* _Val)
    {
        dqx(a, _Val);
    }

    internal static void
    _DestructBuffer(std.StringVector* a)
    {
        dqs(a);
    }

    /// <summary>
    /// Zeroes the three words at offsets 0, 4 and 8, so a new vector has start equal to end and
    /// _GetBufferLength returns 0.
    /// </summary>
    internal static std.StringVector*
    Construct(std.StringVector* a)
    {
        *(int*)a = 0;
        *(int*)((nint)a + 4) = 0;
        *(int*)((nint)a + 8) = 0;

        return a;
    }

    /// <summary>
    /// The handle's target is the weak-reference wrapper itself, which the root holds strongly;
    /// before SetTarget this returns null.
    /// </summary>
    [SecuritySafeCritical]
    internal static ixrinia.Utilities.WeakReference<ixrinia.Runtime.IGlobalObjectCollection>
    GetTarget(WeakGlobalsRoot* a)
    {
        GCHandle handle = GCHandle.FromIntPtr(*(IntPtr*)a);

        return (ixrinia.Utilities.WeakReference<ixrinia.Runtime.IGlobalObjectCollection>)handle.Target;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static WeakGlobalsRoot*
    SetTarget(WeakGlobalsRoot* a, ixrinia.Utilities.WeakReference<ixrinia.Runtime.IGlobalObjectCollection> t)
    {
        // Retargets the handle made by Construct; the stored IntPtr is left unchanged.
        GCHandle handle = GCHandle.FromIntPtr(*(IntPtr*)a);
        handle.Target = t;

        return a;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void
    Free(WeakGlobalsRoot* a)
    {
        // Releases the handle and zeroes the slot; the wrapper becomes collectable once no other
        // reference to it remains.
        GCHandle handle = GCHandle.FromIntPtr(*(IntPtr*)a);
        handle.Free();
        *(IntPtr*)a = IntPtr.Zero;
    }

    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal static WeakGlobalsRoot*
    Construct(WeakGlobalsRoot* a)
    {
        *(IntPtr*)a = GCHandle.ToIntPtr(GCHandle.Alloc(null));

        return a;
    }

    /// <summary>
    /// Same handle read as the globals root; the cast expects the weak converter reference type.
    /// </summary>
    [SecuritySafeCritical]
    internal static ixrinia.Utilities.WeakReference<ConvertValue>
    GetTarget(WeakConverterRoot* a)
    {
        GCHandle handle = GCHandle.FromIntPtr(*(IntPtr*)a);

        return (ixrinia.Utilities.WeakReference<ConvertValue>)handle.Target;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static WeakConverterRoot*
    SetTarget(WeakConverterRoot* a, ixrinia.Utilities.WeakReference<ConvertValue> t)
    {
        // Retargets the existing handle in place; Construct must have run first, or FromIntPtr
        // receives a zero or invalid value.
        GCHandle handle = GCHandle.FromIntPtr(*(IntPtr*)a);
        handle.Target = t;

        return a;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void
    Free(WeakConverterRoot* a)
    {
        GCHandle handle = GCHandle.FromIntPtr(*(IntPtr*)a);
        handle.Free();
        *(IntPtr*)a = IntPtr.Zero;
    }

    /// <summary>
    /// Starts with a null target, so GetTarget returns null until SetTarget is called.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal static WeakConverterRoot*
    Construct(WeakConverterRoot* a)
    {
        *(IntPtr*)a = GCHandle.ToIntPtr(GCHandle.Alloc(null));

        return a;
    }

    /// <summary>
    /// Same handle read as the other weak roots, cast to the weak dispatcher reference type.
    /// </summary>
    [SecuritySafeCritical]
    internal static ixrinia.Utilities.WeakReference<ixrinia.Utilities.IDispatcher>
    GetTarget(WeakDispatcherRoot* a)
    {
        GCHandle handle = GCHandle.FromIntPtr(*(IntPtr*)a);

        return (ixrinia.Utilities.WeakReference<ixrinia.Utilities.IDispatcher>)handle.Target;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static WeakDispatcherRoot*
    SetTarget(WeakDispatcherRoot* a, ixrinia.Utilities.WeakReference<ixrinia.Utilities.IDispatcher> t)
    {
        GCHandle handle = GCHandle.FromIntPtr(*(IntPtr*)a);
        handle.Target = t;

        return a;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void
    Free(WeakDispatcherRoot* a)
    {
        // Releases the handle and zeroes the slot, leaving the root unusable until it is
        // constructed again.
        GCHandle handle = GCHandle.FromIntPtr(*(IntPtr*)a);
        handle.Free();
        *(IntPtr*)a = IntPtr.Zero;
    }

    /// <summary>
    /// Allocates a fresh strong handle with no target; calling this on a root that already holds a
    /// handle overwrites that handle without freeing it.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal static WeakDispatcherRoot*
    Construct(WeakDispatcherRoot* a)
    {
        *(IntPtr*)a = GCHandle.ToIntPtr(GCHandle.Alloc(null));

        return a;
    }

    /// <summary>
    /// Reads the handle stored by a previous Construct on this root and casts its target to the
    /// weak factory reference type; a root that was never given a target returns null.
    /// </summary>
    [SecuritySafeCritical]
    internal static ixrinia.Utilities.WeakReference<ixrinia.Objects.InvokeHelperFactory>
    GetTarget(WeakFactoryRoot* a)
    {
        GCHandle handle = GCHandle.FromIntPtr(*(IntPtr*)a);

        return (ixrinia.Utilities.WeakReference<ixrinia.Objects.InvokeHelperFactory>)handle.Target;
    }
}
