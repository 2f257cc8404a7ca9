// Stands in for Android.Runtime of Mono.Android: the binding attributes, JNI helpers and type
// registry that generated bindings (Com.Ralraria.Bhtsdk) call, and AndroidEnvironment. This host runs no Java VM,
// so a JNI call that would need one throws NotSupportedException.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Runtime
{
    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
            Name = name;
        }

        public RegisterAttribute(string name, string signature, string connector) : this(name)
        {
            Signature = signature;
            Connector = connector;
        }

        public string Name { get; }

        public string Signature { get; set; }

        public string Connector { get; set; }

        public bool DoNotGenerateAcw { get; set; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public struct JValue
    {
        private readonly long _value;

        public JValue(int value)
        {
            _value = value;
        }

        public JValue(float value)
        {
            _value = BitConverter.SingleToInt32Bits(value);
        }

        public JValue(IntPtr value)
        {
            _value = (long)value;
        }
    }

    public static class JNINativeWrapper
    {
        /// <summary>
        /// Java would call the delegate through a wrapper that marshals exceptions; managed callers
        /// get the delegate itself.
        /// </summary>
        public static Delegate CreateDelegate(Delegate dlg)
        {
            return dlg ?? throw new ArgumentNullException(nameof(dlg));
        }
    }

    public static unsafe class JNIEnv
    {
        internal static NotSupportedException NoVm()
        {
            return new NotSupportedException("The Android stand-in runs no Java VM: there is no Java object behind this call.");
        }

        public static IntPtr FindClass(string classname) => throw NoVm();

        public static IntPtr FindClass(string classname, ref IntPtr cachedJniClassHandle)
        {
            // FindClass always throws here, so the cache is never filled and every call throws.
            if (cachedJniClassHandle == IntPtr.Zero)
                cachedJniClassHandle = FindClass(classname);
            return cachedJniClassHandle;
        }

        public static bool IsInstanceOf(IntPtr obj, IntPtr clazz) => throw NoVm();

        public static string GetClassNameFromInstance(IntPtr jobject) => throw NoVm();

        public static IntPtr GetObjectClass(IntPtr jobject) => throw NoVm();

        public static IntPtr NewGlobalRef(IntPtr jobject) => throw NoVm();

        /// <summary>
        /// Does nothing here, where JNI would release the global reference.
        /// </summary>
        public static void DeleteGlobalRef(IntPtr jobject)
        {
        }

        public static void DeleteLocalRef(IntPtr jobject)
        {
        }

        /// <summary>
        /// Only null text works here and gives a zero handle; any other text throws instead of
        /// making a Java string.
        /// </summary>
        public static IntPtr NewString(string text) => text == null ? IntPtr.Zero : throw NoVm();

        public static string GetString(IntPtr value, JniHandleOwnership transfer) => value == IntPtr.Zero ? null : throw NoVm();

        /// <summary>
        /// Returns the object's own handle rather than a new local reference to it, as Mono.Android
        /// would.
        /// </summary>
        public static IntPtr ToLocalJniHandle(IJavaObject value) => value?.Handle ?? IntPtr.Zero;

        public static IntPtr GetMethodID(IntPtr kls, string name, string signature) => throw NoVm();

        public static IntPtr GetStaticMethodID(IntPtr kls, string name, string signature) => throw NoVm();

        public static IntPtr GetStaticFieldID(IntPtr kls, string name, string signature) => throw NoVm();

        public static IntPtr GetStaticObjectField(IntPtr kls, IntPtr fieldID) => throw NoVm();

        public static IntPtr CallObjectMethod(IntPtr jobject, IntPtr jmethod) => throw NoVm();

        public static IntPtr CallObjectMethod(IntPtr jobject, IntPtr jmethod, JValue* parms) => throw NoVm();

        public static bool CallBooleanMethod(IntPtr jobject, IntPtr jmethod, JValue* parms) => throw NoVm();

        public static IntPtr CallNonvirtualObjectMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod) => throw NoVm();

        public static IntPtr CallStaticObjectMethod(IntPtr jclass, IntPtr jmethod) => throw NoVm();

        public static IntPtr CallStaticObjectMethod(IntPtr jclass, IntPtr jmethod, JValue* parms) => throw NoVm();

        public static Array GetArray(IntPtr array_ptr, JniHandleOwnership transfer, Type element_type) => array_ptr == IntPtr.Zero ? null : throw NoVm();

        public static IntPtr StartCreateInstance(Type type, string jniCtorSignature, params JValue[] parms) => throw NoVm();

        public static IntPtr StartCreateInstance(IntPtr jclass, IntPtr constructorId, params JValue[] parms) => throw NoVm();

        public static void FinishCreateInstance(IntPtr instance, string jniCtorSignature, params JValue[] parms) => throw NoVm();

        public static void FinishCreateInstance(IntPtr instance, IntPtr jclass, IntPtr constructorId, params JValue[] parms) => throw NoVm();
    }

    /// <summary>
    /// The Java-to-managed type map that bindings register per Java package.
    /// </summary>
    public static class TypeManager
    {
        private static readonly Dictionary<string, Converter<string, Type>> Packages = new Dictionary<string, Converter<string, Type>>();

        public static void RegisterPackages(string[] packages, Converter<string, Type>[] lookups)
        {
            if (packages.Length != lookups.Length)
                throw new ArgumentException("Each package needs its lookup.", nameof(lookups));
            lock (Packages)
            {
                for (int i = 0; i < packages.Length; i++)
                    Packages[packages[i]] = lookups[i];
            }
        }

        /// <summary>
        /// Entries are "java/name:Managed.Name" with '/' before nested managed types; the result
        /// uses '+' as Type.GetType expects.
        /// </summary>
        public static string LookupTypeMapping(string[] mappings, string javaType)
        {
            string prefix = javaType + ":";
            return mappings.FirstOrDefault(m => m.StartsWith(prefix, StringComparison.Ordinal))?.Substring(prefix.Length).Replace('/', '+');
        }
    }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(System.Exception exception)
        {
            Exception = exception;
        }

        public System.Exception Exception { get; }

        public bool Handled { get; set; }
    }

    public static class AndroidEnvironment
    {
        /// <summary>
        /// Raised for an exception that escapes work on the main thread, before it counts as a crash.
        /// </summary>
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        internal static bool Raise(System.Exception exception)
        {
            var args = new RaiseThrowableEventArgs(exception);
            UnhandledExceptionRaiser?.Invoke(null, args);
            return args.Handled;
        }
    }
}
