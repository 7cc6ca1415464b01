/*
 * Wraps the native UdpKit Punch message so managed code can allocate one. It exposes only
 * construction, and the static constructor resolves the class and its constructor handle before
 * any instance is made.
 */
using System;
using Il2CppInterop.Common.Attributes;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.Runtime;
using Il2CppInterop.Runtime.InteropTypes;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace UdpKit.Protocol
{
    public class Punch : Message
    {
        [CallerCount(0)]
        [CachedScanResults(RefRangeStart = 0, RefRangeEnd = 0, XrefRangeStart = 0, XrefRangeEnd = 0, MetadataInitTokenRva = 0L, MetadataInitFlagRva = 0L)]
        public unsafe Punch() : this(IL2CPP.il2cpp_object_new(Il2CppClassPointerStore<Punch>.NativeClassPtr))
        {
            System.IntPtr exc = default;
            IL2CPP.il2cpp_runtime_invoke(NativeMethodInfoPtr__ctor_Public_Void_0, this.Pointer, null, ref exc);
            Il2CppException.RaiseExceptionIfNecessary(exc);
        }

        /// <summary>
        /// Resolves the class by assembly, namespace and name, runs its native static initialiser,
        /// then fetches the constructor handle by token.
        /// </summary>
        static Punch()
        {
            Il2CppClassPointerStore<Punch>.NativeClassPtr = IL2CPP.GetIl2CppClass("udpkit.common.dll", "UdpKit.Protocol", "Punch");
            IL2CPP.il2cpp_runtime_class_init(Il2CppClassPointerStore<Punch>.NativeClassPtr);
            NativeMethodInfoPtr__ctor_Public_Void_0 = IL2CPP.GetIl2CppMethodByToken(Il2CppClassPointerStore<Punch>.NativeClassPtr, 100663604);
        }

        /// <summary>
        /// Used when a native Punch already exists; no native constructor runs.
        /// </summary>
        public Punch(System.IntPtr pointer) : base(pointer)
        {
        }

        private static readonly System.IntPtr NativeMethodInfoPtr__ctor_Public_Void_0;
    }
}
