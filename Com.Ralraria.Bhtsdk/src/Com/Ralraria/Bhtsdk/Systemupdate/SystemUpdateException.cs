/*
 * Wraps a Java exception class and its nested Java enum of error codes, so managed code can catch
 * the exception and read why it was thrown. ErrorCode_ exposes each enum constant as a static
 * property that reads the Java static field through JNI. It also offers ValueOf and Values, which
 * call the enum's own static methods, and all of these resolve the nested class through
 * ErrorCode_.class_ref. The exception's ErrorCode property calls the Java getter on the wrapped
 * object, and the n_GetErrorCode callback lets Java reach a managed override of that getter. Field
 * and method IDs are looked up on first use and cached in static fields.
 */
using System;
using Android.Runtime;

namespace Com.Ralraria.Bhtsdk.Systemupdate {

	// Metadata.xml XPath class reference: path="/api/package[@name='com.ralraria.bhtsdk.systemupdate']/class[@name='SystemUpdateException']"
	[global::Android.Runtime.Register ("com/ralraria/bhtsdk/systemupdate/SystemUpdateException", DoNotGenerateAcw=true)]
	public class SystemUpdateException_ : global::Java.Lang.Exception {
		// Metadata.xml XPath class reference: path="/api/package[@name='com.ralraria.bhtsdk.systemupdate']/class[@name='SystemUpdateException']/class[@name='ErrorCode']"
		[global::Android.Runtime.Register ("com/ralraria/bhtsdk/systemupdate/SystemUpdateException$ErrorCode", DoNotGenerateAcw=true)]
		public sealed class ErrorCode_ : global::Java.Lang.Enum {

			/// <summary>
			/// Cached JNI field ID of this constant; zero means it has not been looked up yet.
			/// </summary>
			static IntPtr RESULT_FILE_NOT_FOUND_jfieldId;
			// Metadata.xml XPath field reference: path="/api/package[@name='com.ralraria.bhtsdk.systemupdate']/class[@name='SystemUpdateException']/class[@name='ErrorCode']/field[@name='RESULT_FILE_NOT_FOUND']"
			[global::Android.Runtime.Register ("RESULT_FILE_NOT_FOUND")]
			public static global::Com.Ralraria.Bhtsdk.Systemupdate.SystemUpdateException_.ErrorCode_ ResultFileNotFound {
				get {
					// The field ID is resolved on the first read and reused afterwards. The type
					// descriptor must spell the nested enum class exactly, with $ before
					// ErrorCode, or the lookup fails.
					if (RESULT_FILE_NOT_FOUND_jfieldId == IntPtr.Zero)
						RESULT_FILE_NOT_FOUND_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "RESULT_FILE_NOT_FOUND", "Lcom/ralraria/bhtsdk/systemupdate/SystemUpdateException$ErrorCode;");
					// Each read fetches the field value from Java again. TransferLocalRef hands
					// the returned local reference to the wrapper, which releases it, so it does
					// not pile up in the current JNI frame.
					return global::Java.Lang.Object.GetObject<global::Com.Ralraria.Bhtsdk.Systemupdate.SystemUpdateException_.ErrorCode_> (JNIEnv.GetStaticObjectField (class_ref, RESULT_FILE_NOT_FOUND_jfieldId), JniHandleOwnership.TransferLocalRef);
				}
			}

			/// <summary>
			/// The constants below follow the same steps as ResultFileNotFound, each with its own
			/// cached field ID. Adding one means copying the ID field, the Java name string and the
			/// descriptor together.
			/// </summary>
			static IntPtr SDK_VERSION_TOO_OLD_jfieldId;
			// Metadata.xml XPath field reference: path="/api/package[@name='com.ralraria.bhtsdk.systemupdate']/class[@name='SystemUpdateException']/class[@name='ErrorCode']/field[@name='SDK_VERSION_TOO_OLD']"
			[global::Android.Runtime.Register ("SDK_VERSION_TOO_OLD")]
			public static global::Com.Ralraria.Bhtsdk.Systemupdate.SystemUpdateException_.ErrorCode_ SdkVersionTooOld {
				get {
					if (SDK_VERSION_TOO_OLD_jfieldId == IntPtr.Zero)
						SDK_VERSION_TOO_OLD_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "SDK_VERSION_TOO_OLD", "Lcom/ralraria/bhtsdk/systemupdate/SystemUpdateException$ErrorCode;");
					return global::Java.Lang.Object.GetObject<global::Com.Ralraria.Bhtsdk.Systemupdate.SystemUpdateException_.ErrorCode_> (JNIEnv.GetStaticObjectField (class_ref, SDK_VERSION_TOO_OLD_jfieldId), JniHandleOwnership.TransferLocalRef);
				}
			}

