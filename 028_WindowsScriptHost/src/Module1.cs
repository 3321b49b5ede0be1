/*
 * Helper routines that give native-layout structs their constructors, destructors, accessors and
 * COM callbacks. Most take a raw pointer and read or write fields at fixed byte offsets, with
 * pointers, handles and counts stored as 32-bit ints. The groups cover single-slot COM interface
 * pointers, BSTR and VARIANT wrappers that raise negative HRESULTs, critical-section setup, and
 * GCHandle slots that let native structs hold managed strings and weak references. A Construct
 * call must come before the matching Get, Set or Destruct on the same struct, and Destruct frees
 * the resource and zeroes the slot. The script-site and debugger methods answer host callbacks;
 * the local site passes state changes to a ScriptRuntime that the factory stored through a handle
 * slot.
 */
using ATL;
using ixrinia.Objects;
using ixrinia.Runtime;
using ixrinia.Utilities;
using ixrinia.Utilities.Win32;
using ixrinia.WindowsScriptHost;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

internal partial class Module1
{
    /// <summary>
    /// Placement form of new: the object is built in storage the caller already owns, so size is
    /// ignored and _Where comes back as the result.
    /// </summary>
    internal static unsafe void* @new(uint size, void* _Where, ac.__clr_placement_new_t placement)
    {
        return _Where;
    }

    /// <summary>
    /// Hands the two-word exception slot to __ExceptionPtrDestroy, which releases whatever it
    /// refers to.
    /// </summary>
    internal static unsafe void ExceptionPtrDestruct(std.exception_ptr* pThis)
    {
        __ExceptionPtrDestroy((void*)pThis);
    }

    /// <summary>
    /// Both 4-byte words of the destination are zeroed first so __ExceptionPtrCopy starts from an
    /// empty slot rather than stack garbage, then the source reference is copied in.
    /// </summary>
    [SpecialName]
    internal static unsafe std.exception_ptr* ExceptionPtrCopyConstruct(std.exception_ptr* pThis, std.exception_ptr* _Rhs)
    {
        *(int*)pThis = 0;
        *(int*)((nint)pThis + 4) = 0;
        __ExceptionPtrCopy((void*)pThis, (void*)_Rhs);
        return pThis;
    }

    /// <summary>
    /// Copies no fields and returns the destination as it stands.
    /// </summary>
    [SpecialName]
    internal static unsafe std.bh* BhCopyConstruct(std.bh* pThis, std.bh* other)
    {
        return pThis;
    }

    /// <summary>
    /// Copies only the first word from _Right and clears the second word, so the new iterator takes
    /// the same first field but starts with an empty second field.
    /// </summary>
    [SpecialName]
    internal static unsafe std._Iterator_base12* IteratorBaseCopyConstruct(std._Iterator_base12* pThis, std._Iterator_base12* _Right)
    {
        *(int*)((nint)pThis + 4) = 0;
        *(int*)pThis = *(int*)_Right;
        return pThis;
    }

    /// <summary>
    /// Assignment copies just the first word; the second word of the destination is left unchanged.
    /// </summary>
    internal static unsafe std._Iterator_base12* IteratorBaseAssign(std._Iterator_base12* pThis, std._Iterator_base12* _Right)
    {
        *(int*)pThis = *(int*)_Right;
        return pThis;
    }

    /// <summary>
    /// Any negative HRESULT goes to _com_issue_error; zero and positive codes pass silently. For
    /// example hr = 1 returns, while hr = -1 raises.
    /// </summary>
    internal static void ComCheckError(int hr)
    {
        if (hr < 0)
        {
            _com_issue_error(hr);
        }
    }

    /// <summary>
    /// VariantInit runs first because VariantCopy clears the destination before copying, and
    /// clearing uninitialized memory would act on garbage fields.
    /// </summary>
    [SpecialName]
    internal static unsafe _variant_t* VariantCopyConstruct(_variant_t* pThis, _variant_t* varSrc)
    {
        VariantInit((tagVARIANT*)(void*)pThis);
        int hr = VariantCopy((tagVARIANT*)(void*)pThis, (tagVARIANT*)(void*)varSrc);
        // A failed copy raises through _com_issue_error; the destination has only been
        // initialized, so nothing needs freeing.
        if (hr < 0)
        {
            _com_issue_error(hr);
        }
        return pThis;
    }

    /// <summary>
    /// Destroys the stored callable target; the object's own storage is not released here.
    /// </summary>
    internal static unsafe void FunctionDestruct(std.Function* pThis)
    {
        FuncClassDestroyTarget((std.FuncClass*)(void*)pThis);
    }

    /// <summary>
    /// Destroys the target, then frees the 40-byte object only when bit 0 of flags is set. With
    /// flags = 1 the memory is released; with flags = 0 only the target is destroyed, as for an
    /// object whose storage the caller keeps.
    /// </summary>
    internal static unsafe void* FunctionScalarDeletingDestruct(std.Function* pThis, uint flags)
    {
        FuncClassDestroyTarget((std.FuncClass*)(void*)pThis);
        if ((flags & 1u) != 0u)
        {
            delete((void*)pThis, 40u);
        }
        // pThis is returned even after it was freed; callers may only compare it, never
        // dereference it.
        return (void*)pThis;
    }

    internal static unsafe void FuncClassDestruct(std.FuncClass* pThis)
    {
        FuncClassDestroyTarget(pThis);
    }

    /// <summary>
    /// The implementation pointer lives at offset 36; 0 there means no target is held.
    /// </summary>
    internal static unsafe std.FuncImpl* FuncClassGetImpl(std.FuncClass* pThis)
    {
        return (std.FuncImpl*)(*(int*)((nint)pThis + 36u));
    }

    /// <summary>
    /// Reports true when the slot at offset 36 is 0, the state FuncClassConstruct sets up.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool FuncClassEmpty(std.FuncClass* pThis)
    {
        return (byte)((*(int*)((nint)pThis + 36u) == 0) ? 1 : 0) != 0;
    }

    internal static unsafe std.FuncClass* FuncClassConstruct(std.FuncClass* pThis)
    {
        *(int*)((nint)pThis + 36u) = 0;
        return pThis;
    }

