internal partial class Module1 {

    /// <summary>
    /// Replaces the object held by the GCHandle whose IntPtr sits in the first field of a. The
    /// handle itself is kept, so InitWeakFactoryRoot must already have allocated it and
    /// FreeWeakFactoryRoot must not have run yet. Returns a, so calls can be chained.
    /// </summary>
    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe WeakFactoryRoot* SetWeakFactoryRoot(WeakFactoryRoot* a, ixrinia.Utilities.WeakReference<ixrinia.Objects.InvokeHelperFactory> t) {
        System.IntPtr _target;
        _target = *((System.IntPtr*)a);
        System.Runtime.InteropServices.GCHandle _handle = (System.Runtime.InteropServices.GCHandle)(_target);
        _handle.Target = (ixrinia.Utilities.WeakReference<ixrinia.Objects.InvokeHelperFactory>)(t);
        return a;
    }

    /// <summary>
    /// Frees the GCHandle stored in a and writes zero back, so the slot no longer holds the
    /// released handle. The handle must come from InitWeakFactoryRoot, and this may run only once
    /// per allocation.
    /// </summary>
    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe void FreeWeakFactoryRoot(WeakFactoryRoot* a) {
        System.IntPtr _target;
        _target = *((System.IntPtr*)a);
        ((System.Runtime.InteropServices.GCHandle)(_target)).Free();
        *((System.IntPtr*)a) = default;
    }

