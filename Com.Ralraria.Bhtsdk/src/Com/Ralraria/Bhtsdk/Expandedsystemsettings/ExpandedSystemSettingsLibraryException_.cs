/*
 * Exposes a Java exception class and its nested error-code enum to .NET through JNI, so managed
 * code can catch the exception and read which failure it reports. Each wrapper finds its Java
 * class lazily through a cached handle, and each method or field ID is looked up on first use and
 * kept in a static field for later calls. The ErrorCode property calls Java's getErrorCode, while
 * n_GetErrorCode carries the call the other way when Java code asks a managed subclass for its
 * code. The nested enum wrapper reads its four constants from Java static fields and forwards
 * ValueOf and Values to the Java enum's static methods.
 */
using System;
using Android.Runtime;

namespace Com.Ralraria.Bhtsdk.Expandedsystemsettings {
	/// <summary>
	///  Exception to be thrown when there is something wrong with service.  
	/// </summary>
	[global::Android.Runtime.Register ("com/ralraria/bhtsdk/expandedsystemsettings/ExpandedSystemSettingsLibraryException", DoNotGenerateAcw=true)]
	public class ExpandedSystemSettingsLibraryException_ : global::Java.Lang.Exception {
		/// <summary>
		/// Holds the Java class reference once FindClass has filled it through the ref argument, so
		/// later reads of class_ref reuse it instead of searching again.
		/// </summary>
		static IntPtr java_class_handle;
		/// <summary>
		/// Hides the base class's class_ref so that the ID lookups below resolve against this Java
		/// class rather than the base exception class.
		/// </summary>
		internal static new IntPtr class_ref {
			get {
				return JNIEnv.FindClass ("com/ralraria/bhtsdk/expandedsystemsettings/ExpandedSystemSettingsLibraryException", ref java_class_handle);
			}
		}

		/// <summary>
		/// Used by ErrorCode to decide whether the instance is exactly this class or a managed
		/// subclass, and which Java class a nonvirtual call targets.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (ExpandedSystemSettingsLibraryException_); }
		}

		/// <summary>
		/// Wraps an existing Java object handle; transfer decides whether this wrapper takes over
		/// the JNI reference or leaves it to the caller.
		/// </summary>
		protected ExpandedSystemSettingsLibraryException_ (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		/// <summary>
		/// Cached delegate for n_GetErrorCode, made once by GetGetErrorCodeHandler and reused on
		/// every later request.
		/// </summary>
		static Delegate cb_getErrorCode;
#pragma warning disable 0169
		/// <summary>
		/// Named in the Register attribute on ErrorCode, so the runtime calls it when a managed
		/// subclass overrides that property and Java needs a native entry point.
		/// </summary>
		static Delegate GetGetErrorCodeHandler ()
		{
			if (cb_getErrorCode == null)
				cb_getErrorCode = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetErrorCode);
			return cb_getErrorCode;
		}

		/// <summary>
		/// Runs when Java calls getErrorCode on an object backed by a managed subclass; it finds
		/// the managed instance without taking over the passed handle and returns a local JNI
		/// reference to the code the override returns.
		/// </summary>
		static IntPtr n_GetErrorCode (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Ralraria.Bhtsdk.Expandedsystemsettings.ExpandedSystemSettingsLibraryException_ __this = global::Java.Lang.Object.GetObject<global::Com.Ralraria.Bhtsdk.Expandedsystemsettings.ExpandedSystemSettingsLibraryException_> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.ErrorCode);
		}
