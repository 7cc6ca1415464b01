/*
 * Wraps a native UdpKit ProbeHairpin object living in the IL2CPP runtime so managed code can
 * create one and read its two boolean flags. The static constructor resolves the native class and
 * three method handles once. The getters and the parameterless constructor then pass those handles
 * to il2cpp_runtime_invoke with this.Pointer as the target. Native exceptions come back through
 * the exc out value and are rethrown as managed exceptions before any result is used.
 */
using System;
using Il2CppInterop.Common.Attributes;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.Runtime;
using Il2CppInterop.Runtime.InteropTypes;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
namespace UdpKit.Protocol
{
    public class ProbeHairpin : Query
    {
        /// <summary>
        /// Looks up the override for the object's actual native class, so a native subclass's
        /// IsUnique runs rather than this class's. The boxed bool it returns is unboxed and read
        /// through the pointer.
        /// </summary>
        public override unsafe bool IsUnique
        {
            [CallerCount(0)]
            get
            {
                IL2CPP.Il2CppObjectBaseToPtrNotNull(this);
                System.IntPtr exc = default;
                System.IntPtr result = IL2CPP.il2cpp_runtime_invoke(IL2CPP.il2cpp_object_get_virtual_method(this.Pointer, NativeMethodInfoPtr_get_IsUnique_Public_Virtual_get_Boolean_0), this.Pointer, null, ref exc);
                Il2CppException.RaiseExceptionIfNecessary(exc);
                return *(bool*)(System.IntPtr)IL2CPP.il2cpp_object_unbox(result);
            }
        }

        public override unsafe bool Resend
        {
            [CallerCount(0)]
            get
            {
                IL2CPP.Il2CppObjectBaseToPtrNotNull(this);
                System.IntPtr exc = default;
                System.IntPtr result = IL2CPP.il2cpp_runtime_invoke(IL2CPP.il2cpp_object_get_virtual_method(this.Pointer, NativeMethodInfoPtr_get_Resend_Public_Virtual_get_Boolean_0), this.Pointer, null, ref exc);
                Il2CppException.RaiseExceptionIfNecessary(exc);
                return *(bool*)(System.IntPtr)IL2CPP.il2cpp_object_unbox(result);
            }
        }

        /// <summary>
        /// Allocates the native object first through the IntPtr constructor, then runs the native
        /// parameterless constructor on it, which il2cpp_object_new alone does not do.
        /// </summary>
        [CallerCount(0)]
        [CachedScanResults(RefRangeStart = 0, RefRangeEnd = 0, XrefRangeStart = 0, XrefRangeEnd = 0, MetadataInitTokenRva = 0L, MetadataInitFlagRva = 0L)]
        public unsafe ProbeHairpin() : this(IL2CPP.il2cpp_object_new(Il2CppClassPointerStore<ProbeHairpin>.NativeClassPtr))
        {
            System.IntPtr exc = default;
            IL2CPP.il2cpp_runtime_invoke(NativeMethodInfoPtr__ctor_Public_Void_0, this.Pointer, null, ref exc);
            Il2CppException.RaiseExceptionIfNecessary(exc);
        }

        /// <summary>
        /// Order matters here: the class pointer must be stored and the class initialised before
        /// the method handles are looked up by token against it.
        /// </summary>
        static ProbeHairpin()
        {
            Il2CppClassPointerStore<ProbeHairpin>.NativeClassPtr = IL2CPP.GetIl2CppClass("udpkit.common.dll", "UdpKit.Protocol", "ProbeHairpin");
            IL2CPP.il2cpp_runtime_class_init(Il2CppClassPointerStore<ProbeHairpin>.NativeClassPtr);
            NativeMethodInfoPtr_get_IsUnique_Public_Virtual_get_Boolean_0 = IL2CPP.GetIl2CppMethodByToken(Il2CppClassPointerStore<ProbeHairpin>.NativeClassPtr, 100663599);
            NativeMethodInfoPtr_get_Resend_Public_Virtual_get_Boolean_0 = IL2CPP.GetIl2CppMethodByToken(Il2CppClassPointerStore<ProbeHairpin>.NativeClassPtr, 100663600);
            NativeMethodInfoPtr__ctor_Public_Void_0 = IL2CPP.GetIl2CppMethodByToken(Il2CppClassPointerStore<ProbeHairpin>.NativeClassPtr, 100663601);
        }

        /// <summary>
        /// Wraps an existing native object without running any native constructor.
        /// </summary>
        public ProbeHairpin(System.IntPtr pointer) : base(pointer)
        {
        }

        private static readonly System.IntPtr NativeMethodInfoPtr_get_IsUnique_Public_Virtual_get_Boolean_0;

        private static readonly System.IntPtr NativeMethodInfoPtr_get_Resend_Public_Virtual_get_Boolean_0;

        private static readonly System.IntPtr NativeMethodInfoPtr__ctor_Public_Void_0;
    }
}