    /// <summary>
    /// Allocates a normal GCHandle with a null target and stores its IntPtr in the first field of
    /// a. SetWeakFactoryRoot later fills the target and FreeWeakFactoryRoot releases the handle.
    /// Any earlier value in the slot is overwritten without being freed.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe WeakFactoryRoot* InitWeakFactoryRoot(WeakFactoryRoot* a) {
        System.IntPtr _tmp;
        _tmp = ((System.IntPtr)(System.Runtime.InteropServices.GCHandle.Alloc(default(ixrinia.Utilities.WeakReference<ixrinia.Objects.InvokeHelperFactory>))));
        *((System.IntPtr*)a) = _tmp;
        return a;
    }

    /// <summary>
    /// Compares the raw interface pointer held in the smart pointer with pT by address only,
    /// without QueryInterface. Two different interface pointers to the same object therefore
    /// compare unequal.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool DispatchPtrEquals(ATL.DispatchPtr* a, IDispatch* pT) {
        return ((bool)((*((IDispatch**)a)) == (pT)));
    }

    /// <summary>
    /// Returns the vector's own address reinterpreted as its allocator. No field is read;
    /// GetPairAllocator and GetAllocatorFromVector do the same.
    /// </summary>
    internal static unsafe std.StringAllocator* GetVectorAllocator(std.StringVector* a) {
        return (std.StringAllocator*)(a);
    }

    internal static unsafe std.StringAllocator* GetPairAllocator(std.StringVectorPair* a) {
        return (std.StringAllocator*)(a);
    }

    /// <summary>
    /// The vector keeps its first, last and end pointers at offsets 0, 4 and 8. When last differs
    /// from end there is spare capacity, and the string is built in place. Otherwise the
    /// reallocation path receives the current last as the insertion point. Example: first 0x100,
    /// last 0x10C and end 0x110 mean three strings with room for one more.
    /// </summary>
    internal static unsafe BasicString* EmplaceBackString(std.StringVector* a, BasicString* b) {
        uint _Mylast;
        _Mylast = ((uint)((*(((int*)((int)(a) + 0x4))))));
        if (_Mylast != (((uint)((*(((int*)((int)(a) + 0x8))))))))
        {
            return EmplaceBackWithUnusedCapacity(a, b);
        }
        return EmplaceBackWithReallocation(a, _Mylast, b);
    }

    /// <summary>
    /// Zeroes the first, last and end pointers, so the pair starts as an empty vector with no
    /// buffer. The tag argument only selects this overload.
    /// </summary>
    internal static unsafe std.StringVectorPair* InitStringVectorPair(std.StringVectorPair* a, std._Zero_then_variadic_args_t tag) {
        *((int*)a) = 0;
        *((int*)((int)(a) + 0x4)) = 0;
        *((int*)((int)(a) + 0x8)) = 0;
        return a;
    }

    /// <summary>
    /// Runs the destructor on each 4-byte string in the half-open range [_First, _Last). An empty
    /// range does nothing, and the allocator argument is never read. _Last must be reachable from
    /// _First in 4-byte steps, or the loop does not stop.
    /// </summary>
    internal static unsafe void DestroyStringRange(BasicString* _First, BasicString* _Last, std.StringAllocator* _Al) {
        if (!((bool)((_First) == (_Last))))
        {
            do
            {
                BasicStringDestruct(_First);
                _First = ((BasicString*)((int)(_First) + 0x4));
            }
            while (!((bool)((_First) == (_Last))));
        }
    }

    /// <summary>
    /// Same zeroing of first, last and end as InitStringVectorPair, giving an empty vector that
    /// owns no storage.
    /// </summary>
    internal static unsafe std.StringVectorData* InitStringVectorData(std.StringVectorData* a) {
        *((int*)a) = 0;
        *((int*)((int)(a) + 0x4)) = 0;
        *((int*)((int)(a) + 0x8)) = 0;
        return a;
    }

    internal static unsafe std.StringAllocator* ForwardAllocator(std.StringAllocator* a) {
        return a;
    }

    internal static unsafe BasicString* ForwardString(BasicString* _Arg) {
        return (BasicString*)(_Arg);
    }

    /// <summary>
    /// Copies b into the slot at last and then advances last by one 4-byte element. The returned
    /// address is read before the advance, so it points at the new string. The caller must already
    /// have checked that last != end.
    /// </summary>
    internal static unsafe BasicString* EmplaceBackWithUnusedCapacity(std.StringVector* a, BasicString* b) {
        BasicString* _Last;
        BasicStringConstruct((*(((BasicString**)((int)(a) + 0x4)))), b);
        _Last = (*(((BasicString**)((int)(a) + 0x4))));
        (*(((BasicString**)((int)(a) + 0x4)))) = (BasicString*)((int)((*(((BasicString**)((int)(a) + 0x4))))) + 0x4);
        return (BasicString*)(_Last);
    }

    internal static unsafe BasicString* UnfancyString(BasicString* _Ptr) {
        return (BasicString*)(_Ptr);
    }

    internal static unsafe void DestroyString(std.StringAllocator* _Al, BasicString* _Ptr) {
        BasicStringDestruct(_Ptr);
    }

    /// <summary>
    /// Always destroys the string. Bit 0 of flags also frees its 4-byte storage: flags 0 only
    /// destroys, while flags 1 destroys and deletes. Returns a in both cases, including after the
    /// memory has been freed.
    /// </summary>
    internal static unsafe void* ScalarDeletingDestructor(BasicString* a, uint flags) {
        uint _Bytes;
        BasicStringDestruct((BasicString*)(a));
        _Bytes = 4u;
        if (!((bool)(((flags) & (1u)) == (0))))
        {
            delete(((BasicString*)(a)), _Bytes);
        }
        return (void*)(a);
    }

    internal static unsafe void OrphanRange(std.StringVector* a, BasicString* _First, BasicString* _Last) {
    }

    /// <summary>
    /// Capacity is (end - first) / 4, and growth adds half of it. If adding half would pass
    /// MaxSize, MaxSize is returned. If the 1.5x value is still below the request, the request
    /// wins. Example: capacity 10 grows to 15, so a request of 11 yields 15 and a request of 20
    /// yields 20. Capacity 0 yields exactly the requested size.
    /// </summary>
    internal static unsafe uint CalculateGrowth(std.StringVector* a, uint _Newsize) {
        uint _Oldcapacity;
        uint _Geometric;
        uint _Max;
        _Oldcapacity = ((uint)((*(((int*)((int)(a) + 0x8)))) - (*(((int*)a)))) >> 2);
        _Max = MaxSize(a);
        // The test compares against max minus half rather than computing capacity plus half, so
        // the unsigned arithmetic cannot wrap.
        _Geometric = ((uint)((_Oldcapacity) >> 1));
        if (_Oldcapacity > ((uint)((_Max) - (_Geometric))))
        {
            return _Max;
        }
        _Geometric += _Oldcapacity;
        if (_Geometric >= _Newsize)
        {
            return _Geometric;
        }
        return _Newsize;
    }

    /// <summary>
    /// 1073741823 is 0x3FFFFFFF, the largest count whose 4-byte total still fits in a 32-bit
    /// unsigned size. AllocatorMaxSize returns the same limit.
    /// </summary>
    internal static unsafe uint MaxSize(std.StringVector* a) {
        return 1073741823u;
    }

    internal static unsafe std.StringAllocator* GetAllocatorFromVector(std.StringVector* a) {
        return (std.StringAllocator*)(a);
    }

    /// <summary>
    /// Counts every 4-byte slot between first and end, including unused ones. PointerVectorSize
    /// uses last instead of end and so counts only filled slots.
    /// </summary>
    internal static unsafe uint Capacity(std.StringVector* a) {
        return ((uint)((*(((int*)((int)(a) + 0x8)))) - (*(((int*)a)))) >> 2);
    }

    internal static unsafe uint AllocatorMaxSize(std.StringAllocator* a) {
        return 1073741823u;
    }

    internal static unsafe std.StringAllocator* GetAllocatorFromPair(std.StringVectorPair* a) {
        return (std.StringAllocator*)(a);
    }

    internal static unsafe void ConstructString(std.StringAllocator* _Al, BasicString* _Ptr, BasicString* a) {
        BasicStringConstruct((_Ptr), a);
    }

    /// <summary>
    /// Reads the count through the pointer and forwards it; the count itself is not changed.
    /// </summary>
    internal static unsafe BasicString* AllocateStrings(std.StringAllocator* _Al, uint* _Count) {
        return AllocateStringBlock(_Al, ((uint)(*(_Count))));
    }

    internal static unsafe BasicString* UnwrapStringIterator(BasicString** _It) {
        return (BasicString*)(*(_It));
    }

    internal static unsafe BasicString* GetStringIteratorPointer(BasicString** _It) {
        return (BasicString*)(*(_It));
    }

    internal static int MaxInt() {
        return 2147483647;
    }

    /// <summary>
    /// Returns the pointer to the smaller value. Only a strictly smaller right side wins, so on a
    /// tie the left pointer is returned.
    /// </summary>
    internal static unsafe uint* MinCount(uint* _Left, uint* _Right) {
        bool _Is_right_less;
        _Is_right_less = ((bool)(((uint)(*(_Right))) < ((uint)(*(_Left)))));
        return (uint*)((_Is_right_less) ? (_Right) : (_Left));
    }

    /// <summary>
    /// A backout keeps first at offset 0, last at 4 and the allocator at 8. Setting first to last
    /// marks every built element as kept, so a later DestroyBackout sees an empty range. The
    /// returned pointer is one past the last element built.
    /// </summary>
    internal static unsafe BasicString* ReleaseBackout(std.StringBackout* a) {
        BasicString* _Temp;
        _Temp = ((BasicString*)((*(((int*)((int)(a) + 0x4))))));
        *(((BasicString**)(a))) = (BasicString*)(_Temp);
        return (BasicString*)(_Temp);
    }

    /// <summary>
    /// Destroys the elements from first up to last, which are those built since InitBackout and not
    /// yet released. After ReleaseBackout the range is empty and nothing is destroyed.
    /// </summary>
    internal static unsafe void DestroyBackout(std.StringBackout* a) {
        BasicString* _First;
        BasicString* _Last;
        _Last = ((BasicString*)((*(((int*)((int)(a) + 0x4))))));
        _First = ((BasicString*)((*(((int*)a)))));
        if (!((bool)((_First) == (_Last))))
        {
            do
            {
                BasicStringDestruct(_First);
                _First = ((BasicString*)((int)(_First) + 0x4));
            }
            while (!((bool)((_First) == (_Last))));
        }
    }

    /// <summary>
    /// Starts an empty range at _Dest. BackoutEmplaceBack then grows last, and afterwards either
    /// ReleaseBackout keeps the elements or DestroyBackout tears them down.
    /// </summary>
    internal static unsafe std.StringBackout* InitBackout(std.StringBackout* a, BasicString* _Dest, std.StringAllocator* _Al_) {
        *(((BasicString**)(a))) = (BasicString*)(_Dest);
        *(((BasicString**)((int)(a) + 0x4))) = (BasicString*)(_Dest);
        *(((std.StringAllocator**)((int)(a) + 0x8))) = (std.StringAllocator*)(_Al_);
        return a;
    }

    /// <summary>
    /// Counts above 0x3FFFFFFF throw a length error before the multiply by 4, so the byte count
    /// cannot wrap. Zero bytes yield null, 4096 bytes or more use the aligned allocator, and
    /// smaller blocks use plain new. Example: 1024 strings need 4096 bytes and take the aligned
    /// path; 1023 strings need 4092 bytes and do not.
    /// </summary>
    internal static unsafe BasicString* AllocateStringBlock(std.StringAllocator* a, uint _Count) {
        uint _Bytes;
        void* _Ptr;
        if (_Count > 1073741823u)
        {
            ThrowLengthError();
        }
        _Bytes = ((uint)((_Count) << 2));
        if (_Bytes == 0)
        {
            _Ptr = ((void*)(null));
        }
        else if (_Bytes >= 4096)
        {
            _Ptr = ((void*)(AllocateManuallyVectorAligned(_Bytes)));
        }
        else
        {
            _Ptr = ((void*)(@new(_Bytes)));
        }
        return (BasicString*)(_Ptr);
    }

    internal static unsafe BasicString** ForwardStringPointer(BasicString** _Arg) {
        return (BasicString**)(_Arg);
    }

    /// <summary>
    /// Copies b into the slot at last and advances last by 4 bytes. Capacity is not checked, so the
    /// caller must have allocated room at the destination. BackoutEmplaceBackCopy performs the same
    /// steps.
    /// </summary>
    internal static unsafe void BackoutEmplaceBack(std.StringBackout* a, BasicString* b) {
        BasicStringConstruct((*(((BasicString**)((int)(a) + 0x4)))), b);
        (*(((BasicString**)((int)(a) + 0x4)))) = (BasicString*)((int)((*(((BasicString**)((int)(a) + 0x4))))) + 0x4);
    }

    internal static unsafe BasicString* ForwardStringArg(BasicString* _Arg) {
        return (BasicString*)(_Arg);
    }

    internal static unsafe void BackoutEmplaceBackCopy(std.StringBackout* a, BasicString* b) {
        BasicStringConstruct((*(((BasicString**)((int)(a) + 0x4)))), b);
        (*(((BasicString**)((int)(a) + 0x4)))) = (BasicString*)((int)((*(((BasicString**)((int)(a) + 0x4))))) + 0x4);
    }

    /// <summary>
    /// Applies the same length check as AllocateStringBlock and returns count times 4; for example,
    /// a count of 3 gives 12.
    /// </summary>
    internal static unsafe uint GetSizeOfBytes(uint _Count) {
        if (_Count > 1073741823u)
        {
            ThrowLengthError();
        }
        return ((uint)((_Count) << 2));
    }

    /// <summary>
    /// Picks the allocation route by size alone: 0 returns null, 4096 or more uses the aligned
    /// path, and anything else uses plain new.
    /// </summary>
    internal static unsafe void* AllocateBytes(uint _Bytes) {
        if (_Bytes == 0)
        {
            return ((void*)(null));
        }
        if (_Bytes >= 4096)
        {
            return ((void*)(AllocateManuallyVectorAligned(_Bytes)));
        }
        return ((void*)(@new(_Bytes)));
    }

    internal static unsafe BasicString* ForwardStringValue(BasicString* _Arg) {
        return (BasicString*)(_Arg);
    }

    internal static unsafe void ConstructStringAt(std.StringAllocator* _Al, BasicString* _Ptr, BasicString* a) {
        BasicStringConstruct((_Ptr), a);
    }

    internal static unsafe BasicString* ForwardStringRef(BasicString* _Arg) {
        return (BasicString*)(_Arg);
    }

    internal static unsafe void ConstructStringInPlace(std.StringAllocator* _Al, BasicString* _Ptr, BasicString* a) {
        BasicStringConstruct((_Ptr), a);
    }

    /// <summary>
    /// Over-allocates by 35 bytes and rounds the address up to a 32-byte boundary. The raw block
    /// address is stored in the 4 bytes just below the returned pointer, where the release side can
    /// recover it. Example: a block at 0x1000 gives 0x1023 &amp; ~31 = 0x1020, with 0x1000 stored
    /// at 0x101C. The aligned pointer always lies between block+4 and block+35, so both the stored
    /// address and the requested bytes fit.
    /// </summary>
    internal static unsafe void* AllocateManuallyVectorAligned(uint _Bytes) {
        uint _Block_size;
        uint _Total_size;
        void* _Ptr;
        _Total_size = ((uint)((_Bytes) + (35)));
        // If adding 35 wraps past the 32-bit limit, the sum is no larger than the request, and
        // this is treated as a length error.
        if (_Total_size <= _Bytes)
        {
            ThrowLengthError();
        }
        _Block_size = (uint)(@new(_Total_size));
        // A zero block from new goes to the invalid-parameter handler, which does not return; the
        // null return only satisfies the signature.
        if (_Block_size != 0)
        {
            _Ptr = ((void*)((((int)((int)((int)(_Block_size) + 35)) & ~31))));
            *(((uint*)((int)(_Ptr) - 0x4))) = (uint)(_Block_size);
            return (void*)(_Ptr);
        }
        _invalid_parameter_noinfo_noreturn();
        return null;
    }

    /// <summary>
    /// Placement form: returns _Where unchanged and ignores the size, so the object is built in
    /// memory the caller already owns.
    /// </summary>
    internal static unsafe void* @new(uint __unnamed000, void* _Where, PlacementScopeOne.__clr_placement_new_t __unnamed002) {
        return (void*)(_Where);
    }

    /// <summary>
    /// A null source stores a null BSTR without allocating. Otherwise the new BSTR is stored first,
    /// and a null result then throws E_OUTOFMEMORY (0x8007000E) with the field left null.
    /// </summary>
    internal static unsafe ATL.CComBSTR* ConstructBstr(ATL.CComBSTR* a, char* pSrc) {
        char* _Bstr;
        if (pSrc == null)
        {
            *(((char**)(a))) = null;
        }
        else
        {
            _Bstr = ((char*)(SysAllocString(pSrc)));
            *(((char**)(a))) = (char*)(_Bstr);
            if (_Bstr == null)
            {
                ThrowHResult((-2147024882));
            }
        }
        return (ATL.CComBSTR*)(a);
    }

    /// <summary>
    /// Reports zero type infos and returns E_NOTIMPL, so callers get no type information from this
    /// object.
    /// </summary>
    internal static unsafe int GetTypeInfoCount(CObjDispatch* a, uint* pctinfo) {
        *(((uint*)(pctinfo))) = (uint)0;
        return unchecked((int)0x80004001);
    }

    /// <summary>
    /// Index 0 gives E_NOTIMPL and any other index gives DISP_E_BADINDEX. ppTInfo is never written,
    /// so callers must not read it after either result.
    /// </summary>
    internal static unsafe int GetTypeInfo(CObjDispatch* a, uint iTInfo, uint lcid, ITypeInfo** ppTInfo) {
        int _rc;
        if (iTInfo == 0)
        {
            _rc = unchecked((int)0x80004001);
        }
        else
        {
            _rc = unchecked((int)0x8002000B);
        }
        return (int)(_rc);
    }

    /// <summary>
    /// Reads the GCHandle slot at byte offset 0x2C of the dispatch object and takes the
    /// WeakReference's current target. Its IUnknown pointer is written to *pObject as a 32-bit int.
    /// Marshal.GetIUnknownForObject adds a reference, so the receiver owes one Release. Returns
    /// S_OK whenever it reaches the end.
    /// </summary>
    internal static unsafe int GetDispatchObject(CObjDispatch* a, int** pObject) {
        System.IntPtr _rc;
        _rc = System.Runtime.InteropServices.Marshal.GetIUnknownForObject(GetWeakReference((WeakReferenceRoot*)((int)(a) + 0x2C)).Target);
        *(((int*)(pObject))) = (int)(_rc.ToPointer());
        return 0;
    }

    /// <summary>
    /// Casts the GCHandle's target back to the helper list; GetHelperListTarget performs the same
    /// read. If the handle holds no object, the result is null.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe System.Collections.Generic.List<ixrinia.Objects.InvokeHelperBase> GetHelperList(HelperListRoot* a) {
        System.IntPtr _target;
        _target = *((System.IntPtr*)a);
        return ((System.Collections.Generic.List<ixrinia.Objects.InvokeHelperBase>)(((System.Runtime.InteropServices.GCHandle)(_target)).Target));
    }

    [System.Security.SecuritySafeCritical]
    internal static unsafe System.Collections.Generic.List<ixrinia.Objects.InvokeHelperBase> GetHelperListTarget(HelperListRoot* a) {
        System.IntPtr _target;
        _target = *((System.IntPtr*)a);
        return ((System.Collections.Generic.List<ixrinia.Objects.InvokeHelperBase>)(((System.Runtime.InteropServices.GCHandle)(_target)).Target));
    }

    /// <summary>
    /// Frees the list's handle and zeroes the slot. After this, the list stays alive only through
    /// other references.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe void FreeHelperList(HelperListRoot* a) {
        System.IntPtr _target;
        _target = *((System.IntPtr*)a);
        ((System.Runtime.InteropServices.GCHandle)(_target)).Free();
        *((System.IntPtr*)a) = default;
    }

    /// <summary>
    /// Unlike the other Init methods, this allocates the handle already pointing at t, so no Set
    /// step is needed before GetHelperList.
    /// </summary>
    internal static unsafe HelperListRoot* InitHelperList(HelperListRoot* a, System.Collections.Generic.List<ixrinia.Objects.InvokeHelperBase> t) {
        System.IntPtr _tmp;
        _tmp = ((System.IntPtr)(System.Runtime.InteropServices.GCHandle.Alloc(((System.Collections.Generic.List<ixrinia.Objects.InvokeHelperBase>)(t)))));
        *((System.IntPtr*)a) = _tmp;
        return a;
    }

    /// <summary>
    /// Returns the ConvertValue held by the handle. The result is null until SetConverter has
    /// stored one after InitConverter.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe ConvertValue GetConverter(ConverterRoot* a) {
        System.IntPtr _target;
        _target = *((System.IntPtr*)a);
        return ((ConvertValue)(((System.Runtime.InteropServices.GCHandle)(_target)).Target));
    }

    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe ConverterRoot* SetConverter(ConverterRoot* a, ConvertValue t) {
        System.IntPtr _target;
        _target = *((System.IntPtr*)a);
        System.Runtime.InteropServices.GCHandle _handle = (System.Runtime.InteropServices.GCHandle)(_target);
        _handle.Target = (ConvertValue)(t);
        return a;
    }

    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe void FreeConverter(ConverterRoot* a) {
        System.IntPtr _target;
        _target = *((System.IntPtr*)a);
        ((System.Runtime.InteropServices.GCHandle)(_target)).Free();
        *((System.IntPtr*)a) = default;
    }

    /// <summary>
    /// Allocates a handle with a null target. Every InitConverter must be matched by exactly one
    /// FreeConverter.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecuritySafeCritical]
    internal static unsafe ConverterRoot* InitConverter(ConverterRoot* a) {
        System.IntPtr _tmp;
        _tmp = ((System.IntPtr)(System.Runtime.InteropServices.GCHandle.Alloc(default(ConvertValue))));
        *((System.IntPtr*)a) = _tmp;
        return a;
    }

    /// <summary>
    /// Returns the factory held by the handle, or null if none has been set since InitFactory.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe ixrinia.Objects.InvokeHelperFactory GetFactory(FactoryRoot* a) {
        System.IntPtr _target;
        _target = *((System.IntPtr*)a);
        return ((ixrinia.Objects.InvokeHelperFactory)(((System.Runtime.InteropServices.GCHandle)(_target)).Target));
    }

    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe FactoryRoot* SetFactory(FactoryRoot* a, ixrinia.Objects.InvokeHelperFactory t) {
        System.IntPtr _target;
        _target = *((System.IntPtr*)a);
        System.Runtime.InteropServices.GCHandle _handle = (System.Runtime.InteropServices.GCHandle)(_target);
        _handle.Target = (ixrinia.Objects.InvokeHelperFactory)(t);
        return a;
    }

    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe void FreeFactory(FactoryRoot* a) {
        System.IntPtr _target;
        _target = *((System.IntPtr*)a);
        ((System.Runtime.InteropServices.GCHandle)(_target)).Free();
        *((System.IntPtr*)a) = default;
    }

    /// <summary>
    /// Allocates the factory handle with a null target; SetFactory fills it later and FreeFactory
    /// releases it once.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecuritySafeCritical]
    internal static unsafe FactoryRoot* InitFactory(FactoryRoot* a) {
        System.IntPtr _tmp;
        _tmp = ((System.IntPtr)(System.Runtime.InteropServices.GCHandle.Alloc(default(ixrinia.Objects.InvokeHelperFactory))));
        *((System.IntPtr*)a) = _tmp;
        return a;
    }

    /// <summary>
    /// Returns the WeakReference object itself; its Target may still be null when the referenced
    /// object has been collected.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe System.WeakReference GetWeakReference(WeakReferenceRoot* a) {
        System.IntPtr _target;
        _target = *((System.IntPtr*)a);
        return ((System.WeakReference)(((System.Runtime.InteropServices.GCHandle)(_target)).Target));
    }

    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe WeakReferenceRoot* SetWeakReference(WeakReferenceRoot* a, System.WeakReference t) {
        System.IntPtr _target;
        _target = *((System.IntPtr*)a);
        System.Runtime.InteropServices.GCHandle _handle = (System.Runtime.InteropServices.GCHandle)(_target);
        _handle.Target = (System.WeakReference)(t);
        return a;
    }

    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe void FreeWeakReference(WeakReferenceRoot* a) {
        System.IntPtr _target;
        _target = *((System.IntPtr*)a);
        ((System.Runtime.InteropServices.GCHandle)(_target)).Free();
        *((System.IntPtr*)a) = default;
    }

    /// <summary>
    /// Allocates a handle with no WeakReference yet. Until SetWeakReference runs, GetWeakReference
    /// returns null.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecuritySafeCritical]
    internal static unsafe WeakReferenceRoot* InitWeakReference(WeakReferenceRoot* a) {
        System.IntPtr _tmp;
        _tmp = ((System.IntPtr)(System.Runtime.InteropServices.GCHandle.Alloc(default(System.WeakReference))));
        *((System.IntPtr*)a) = _tmp;
        return a;
    }

    /// <summary>
    /// Casts the GCHandle's target to the dispatcher interface; a null target gives null.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe ixrinia.Utilities.IDispatcher GetDispatcher(DispatcherRoot* a) {
        System.IntPtr _target;
        _target = *((System.IntPtr*)a);
        return ((ixrinia.Utilities.IDispatcher)(((System.Runtime.InteropServices.GCHandle)(_target)).Target));
    }

    /// <summary>
    /// Starts with a null IRecordInfo pointer, so no Release is owed until one is assigned.
    /// </summary>
    internal static unsafe ATL.RecordInfoPtr* InitRecordInfoPtr(ATL.RecordInfoPtr* a) {
        *((IRecordInfo**)a) = (IRecordInfo*)0;
        return a;
    }

    /// <summary>
    /// Returns the address of the stored interface pointer so an out-parameter API can write into
    /// it directly. Any pointer already there is overwritten, not released.
    /// </summary>
    internal static unsafe IErrorInfo** GetErrorInfoAddress(ATL.ErrorInfoPtr* a) {
        return (IErrorInfo**)(a);
    }

    internal static unsafe IErrorInfo* GetErrorInfo(ATL.ErrorInfoPtr* a) {
        return (IErrorInfo*)(*(((IErrorInfo**)(a))));
    }

    internal static unsafe ATL.ErrorInfoPtrBase* InitErrorInfoPtrBase(ATL.ErrorInfoPtrBase* a) {
        *(((IErrorInfo**)(a))) = (IErrorInfo*)0;
        return a;
    }

    /// <summary>
    /// Returns the stored pointer reinterpreted as ATL.NoAddRefCreateErrorInfo; the reference count
    /// is not touched here.
    /// </summary>
    internal static unsafe ATL.NoAddRefCreateErrorInfo* GetCreateErrorInfo(ATL.CreateErrorInfoPtr* a) {
        return (ATL.NoAddRefCreateErrorInfo*)(*(((ATL.NoAddRefCreateErrorInfo**)(a))));
    }

    internal static unsafe ICreateErrorInfo** GetCreateErrorInfoAddress(ATL.CreateErrorInfoPtr* a) {
        return (ICreateErrorInfo**)(a);
    }

    internal static unsafe ATL.ErrorInfoPtr* InitErrorInfoPtr(ATL.ErrorInfoPtr* a) {
        *((IErrorInfo**)a) = (IErrorInfo*)0;
        return a;
    }

    internal static unsafe ATL.CreateErrorInfoPtr* InitCreateErrorInfoPtr(ATL.CreateErrorInfoPtr* a) {
        *((ICreateErrorInfo**)a) = (ICreateErrorInfo*)0;
        return a;
    }

    internal static unsafe void* @new(uint __unnamed000, void* _Where, PlacementScopeTwo.__clr_placement_new_t __unnamed002) {
        return (void*)(_Where);
    }

    /// <summary>
    /// System.Math.Abs throws OverflowException for int.MinValue, whose positive value does not fit
    /// in an int. Every other input returns its magnitude.
    /// </summary>
    internal static int abs(int _X) {
        return System.Math.Abs(_X);
    }

    /// <summary>
    /// Gets the element type and then corrects one case. A VT_UNKNOWN (13) array whose features
    /// word at offset 2 has both FADF_HAVEIID (64) and FADF_DISPATCH (1024) set is reported as
    /// VT_DISPATCH (9). A failing HRESULT is returned at once, without the correction.
    /// </summary>
    internal static unsafe int GetActualVartype(tagSAFEARRAY* psaArray, ushort* pvtType) {
        int _hr;
        _hr = SafeArrayGetVartype(psaArray, pvtType);
        if (_hr < 0)
        {
            return (int)(_hr);
        }
        if (!((bool)((pvtType) == (null))))
        {
            if (((bool)((psaArray) != (null))) && ((bool)(((uint)(*(pvtType))) == (13))))
            {
                ushort _features;
                _features = ((ushort)((*(((ushort*)((int)(psaArray) + 0x2))))));
                // Both flags must be present; an array with only one of them keeps VT_UNKNOWN.
                if (((bool)((((uint)(((uint)(_features)) & ((uint)64)))) != (0))) & ((bool)((((uint)(((uint)(_features)) & ((uint)1024)))) != (0))))
                {
                    (*(((short*)(pvtType)))) = (short)9;
                }
            }
        }
        return (int)(_hr);
    }

    /// <summary>
    /// Self-assignment is skipped. VariantCopy clears the destination before copying. On failure
    /// the variant is set to VT_ERROR (10) with the HRESULT as its code and the HRESULT is thrown,
    /// so the object holds a defined error value as the exception leaves.
    /// </summary>
    internal static unsafe ATL.CComVariant* AssignVariant(ATL.CComVariant* a, tagVARIANT* varSrc) {
        if (!((bool)(((tagVARIANT*)(a)) == (varSrc))))
        {
            int _hr;
            _hr = VariantCopy(((tagVARIANT*)(a)), varSrc);
            if (_hr < 0)
            {
                *(((short*)(a))) = (short)10;
                *(((int*)((int)(a) + 0x8))) = (int)(_hr);
                ThrowHResult((int)(_hr));
            }
        }
        return (ATL.CComVariant*)(a);
    }

    /// <summary>
    /// Does nothing when the variant already holds this exact BSTR pointer as VT_BSTR (8).
    /// Otherwise it clears, tags VT_BSTR and stores a copy of lpszSrc. A null lpszSrc gives VT_BSTR
    /// with a null BSTR, which is accepted. A null result for a non-null source means out of
    /// memory; it is recorded as VT_ERROR and thrown.
    /// </summary>
    internal static unsafe ATL.CComVariant* AssignVariant(ATL.CComVariant* a, char* lpszSrc) {
        if (!((((uint)(*((ushort*)a))) == 8) & ((*((char**)((int)(a) + 0x8))) == lpszSrc)))
        {
            char* _tmp;
            int _hr;
            {
                _hr = VariantClear(((tagVARIANT*)(a)));
                if (_hr < 0)
                {
                    ThrowHResult((int)(_hr));
                }
                (*(((short*)(a)))) = (short)8;
                _tmp = ((char*)(SysAllocString(lpszSrc)));
                (*(((char**)((int)(a) + 0x8)))) = (char*)(_tmp);
            }
            if (((bool)((_tmp) == (null))) & ((bool)((lpszSrc) != (null))))
            {
                *(((short*)(a))) = (short)10;
                *(((int*)((int)(a) + 0x8))) = unchecked((int)0x8007000E);
                ThrowHResult(unchecked((int)0x8007000E));
            }
        }
        return (ATL.CComVariant*)(a);
    }

    /// <summary>
    /// Clears only when the current type is not VT_BOOL (11); an existing bool owns nothing and is
    /// simply overwritten. true is stored as VARIANT_TRUE (-1, all bits set) and false as 0, never
    /// as 1.
    /// </summary>
    internal static unsafe ATL.CComVariant* AssignVariant(ATL.CComVariant* a, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)] bool bSrc) {
        if (!((bool)((((uint)((*(((ushort*)a))))) == (11)))))
        {
            int _hr;
            _hr = VariantClear(((tagVARIANT*)(a)));
            if (_hr < 0)
            {
                ThrowHResult((int)(_hr));
            }
            (*(((short*)(a)))) = (short)11;
        }
        short _boolValue;
        int _if_boolValue;
        if (bSrc)
        {
            _if_boolValue = -1;
        }
        else
        {
            _if_boolValue = 0;
        }
        _boolValue = (short)_if_boolValue;
        (*(((short*)((int)(a) + 0x8)))) = (short)(_boolValue);
        return (ATL.CComVariant*)(a);
    }

    /// <summary>
    /// Clears and retags as VT_I4 (3) only on a type change, then writes the 32-bit value at offset
    /// 8. AssignVariantLong performs identical steps.
    /// </summary>
    internal static unsafe ATL.CComVariant* AssignVariant(ATL.CComVariant* a, int nSrc) {
        if (!((bool)((((uint)((*(((ushort*)a))))) == (3)))))
        {
            int _hr;
            _hr = VariantClear(((tagVARIANT*)(a)));
            if (_hr < 0)
            {
                ThrowHResult((int)(_hr));
            }
            (*(((short*)(a)))) = (short)3;
        }
        (*(((int*)((int)(a) + 0x8)))) = (int)(nSrc);
        return (ATL.CComVariant*)(a);
    }

    /// <summary>
    /// Retags as VT_UI1 (17) when needed and writes only the byte at offset 8. The other payload
    /// bytes keep their previous contents.
    /// </summary>
    internal static unsafe ATL.CComVariant* AssignVariant(ATL.CComVariant* a, byte nSrc) {
        if (!((bool)((((uint)((*(((ushort*)a))))) == (17)))))
        {
            int _hr;
            _hr = VariantClear(((tagVARIANT*)(a)));
            if (_hr < 0)
            {
                ThrowHResult((int)(_hr));
            }
            (*(((short*)(a)))) = (short)17;
        }
        (*(((byte*)((int)(a) + 0x8)))) = (byte)(nSrc);
        return (ATL.CComVariant*)(a);
    }

    /// <summary>
    /// Follows the same pattern for VT_I2 (2), writing 16 bits at offset 8.
    /// </summary>
    internal static unsafe ATL.CComVariant* AssignVariant(ATL.CComVariant* a, short nSrc) {
        if (!((bool)((((uint)((*(((ushort*)a))))) == (2)))))
        {
            int _hr;
            _hr = VariantClear(((tagVARIANT*)(a)));
            if (_hr < 0)
            {
                ThrowHResult((int)(_hr));
            }
            (*(((short*)(a)))) = (short)2;
        }
        (*(((short*)((int)(a) + 0x8)))) = (short)(nSrc);
        return (ATL.CComVariant*)(a);
    }

    internal static unsafe ATL.CComVariant* AssignVariantLong(ATL.CComVariant* a, int nSrc) {
        if (!((bool)((((uint)((*(((ushort*)a))))) == (3)))))
        {
            int _hr;
            _hr = VariantClear(((tagVARIANT*)(a)));
            if (_hr < 0)
            {
                ThrowHResult((int)(_hr));
            }
            (*(((short*)(a)))) = (short)3;
        }
        (*(((int*)((int)(a) + 0x8)))) = (int)(nSrc);
        return (ATL.CComVariant*)(a);
    }

    /// <summary>
    /// Follows the same pattern for VT_R8 (5), writing the 8-byte double at offset 8.
    /// </summary>
    internal static unsafe ATL.CComVariant* AssignVariant(ATL.CComVariant* a, double dblSrc) {
        if (!((bool)((((uint)((*(((ushort*)a))))) == (5)))))
        {
            int _hr;
            _hr = VariantClear(((tagVARIANT*)(a)));
            if (_hr < 0)
            {
                ThrowHResult((int)(_hr));
            }
            (*(((short*)(a)))) = (short)5;
        }
        (*(((double*)((int)(a) + 0x8)))) = (double)(dblSrc);
        return (ATL.CComVariant*)(a);
    }

    /// <summary>
    /// Follows the same pattern for VT_I1 (16), writing one signed byte.
    /// </summary>
    internal static unsafe ATL.CComVariant* AssignVariant(ATL.CComVariant* a, sbyte cSrc) {
        if (!((bool)((((uint)((*(((ushort*)a))))) == (16)))))
        {
            int _hr;
            _hr = VariantClear(((tagVARIANT*)(a)));
            if (_hr < 0)
            {
                ThrowHResult((int)(_hr));
            }
            (*(((short*)(a)))) = (short)16;
        }
        (*(((sbyte*)((int)(a) + 0x8)))) = (sbyte)(cSrc);
        return (ATL.CComVariant*)(a);
    }

    /// <summary>
    /// Follows the same pattern for VT_UI2 (18), writing 16 unsigned bits.
    /// </summary>
    internal static unsafe ATL.CComVariant* AssignVariant(ATL.CComVariant* a, ushort nSrc) {
        if (!((bool)((((uint)((*(((ushort*)a))))) == (18)))))
        {
            int _hr;
            _hr = VariantClear(((tagVARIANT*)(a)));
            if (_hr < 0)
            {
                ThrowHResult((int)(_hr));
            }
            (*(((short*)(a)))) = (short)18;
        }
        (*(((ushort*)((int)(a) + 0x8)))) = (ushort)(nSrc);
        return (ATL.CComVariant*)(a);
    }

    /// <summary>
    /// Follows the same pattern for VT_UI4 (19). The unsigned value is stored through an int cast
    /// that keeps its bit pattern: 4294967295 is written as -1 and reads back unchanged as
    /// unsigned. AssignVariantULong performs identical steps.
    /// </summary>
    internal static unsafe ATL.CComVariant* AssignVariant(ATL.CComVariant* a, uint nSrc) {
        if (!((bool)((((uint)((*(((ushort*)a))))) == (19)))))
        {
            int _hr;
            _hr = VariantClear(((tagVARIANT*)(a)));
            if (_hr < 0)
            {
                ThrowHResult((int)(_hr));
            }
            (*(((short*)(a)))) = (short)19;
        }
        (*(((int*)((int)(a) + 0x8)))) = (int)(nSrc);
        return (ATL.CComVariant*)(a);
    }

    internal static unsafe ATL.CComVariant* AssignVariantULong(ATL.CComVariant* a, uint nSrc) {
        if (!((bool)((((uint)((*(((ushort*)a))))) == (19)))))
        {
            int _hr;
            _hr = VariantClear(((tagVARIANT*)(a)));
            if (_hr < 0)
            {
                ThrowHResult((int)(_hr));
            }
            (*(((short*)(a)))) = (short)19;
        }
        (*(((int*)((int)(a) + 0x8)))) = (int)(nSrc);
        return (ATL.CComVariant*)(a);
    }

    /// <summary>
    /// A null pSrc makes the conversion run in place on this variant. Flags are 0, so
    /// VariantChangeType's default rules apply. The HRESULT is returned rather than thrown.
    /// </summary>
    internal static unsafe int ChangeVariantType(ATL.CComVariant* a, ushort vtNew, tagVARIANT* pSrc) {
        tagVARIANT* _if_t;
        if (!((bool)((pSrc) == (null))))
        {
            _if_t = ((tagVARIANT*)(pSrc));
        }
        else
        {
            _if_t = ((tagVARIANT*)(a));
        }
        pSrc = (tagVARIANT*)(_if_t);
        return (int)(VariantChangeType(((tagVARIANT*)(a)), pSrc, 0, vtNew));
    }

    /// <summary>
    /// Unlike ChangeVariantType, this throws when the call fails.
    /// </summary>
    internal static unsafe void ClearVariant(ATL.CComVariant* a) {
        int _hr;
        _hr = VariantClear(((tagVARIANT*)(a)));
        if (_hr < 0)
        {
            ThrowHResult((int)(_hr));
        }
    }

    internal static unsafe void* GetVariantAddress(tagVARIANT* t) {
        return (void*)(t);
    }

    internal static unsafe void AdoptIterator(std._Container_base0* _Iter, std._Container_base0* _Container) {
    }

    internal static unsafe void AdoptIteratorBase(std._Iterator_base0* _Valptr, void* A_0) {
    }

    internal static unsafe std._Fake_proxy_ptr_impl* InitFakeProxy(std._Fake_proxy_ptr_impl* _Pnew, std._Fake_allocator* _Al, std._Container_base0* _Container) {
        return _Pnew;
    }

    internal static unsafe void ReleaseFakeProxy(std._Fake_proxy_ptr_impl* a) {
    }

    /// <summary>
    /// Copies length ints starting at index into a new array. A negative length fails when the
    /// array is created, and a range past the end of data fails inside Array.Copy; both surface as
    /// exceptions. A length of 0 gives an empty array.
    /// </summary>
    internal static int[] CopyRange(int[] data, int index, int length) {
        int[] _result = new int[length];
        System.Array.Copy(data, index, _result, 0, length);
        return _result;
    }

    /// <summary>
    /// Zeroes the stored pointer so the smart pointer starts empty.
    /// </summary>
    internal static unsafe ATL.ComObjectPtr* InitComObjectPtr(ATL.ComObjectPtr* a) {
        *((int*)a) = 0;
        return a;
    }

    internal static unsafe ATL.NoAddRefQueryNewlookObject* GetNoAddRefQueryNewlookObject(ATL.QueryNewlookObjectPtr* a) {
        return (ATL.NoAddRefQueryNewlookObject*)(*(((ATL.NoAddRefQueryNewlookObject**)(a))));
    }

    internal static unsafe IQueryNewlookObject** GetQueryNewlookObjectAddress(ATL.QueryNewlookObjectPtr* a) {
        return (IQueryNewlookObject**)(a);
    }

    internal static unsafe IQueryNewlookObject* GetQueryNewlookObject(ATL.QueryNewlookObjectPtr* a) {
        return (IQueryNewlookObject*)(*(((IQueryNewlookObject**)(a))));
    }

    /// <summary>
    /// Two iterators are unequal exactly when they hold different addresses; no container check is
    /// made.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool IteratorNotEquals(std.PointerIterator* a, std.PointerIterator* _Right) {
        return ((bool)(((*(((int**)a)))) != ((*(((int**)_Right))))));
    }

    /// <summary>
    /// Steps the iterator by one 4-byte element without any bounds check.
    /// </summary>
    internal static unsafe std.PointerIterator* IncrementIterator(std.PointerIterator* a) {
        (*(((int**)a))) = (int*)((int)((*(((int**)a)))) + 0x4);
        return (std.PointerIterator*)(a);
    }

    internal static unsafe int* GetIteratorPointer(std.PointerIterator* a) {
        return (int*)((*(((int**)(a)))));
    }

    /// <summary>
    /// Counts filled 4-byte slots as (last - first) / 4; for example, first 0x200 and last 0x210
    /// give 4.
    /// </summary>
    internal static unsafe uint PointerVectorSize(std.PointerVector* a) {
        return ((uint)((*(((int*)((int)(a) + 0x4)))) - (*(((int*)a)))) >> 2);
    }

    /// <summary>
    /// A vector is empty exactly when first equals last, even if it still has capacity.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool PointerVectorEmpty(std.PointerVector* a) {
        return ((bool)(((*(((int**)(a)))) == ((*(((int**)((int)(a) + 0x4))))))));
    }

    /// <summary>
    /// Writes last into the caller's iterator b and returns b; PointerVectorBegin does the same
    /// with first.
    /// </summary>
    internal static unsafe std.PointerConstIterator* PointerVectorEnd(std.PointerVector* a, std.PointerConstIterator* b) {
        *(((int**)(b))) = (*(((int**)((int)(a) + 0x4))));
        return (std.PointerConstIterator*)(b);
    }

    internal static unsafe std.PointerConstIterator* PointerVectorBegin(std.PointerVector* a, std.PointerConstIterator* b) {
        *(((int**)(b))) = (*(((int**)(a))));
        return (std.PointerConstIterator*)(b);
    }

    /// <summary>
    /// Delegates to EmplacePointer, which chooses between in-place and reallocating insertion.
    /// </summary>
    internal static unsafe void PointerVectorPushBack(std.PointerVector* a, int* _Val) {
        EmplacePointer(a, _Val);
    }

    internal static unsafe void PointerVectorTidy(std.PointerVector* a) {
        dzl(a);
    }

    /// <summary>
    /// Takes _Right's end, last and first, zeroing each one in _Right, then installs them in a.
    /// _Right is left empty with no buffer, while a's earlier pointers are overwritten rather than
    /// released.
    /// </summary>
    internal static unsafe std.PointerVector* MovePointerVector(std.PointerVector* a, std.PointerVector* _Right) {
        int* _Myfirst;
        int* _Mylast;
        int* _Myend;
        _Myend = (*(((int**)((int)(_Right) + 0x8))));
        (*(((int**)((int)(_Right) + 0x8)))) = (int*)0;
        _Mylast = (*(((int**)((int)(_Right) + 0x4))));
        (*(((int**)((int)(_Right) + 0x4)))) = (int*)0;
        _Myfirst = (*(((int**)(_Right))));
        (*(((int**)(_Right)))) = (int*)0;
        (*(((int**)(a)))) = _Myfirst;
        (*(((int**)((int)(a) + 0x4)))) = _Mylast;
        (*(((int**)((int)(a) + 0x8)))) = _Myend;
        return (std.PointerVector*)(a);
    }

    /// <summary>
    /// Starts a empty and then calls PointerVectorConstructRange. The element count is (last -
    /// first) / 4, and the addresses of _Right's first and last fields serve as the range bounds.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialNameAttribute()]
    internal static unsafe std.PointerVector* ConstructPointerVector(std.PointerVector* a, std.PointerVector* _Right) {
        std.PointerVector* _Last;
        (*(((int**)(a)))) = (int*)0;
        (*(((int**)((int)(a) + 0x4)))) = (int*)0;
        (*(((int**)((int)(a) + 0x8)))) = (int*)0;
        _Last = (std.PointerVector*)((int)(_Right) + 0x4);
        PointerVectorConstructRange(a, ((uint)((*(((int*)_Last))) - (*(((int*)_Right)))) >> 2), (int**)(_Right), (int**)(_Last));
        return (std.PointerVector*)(a);
    }

    /// <summary>
    /// Default form: three null pointers and no allocation.
    /// </summary>
    internal static unsafe std.PointerVector* ConstructPointerVector(std.PointerVector* a) {
        (*(((int**)(a)))) = (int*)0;
        (*(((int**)((int)(a) + 0x4)))) = (int*)0;
        (*(((int**)((int)(a) + 0x8)))) = (int*)0;
        return (std.PointerVector*)(a);
    }

    /// <summary>
    /// Sets the element at the indices in alIndex from t. For a VT_VARIANT array,
    /// SafeArrayPutElement stores a copy, so t stays owned by the caller.
    /// </summary>
    internal static unsafe int PutSafeArrayElement(ATL.VariantSafeArray* a, int* alIndex, tagVARIANT* t) {
        return unchecked((int)SafeArrayPutElement((*(((tagSAFEARRAY**)(a)))), alIndex, (void*)(t)));
    }

    internal static unsafe uint GetSafeArrayDimensions(ATL.VariantSafeArray* a) {
        return unchecked((uint)SafeArrayGetDim((*(((tagSAFEARRAY**)(a))))));
    }

    internal static unsafe tagSAFEARRAY* GetSafeArray(ATL.VariantSafeArray* a) {
        return (tagSAFEARRAY*)(*(((tagSAFEARRAY**)(a))));
    }

    /// <summary>
    /// Discards the HRESULT returned by DestroySafeArray.
    /// </summary>
    internal static unsafe void ReleaseSafeArray(ATL.VariantSafeArray* a) {
        DestroySafeArray(a);
    }

    /// <summary>
    /// Clears the slot first, so the existing-array check in CreateSafeArrayCore always passes on
    /// this path. Any failing HRESULT is thrown, and on success the array comes back locked.
    /// </summary>
    internal static unsafe ATL.VariantSafeArray* CreateSafeArray(ATL.VariantSafeArray* a, tagSAFEARRAYBOUND* pBound, uint uDims) {
        *(((tagSAFEARRAY**)(a))) = null;
        int _hr;
        _hr = CreateSafeArrayCore(a, pBound, uDims);
        if (_hr < 0)
        {
            ThrowHResult((int)(_hr));
        }
        return (ATL.VariantSafeArray*)(a);
    }

    internal static unsafe ATL.NoAddRefDispatch* GetDispatchTarget(ATL.DispatchPtr* a) {
        return (ATL.NoAddRefDispatch*)(*(((ATL.NoAddRefDispatch**)(a))));
    }

    internal static unsafe std.PointerConstIterator* InitConstIterator(std.PointerConstIterator* a, int* _Parg, std._Container_base0* _Pvector) {
        *(((int**)(a))) = (int*)(_Parg);
        return (std.PointerConstIterator*)(a);
    }

    internal static unsafe ATL.QueryNewlookObjectPtr* InitQueryNewlookObjectPtr(ATL.QueryNewlookObjectPtr* a) {
        *((IQueryNewlookObject**)a) = (IQueryNewlookObject*)0;
        return (ATL.QueryNewlookObjectPtr*)(a);
    }

    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool IteratorEquals(std.PointerIterator* a, std.PointerIterator* _Right) {
        return ((bool)(((*(((int**)(a)))) == ((*(((int**)(_Right))))))));
    }

    internal static unsafe std.PointerIterator* InitIterator(std.PointerIterator* a, int* _Parg, std._Container_base0* _Pvector) {
        *(((int**)(a))) = (int*)(_Parg);
        return (std.PointerIterator*)(a);
    }

    internal static unsafe std.PointerAllocator* GetPointerAllocator(std.PointerVector* a) {
        return (std.PointerAllocator*)(a);
    }

    internal static unsafe std.PointerAllocator* GetPointerVectorAllocator(std.PointerVector* a) {
        return (std.PointerAllocator*)(a);
    }

    internal static unsafe std.PointerAllocator* CopyPointerAllocator(std.PointerAllocator* a, std.PointerAllocator* _Al) {
        return a;
    }

    /// <summary>
    /// A null array returns 0. Otherwise the lock taken at creation is released and the array
    /// destroyed. The slot is zeroed only when both calls succeed; on failure the pointer is kept
    /// and the failing HRESULT is returned.
    /// </summary>
    internal static unsafe int DestroySafeArray(ATL.VariantSafeArray* a) {
        int _hr = 0;
        uint _temp;
        _temp = (uint)(*(((tagSAFEARRAY**)(a))));
        if (!((bool)((_temp) == (0))))
        {
            _hr = (int)(SafeArrayUnlock((tagSAFEARRAY*)(_temp)));
            if (_hr >= 0)
            {
                _hr = (int)(SafeArrayDestroy((*(((tagSAFEARRAY**)(a))))));
                if (_hr >= 0)
                {
                    (*(((tagSAFEARRAY**)(a)))) = (tagSAFEARRAY*)0;
                }
            }
        }
        return (int)(_hr);
    }

    /// <summary>
    /// Returns E_FAIL if an array is already held, and E_INVALIDARG when the bounds are null or the
    /// dimension count is zero. It then creates a VT_VARIANT (12) array and stores the result even
    /// when it is null. A null result returns E_OUTOFMEMORY; otherwise the array is locked, giving
    /// DestroySafeArray's unlock a matching lock.
    /// </summary>
    internal static unsafe int CreateSafeArrayCore(ATL.VariantSafeArray* a, tagSAFEARRAYBOUND* pBound, uint uDims) {
        if (!((bool)((((uint)((*(((tagSAFEARRAY**)(a))))))) == (0))))
        {
            return unchecked((int)0x80004005);
        }
        if (((bool)((pBound) != (null))) && ((bool)((uDims) != (0))))
        {
            tagSAFEARRAY* _Var1;
            _Var1 = ((tagSAFEARRAY*)(SafeArrayCreate(12, uDims, pBound)));
            (*(((tagSAFEARRAY**)(a)))) = (tagSAFEARRAY*)(_Var1);
            if (_Var1 != null)
            {
                return (int)(SafeArrayLock(_Var1));
            }
            return unchecked((int)0x8007000E);
        }
        return unchecked((int)0x80070057);
    }

    [System.Runtime.CompilerServices.SpecialNameAttribute()]
    internal static unsafe std.PointerAllocator* ConstructPointerAllocator(std.PointerAllocator* a, std.PointerAllocator* _Al) {
        return a;
    }

    internal static unsafe void CheckIteratorCompat(std.PointerIterator* a, std.PointerIterator* _Right) {
    }

    internal static unsafe std.PointerAllocator* GetPointerPairAllocator(std.PointerVectorPair* a) {
        return (std.PointerAllocator*)(a);
    }

    internal static unsafe std.PointerAllocator* GetPointerPairAllocatorConst(std.PointerVectorPair* a) {
        return (std.PointerAllocator*)(a);
    }

    /// <summary>
    /// Unlocks directly. Lock counts must stay balanced, because DestroySafeArray unlocks once
    /// before destroying.
    /// </summary>
    internal static unsafe int UnlockSafeArray(ATL.VariantSafeArray* a) {
        return unchecked((int)SafeArrayUnlock((*(((tagSAFEARRAY**)(a))))));
    }

    /// <summary>
    /// Adds a lock that needs its own matching UnlockSafeArray call.
    /// </summary>
    internal static unsafe int LockSafeArray(ATL.VariantSafeArray* a) {
        return unchecked((int)SafeArrayLock((*(((tagSAFEARRAY**)(a))))));
    }

    /// <summary>
    /// The list keeps its bound-array pointer at offset 4 and its count at offset 8.
    /// </summary>
    internal static unsafe tagSAFEARRAYBOUND* GetBounds(ixrinia.SafeArrayBoundList* a) {
        return (tagSAFEARRAYBOUND*)((*(((tagSAFEARRAYBOUND**)((int)(a) + 0x4)))));
    }

    /// <summary>
    /// Casting the index to unsigned turns negatives into huge values, so one comparison rejects
    /// both -1 and any index &gt;= count. Each bound is 8 bytes (element count and lower bound), so
    /// index 2 addresses data + 16.
    /// </summary>
    internal static unsafe tagSAFEARRAYBOUND* GetBound(ixrinia.SafeArrayBoundList* a, int iIndex) {
        if (((uint)iIndex) >= ((uint)((*(((int*)((int)(a) + 0x8)))))))
        {
            throw new System.IndexOutOfRangeException();
        }
        return (tagSAFEARRAYBOUND*)((iIndex * 8) + (*(((int*)((int)(a) + 0x4)))));
    }

    /// <summary>
    /// A self-move does nothing. Otherwise the old buffer is released, then the data pointer
    /// (offset 4) and count (offset 8) are taken from rhs and cleared there. rhs ends up empty, so
    /// only a owns the buffer.
    /// </summary>
    internal static unsafe ixrinia.IntList* MoveAssignIntList(ixrinia.IntList* a, ixrinia.IntList* rhs) {
        if (!((bool)((a) == (rhs))))
        {
            uint _oldData;
            _oldData = ((uint)((*(((int*)((int)(a) + 0x4))))));
            if (_oldData != 0)
            {
                ReleaseBuffer(_oldData);
            }
            (*(((int*)((int)(a) + 0x4)))) = 0;
            (*(((int*)((int)(a) + 0x8)))) = 0;
            (*(((int*)((int)(a) + 0x8)))) = (int)((*(((int*)((int)(rhs) + 0x8)))));
            (*(((int*)((int)(a) + 0x4)))) = (int)((*(((int*)((int)(rhs) + 0x4)))));
            (*(((int*)((int)(rhs) + 0x4)))) = 0;
            (*(((int*)((int)(rhs) + 0x8)))) = 0;
        }
        return (ixrinia.IntList*)(a);
    }

    internal static unsafe int* GetIntListData(ixrinia.IntList* a) {
        return (int*)((*(((int**)((int)(a) + 0x4)))));
    }

    /// <summary>
    /// Uses the same unsigned range check as GetBound but with 4-byte elements, so index 3 reads
    /// data + 12.
    /// </summary>
    internal static unsafe int* GetIntListElement(ixrinia.IntList* a, int iIndex) {
        if (((uint)iIndex) >= ((uint)((*(((int*)((int)(a) + 0x8)))))))
        {
            throw new System.IndexOutOfRangeException();
        }
        return (int*)((iIndex * 4) + (*(((int*)((int)(a) + 0x4)))));
    }

    internal static unsafe std.PointerValue* ForwardPointerValue(std.PointerValue* _Val) {
        return (std.PointerValue*)(_Val);
    }

    internal static unsafe int* ForwardPointer(int* _Arg) {
        return _Arg;
    }

    /// <summary>
    /// Makes the same spare-capacity decision as EmplaceBackString, for the pointer vector.
    /// </summary>
    internal static unsafe int* EmplacePointer(std.PointerVector* a, int* b) {
        uint _Mylast;
        _Mylast = ((uint)((*(((int*)((int)(a) + 0x4))))));
        if (_Mylast != (((uint)((*(((int*)((int)(a) + 0x8))))))))
        {
            return (int*)(EmplacePointerWithUnusedCapacity(a, b));
        }
        return (int*)(EmplacePointerWithReallocation(a, _Mylast, b));
    }

    internal static unsafe std.PointerAllocator* ForwardPointerAllocator(std.PointerAllocator* _Arg) {
        return (std.PointerAllocator*)(_Arg);
    }
}
