/*
 * Wraps a native UdpKit PunchOnce message, giving managed code read and write access to its peer
 * id and endpoint fields and a way to trigger its native OnSerialize. Field and method handles are
 * resolved once in the static constructor. The properties then read or write raw memory at the
 * object's address plus the field offset, with no native call. OnSerialize and the constructor
 * instead go through il2cpp_runtime_invoke.
 */
using System;
using Il2CppInterop.Common.Attributes;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.Runtime;
using Il2CppInterop.Runtime.InteropTypes;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
namespace UdpKit.Protocol
{
    public class PunchOnce : Message
    {
        /// <summary>
        /// The getter copies the Guid out of native memory, so changing the returned value does not
        /// change the object; assign through the setter instead. The offset is fetched from the
        /// field handle on every access.
        /// </summary>
        public unsafe global::Il2CppSystem.Guid RemotePeerId
        {
            get
            {
                return *(Il2CppSystem.Guid*)((byte*)(System.IntPtr)this.Pointer + (int)IL2CPP.il2cpp_field_get_offset(NativeFieldInfoPtr_RemotePeerId));
            }
            set
            {
                *(Il2CppSystem.Guid*)((byte*)(System.IntPtr)this.Pointer + (int)IL2CPP.il2cpp_field_get_offset(NativeFieldInfoPtr_RemotePeerId)) = value;
            }
        }

        [CallerCount(0)]
        [CachedScanResults(RefRangeStart = 0, RefRangeEnd = 0, XrefRangeStart = 0, XrefRangeEnd = 0, MetadataInitTokenRva = 0L, MetadataInitFlagRva = 0L)]
        public override unsafe void OnSerialize()
        {
            IL2CPP.Il2CppObjectBaseToPtrNotNull(this);
            System.IntPtr exc = default;
            IL2CPP.il2cpp_runtime_invoke(IL2CPP.il2cpp_object_get_virtual_method(this.Pointer, NativeMethodInfoPtr_OnSerialize_Protected_Virtual_Void_0), this.Pointer, null, ref exc);
            Il2CppException.RaiseExceptionIfNecessary(exc);
        }

        /// <summary>
        /// Treats UdpEndPoint as a struct laid out directly inside the native object at its field
        /// offset. As with RemotePeerId, the getter returns a copy.
        /// </summary>
        public unsafe UdpEndPoint RemoteEndPoint
        {
            get
            {
                return *(UdpEndPoint*)((byte*)(System.IntPtr)this.Pointer + (int)IL2CPP.il2cpp_field_get_offset(NativeFieldInfoPtr_RemoteEndPoint));
            }
            set
            {
                *(UdpEndPoint*)((byte*)(System.IntPtr)this.Pointer + (int)IL2CPP.il2cpp_field_get_offset(NativeFieldInfoPtr_RemoteEndPoint)) = value;
            }
        }

        [CallerCount(0)]
        [CachedScanResults(RefRangeStart = 0, RefRangeEnd = 0, XrefRangeStart = 0, XrefRangeEnd = 0, MetadataInitTokenRva = 0L, MetadataInitFlagRva = 0L)]
        public unsafe PunchOnce() : this(IL2CPP.il2cpp_object_new(Il2CppClassPointerStore<PunchOnce>.NativeClassPtr))
        {
            System.IntPtr exc = default;
            IL2CPP.il2cpp_runtime_invoke(NativeMethodInfoPtr__ctor_Public_Void_0, this.Pointer, null, ref exc);
            Il2CppException.RaiseExceptionIfNecessary(exc);
        }

        /// <summary>
        /// Field handles are looked up by name and method handles by token, both against the class
        /// pointer set on the first line, so that line must come first.
        /// </summary>
        static PunchOnce()
        {
            Il2CppClassPointerStore<PunchOnce>.NativeClassPtr = IL2CPP.GetIl2CppClass("udpkit.common.dll", "UdpKit.Protocol", "PunchOnce");
            IL2CPP.il2cpp_runtime_class_init(Il2CppClassPointerStore<PunchOnce>.NativeClassPtr);
            NativeFieldInfoPtr_RemotePeerId = IL2CPP.GetIl2CppField(Il2CppClassPointerStore<PunchOnce>.NativeClassPtr, "RemotePeerId");
            NativeFieldInfoPtr_RemoteEndPoint = IL2CPP.GetIl2CppField(Il2CppClassPointerStore<PunchOnce>.NativeClassPtr, "RemoteEndPoint");
            NativeMethodInfoPtr_OnSerialize_Protected_Virtual_Void_0 = IL2CPP.GetIl2CppMethodByToken(Il2CppClassPointerStore<PunchOnce>.NativeClassPtr, 100663605);
            NativeMethodInfoPtr__ctor_Public_Void_0 = IL2CPP.GetIl2CppMethodByToken(Il2CppClassPointerStore<PunchOnce>.NativeClassPtr, 100663606);
        }

        public PunchOnce(System.IntPtr pointer) : base(pointer)
        {
        }

        private static readonly System.IntPtr NativeFieldInfoPtr_RemotePeerId;

        private static readonly System.IntPtr NativeFieldInfoPtr_RemoteEndPoint;

        private static readonly System.IntPtr NativeMethodInfoPtr_OnSerialize_Protected_Virtual_Void_0;

        private static readonly System.IntPtr NativeMethodInfoPtr__ctor_Public_Void_0;
    }
}
