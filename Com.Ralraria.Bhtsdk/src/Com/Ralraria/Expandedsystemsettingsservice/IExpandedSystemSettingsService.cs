/*
 * Lets managed code call a Java object that implements IExpandedSystemSettingsService by wrapping
 * its JNI handle. The calls cover reading a package version string, setting screen brightness,
 * brightness mode and auto-brightness adjustment, and fetching the object's IBinder. The
 * constructor first checks the handle against the interface's Java class. It then keeps a global
 * reference to the object's concrete class, and each method ID is looked up on that class on first
 * call and cached per instance. Each n_ callback goes the other way, finding the managed
 * implementation for a Java this and forwarding the call. Dispose releases the global class
 * reference.
 */
using System;
using Android.Runtime;

namespace Com.Ralraria.Expandedsystemsettingsservice {

	// Metadata.xml XPath interface reference: path="/api/package[@name='com.ralraria.expandedsystemsettingsservice']/interface[@name='IExpandedSystemSettingsService']"
	[global::Android.Runtime.Register ("com/ralraria/expandedsystemsettingsservice/IExpandedSystemSettingsService", DoNotGenerateAcw=true)]
	internal class IExpandedSystemSettingsServiceInvoker : global::Java.Lang.Object, global::Com.Ralraria.Expandedsystemsettingsservice.IExpandedSystemSettingsService {
		/// <summary>
		/// Global reference to this object's own runtime class, not the interface. Method IDs are
		/// resolved against it, so it must stay valid until Dispose.
		/// </summary>
		IntPtr class_ref;

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (IExpandedSystemSettingsServiceInvoker); }
		}

		/// <summary>
		/// Returns the managed object for a Java handle, either an existing wrapper or a new one;
		/// transfer says whether it takes over the handle.
		/// </summary>
		public static global::Com.Ralraria.Expandedsystemsettingsservice.IExpandedSystemSettingsService GetObject (IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<global::Com.Ralraria.Expandedsystemsettingsservice.IExpandedSystemSettingsService> (handle, transfer);
		}

		static IntPtr Validate (IntPtr handle)
		{
			// Validate runs as the base-constructor argument, so a handle of the wrong Java type
			// throws InvalidCastException before any wrapper takes ownership. The message names
			// the object's actual Java class.
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
						JNIEnv.GetClassNameFromInstance (handle), "com.ralraria.expandedsystemsettingsservice.IExpandedSystemSettingsService"));
			return handle;
		}

		protected override void Dispose (bool disposing)
		{
			// The global reference is deleted and zeroed before base disposal, so a repeated
			// Dispose finds zero and does not delete it twice.
			if (this.class_ref != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (this.class_ref);
			this.class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		public IExpandedSystemSettingsServiceInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			// GetObjectClass yields a local reference. It is promoted to a global one so it
			// outlives the current JNI frame, and the local one is freed at once.
			IntPtr local_ref = JNIEnv.GetObjectClass (Handle);
			this.class_ref = JNIEnv.NewGlobalRef (local_ref);
			JNIEnv.DeleteLocalRef (local_ref);
		}

		static Delegate cb_getPackageVersion;
#pragma warning disable 0169
		static Delegate GetGetPackageVersionHandler ()
		{
			if (cb_getPackageVersion == null)
				cb_getPackageVersion = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetPackageVersion);
			return cb_getPackageVersion;
		}

		/// <summary>
		/// Called from Java. It resolves the managed implementation without taking ownership of
		/// this, reads PackageVersion, and returns it through NewString as a new local string
		/// reference.
		/// </summary>
		static IntPtr n_GetPackageVersion (IntPtr jnienv, IntPtr native__this)
		{
			return JNIEnv.NewString (global::Java.Lang.Object.GetObject<global::Com.Ralraria.Expandedsystemsettingsservice.IExpandedSystemSettingsService> (jnienv, native__this, JniHandleOwnership.DoNotTransfer).PackageVersion);
		}
#pragma warning restore 0169

		/// <summary>
		/// Instance field rather than static, because each ID belongs to the concrete class in
		/// class_ref, which can differ between wrapped objects.
		/// </summary>
		IntPtr id_getPackageVersion;
		public string PackageVersion {
			get {
				if (id_getPackageVersion == IntPtr.Zero)
					id_getPackageVersion = JNIEnv.GetMethodID (class_ref, "getPackageVersion", "()Ljava/lang/String;");
				// GetString converts the Java string and releases the returned local reference.
				return JNIEnv.GetString (JNIEnv.CallObjectMethod  (Handle, id_getPackageVersion), JniHandleOwnership.TransferLocalRef);
			}
		}

		static Delegate cb_setScreenAutoBrightnessAdj_F;
#pragma warning disable 0169
		static Delegate GetSetScreenAutoBrightnessAdj_FHandler ()
		{
			if (cb_setScreenAutoBrightnessAdj_F == null)
				cb_setScreenAutoBrightnessAdj_F = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, float, bool>) n_SetScreenAutoBrightnessAdj_F);
			return cb_setScreenAutoBrightnessAdj_F;
		}

		static bool n_SetScreenAutoBrightnessAdj_F (IntPtr jnienv, IntPtr native__this, float p0)
		{
			return global::Java.Lang.Object.GetObject<global::Com.Ralraria.Expandedsystemsettingsservice.IExpandedSystemSettingsService> (jnienv, native__this, JniHandleOwnership.DoNotTransfer).SetScreenAutoBrightnessAdj (p0);
		}