			static IntPtr SERVICE_NOT_INSTALLED_jfieldId;
			// Metadata.xml XPath field reference: path="/api/package[@name='com.ralraria.bhtsdk.systemupdate']/class[@name='SystemUpdateException']/class[@name='ErrorCode']/field[@name='SERVICE_NOT_INSTALLED']"
			[global::Android.Runtime.Register ("SERVICE_NOT_INSTALLED")]
			public static global::Com.Ralraria.Bhtsdk.Systemupdate.SystemUpdateException_.ErrorCode_ ServiceNotInstalled {
				get {
					if (SERVICE_NOT_INSTALLED_jfieldId == IntPtr.Zero)
						SERVICE_NOT_INSTALLED_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "SERVICE_NOT_INSTALLED", "Lcom/ralraria/bhtsdk/systemupdate/SystemUpdateException$ErrorCode;");
					return global::Java.Lang.Object.GetObject<global::Com.Ralraria.Bhtsdk.Systemupdate.SystemUpdateException_.ErrorCode_> (JNIEnv.GetStaticObjectField (class_ref, SERVICE_NOT_INSTALLED_jfieldId), JniHandleOwnership.TransferLocalRef);
				}
			}

			static IntPtr SERVICE_NO_REPLY_jfieldId;
			// Metadata.xml XPath field reference: path="/api/package[@name='com.ralraria.bhtsdk.systemupdate']/class[@name='SystemUpdateException']/class[@name='ErrorCode']/field[@name='SERVICE_NO_REPLY']"
			[global::Android.Runtime.Register ("SERVICE_NO_REPLY")]
			public static global::Com.Ralraria.Bhtsdk.Systemupdate.SystemUpdateException_.ErrorCode_ ServiceNoReply {
				get {
					if (SERVICE_NO_REPLY_jfieldId == IntPtr.Zero)
						SERVICE_NO_REPLY_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "SERVICE_NO_REPLY", "Lcom/ralraria/bhtsdk/systemupdate/SystemUpdateException$ErrorCode;");
					return global::Java.Lang.Object.GetObject<global::Com.Ralraria.Bhtsdk.Systemupdate.SystemUpdateException_.ErrorCode_> (JNIEnv.GetStaticObjectField (class_ref, SERVICE_NO_REPLY_jfieldId), JniHandleOwnership.TransferLocalRef);
				}
			}

			static IntPtr SERVICE_VERSION_TOO_OLD_jfieldId;
			// Metadata.xml XPath field reference: path="/api/package[@name='com.ralraria.bhtsdk.systemupdate']/class[@name='SystemUpdateException']/class[@name='ErrorCode']/field[@name='SERVICE_VERSION_TOO_OLD']"
			[global::Android.Runtime.Register ("SERVICE_VERSION_TOO_OLD")]
			public static global::Com.Ralraria.Bhtsdk.Systemupdate.SystemUpdateException_.ErrorCode_ ServiceVersionTooOld {
				get {
					if (SERVICE_VERSION_TOO_OLD_jfieldId == IntPtr.Zero)
						SERVICE_VERSION_TOO_OLD_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "SERVICE_VERSION_TOO_OLD", "Lcom/ralraria/bhtsdk/systemupdate/SystemUpdateException$ErrorCode;");
					return global::Java.Lang.Object.GetObject<global::Com.Ralraria.Bhtsdk.Systemupdate.SystemUpdateException_.ErrorCode_> (JNIEnv.GetStaticObjectField (class_ref, SERVICE_VERSION_TOO_OLD_jfieldId), JniHandleOwnership.TransferLocalRef);
				}
			}

			/// <summary>
			/// Same lazy field lookup as the other constants, for the enum's UNKNOWN value.
			/// </summary>
			static IntPtr UNKNOWN_jfieldId;
			// Metadata.xml XPath field reference: path="/api/package[@name='com.ralraria.bhtsdk.systemupdate']/class[@name='SystemUpdateException']/class[@name='ErrorCode']/field[@name='UNKNOWN']"
			[global::Android.Runtime.Register ("UNKNOWN")]
			public static global::Com.Ralraria.Bhtsdk.Systemupdate.SystemUpdateException_.ErrorCode_ Unknown {
				get {
					if (UNKNOWN_jfieldId == IntPtr.Zero)
						UNKNOWN_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "UNKNOWN", "Lcom/ralraria/bhtsdk/systemupdate/SystemUpdateException$ErrorCode;");
					return global::Java.Lang.Object.GetObject<global::Com.Ralraria.Bhtsdk.Systemupdate.SystemUpdateException_.ErrorCode_> (JNIEnv.GetStaticObjectField (class_ref, UNKNOWN_jfieldId), JniHandleOwnership.TransferLocalRef);
				}
			}

			static IntPtr UPDATE_ALREADY_STARTED_jfieldId;
			// Metadata.xml XPath field reference: path="/api/package[@name='com.ralraria.bhtsdk.systemupdate']/class[@name='SystemUpdateException']/class[@name='ErrorCode']/field[@name='UPDATE_ALREADY_STARTED']"
			[global::Android.Runtime.Register ("UPDATE_ALREADY_STARTED")]
			public static global::Com.Ralraria.Bhtsdk.Systemupdate.SystemUpdateException_.ErrorCode_ UpdateAlreadyStarted {
				get {
					if (UPDATE_ALREADY_STARTED_jfieldId == IntPtr.Zero)
						UPDATE_ALREADY_STARTED_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "UPDATE_ALREADY_STARTED", "Lcom/ralraria/bhtsdk/systemupdate/SystemUpdateException$ErrorCode;");
					return global::Java.Lang.Object.GetObject<global::Com.Ralraria.Bhtsdk.Systemupdate.SystemUpdateException_.ErrorCode_> (JNIEnv.GetStaticObjectField (class_ref, UPDATE_ALREADY_STARTED_jfieldId), JniHandleOwnership.TransferLocalRef);
				}
			}

			/// <summary>
			/// Handle of the nested enum's Java class, separate from the exception's own handle
			/// further down.
			/// </summary>
			internal static new IntPtr java_class_handle;
			/// <summary>
			/// The new modifier hides the inherited class_ref, so every lookup inside ErrorCode_
			/// uses the nested enum's Java class rather than a base class.
			/// </summary>
			internal static new IntPtr class_ref {
				get {
					return JNIEnv.FindClass ("com/ralraria/bhtsdk/systemupdate/SystemUpdateException$ErrorCode", ref java_class_handle);
				}
			}

			protected override IntPtr ThresholdClass {
				get { return class_ref; }
			}

			protected override global::System.Type ThresholdType {
				get { return typeof (ErrorCode_); }
			}

			/// <summary>
			/// Instances come only from wrapping existing Java references through this internal
			/// constructor; managed code cannot make new constants.
			/// </summary>
			internal ErrorCode_ (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
			{
			}

			static IntPtr id_valueOf_Ljava_lang_String_;
			// Metadata.xml XPath method reference: path="/api/package[@name='com.ralraria.bhtsdk.systemupdate']/class[@name='SystemUpdateException']/class[@name='ErrorCode']/method[@name='valueOf' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
			[global::Android.Runtime.Register ("valueOf", "(Ljava/lang/String;)Lcom/ralraria/bhtsdk/systemupdate/SystemUpdateException$ErrorCode;", "")]
			public static unsafe global::Com.Ralraria.Bhtsdk.Systemupdate.SystemUpdateException_.ErrorCode_ ValueOf (string p0)
			{
				// valueOf's method ID is cached on first call, like the field IDs above.
				if (id_valueOf_Ljava_lang_String_ == IntPtr.Zero)
					id_valueOf_Ljava_lang_String_ = JNIEnv.GetStaticMethodID (class_ref, "valueOf", "(Ljava/lang/String;)Lcom/ralraria/bhtsdk/systemupdate/SystemUpdateException$ErrorCode;");
				// NewString creates a Java string as a local reference. The finally block deletes
				// it whether the call returns or throws.
				IntPtr native_p0 = JNIEnv.NewString (p0);
				try {
					// One stack-allocated JValue slot carries the single string argument for the
					// duration of the call.
					JValue* __args = stackalloc JValue [1];
					__args [0] = new JValue (native_p0);
					// Java's valueOf matches the exact constant name, case included, and throws
					// for a name with no constant. For example, ValueOf("UNKNOWN") yields the same
					// Java constant that the Unknown property reads.
					return global::Java.Lang.Object.GetObject<global::Com.Ralraria.Bhtsdk.Systemupdate.SystemUpdateException_.ErrorCode_> (JNIEnv.CallStaticObjectMethod  (class_ref, id_valueOf_Ljava_lang_String_, __args), JniHandleOwnership.TransferLocalRef);
				} finally {
					JNIEnv.DeleteLocalRef (native_p0);
				}
			}

			static IntPtr id_values;
			// Metadata.xml XPath method reference: path="/api/package[@name='com.ralraria.bhtsdk.systemupdate']/class[@name='SystemUpdateException']/class[@name='ErrorCode']/method[@name='values' and count(parameter)=0]"
			[global::Android.Runtime.Register ("values", "()[Lcom/ralraria/bhtsdk/systemupdate/SystemUpdateException$ErrorCode;", "")]
			public static unsafe global::Com.Ralraria.Bhtsdk.Systemupdate.SystemUpdateException_.ErrorCode_[] Values ()
			{
				// values() takes no arguments, so only its method ID needs caching.
				if (id_values == IntPtr.Zero)
					id_values = JNIEnv.GetStaticMethodID (class_ref, "values", "()[Lcom/ralraria/bhtsdk/systemupdate/SystemUpdateException$ErrorCode;");
				// GetArray builds a managed ErrorCode_[] from the returned Java array and takes
				// ownership of the array's local reference. The elements come in the enum's Java
				// declaration order.
				return (global::Com.Ralraria.Bhtsdk.Systemupdate.SystemUpdateException_.ErrorCode_[]) JNIEnv.GetArray (JNIEnv.CallStaticObjectMethod  (class_ref, id_values), JniHandleOwnership.TransferLocalRef, typeof (global::Com.Ralraria.Bhtsdk.Systemupdate.SystemUpdateException_.ErrorCode_));
			}

		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.ralraria.bhtsdk.systemupdate']/class[@name='SystemUpdateException']/method[@name='getErrorCode' and count(parameter)=0]"
		public virtual unsafe global::Com.Ralraria.Bhtsdk.Systemupdate.SystemUpdateException_.ErrorCode_ ErrorCode {
			// The connector name GetGetErrorCodeHandler ties this getter to the handler below,
			// through which Java reaches a managed override of the property.
			[global::Android.Runtime.Register ("getErrorCode", "()Lcom/ralraria/bhtsdk/systemupdate/SystemUpdateException$ErrorCode;", "GetGetErrorCodeHandler")]
			get {
				// The getErrorCode method ID is resolved against the exception's Java class on
				// first read and then shared by every instance.
				if (id_getErrorCode == IntPtr.Zero)
					id_getErrorCode = JNIEnv.GetMethodID (class_ref, "getErrorCode", "()Lcom/ralraria/bhtsdk/systemupdate/SystemUpdateException$ErrorCode;");
				// When the object is exactly this binding type, a normal virtual Java call is
				// made. Otherwise a managed subclass exists, and the call goes non-virtually to
				// this class's Java getErrorCode. That way a managed override that calls base
				// reaches the Java code instead of looping back through Java into itself.
				if (GetType () == ThresholdType)
					return global::Java.Lang.Object.GetObject<global::Com.Ralraria.Bhtsdk.Systemupdate.SystemUpdateException_.ErrorCode_> (JNIEnv.CallObjectMethod  (Handle, id_getErrorCode), JniHandleOwnership.TransferLocalRef);
				else
					return global::Java.Lang.Object.GetObject<global::Com.Ralraria.Bhtsdk.Systemupdate.SystemUpdateException_.ErrorCode_> (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getErrorCode", "()Lcom/ralraria/bhtsdk/systemupdate/SystemUpdateException$ErrorCode;")), JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// Handle of the exception's own Java class, resolved by class_ref on first use and cached
		/// here.
		/// </summary>
		internal static new IntPtr java_class_handle;
		internal static new IntPtr class_ref {
			get {
				return JNIEnv.FindClass ("com/ralraria/bhtsdk/systemupdate/SystemUpdateException", ref java_class_handle);
			}
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (SystemUpdateException_); }
		}

		/// <summary>
		/// Wraps an existing Java exception object when it surfaces in managed code; transfer
		/// decides who owns javaReference.
		/// </summary>
		protected SystemUpdateException_ (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		/// <summary>
		/// Delegate for n_GetErrorCode, built once by the handler below and then reused.
		/// </summary>
		static Delegate cb_getErrorCode;
#pragma warning disable 0169
		/// <summary>
		/// JNINativeWrapper wraps n_GetErrorCode so it can be called from native code; later
		/// requests return the same delegate.
		/// </summary>
		static Delegate GetGetErrorCodeHandler ()
		{
			if (cb_getErrorCode == null)
				cb_getErrorCode = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetErrorCode);
			return cb_getErrorCode;
		}

		/// <summary>
		/// Entry point Java calls for getErrorCode on an object with a managed peer.
		/// </summary>
		static IntPtr n_GetErrorCode (IntPtr jnienv, IntPtr native__this)
		{
			// Borrows Java's this reference with DoNotTransfer, reads the managed ErrorCode
			// property (which may be overridden), and returns it as a new local JNI reference for
			// Java to own.
			return JNIEnv.ToLocalJniHandle (global::Java.Lang.Object.GetObject<global::Com.Ralraria.Bhtsdk.Systemupdate.SystemUpdateException_> (jnienv, native__this, JniHandleOwnership.DoNotTransfer).ErrorCode);
		}
#pragma warning restore 0169

		static IntPtr id_getErrorCode;
	}
}
