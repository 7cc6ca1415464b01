using Il2CppInterop.Common.Attributes;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Il2CppInterop.Runtime.Runtime;
using System;
using System.Runtime.CompilerServices;

namespace UdpKit.Protocol;

public class BroadcastSession : Message
{
    [CallerCount(0)]
    [CachedScanResults(RefRangeStart = 0, RefRangeEnd = 0, XrefRangeStart = 1165705, XrefRangeEnd = 1165707, MetadataInitTokenRva = 0L, MetadataInitFlagRva = 0L)]
    public unsafe override void OnSerialize()
    {
        IL2CPP.Il2CppObjectBaseToPtrNotNull(this);
        var exc = IntPtr.Zero;
        // The method is resolved against the object's actual native class, so a native override of
        // OnSerialize runs instead of the base slot.
        IL2CPP.il2cpp_runtime_invoke(IL2CPP.il2cpp_object_get_virtual_method(IL2CPP.Il2CppObjectBaseToPtr(this), BroadcastSession.NativeMethodInfoPtr_OnSerialize_Protected_Virtual_Void_0), IL2CPP.Il2CppObjectBaseToPtrNotNull(this), (void**)null, ref exc);
        Il2CppException.RaiseExceptionIfNecessary(exc);
    }

    [CallerCount(0)]
    [CachedScanResults(RefRangeStart = 0, RefRangeEnd = 0, XrefRangeStart = 0, XrefRangeEnd = 0, MetadataInitTokenRva = 0L, MetadataInitFlagRva = 0L)]
    public unsafe BroadcastSession()
        : this(IL2CPP.il2cpp_object_new(Il2CppClassPointerStore<BroadcastSession>.NativeClassPtr))
    {
        var exc = IntPtr.Zero;
        IL2CPP.il2cpp_runtime_invoke(BroadcastSession.NativeMethodInfoPtr__ctor_Public_Void_0, IL2CPP.Il2CppObjectBaseToPtrNotNull(this), (void**)null, ref exc);
        Il2CppException.RaiseExceptionIfNecessary(exc);
    }

    static BroadcastSession()
    {
        Il2CppClassPointerStore<BroadcastSession>.NativeClassPtr = IL2CPP.GetIl2CppClass("udpkit.common.dll", "UdpKit.Protocol", "BroadcastSession");
        // The class must be initialized before the field and method lookups below, which all take
        // this class pointer.
        IL2CPP.il2cpp_runtime_class_init(Il2CppClassPointerStore<BroadcastSession>.NativeClassPtr);
        BroadcastSession.NativeFieldInfoPtr_Host = IL2CPP.GetIl2CppField(Il2CppClassPointerStore<BroadcastSession>.NativeClassPtr, "Host");
        BroadcastSession.NativeFieldInfoPtr_Port = IL2CPP.GetIl2CppField(Il2CppClassPointerStore<BroadcastSession>.NativeClassPtr, "Port");
        BroadcastSession.NativeMethodInfoPtr_OnSerialize_Protected_Virtual_Void_0 = IL2CPP.GetIl2CppMethodByToken(Il2CppClassPointerStore<BroadcastSession>.NativeClassPtr, 100663565);
        BroadcastSession.NativeMethodInfoPtr__ctor_Public_Void_0 = IL2CPP.GetIl2CppMethodByToken(Il2CppClassPointerStore<BroadcastSession>.NativeClassPtr, 100663566);
    }

    /// <summary>
    /// Wraps an existing native object without running the native constructor.
    /// </summary>
    public BroadcastSession(nint pointer)
        : base(pointer)
    {
    }

    public unsafe UdpSession Host
    {
        get
        {
            var fieldPtr = IL2CPP.Il2CppObjectBaseToPtrNotNull(this) + (int)IL2CPP.il2cpp_field_get_offset(BroadcastSession.NativeFieldInfoPtr_Host);
            var ptr = *(nint*)fieldPtr;
            // A zero native field maps to null instead of a wrapper.
            if (ptr == IntPtr.Zero)
                return null;

            return Il2CppObjectPool.Get<UdpSession>(ptr);
        }

        set
        {
            var objectPtr = IL2CPP.Il2CppObjectBaseToPtrNotNull(this);
            var fieldPtr = objectPtr + (int)IL2CPP.il2cpp_field_get_offset(BroadcastSession.NativeFieldInfoPtr_Host);
            // The write barrier is required because Host holds a reference the native garbage
            // collector tracks. A plain pointer store could let the collector miss the new object.
            IL2CPP.il2cpp_gc_wbarrier_set_field(objectPtr, fieldPtr, IL2CPP.Il2CppObjectBaseToPtr(value));
        }
    }

    public unsafe int Port
    {
        get
        {
            var fieldPtr = IL2CPP.Il2CppObjectBaseToPtrNotNull(this) + (int)IL2CPP.il2cpp_field_get_offset(BroadcastSession.NativeFieldInfoPtr_Port);
            return *(int*)fieldPtr;
        }

        set
        {
            // Port is a value field, so a direct store needs no write barrier.
            var fieldPtr = IL2CPP.Il2CppObjectBaseToPtrNotNull(this) + (int)IL2CPP.il2cpp_field_get_offset(BroadcastSession.NativeFieldInfoPtr_Port);
            *(int*)fieldPtr = value;
        }
    }

    private static readonly nint NativeFieldInfoPtr_Host;

    private static readonly nint NativeFieldInfoPtr_Port;

    private static readonly nint NativeMethodInfoPtr_OnSerialize_Protected_Virtual_Void_0;

    private static readonly nint NativeMethodInfoPtr__ctor_Public_Void_0;
}