#pragma warning restore 0169

		IntPtr id_setScreenAutoBrightnessAdj_F;
		/// <summary>
		/// The Java signature (F)Z takes one float and returns a Java boolean, which is passed back
		/// unchanged.
		/// </summary>
		public unsafe bool SetScreenAutoBrightnessAdj (float p0)
		{
			if (id_setScreenAutoBrightnessAdj_F == IntPtr.Zero)
				id_setScreenAutoBrightnessAdj_F = JNIEnv.GetMethodID (class_ref, "setScreenAutoBrightnessAdj", "(F)Z");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			bool __ret = JNIEnv.CallBooleanMethod (Handle, id_setScreenAutoBrightnessAdj_F, __args);
			return __ret;
		}

		static Delegate cb_setScreenBrightness_I;
#pragma warning disable 0169
		static Delegate GetSetScreenBrightness_IHandler ()
		{
			if (cb_setScreenBrightness_I == null)
				cb_setScreenBrightness_I = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int, bool>) n_SetScreenBrightness_I);
			return cb_setScreenBrightness_I;
		}

		static bool n_SetScreenBrightness_I (IntPtr jnienv, IntPtr native__this, int p0)
		{
			return global::Java.Lang.Object.GetObject<global::Com.Ralraria.Expandedsystemsettingsservice.IExpandedSystemSettingsService> (jnienv, native__this, JniHandleOwnership.DoNotTransfer).SetScreenBrightness (p0);
		}
#pragma warning restore 0169

		IntPtr id_setScreenBrightness_I;
		/// <summary>
		/// Same calling steps as SetScreenBrightnessAdj, with the signature (I)Z: one int argument
		/// and a boolean result.
		/// </summary>
		public unsafe bool SetScreenBrightness (int p0)
		{
			if (id_setScreenBrightness_I == IntPtr.Zero)
				id_setScreenBrightness_I = JNIEnv.GetMethodID (class_ref, "setScreenBrightness", "(I)Z");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			bool __ret = JNIEnv.CallBooleanMethod (Handle, id_setScreenBrightness_I, __args);
			return __ret;
		}

		static Delegate cb_setScreenBrightnessMode_I;
#pragma warning disable 0169
		static Delegate GetSetScreenBrightnessMode_IHandler ()
		{
			if (cb_setScreenBrightnessMode_I == null)
				cb_setScreenBrightnessMode_I = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int, bool>) n_SetScreenBrightnessMode_I);
			return cb_setScreenBrightnessMode_I;
		}

		static bool n_SetScreenBrightnessMode_I (IntPtr jnienv, IntPtr native__this, int p0)
		{
			return global::Java.Lang.Object.GetObject<global::Com.Ralraria.Expandedsystemsettingsservice.IExpandedSystemSettingsService> (jnienv, native__this, JniHandleOwnership.DoNotTransfer).SetScreenBrightnessMode (p0);
		}
#pragma warning restore 0169

		IntPtr id_setScreenBrightnessMode_I;
		/// <summary>
		/// Takes the mode as a plain int and passes it straight to Java without any range check
		/// here.
		/// </summary>
		public unsafe bool SetScreenBrightnessMode (int p0)
		{
			if (id_setScreenBrightnessMode_I == IntPtr.Zero)
				id_setScreenBrightnessMode_I = JNIEnv.GetMethodID (class_ref, "setScreenBrightnessMode", "(I)Z");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			bool __ret = JNIEnv.CallBooleanMethod (Handle, id_setScreenBrightnessMode_I, __args);
			return __ret;
		}

		static Delegate cb_asBinder;
#pragma warning disable 0169
		static Delegate GetAsBinderHandler ()
		{
			if (cb_asBinder == null)
				cb_asBinder = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_AsBinder);
			return cb_asBinder;
		}

		static IntPtr n_AsBinder (IntPtr jnienv, IntPtr native__this)
		{
			return JNIEnv.ToLocalJniHandle (global::Java.Lang.Object.GetObject<global::Com.Ralraria.Expandedsystemsettingsservice.IExpandedSystemSettingsService> (jnienv, native__this, JniHandleOwnership.DoNotTransfer).AsBinder ());
		}
#pragma warning restore 0169

		IntPtr id_asBinder;
		public global::Android.OS.IBinder AsBinder ()
		{
			if (id_asBinder == IntPtr.Zero)
				id_asBinder = JNIEnv.GetMethodID (class_ref, "asBinder", "()Landroid/os/IBinder;");
			// The IBinder result is wrapped with TransferLocalRef, so the wrapper releases the
			// local reference.
			return global::Java.Lang.Object.GetObject<global::Android.OS.IBinder> (JNIEnv.CallObjectMethod  (Handle, id_asBinder), JniHandleOwnership.TransferLocalRef);
		}

		/// <summary>
		/// The interface's Java class, resolved once when this type is initialised. It is shared by
		/// all instances and, in this file, read only by Validate.
		/// </summary>
		static IntPtr java_class_ref = JNIEnv.FindClass ("com/ralraria/expandedsystemsettingsservice/IExpandedSystemSettingsService");
	}
}
