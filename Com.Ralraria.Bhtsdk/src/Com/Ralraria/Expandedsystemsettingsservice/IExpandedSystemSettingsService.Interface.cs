/*
 * Declares the bound Java interface, registered with its invoker type, for reading a settings
 * service's package version and setting screen brightness, brightness mode and auto-brightness
 * adjustment; each setter returns a bool.
 */
using Android.Runtime;

namespace Com.Ralraria.Expandedsystemsettingsservice {

	// The interface that IExpandedSystemSettingsServiceInvoker implements, missing from the binding.
	[Register ("com/ralraria/expandedsystemsettingsservice/IExpandedSystemSettingsService", "", "Com.Ralraria.Expandedsystemsettingsservice.IExpandedSystemSettingsServiceInvoker")]
	public partial interface IExpandedSystemSettingsService : global::Android.OS.IInterface {
		string PackageVersion { get; }
		bool SetScreenAutoBrightnessAdj (float p0);
		bool SetScreenBrightness (int p0);
		bool SetScreenBrightnessMode (int p0);
	}
}
