// Stands in for the Java peer types of Mono.Android (Java.Lang.Object, Throwable, Exception,
// IllegalArgumentException, Enum, Java.Util.BitSet, Java.IO.File): plain managed objects, as this
// host runs no Java VM.
using System;
using System.Collections.Generic;
using Android.Runtime;

namespace Java.Lang
{
    public class Object : IJavaObject
    {
        public Object()
        {
        }

        public Object(IntPtr handle, JniHandleOwnership transfer)
        {
            Handle = handle;
        }

        /// <summary>
        /// Zero for every object made here: there are no Java peers.
        /// </summary>
        public IntPtr Handle { get; private set; }

        protected virtual IntPtr ThresholdClass => IntPtr.Zero;

        protected virtual Type ThresholdType => typeof(Object);

        protected void SetHandle(IntPtr value, JniHandleOwnership transfer)
        {
            Handle = value;
        }

        public static T GetObject<T>(IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject
        {
            // A zero handle gives null; any other handle throws, where Mono.Android would return
            // the managed peer of that Java object.
            return handle == IntPtr.Zero ? null : throw JNIEnv.NoVm();
        }

        public static T GetObject<T>(IntPtr jnienv, IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject
        {
            return GetObject<T>(handle, transfer);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Empty here, where Mono.Android releases the object's JNI reference.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public class Throwable : System.Exception, IJavaObject
    {
        public Throwable()
        {
        }

        public Throwable(string message) : base(message)
        {
        }

        protected Throwable(IntPtr javaReference, JniHandleOwnership transfer)
        {
            Handle = javaReference;
        }

        public IntPtr Handle { get; private set; }

        protected virtual IntPtr ThresholdClass => IntPtr.Zero;

        protected virtual Type ThresholdType => typeof(Throwable);

        public void Dispose()
        {
        }
    }

    public class Exception : Throwable
    {
        public Exception()
        {
        }

        public Exception(string message) : base(message)
        {
        }

        protected Exception(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }

    public class IllegalArgumentException : Exception
    {
        public IllegalArgumentException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// A Java enum constant: a name and an ordinal.
    /// </summary>
    public abstract class Enum : Object
    {
        private readonly string _name;

        protected Enum(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// The ordinal is dropped, so unlike a Java enum constant this one cannot report it.
        /// </summary>
        protected Enum(string name, int ordinal)
        {
            _name = name;
        }

        public string Name()
        {
            return _name;
        }

        public override string ToString()
        {
            return _name;
        }
    }
}

namespace Java.Util
{
    public class BitSet : Java.Lang.Object
    {
        private readonly HashSet<int> _bits = new HashSet<int>();

        public void Clear()
        {
            _bits.Clear();
        }

        public void Set(int bitIndex)
        {
            // Any index is accepted here; Java's BitSet.set throws IndexOutOfBoundsException for a
            // negative one.
            _bits.Add(bitIndex);
        }
    }
}

namespace Java.IO
{
    /// <summary>
    /// A path on this machine; folders under the stand-in's base folder play the device's storage.
    /// </summary>
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            AbsolutePath = System.IO.Path.GetFullPath(path);
        }

        public string AbsolutePath { get; }
    }
}