    /// <summary>
    /// Stores the pointer truncated to a 32-bit int, matching how every other pointer field in
    /// these structs is held.
    /// </summary>
    internal static unsafe void FuncClassSetImpl(std.FuncClass* pThis, std.FuncImpl* _Ptr)
    {
        *(int*)((nint)pThis + 36u) = (int)(nint)_Ptr;
    }

    /// <summary>
    /// True when the implementation pointer equals the object's own address, which distinguishes a
    /// target stored inside the object from one allocated elsewhere.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool FuncClassIsLocal(std.FuncClass* pThis)
    {
        return (byte)((*(int*)((nint)pThis + 36u) == (nint)pThis) ? 1 : 0) != 0;
    }

    internal static unsafe void* @new(uint size, void* _Where, e.__clr_placement_new_t placement)
    {
        return _Where;
    }

    /// <summary>
    /// Compares the two 16-byte GUIDs as four 32-bit words and returns 1 only when all four match;
    /// any differing word gives 0.
    /// </summary>
    internal static unsafe int InlineIsEqualGUID(_GUID* rguid1, _GUID* rguid2)
    {
        int result;
        if (*(int*)rguid1 == *(int*)rguid2 && *(int*)((nint)rguid1 + 4) == *(int*)((nint)rguid2 + 4) && *(int*)((nint)rguid1 + 8) == *(int*)((nint)rguid2 + 8) && *(int*)((nint)rguid1 + 12) == *(int*)((nint)rguid2 + 12))
        {
            result = 1;
        }
        else
        {
            result = 0;
        }
        return result;
    }

    /// <summary>
    /// Positive Win32 codes keep their low 16 bits and are tagged into the 0x8007xxxx failure
    /// range; zero and values already negative as int pass unchanged. For example x = 5 gives
    /// 0x80070005, and x = 0 stays 0.
    /// </summary>
    internal static int HRESULT_FROM_WIN32(uint x)
    {
        uint num = (((int)x <= 0) ? x : (x & 0xFFFF | 0x80070000u));
        return (int)num;
    }

    /// <summary>
    /// Returns the destination unchanged and never reads text; every ConstructFromString overload
    /// below has this same shape.
    /// </summary>
    internal static unsafe ey* ConstructFromString(ey* pThis, char* text)
    {
        return pThis;
    }

    internal static unsafe fa* ConstructFromString(fa* pThis, char* text)
    {
        return pThis;
    }

    internal static unsafe fc* ConstructFromString(fc* pThis, char* text)
    {
        return pThis;
    }

    internal static unsafe fe* ConstructFromString(fe* pThis, char* text)
    {
        return pThis;
    }

    internal static unsafe fg* ConstructFromString(fg* pThis, char* text)
    {
        return pThis;
    }

    internal static unsafe fi* ConstructFromString(fi* pThis, char* text)
    {
        return pThis;
    }

    internal static unsafe fk* ConstructFromString(fk* pThis, char* text)
    {
        return pThis;
    }

    internal static unsafe fm* ConstructFromString(fm* pThis, char* text)
    {
        return pThis;
    }

    internal static unsafe fo* ConstructFromString(fo* pThis, char* text)
    {
        return pThis;
    }

    internal static unsafe fq* ConstructFromString(fq* pThis, char* text)
    {
        return pThis;
    }

    internal static unsafe fs* ConstructFromString(fs* pThis, char* text)
    {
        return pThis;
    }

    internal static unsafe fu* ConstructFromString(fu* pThis, char* text)
    {
        return pThis;
    }

    internal static unsafe fw* ConstructFromString(fw* pThis, char* text)
    {
        return pThis;
    }

    internal static unsafe fy* ConstructFromString(fy* pThis, char* text)
    {
        return pThis;
    }

    internal static unsafe ga* ConstructFromString(ga* pThis, char* text)
    {
        return pThis;
    }

    internal static unsafe gc* ConstructFromString(gc* pThis, char* text)
    {
        return pThis;
    }

    internal static unsafe ge* ConstructFromString(ge* pThis, char* text)
    {
        return pThis;
    }

    internal static unsafe gg* ConstructFromString(gg* pThis, char* text)
    {
        return pThis;
    }

    internal static unsafe gi* ConstructFromString(gi* pThis, char* text)
    {
        return pThis;
    }

    internal static unsafe gk* ConstructFromString(gk* pThis, char* text)
    {
        return pThis;
    }

    internal static unsafe gm* ConstructFromString(gm* pThis, char* text)
    {
        return pThis;
    }

    internal static unsafe go* ConstructFromString(go* pThis, char* text)
    {
        return pThis;
    }

    internal static unsafe gq* ConstructFromString(gq* pThis, char* text)
    {
        return pThis;
    }

    /// <summary>
    /// Stores the HRESULT as the exception's first and only written field.
    /// </summary>
    internal static unsafe CAtlException* AtlExceptionConstruct(CAtlException* pThis, int hr)
    {
        *(int*)pThis = hr;
        return pThis;
    }

    /// <summary>
    /// Empty on purpose for this layout: tearing down the section is left to CriticalSectionTerm.
    /// </summary>
    internal static unsafe void CriticalSectionDestruct(CComCriticalSection* pThis)
    {
    }

    /// <summary>
    /// Returns 0 on success; when InitializeCriticalSectionCore reports failure by returning 0, the
    /// thread's last Win32 error is converted to an HRESULT.
    /// </summary>
    internal static unsafe int CriticalSectionInit(CComCriticalSection* pThis)
    {
        int result = 0;
        if (InitializeCriticalSectionCore((_RTL_CRITICAL_SECTION*)(void*)pThis, 0u, 0u) == 0)
        {
            uint lastError = GetLastError();
            // Same mapping as HRESULT_FROM_WIN32, done inline: a last error of 8 becomes
            // 0x80070008, while 0 stays 0 and so would read as success.
            uint hr = (((int)lastError <= 0) ? lastError : (lastError & 0xFFFF | 0x80070000u));
            result = (int)hr;
        }
        return result;
    }

    /// <summary>
    /// Deletes the section unconditionally and always reports success, so it must only be called on
    /// a section that CriticalSectionInit set up.
    /// </summary>
    internal static unsafe int CriticalSectionTerm(CComCriticalSection* pThis)
    {
        DeleteCriticalSection((_RTL_CRITICAL_SECTION*)(void*)pThis);
        return 0;
    }