#pragma warning restore 0169

		/// <summary>
		/// Method ID for getErrorCode, zero until the first read of ErrorCode looks it up.
		/// </summary>
		static IntPtr id_getErrorCode;
		public virtual global::Com.Ralraria.Bhtsdk.Expandedsystemsettings.ExpandedSystemSettingsLibraryException_.ErrorCode_ ErrorCode {
			[Register ("getErrorCode", "()Lcom/ralraria/bhtsdk/expandedsystemsettings/ExpandedSystemSettingsLibraryException$ErrorCode;", "GetGetErrorCodeHandler")]
			get {
				if (id_getErrorCode == IntPtr.Zero)
					id_getErrorCode = JNIEnv.GetMethodID (class_ref, "getErrorCode", "()Lcom/ralraria/bhtsdk/expandedsystemsettings/ExpandedSystemSettingsLibraryException$ErrorCode;");
				// When the runtime type is exactly this class, a virtual Java call is enough; for
				// a managed subclass the call is made nonvirtually against ThresholdClass, so a
				// subclass that calls base reaches the Java implementation rather than being
				// dispatched back to its own override.
				if (GetType () == ThresholdType)
					return global::Java.Lang.Object.GetObject<global::Com.Ralraria.Bhtsdk.Expandedsystemsettings.ExpandedSystemSettingsLibraryException_.ErrorCode_> (JNIEnv.CallObjectMethod (Handle, id_getErrorCode), JniHandleOwnership.TransferLocalRef);
				else
					return global::Java.Lang.Object.GetObject<global::Com.Ralraria.Bhtsdk.Expandedsystemsettings.ExpandedSystemSettingsLibraryException_.ErrorCode_> (JNIEnv.CallNonvirtualObjectMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getErrorCode", "()Lcom/ralraria/bhtsdk/expandedsystemsettings/ExpandedSystemSettingsLibraryException$ErrorCode;")), JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		///  List of possible error cases.  
		/// </summary>
		[global::Android.Runtime.Register ("com/ralraria/bhtsdk/expandedsystemsettings/ExpandedSystemSettingsLibraryException$ErrorCode", DoNotGenerateAcw=true)]
		public sealed class ErrorCode_ : global::Java.Lang.Enum {
			/// <summary>
			/// Separate from the outer class's cache, because this one refers to the nested Java
			/// enum class.
			/// </summary>
			static IntPtr java_class_handle;
			internal static new IntPtr class_ref {
				get {
					return JNIEnv.FindClass ("com/ralraria/bhtsdk/expandedsystemsettings/ExpandedSystemSettingsLibraryException$ErrorCode", ref java_class_handle);
				}
			}

			protected override IntPtr ThresholdClass {
				get { return class_ref; }
			}

			protected override global::System.Type ThresholdType {
				get { return typeof (ErrorCode_); }
			}

			/// <summary>
			/// Instances come only from Java handles; managed code obtains values through the
			/// static properties, ValueOf or Values.
			/// </summary>
			internal ErrorCode_ (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

			/// <summary>
			/// Field ID for the constant, looked up once and then reused; the three constants after
			/// it cache their IDs the same way.
			/// </summary>
			static IntPtr SERVICE_HAS_STOPPED_jfieldId;

			[Register ("SERVICE_HAS_STOPPED")]
			public static global::Com.Ralraria.Bhtsdk.Expandedsystemsettings.ExpandedSystemSettingsLibraryException_.ErrorCode_ ServiceHasStopped {
				get {
					if (SERVICE_HAS_STOPPED_jfieldId == IntPtr.Zero)
						SERVICE_HAS_STOPPED_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "SERVICE_HAS_STOPPED", "Lcom/ralraria/bhtsdk/expandedsystemsettings/ExpandedSystemSettingsLibraryException$ErrorCode;");
					// Each read fetches the Java field again and hands the returned local
					// reference to the wrapper, which then owns and releases it.
					return global::Java.Lang.Object.GetObject<global::Com.Ralraria.Bhtsdk.Expandedsystemsettings.ExpandedSystemSettingsLibraryException_.ErrorCode_> (JNIEnv.GetStaticObjectField (class_ref, SERVICE_HAS_STOPPED_jfieldId), JniHandleOwnership.TransferLocalRef);
				}
			}

			static IntPtr SERVICE_NOT_INSTALLED_jfieldId;

			[Register ("SERVICE_NOT_INSTALLED")]
			public static global::Com.Ralraria.Bhtsdk.Expandedsystemsettings.ExpandedSystemSettingsLibraryException_.ErrorCode_ ServiceNotInstalled {
				get {
					if (SERVICE_NOT_INSTALLED_jfieldId == IntPtr.Zero)
						SERVICE_NOT_INSTALLED_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "SERVICE_NOT_INSTALLED", "Lcom/ralraria/bhtsdk/expandedsystemsettings/ExpandedSystemSettingsLibraryException$ErrorCode;");
					return global::Java.Lang.Object.GetObject<global::Com.Ralraria.Bhtsdk.Expandedsystemsettings.ExpandedSystemSettingsLibraryException_.ErrorCode_> (JNIEnv.GetStaticObjectField (class_ref, SERVICE_NOT_INSTALLED_jfieldId), JniHandleOwnership.TransferLocalRef);
				}
			}

			static IntPtr SERVICE_VERSION_TOO_OLD_jfieldId;

			[Register ("SERVICE_VERSION_TOO_OLD")]
			public static global::Com.Ralraria.Bhtsdk.Expandedsystemsettings.ExpandedSystemSettingsLibraryException_.ErrorCode_ ServiceVersionTooOld {
				get {
					if (SERVICE_VERSION_TOO_OLD_jfieldId == IntPtr.Zero)
						SERVICE_VERSION_TOO_OLD_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "SERVICE_VERSION_TOO_OLD", "Lcom/ralraria/bhtsdk/expandedsystemsettings/ExpandedSystemSettingsLibraryException$ErrorCode;");
					return global::Java.Lang.Object.GetObject<global::Com.Ralraria.Bhtsdk.Expandedsystemsettings.ExpandedSystemSettingsLibraryException_.ErrorCode_> (JNIEnv.GetStaticObjectField (class_ref, SERVICE_VERSION_TOO_OLD_jfieldId), JniHandleOwnership.TransferLocalRef);
				}
			}

			static IntPtr UNKNOWN_jfieldId;

			[Register ("UNKNOWN")]
			public static global::Com.Ralraria.Bhtsdk.Expandedsystemsettings.ExpandedSystemSettingsLibraryException_.ErrorCode_ Unknown {
				get {
					if (UNKNOWN_jfieldId == IntPtr.Zero)
						UNKNOWN_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "UNKNOWN", "Lcom/ralraria/bhtsdk/expandedsystemsettings/ExpandedSystemSettingsLibraryException$ErrorCode;");
					return global::Java.Lang.Object.GetObject<global::Com.Ralraria.Bhtsdk.Expandedsystemsettings.ExpandedSystemSettingsLibraryException_.ErrorCode_> (JNIEnv.GetStaticObjectField (class_ref, UNKNOWN_jfieldId), JniHandleOwnership.TransferLocalRef);
				}
			}

			/// <summary>
			/// Method ID for the enum's static valueOf, looked up on first call.
			/// </summary>
			static IntPtr id_valueOf_Ljava_lang_String_;
			[Register ("valueOf", "(Ljava/lang/String;)Lcom/ralraria/bhtsdk/expandedsystemsettings/ExpandedSystemSettingsLibraryException$ErrorCode;", "")]
			public static unsafe global::Com.Ralraria.Bhtsdk.Expandedsystemsettings.ExpandedSystemSettingsLibraryException_.ErrorCode_ ValueOf (string p0)
			{
				if (id_valueOf_Ljava_lang_String_ == IntPtr.Zero)
					id_valueOf_Ljava_lang_String_ = JNIEnv.GetStaticMethodID (class_ref, "valueOf", "(Ljava/lang/String;)Lcom/ralraria/bhtsdk/expandedsystemsettings/ExpandedSystemSettingsLibraryException$ErrorCode;");
				// The managed string is copied into a new Java string whose local reference this
				// method must release itself.
				IntPtr native_p0 = JNIEnv.NewString (p0);
				try {
					// The single argument is passed through a one-element JValue array on the
					// stack, which is why the method is marked unsafe.
					JValue* __args = stackalloc JValue [1];
					__args [0] = new JValue (native_p0);
					return global::Java.Lang.Object.GetObject<global::Com.Ralraria.Bhtsdk.Expandedsystemsettings.ExpandedSystemSettingsLibraryException_.ErrorCode_> (JNIEnv.CallStaticObjectMethod (class_ref, id_valueOf_Ljava_lang_String_, __args), JniHandleOwnership.TransferLocalRef);
				} finally {
					// Runs even if the Java call throws, so the local reference to the argument
					// string never leaks.
					JNIEnv.DeleteLocalRef (native_p0);
				}
			}

			static IntPtr id_values;
			[Register ("values", "()[Lcom/ralraria/bhtsdk/expandedsystemsettings/ExpandedSystemSettingsLibraryException$ErrorCode;", "")]
			public static unsafe global::Com.Ralraria.Bhtsdk.Expandedsystemsettings.ExpandedSystemSettingsLibraryException_.ErrorCode_[] Values ()
			{
				if (id_values == IntPtr.Zero)
					id_values = JNIEnv.GetStaticMethodID (class_ref, "values", "()[Lcom/ralraria/bhtsdk/expandedsystemsettings/ExpandedSystemSettingsLibraryException$ErrorCode;");
				// Converts the Java array into a managed array of wrappers, and TransferLocalRef
				// lets the conversion release the Java array's local reference.
				return (global::Com.Ralraria.Bhtsdk.Expandedsystemsettings.ExpandedSystemSettingsLibraryException_.ErrorCode_[]) JNIEnv.GetArray (JNIEnv.CallStaticObjectMethod  (class_ref, id_values), JniHandleOwnership.TransferLocalRef, typeof (global::Com.Ralraria.Bhtsdk.Expandedsystemsettings.ExpandedSystemSettingsLibraryException_.ErrorCode_));
			}

		}

	}
}