    /// <summary>
    /// The module instance handle is read from offset 4.
    /// </summary>
    internal static unsafe HINSTANCE__* BaseModuleGetInstance(CAtlBaseModule* pThis)
    {
        return (HINSTANCE__*)(*(int*)((nint)pThis + 4u));
    }

    /// <summary>
    /// Builds the copy through ComBstrCopy and stores it before checking, so a failed allocation
    /// leaves a null string in the destination when the exception is raised.
    /// </summary>
    [SpecialName]
    internal static unsafe CComBSTR* ComBstrCopyConstruct(CComBSTR* pThis, CComBSTR* src)
    {
        char* ptr = ComBstrCopy(src);
        *(int*)pThis = (int)(nint)ptr;
        // A null source legitimately yields a null copy; only a non-null source that produced null
        // counts as an allocation failure.
        bool sourceIsNull = *(int*)src == 0;
        if (!sourceIsNull && (nint)ptr == 0)
        {
            ThrowHResult(-2147024882);
        }
        return pThis;
    }

    /// <summary>
    /// A null string copies to null. Otherwise the byte length of the source is measured and a
    /// string of that many bytes is allocated from it, so embedded zero characters are kept.
    /// </summary>
    internal static unsafe char* ComBstrCopy(CComBSTR* pThis)
    {
        uint num = (uint)(*(int*)pThis);
        if (num == 0u)
        {
            return null;
        }
        if (num != 0)
        {
            return SysAllocStringByteLen(*(int*)pThis, SysStringByteLen(num));
        }
        // Reached only if the stored word is both nonzero and zero, which the two checks above
        // rule out.
        return SysAllocStringByteLen(null, 0u);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ComBstrIsNull(CComBSTR* pThis)
    {
        return (byte)((*(int*)pThis == 0) ? 1 : 0) != 0;
    }

    /// <summary>
    /// Frees the stored string; the word is not zeroed, so the wrapper must not be used or
    /// destroyed again afterwards.
    /// </summary>
    internal static unsafe void ComBstrDestruct(CComBSTR* pThis)
    {
        SysFreeString(*(int*)pThis);
    }

    /// <summary>
    /// The type word at offset 0 is set to 0 so VariantCopy sees an empty destination and clears
    /// nothing.
    /// </summary>
    [SpecialName]
    internal static unsafe CComVariant* ComVariantCopyConstruct(CComVariant* pThis, CComVariant* varSrc)
    {
        *(short*)pThis = 0;
        int varResult = VariantCopy((tagVARIANT*)(void*)pThis, (tagVARIANT*)(void*)varSrc);
        // On failure the destination is left holding type tag 10 with the failure code at offset 8
        // before ThrowHResult raises, so it never keeps a half-copied value.
        if (varResult < 0)
        {
            *(short*)pThis = 10;
            *(int*)((nint)pThis + 8) = varResult;
            ThrowHResult(varResult);
        }
        return pThis;
    }

    /// <summary>
    /// Returns VariantCopy's HRESULT to the caller instead of raising; VariantCopy clears the
    /// existing contents of pThis first.
    /// </summary>
    internal static unsafe int ComVariantCopy(CComVariant* pThis, tagVARIANT* pSrc)
    {
        return VariantCopy((tagVARIANT*)(void*)pThis, pSrc);
    }

    /// <summary>
    /// Same copy as ComVariantCopy but raises on failure, after marking the destination with tag 10
    /// and the failure code as the copy constructor does.
    /// </summary>
    internal static unsafe void ComVariantInternalCopy(CComVariant* pThis, tagVARIANT* pSrc)
    {
        int varResult = VariantCopy((tagVARIANT*)(void*)pThis, pSrc);
        if (varResult < 0)
        {
            *(short*)pThis = 10;
            *(int*)((nint)pThis + 8) = varResult;
            ThrowHResult(varResult);
        }
    }

    /// <summary>
    /// Move: the handle is taken from h and h is zeroed, so exactly one wrapper owns the handle
    /// afterwards.
    /// </summary>
    [SpecialName]
    internal static unsafe CHandle* HandleMoveConstruct(CHandle* pThis, CHandle* h)
    {
        void* ptr = (void*)(*(int*)h);
        *(int*)h = 0;
        *(int*)pThis = (int)(nint)ptr;
        return pThis;
    }

    /// <summary>
    /// Overwrites the stored handle without closing the previous one; any old handle must have been
    /// detached or closed before this call.
    /// </summary>
    internal static unsafe void HandleAttach(CHandle* pThis, void* h)
    {
        *(int*)pThis = (int)(nint)h;
    }

    /// <summary>
    /// Gives up ownership: returns the handle and leaves 0 behind, so the wrapper will not act on
    /// it again.
    /// </summary>
    internal static unsafe void* HandleDetach(CHandle* pThis)
    {
        int result = *(int*)pThis;
        *(int*)pThis = 0;
        return (void*)(nint)result;
    }

    /// <summary>
    /// Moves all three words, the key at 0, the value at 4 and the transaction manager pointer at
    /// 8, and clears them in the source so only the destination refers to the key.
    /// </summary>
    [SpecialName]
    internal static unsafe CRegKey* RegKeyMoveConstruct(CRegKey* pThis, CRegKey* key)
    {
        uint num = (uint)(*(int*)((nint)key + 4));
        CAtlTransactionManager* ptr = (CAtlTransactionManager*)(*(int*)((nint)key + 8));
        HKEY__* result = (HKEY__*)(*(int*)key);
        *(int*)key = 0;
        *(int*)((nint)key + 4) = 0;
        *(int*)((nint)key + 8) = 0;
        *(int*)pThis = (int)(nint)result;
        *(int*)((nint)pThis + 4) = (int)num;
        *(int*)((nint)pThis + 8) = (int)(nint)ptr;
        return pThis;
    }

    /// <summary>
    /// Returns the key handle and zeroes all three words, so the wrapper no longer refers to the
    /// key or its transaction manager.
    /// </summary>
    internal static unsafe HKEY__* RegKeyDetach(CRegKey* pThis)
    {
        int num = *(int*)pThis;
        *(int*)pThis = 0;
        *(int*)((nint)pThis + 4) = 0;
        *(int*)((nint)pThis + 8) = 0;
        return (HKEY__*)(nint)num;
    }

    /// <summary>
    /// Takes a raw key and resets the fields at 4 and 8 to 0; a key held before is overwritten, not
    /// closed.
    /// </summary>
    internal static unsafe void RegKeyAttach(CRegKey* pThis, HKEY__* hKey)
    {
        *(int*)pThis = (int)(nint)hKey;
        *(int*)((nint)pThis + 4) = 0;
        *(int*)((nint)pThis + 8) = 0;
    }

    internal static unsafe IUnknown* InterfaceConstruct(IUnknown* pThis)
    {
        return pThis;
    }

    /// <summary>
    /// Rejects a null pointer or a struct whose leading int is not 44 with a failure HRESULT,
    /// before any field is written.
    /// </summary>
    internal static unsafe int WinModuleInit(_ATL_WIN_MODULE70* pWinModule)
    {
        if (pWinModule == null)
        {
            return -2147024809;
        }
        if (*(int*)pWinModule != 44)
        {
            return -2147024809;
        }
        *(int*)((nint)pWinModule + 28) = 0;
        return CriticalSectionInit((CComCriticalSection*)((nint)pWinModule + 4));
    }

    /// <summary>
    /// Zeroes the first word, the counter that later reference-count code starts from.
    /// </summary>
    internal static unsafe CComObjectRootBase* ObjectRootBaseConstruct(CComObjectRootBase* pThis)
    {
        *(int*)pThis = 0;
        return pThis;
    }

    internal static unsafe void ObjectRootBaseDestruct(CComObjectRootBase* pThis)
    {
    }

    /// <summary>
    /// Frees the string held in the first word of the name-to-id entry.
    /// </summary>
    internal static unsafe void StringDispIdDestruct(CComTypeInfoHolder.stringdispid* pThis)
    {
        SysFreeString(*(int*)pThis);
    }

    /// <summary>
    /// The managed string is kept in a GCHandle slot at offset 8 of the native string struct.
    /// </summary>
    internal static unsafe string BasicAnsiStringGetManaged(BasicAnsiString* pThis)
    {
        return GcRootGet((StringRoot*)((nint)pThis + 8));
    }

    internal static unsafe hp* InterfaceConstruct(hp* pThis)
    {
        return pThis;
    }

    internal static unsafe ISupportErrorInfo* InterfaceConstruct(ISupportErrorInfo* pThis)
    {
        return pThis;
    }

    internal static unsafe IDispatch* InterfaceConstruct(IDispatch* pThis)
    {
        return pThis;
    }

    internal static unsafe IQueryNewlookObject* InterfaceConstruct(IQueryNewlookObject* pThis)
    {
        return pThis;
    }

    /// <summary>
    /// Each ObjDispatch method returns the same fixed failure HRESULT and writes none of its out
    /// parameters, so callers must not read pctinfo, ppTInfo, rgDispId, pVarResult or pObject
    /// afterwards.
    /// </summary>
    internal static unsafe int ObjDispatchGetTypeInfoCount(CObjDispatchBase* pThis, uint* pctinfo)
    {
        return -2147467263;
    }

    internal static unsafe int ObjDispatchGetTypeInfo(CObjDispatchBase* pThis, uint iTInfo, uint lcid, ITypeInfo** ppTInfo)
    {
        return -2147467263;
    }

    internal static unsafe int ObjDispatchGetIDsOfNames(CObjDispatchBase* pThis, _GUID* riid, char** rgszNames, uint cNames, uint lcid, int* rgDispId)
    {
        return -2147467263;
    }

    internal static unsafe int ObjDispatchInvoke(CObjDispatchBase* pThis, int dispIdMember, _GUID* riid, uint lcid, ushort wFlags, tagDISPPARAMS* pDispParams, tagVARIANT* pVarResult, tagEXCEPINFO* pExcepInfo, uint* puArgErr)
    {
        return -2147467263;
    }

    internal static unsafe int ObjDispatchGetObject(CObjDispatchBase* pThis, int** pObject)
    {
        return -2147467263;
    }

    /// <summary>
    /// Releases the GCHandle stored in the slot and zeroes the slot, so the slot must not be read
    /// or freed again without a new GcRootConstruct.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void GcRootDestruct(DispatcherRoot* pThis)
    {
        // The slot holds the handle's value as a 32-bit int; it is widened back to IntPtr and
        // converted to a GCHandle to reach the managed object.
        IntPtr intPtr = new IntPtr(*(int*)pThis);

        GCHandle handle = (GCHandle)intPtr;
        handle.Free();
        *(int*)pThis = 0;
    }

    /// <summary>
    /// Allocates a GCHandle whose target starts as null and stores its value in the slot; GcRootSet
    /// later fills the target without allocating again.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal static unsafe DispatcherRoot* GcRootConstruct(DispatcherRoot* pThis)
    {
        IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
        *(int*)pThis = (int)intPtr.ToPointer();
        return pThis;
    }

    /// <summary>
    /// Casts the handle's target to string; it is null until GcRootSet has stored a value.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe string GcRootGet(StringRoot* pThis)
    {
        IntPtr intPtr = new IntPtr(*(int*)pThis);

        GCHandle handle = (GCHandle)intPtr;
        return (string)handle.Target;
    }

    /// <summary>
    /// Replaces the target of the existing handle, so no handle is allocated or freed here.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe StringRoot* GcRootSet(StringRoot* pThis, string t)
    {
        IntPtr intPtr = new IntPtr(*(int*)pThis);

        GCHandle handle = (GCHandle)intPtr;
        handle.Target = t;
        return pThis;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void GcRootDestruct(StringRoot* pThis)
    {
        IntPtr intPtr = new IntPtr(*(int*)pThis);

        GCHandle handle = (GCHandle)intPtr;
        handle.Free();
        *(int*)pThis = 0;
    }

    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal static unsafe StringRoot* GcRootConstruct(StringRoot* pThis)
    {
        IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
        *(int*)pThis = (int)intPtr.ToPointer();
        return pThis;
    }

    /// <summary>
    /// Bounds-checked access: the count is read from offset 4 and the element address is base plus
    /// index times 2. With base 0x1000, count 5 and index 3 the result is 0x1006; index 5 or -1 is
    /// out of range and raises.
    /// </summary>
    internal static unsafe ushort* SimpleArrayGetAt(UShortSimpleArray* pThis, int nIndex)
    {
        if (nIndex >= 0 && nIndex < *(int*)((nint)pThis + 4u))
        {
            return (ushort*)(nIndex * 2 + *(int*)pThis);
        }
        ThrowHResult(-2147483637);
        return null;
    }

    /// <summary>
    /// Frees the buffer only when one was allocated, then zeroes the count at offset 4 and the
    /// field at offset 8, leaving the array empty and reusable.
    /// </summary>
    internal static unsafe void SimpleArrayRemoveAll(UShortSimpleArray* pThis)
    {
        uint num = (uint)(*(int*)pThis);
        if (num != 0)
        {
            free(num);
            *(int*)pThis = 0;
        }
        *(int*)((nint)pThis + 4u) = 0;
        *(int*)((nint)pThis + 8u) = 0;
    }

    internal static unsafe int SimpleArrayGetSize(UShortSimpleArray* pThis)
    {
        return *(int*)((nint)pThis + 4u);
    }

    /// <summary>
    /// All three words start at 0, so a new array has no buffer and RemoveAll on it frees nothing.
    /// </summary>
    internal static unsafe UShortSimpleArray* SimpleArrayConstruct(UShortSimpleArray* pThis)
    {
        *(int*)pThis = 0;
        *(int*)((nint)pThis + 4u) = 0;
        *(int*)((nint)pThis + 8u) = 0;
        return pThis;
    }

    internal static unsafe void SimpleArrayDestruct(UShortSimpleArray* pThis)
    {
        SimpleArrayRemoveAll(pThis);
    }

    internal static unsafe void* @new(uint size, void* _Where, ai.__clr_placement_new_t placement)
    {
        return _Where;
    }

    /// <summary>
    /// Returns the same pointer: no conversion is done here, so the result shares the caller's
    /// buffer and lifetime.
    /// </summary>
    internal static unsafe char* OLE2CT(char* lp)
    {
        return lp;
    }

    /// <summary>
    /// The flag byte at offset 24 is set only after a successful init, so it records whether the
    /// section was actually initialized; on failure it is left untouched and the error code is
    /// returned.
    /// </summary>
    internal static unsafe int SafeDeleteCriticalSectionInit(CComSafeDeleteCriticalSection* pThis)
    {
        int num = CriticalSectionInit((CComCriticalSection*)pThis);
        if (num >= 0)
        {
            *((sbyte*)pThis + 24) = 1;
        }
        return num;
    }

    /// <summary>
    /// Returns 1 only when the four 32-bit words of the GUID equal the fixed constants in the
    /// comparison, otherwise 0.
    /// </summary>
    internal static unsafe int IsEqualUnknownIID(_GUID* rguid1)
    {
        int result;
        if (*(int*)rguid1 == 0 && *(int*)((nint)rguid1 + 4) == 0 && *(int*)((nint)rguid1 + 8) == 192 && *(int*)((nint)rguid1 + 12) == 1174405120)
        {
            result = 1;
        }
        else
        {
            result = 0;
        }
        return result;
    }

    internal static unsafe int ObjectRootBaseFinalConstruct(CComObjectRootBase* pThis)
    {
        return 0;
    }

    /// <summary>
    /// Delegates the lookup to QueryInterfaceFromMap, which resolves iid against the interface map
    /// in pEntries and writes ppvObject.
    /// </summary>
    internal static unsafe int ObjectRootBaseInternalQueryInterface(void* pThis, _ATL_INTMAP_ENTRY* pEntries, _GUID* iid, void** ppvObject)
    {
        return QueryInterfaceFromMap(pThis, pEntries, iid, ppvObject);
    }

    internal static unsafe void ObjectRootBaseSetVoid(CComObjectRootBase* pThis, void* pv)
    {
    }

    /// <summary>
    /// Construction and release hooks for the base site do no extra work; FinalConstruct always
    /// reports success.
    /// </summary>
    internal static unsafe int ScriptSiteFinalConstruct(CActiveScriptSite* pThis)
    {
        return 0;
    }

    internal static unsafe void ScriptSiteFinalRelease(CActiveScriptSite* pThis)
    {
    }

    internal static unsafe IActiveScriptSite* InterfaceConstruct(IActiveScriptSite* pThis)
    {
        return pThis;
    }

    internal static unsafe IActiveScriptSiteWindow* InterfaceConstruct(IActiveScriptSiteWindow* pThis)
    {
        return pThis;
    }

    internal static unsafe IActiveScriptSiteInterruptPoll* InterfaceConstruct(IActiveScriptSiteInterruptPoll* pThis)
    {
        return pThis;
    }

    internal static unsafe IActiveScriptEvents* InterfaceConstruct(IActiveScriptEvents* pThis)
    {
        return pThis;
    }

    /// <summary>
    /// Locale, version string and termination callbacks return a fixed failure HRESULT and fill
    /// none of their out parameters.
    /// </summary>
    internal static unsafe int ScriptSiteGetLCID(CActiveScriptSite* pThis, uint* plcid)
    {
        return -2147467263;
    }

    internal static unsafe int ScriptSiteGetDocVersionString(CActiveScriptSite* pThis, char** pbstrVersion)
    {
        return -2147467263;
    }

    internal static unsafe int ScriptSiteOnScriptTerminate(CActiveScriptSite* pThis, tagVARIANT* pvarResult, tagEXCEPINFO* pexcepinfo)
    {
        return -2147467263;
    }

    /// <summary>
    /// Entering and leaving script, the window query and modeless toggling all return 0;
    /// ScriptSiteGetWindow writes nothing to phwnd, so callers get no window handle from it.
    /// </summary>
    internal static unsafe int ScriptSiteOnEnterScript(CActiveScriptSite* pThis)
    {
        return 0;
    }

    internal static unsafe int ScriptSiteOnLeaveScript(CActiveScriptSite* pThis)
    {
        return 0;
    }

    internal static unsafe int ScriptSiteGetWindow(CActiveScriptSite* pThis, HWND__** phwnd)
    {
        return 0;
    }

    internal static unsafe int ScriptSiteEnableModeless(CActiveScriptSite* pThis, int fEnable)
    {
        return 0;
    }

    /// <summary>
    /// A null out pointer is rejected first; otherwise the out slot is cleared to null before the
    /// failure code is returned, so a caller reading it sees null rather than garbage.
    /// </summary>
    internal static unsafe int ScriptSiteGetRootApplicationNode(CActiveScriptSite* pThis, IDebugApplicationNode** ppdanRoot)
    {
        if (ppdanRoot == null)
        {
            return -2147024809;
        }
        *(int*)ppdanRoot = 0;
        return -2147467263;
    }

    /// <summary>
    /// Requests both entering the debugger and a later script-error call by writing 1 into
    /// whichever out flags were supplied; null flags are skipped and the result is 0 either way.
    /// </summary>
    internal static unsafe int ScriptSiteOnScriptErrorDebug(CActiveScriptSite* pThis, IActiveScriptErrorDebug* pErrorDebug, int* pfEnterDebugger, int* pfCallOnScriptErrorWhenContinuing)
    {
        if (pfEnterDebugger != null)
        {
            *pfEnterDebugger = 1;
        }
        if (pfCallOnScriptErrorWhenContinuing != null)
        {
            *pfCallOnScriptErrorWhenContinuing = 1;
        }
        return 0;
    }

    /// <summary>
    /// Always answers 0, so a running script is asked to continue.
    /// </summary>
    internal static unsafe int ScriptSiteQueryContinue(CActiveScriptSite* pThis)
    {
        return 0;
    }

    /// <summary>
    /// Arrow and Get read the raw interface pointer out of the single slot without adding a
    /// reference; the pointer stays owned by the smart pointer.
    /// </summary>
    internal static unsafe NoAddRefActiveScriptEvents* ComPtrArrow(ActiveScriptEventsPtr* pThis)
    {
        return (NoAddRefActiveScriptEvents*)(*(int*)pThis);
    }

    internal static unsafe IActiveScriptEvents* ComPtrGet(ActiveScriptEventsPtr* pThis)
    {
        return (IActiveScriptEvents*)(*(int*)pThis);
    }

    /// <summary>
    /// Every ComPtrConstruct overload just zeroes the one-word slot, giving an empty smart pointer
    /// that IsNull reports as true.
    /// </summary>
    internal static unsafe pt* ComPtrConstruct(pt* pThis)
    {
        *(int*)pThis = 0;
        return pThis;
    }

    internal static unsafe NoAddRefProvideClassInfo* ComPtrArrow(ProvideClassInfoPtr* pThis)
    {
        return (NoAddRefProvideClassInfo*)(*(int*)pThis);
    }

    /// <summary>
    /// Returns the address of the slot itself so a COM call can write an interface pointer straight
    /// into it; the current contents are not released first, so pass only an empty pointer.
    /// </summary>
    internal static unsafe IProvideClassInfo** ComPtrAddress(ProvideClassInfoPtr* pThis)
    {
        return (IProvideClassInfo**)pThis;
    }

    internal static unsafe ps* ComPtrConstruct(ps* pThis)
    {
        *(int*)pThis = 0;
        return pThis;
    }

    internal static unsafe NoAddRefActiveScriptSite* ComPtrArrow(ActiveScriptSitePtr* pThis)
    {
        return (NoAddRefActiveScriptSite*)(*(int*)pThis);
    }

    internal static unsafe IActiveScriptSite* ComPtrGet(ActiveScriptSitePtr* pThis)
    {
        return (IActiveScriptSite*)(*(int*)pThis);
    }

    internal static unsafe pr* ComPtrConstruct(pr* pThis)
    {
        *(int*)pThis = 0;
        return pThis;
    }

    /// <summary>
    /// True when the stored interface pointer is 0.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ComPtrIsNull(qe* pThis)
    {
        return (byte)((*(int*)pThis == 0) ? 1 : 0) != 0;
    }

    internal static unsafe qf* ComPtrArrow(qe* pThis)
    {
        return (qf*)(*(int*)pThis);
    }

    internal static unsafe pq* ComPtrConstruct(pq* pThis)
    {
        *(int*)pThis = 0;
        return pThis;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ComPtrIsNull(DebugApplicationPtr* pThis)
    {
        return (byte)((*(int*)pThis == 0) ? 1 : 0) != 0;
    }

    internal static unsafe NoAddRefDebugApplication* ComPtrArrow(DebugApplicationPtr* pThis)
    {
        return (NoAddRefDebugApplication*)(*(int*)pThis);
    }

    /// <summary>
    /// Reads back the weak-reference wrapper kept in the handle slot; it is null until GcRootSet
    /// has stored one.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe ixrinia.Utilities.WeakReference<ScriptEngine> GcRootGet(WeakScriptEngineRoot* pThis)
    {
        IntPtr intPtr = new IntPtr(*(int*)pThis);

        GCHandle handle = (GCHandle)intPtr;
        return (ixrinia.Utilities.WeakReference<ScriptEngine>)handle.Target;
    }

    /// <summary>
    /// Points the existing handle at a new wrapper; the handle itself is neither allocated nor
    /// freed.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe WeakScriptEngineRoot* GcRootSet(WeakScriptEngineRoot* pThis, ixrinia.Utilities.WeakReference<ScriptEngine> t)
    {
        IntPtr intPtr = new IntPtr(*(int*)pThis);

        GCHandle handle = (GCHandle)intPtr;
        handle.Target = t;
        return pThis;
    }

    /// <summary>
    /// Frees the handle and zeroes the slot, after which the struct holds no reference to the
    /// wrapper.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void GcRootDestruct(WeakScriptEngineRoot* pThis)
    {
        IntPtr intPtr = new IntPtr(*(int*)pThis);

        GCHandle handle = (GCHandle)intPtr;
        handle.Free();
        *(int*)pThis = 0;
    }

    /// <summary>
    /// Allocates the handle with a null target so GcRootSet can fill it later.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal static unsafe WeakScriptEngineRoot* GcRootConstruct(WeakScriptEngineRoot* pThis)
    {
        IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
        *(int*)pThis = (int)intPtr.ToPointer();
        return pThis;
    }

    /// <summary>
    /// Same handle-slot pattern as above, here for the ScriptRuntime wrapper used by the local
    /// script site.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe ixrinia.Utilities.WeakReference<ScriptRuntime> GcRootGet(WeakScriptRuntimeRoot* pThis)
    {
        IntPtr intPtr = new IntPtr(*(int*)pThis);

        GCHandle handle = (GCHandle)intPtr;
        return (ixrinia.Utilities.WeakReference<ScriptRuntime>)handle.Target;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe WeakScriptRuntimeRoot* GcRootSet(WeakScriptRuntimeRoot* pThis, ixrinia.Utilities.WeakReference<ScriptRuntime> t)
    {
        IntPtr intPtr = new IntPtr(*(int*)pThis);

        GCHandle handle = (GCHandle)intPtr;
        handle.Target = t;
        return pThis;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void GcRootDestruct(WeakScriptRuntimeRoot* pThis)
    {
        IntPtr intPtr = new IntPtr(*(int*)pThis);

        GCHandle handle = (GCHandle)intPtr;
        handle.Free();
        *(int*)pThis = 0;
    }

    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal static unsafe WeakScriptRuntimeRoot* GcRootConstruct(WeakScriptRuntimeRoot* pThis)
    {
        IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
        *(int*)pThis = (int)intPtr.ToPointer();
        return pThis;
    }

    internal static unsafe hh* ComPtrConstruct(hh* pThis)
    {
        *(int*)pThis = 0;
        return pThis;
    }

    internal static unsafe ITypeInfo** ComPtrAddress(TypeInfoPtr* pThis)
    {
        return (ITypeInfo**)pThis;
    }

    internal static unsafe gy* ComPtrConstruct(gy* pThis)
    {
        *(int*)pThis = 0;
        return pThis;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ComPtrIsNull(UnknownPtr* pThis)
    {
        return (byte)((*(int*)pThis == 0) ? 1 : 0) != 0;
    }

    internal static unsafe NoAddRefUnknown* ComPtrArrow(UnknownPtr* pThis)
    {
        return (NoAddRefUnknown*)(*(int*)pThis);
    }

    internal static unsafe IUnknown** ComPtrAddress(UnknownPtr* pThis)
    {
        return (IUnknown**)pThis;
    }

    internal static unsafe IUnknown* ComPtrGet(UnknownPtr* pThis)
    {
        return (IUnknown*)(*(int*)pThis);
    }

    internal static unsafe pw* ComPtrConstruct(pw* pThis)
    {
        *(int*)pThis = 0;
        return pThis;
    }

    internal static unsafe ProvideClassInfoPtr* ComPtrConstruct(ProvideClassInfoPtr* pThis)
    {
        *(int*)pThis = 0;
        return pThis;
    }

    /// <summary>
    /// Exchanges the raw pointers in the two slots; reference counts are untouched because
    /// ownership moves along with each pointer.
    /// </summary>
    internal static unsafe void ComPtrSwap(ActiveScriptSitePtr* pThis, ActiveScriptSitePtr* other)
    {
        IActiveScriptSite* result = (IActiveScriptSite*)(*(int*)pThis);
        *(int*)pThis = *(int*)other;
        *(int*)other = (int)(nint)result;
    }

    internal static unsafe ActiveScriptSitePtr* ComPtrConstruct(ActiveScriptSitePtr* pThis)
    {
        *(int*)pThis = 0;
        return pThis;
    }

    internal static unsafe qe* ComPtrConstruct(qe* pThis)
    {
        *(int*)pThis = 0;
        return pThis;
    }

    internal static unsafe IDebugApplication* ComPtrGet(DebugApplicationPtr* pThis)
    {
        return (IDebugApplication*)(*(int*)pThis);
    }

    /// <summary>
    /// Same raw exchange for the debug application pointer: no reference is added or released.
    /// </summary>
    internal static unsafe void ComPtrSwap(DebugApplicationPtr* pThis, DebugApplicationPtr* other)
    {
        IDebugApplication* result = (IDebugApplication*)(*(int*)pThis);
        *(int*)pThis = *(int*)other;
        *(int*)other = (int)(nint)result;
    }

    internal static unsafe DebugApplicationPtr* ComPtrConstruct(DebugApplicationPtr* pThis)
    {
        *(int*)pThis = 0;
        return pThis;
    }

    internal static unsafe TypeInfoPtr* ComPtrConstruct(TypeInfoPtr* pThis)
    {
        *(int*)pThis = 0;
        return pThis;
    }

    internal static unsafe UnknownPtr* ComPtrConstruct(UnknownPtr* pThis)
    {
        *(int*)pThis = 0;
        return pThis;
    }

    internal static unsafe ActiveScriptEventsPtr* ComPtrConstruct(ActiveScriptEventsPtr* pThis)
    {
        *(int*)pThis = 0;
        return pThis;
    }

    /// <summary>
    /// Initializes the safe-delete critical section embedded at offset 4 and, only on success, sets
    /// its flag byte at offset 24, as SafeDeleteCriticalSectionInit does; the error code is
    /// returned otherwise.
    /// </summary>
    internal static unsafe int ModuleLockInit(ho* pThis)
    {
        CComSafeDeleteCriticalSection* ptr = (CComSafeDeleteCriticalSection*)((nint)pThis + 4u);

        int num = CriticalSectionInit((CComCriticalSection*)ptr);
        if (num >= 0)
        {
            *((sbyte*)ptr + 24) = 1;
        }
        return num;
    }

    internal static unsafe void* @new(uint size, void* _Where, ad.__clr_placement_new_t placement)
    {
        return _Where;
    }

    /// <summary>
    /// Wraps the runtime in an ixrinia.Utilities.WeakReference and stores it in the handle slot at
    /// offset 40, which must already exist through GcRootConstruct.
    /// </summary>
    internal static unsafe void ScriptSiteFactorySetRuntime(CActiveScriptSiteFactory* pThis, ScriptRuntime scriptRuntime)
    {
        GcRootSet((WeakScriptRuntimeRoot*)((nint)pThis + 40u), new ixrinia.Utilities.WeakReference<ScriptRuntime>(scriptRuntime));
    }

    internal static unsafe void* @new(uint size, void* _Where, n.__clr_placement_new_t placement)
    {
        return _Where;
    }

    /// <summary>
    /// Returns the constant 3; no state is read.
    /// </summary>
    internal static uint GetDefaultFlags()
    {
        return 3u;
    }

    /// <summary>
    /// Identity conversion like OLE2CT: the returned pointer is the caller's own buffer.
    /// </summary>
    internal static unsafe char* OLE2T(char* lp)
    {
        return lp;
    }

    internal static unsafe int LocalScriptSiteFinalConstruct(CActiveScriptSiteLocal* pThis)
    {
        return 0;
    }

    internal static unsafe void LocalScriptSiteFinalRelease(CActiveScriptSiteLocal* pThis)
    {
    }

    /// <summary>
    /// These local-site callbacks return a fixed failure HRESULT and write none of their out
    /// parameters.
    /// </summary>
    internal static unsafe int LocalScriptSiteGetLCID(CActiveScriptSiteLocal* pThis, uint* plcid)
    {
        return -2147467263;
    }

    internal static unsafe int LocalScriptSiteGetDocVersionString(CActiveScriptSiteLocal* pThis, char** pbstrVersion)
    {
        return -2147467263;
    }

    internal static unsafe int LocalScriptSiteOnScriptTerminate(CActiveScriptSiteLocal* pThis, tagVARIANT* pvarResult, tagEXCEPINFO* pexcepinfo)
    {
        return -2147467263;
    }

    /// <summary>
    /// Looks up the runtime through the weak wrapper at offset 40 and maps the engine's state to a
    /// runtime notification; if the runtime is gone a failure HRESULT is returned and nothing is
    /// notified.
    /// </summary>
    internal static unsafe int LocalScriptSiteOnStateChange(CActiveScriptSiteLocal* pThis, tagSCRIPTSTATE ssScriptState)
    {
        ScriptRuntime target = GcRootGet((WeakScriptRuntimeRoot*)((nint)pThis + 40u)).Target;
        if (null == target)
        {
            return -2147467259;
        }
        // Started and connected both count as running; initialized is ignored; every other state
        // is treated as the end of the script.
        switch (ssScriptState)
        {
            case tagSCRIPTSTATE.SCRIPTSTATE_STARTED:
            case tagSCRIPTSTATE.SCRIPTSTATE_CONNECTED:
                target.OnScriptStarted();
                break;
            case tagSCRIPTSTATE.SCRIPTSTATE_INITIALIZED:
                break;
            default:
                // The text passed on is the native string at offset 48, converted to a managed
                // string.
                target.OnScriptFinished(ToSystemString((BasicString*)((nint)pThis + 48u)));
                break;
        }
        return 0;
    }

    internal static unsafe int LocalScriptSiteOnEnterScript(CActiveScriptSiteLocal* pThis)
    {
        return 0;
    }

    internal static unsafe int LocalScriptSiteOnLeaveScript(CActiveScriptSiteLocal* pThis)
    {
        return 0;
    }

    /// <summary>
    /// Reports script completion directly, reading the runtime wrapper at offset 36 and the native
    /// string at offset 44; a missing runtime returns a failure HRESULT.
    /// </summary>
    internal static unsafe int LocalScriptSiteNotifyFinished(CActiveScriptSiteLocal* pThis)
    {
        ScriptRuntime target = GcRootGet((WeakScriptRuntimeRoot*)((nint)pThis + 36u)).Target;
        if (null == target)
        {
            return -2147467259;
        }
        target.OnScriptFinished(ToSystemString((BasicString*)((nint)pThis + 44u)));
        return 0;
    }

    internal static unsafe IDispatch* ComPtrGet(DispatchPtr* pThis)
    {
        return (IDispatch*)(*(int*)pThis);
    }

    internal static unsafe void* @new(uint size, void* _Where, l.__clr_placement_new_t placement)
    {
        return _Where;
    }

    /// <summary>
    /// Starts with a null string, which ComBstrIsNull reports as true and ComBstrDestruct can free.
    /// </summary>
    internal static unsafe CComBSTR* ComBstrConstruct(CComBSTR* pThis)
    {
        *(int*)pThis = 0;
        return pThis;
    }

    internal static unsafe char* ComBstrGet(CComBSTR* pThis)
    {
        return (char*)(*(int*)pThis);
    }

    /// <summary>
    /// Gives the address of the string slot for an out parameter; an existing string there is not
    /// freed first, so call it only on an empty wrapper.
    /// </summary>
    internal static unsafe char** ComBstrAddress(CComBSTR* pThis)
    {
        return (char**)pThis;
    }

    /// <summary>
    /// Construction, release, liveness checks, closing and both bring-to-top calls succeed without
    /// doing any work.
    /// </summary>
    internal static unsafe int DebuggerFinalConstruct(CApplicationDebugger* pThis)
    {
        return 0;
    }

    internal static unsafe void DebuggerFinalRelease(CApplicationDebugger* pThis)
    {
    }

    internal static unsafe int DebuggerQueryAlive(CApplicationDebugger* pThis)
    {
        return 0;
    }

    /// <summary>
    /// Passes the creation request straight to CoCreateInstance and returns its HRESULT, so
    /// ppvObject is filled exactly as that call fills it.
    /// </summary>
    internal static unsafe int DebuggerCreateInstanceAtDebugger(CApplicationDebugger* pThis, _GUID* rclsid, IUnknown* pUnkOuter, uint dwClsContext, _GUID* riid, IUnknown** ppvObject)
    {
        return CoCreateInstance(rclsid, pUnkOuter, dwClsContext, riid, (void**)ppvObject);
    }

    /// <summary>
    /// Sends the text to the debugger output stream, then still returns a fixed failure HRESULT, so
    /// callers see this notification as unhandled.
    /// </summary>
    internal static unsafe int DebuggerOnDebugOutput(CApplicationDebugger* pThis, char* pstr)
    {
        OutputDebugStringW(pstr);
        return -2147467263;
    }

    internal static unsafe int DebuggerOnClose(CApplicationDebugger* pThis)
    {
        return 0;
    }

    /// <summary>
    /// Debugger events are not processed; the fixed failure HRESULT is returned and punk is not
    /// touched.
    /// </summary>
    internal static unsafe int DebuggerOnDebuggerEvent(CApplicationDebugger* pThis, _GUID* riid, IUnknown* punk)
    {
        return -2147467263;
    }

    internal static unsafe int DebuggerBringDocumentToTop(CApplicationDebugger* pThis, IDebugDocumentText* pddt)
    {
        return 0;
    }

    internal static unsafe int DebuggerBringDocumentContextToTop(CApplicationDebugger* pThis, IDebugDocumentContext* pddc)
    {
        return 0;
    }

    internal static unsafe ut* ComPtrConstruct(ut* pThis)
    {
        *(int*)pThis = 0;
        return pThis;
    }

    /// <summary>
    /// Returns the document pointer held in the slot without adding a reference.
    /// </summary>
    internal static unsafe NoAddRefDebugDocumentText* ComPtrArrow(DebugDocumentTextPtr* pThis)
    {
        return (NoAddRefDebugDocumentText*)(*(int*)pThis);
    }
}
