/*
 * Maps Java class names in ten com/ralraria packages to the managed types that the Android binding
 * runtime should use for them. RegisterPackages gives TypeManager a list of package paths and, in
 * the same order, one lookup delegate per package. When the runtime needs a managed type for a
 * Java class in one of those packages, it calls that package's delegate. The delegate builds its
 * package's string table on first use and passes the table and the class name to Lookup. Lookup
 * asks TypeManager.LookupTypeMapping for the paired managed name and turns it into a Type, or
 * returns null when the class is not listed.
 */
using System;
using Android.Runtime;

namespace Java.Interop {
	/// <summary>
	/// Holds no instance state; every member is static. RegisterPackages is the only member
	/// reachable from outside, so none of the private lookup methods can run until it has handed
	/// their delegates to TypeManager.
	/// </summary>
	internal class __TypeRegistrations {

		/// <summary>
		/// Each of these ten fields caches the mapping table of one package and is written only by
		/// that package's lookup method. It stays null until the method first runs, so a package
		/// whose classes are never asked for never allocates its table. Every entry has the form
		/// JavaName:ManagedName, where the Java name is the full slash-separated JNI class name and
		/// nested Java classes keep their $ separators.
		/// </summary>
		static string[] package_com_ralraria_barcodemanagerservice_mappings;
		static string[] package_com_ralraria_bhtsdk_barcode_mappings;
		static string[] package_com_ralraria_bhtsdk_expandedsystemsettings_mappings;
		static string[] package_com_ralraria_bhtsdk_keyremap_mappings;
		static string[] package_com_ralraria_bhtsdk_sntpsettings_mappings;
		static string[] package_com_ralraria_bhtsdk_systemsettings_mappings;
		static string[] package_com_ralraria_bhtsdk_systemupdate_mappings;
		static string[] package_com_ralraria_expandedsystemsettingsservice_mappings;
		static string[] package_com_ralraria_keyremap_mappings;
		static string[] package_com_ralraria_sntpsettingsservice_mappings;

		/// <summary>
		/// Registers all ten package paths in one call. The two arrays are matched by position: the
		/// path at index 0 goes with the converter at index 0, and so on. Adding, removing or
		/// reordering a package therefore means changing both arrays in step, or names will be sent
		/// to the wrong table. Paths use slashes, JNI style, and name only the package, so one
		/// converter covers every class and nested class inside it.
		/// </summary>
		public static void RegisterPackages ()
		{
			// Each delegate wraps one of the static lookup methods below, so registering builds no
			// tables. All string allocation waits until TypeManager actually invokes a converter.
			// com/ralraria/keyremap and com/ralraria/bhtsdk/keyremap are separate entries here
			// with separate converters, as are the two sntpsettings and the two
			// expandedsystemsettings paths.
			TypeManager.RegisterPackages (
			                              new string[] { "com/ralraria/barcodemanagerservice", "com/ralraria/bhtsdk/barcode", "com/ralraria/bhtsdk/expandedsystemsettings", "com/ralraria/bhtsdk/keyremap", "com/ralraria/bhtsdk/sntpsettings", "com/ralraria/bhtsdk/systemsettings", "com/ralraria/bhtsdk/systemupdate", "com/ralraria/expandedsystemsettingsservice", "com/ralraria/keyremap", "com/ralraria/sntpsettingsservice" }
			                              ,
			                              new Converter<string, Type> [] {
				new Converter<string, Type> (lookup_com_ralraria_barcodemanagerservice_package),
				new Converter<string, Type> (lookup_com_ralraria_bhtsdk_barcode_package),
				new Converter<string, Type> (lookup_com_ralraria_bhtsdk_expandedsystemsettings_package),
				new Converter<string, Type> (lookup_com_ralraria_bhtsdk_keyremap_package),
				new Converter<string, Type> (lookup_com_ralraria_bhtsdk_sntpsettings_package),
				new Converter<string, Type> (lookup_com_ralraria_bhtsdk_systemsettings_package),
				new Converter<string, Type> (lookup_com_ralraria_bhtsdk_systemupdate_package),
				new Converter<string, Type> (lookup_com_ralraria_expandedsystemsettingsservice_package),
				new Converter<string, Type> (lookup_com_ralraria_keyremap_package),
				new Converter<string, Type> (lookup_com_ralraria_sntpsettingsservice_package),
			});
		}

		/// <summary>
		/// Shared by all ten package converters. TypeManager.LookupTypeMapping returns the managed
		/// name paired with javaType in mappings, or null. For example, with the barcode table and
		/// javaType com/ralraria/bhtsdk/barcode/BarcodeManager, t becomes
		/// Com.Ralraria.Bhtsdk.Barcode.BarcodeManager_, and Type.GetType then resolves that string.
		/// </summary>
		static Type Lookup (string[] mappings, string javaType)
		{
			var t = TypeManager.LookupTypeMapping (mappings, javaType);
			// Returning early keeps null away from Type.GetType, which throws
			// ArgumentNullException on a null name. The single-argument Type.GetType returns null
			// for a name it cannot find. A caller therefore gets null both for an unlisted Java
			// name and for a listed one whose managed type cannot be loaded.
			if (t == null)
				return null;
			// The managed names in the tables carry no assembly name. Type.GetType therefore
			// searches only the calling assembly and the core library for them.
			return Type.GetType (t);
		}

		/// <summary>
		/// Converter for com/ralraria/barcodemanagerservice. Its table pairs each interface's Java
		/// $Stub class with a managed Stub type, and each $Stub$Proxy class with that Stub type's
		/// Proxy member.
		/// </summary>
		static Type lookup_com_ralraria_barcodemanagerservice_package (string klass)
		{
			// The null test is what makes the table lazy. The first call for this package
			// allocates and stores the array, and later calls skip the build and reuse the stored
			// array.
			if (package_com_ralraria_barcodemanagerservice_mappings == null) {
				package_com_ralraria_barcodemanagerservice_mappings = new string[] {
					"com/ralraria/barcodemanagerservice/IBarcodeDataListener$Stub:Com.Ralraria.Barcodemanagerservice.BarcodeDataListenerStub",
					"com/ralraria/barcodemanagerservice/IBarcodeDataListener$Stub$Proxy:Com.Ralraria.Barcodemanagerservice.BarcodeDataListenerStub/Proxy",
					"com/ralraria/barcodemanagerservice/IBarcodeManagerService$Stub:Com.Ralraria.Barcodemanagerservice.BarcodeManagerServiceStub",
					"com/ralraria/barcodemanagerservice/IBarcodeManagerService$Stub$Proxy:Com.Ralraria.Barcodemanagerservice.BarcodeManagerServiceStub/Proxy",
					"com/ralraria/barcodemanagerservice/IBarcodeScanner$Stub:Com.Ralraria.Barcodemanagerservice.BarcodeScannerStub",
					"com/ralraria/barcodemanagerservice/IBarcodeScanner$Stub$Proxy:Com.Ralraria.Barcodemanagerservice.BarcodeScannerStub/Proxy",
					"com/ralraria/barcodemanagerservice/IScannerStatusListener$Stub:Com.Ralraria.Barcodemanagerservice.ScannerStatusListenerStub",
					"com/ralraria/barcodemanagerservice/IScannerStatusListener$Stub$Proxy:Com.Ralraria.Barcodemanagerservice.ScannerStatusListenerStub/Proxy",
				};
			}
			// klass is the full JNI name, such as
			// "com/ralraria/barcodemanagerservice/IBarcodeScanner$Stub". A name missing from the
			// table gives null.
			return Lookup (package_com_ralraria_barcodemanagerservice_mappings, klass);
		}

		/// <summary>
		/// Converter for com/ralraria/bhtsdk/barcode, the largest table. Every level of Java
		/// nesting has its own entry. So
		/// com/ralraria/bhtsdk/barcode/Symbologies$DataMatrix$Rectangle is listed beside
		/// Symbologies$DataMatrix and Symbologies, and a nested class without an entry of its own
		/// gets null even if its outer class is listed.
		/// </summary>
		static Type lookup_com_ralraria_bhtsdk_barcode_package (string klass)
		{
			// Same first-use build as the other packages. No other code writes this field, so
			// after the first call it keeps the same array.
			if (package_com_ralraria_bhtsdk_barcode_mappings == null) {
				package_com_ralraria_bhtsdk_barcode_mappings = new string[] {
					"com/ralraria/bhtsdk/barcode/BarcodeDataReceivedEvent:Com.Ralraria.Bhtsdk.Barcode.BarcodeDataReceivedEvent_",
					"com/ralraria/bhtsdk/barcode/BarcodeDataReceivedEvent$BarcodeData:Com.Ralraria.Bhtsdk.Barcode.BarcodeDataReceivedEvent_/BarcodeData_",
					"com/ralraria/bhtsdk/barcode/BarcodeException:Com.Ralraria.Bhtsdk.Barcode.BarcodeException_",
					"com/ralraria/bhtsdk/barcode/BarcodeException$ErrorCode:Com.Ralraria.Bhtsdk.Barcode.BarcodeException_/ErrorCode_",
					"com/ralraria/bhtsdk/barcode/BarcodeManager:Com.Ralraria.Bhtsdk.Barcode.BarcodeManager_",
					"com/ralraria/bhtsdk/barcode/BarcodeManager$BarcodeManagerServiceConnection:Com.Ralraria.Bhtsdk.Barcode.BarcodeManager_/BarcodeManagerServiceConnection_",
					"com/ralraria/bhtsdk/barcode/BarcodeScanner:Com.Ralraria.Bhtsdk.Barcode.BarcodeScanner_",
					"com/ralraria/bhtsdk/barcode/BarcodeScannerInfo:Com.Ralraria.Bhtsdk.Barcode.BarcodeScannerInfo_",
					"com/ralraria/bhtsdk/barcode/BarcodeScannerInfo$BarcodeScannerType:Com.Ralraria.Bhtsdk.Barcode.BarcodeScannerInfo_/BarcodeScannerType_",
					"com/ralraria/bhtsdk/barcode/BarcodeScannerSettings:Com.Ralraria.Bhtsdk.Barcode.BarcodeScannerSettings_",
					"com/ralraria/bhtsdk/barcode/DataEditingSettings:Com.Ralraria.Bhtsdk.Barcode.DataEditingSettings_",
					"com/ralraria/bhtsdk/barcode/DataEditingSettings$Codabar:Com.Ralraria.Bhtsdk.Barcode.DataEditingSettings_/Codabar_",
					"com/ralraria/bhtsdk/barcode/DataEditingSettings$Code39:Com.Ralraria.Bhtsdk.Barcode.DataEditingSettings_/Code39_",
					"com/ralraria/bhtsdk/barcode/DataEditingSettings$CorrectKeyDecode:Com.Ralraria.Bhtsdk.Barcode.DataEditingSettings_/CorrectKeyDecode_",
					"com/ralraria/bhtsdk/barcode/DataEditingSettings$Ean13:Com.Ralraria.Bhtsdk.Barcode.DataEditingSettings_/Ean13_",
					"com/ralraria/bhtsdk/barcode/DataEditingSettings$Ean8:Com.Ralraria.Bhtsdk.Barcode.DataEditingSettings_/Ean8_",
					"com/ralraria/bhtsdk/barcode/DataEditingSettings$IncorrectKeyDecode:Com.Ralraria.Bhtsdk.Barcode.DataEditingSettings_/IncorrectKeyDecode_",
					"com/ralraria/bhtsdk/barcode/DataEditingSettings$Interleaved2of5:Com.Ralraria.Bhtsdk.Barcode.DataEditingSettings_/Interleaved2of5_",
					"com/ralraria/bhtsdk/barcode/DataEditingSettings$Sqrc:Com.Ralraria.Bhtsdk.Barcode.DataEditingSettings_/Sqrc_",
					"com/ralraria/bhtsdk/barcode/DataEditingSettings$Standard2of5:Com.Ralraria.Bhtsdk.Barcode.DataEditingSettings_/Standard2of5_",
					"com/ralraria/bhtsdk/barcode/DataEditingSettings$Symbology1dBase:Com.Ralraria.Bhtsdk.Barcode.DataEditingSettings_/Symbology1dBase_",
					"com/ralraria/bhtsdk/barcode/DataEditingSettings$UpcA:Com.Ralraria.Bhtsdk.Barcode.DataEditingSettings_/UpcA_",
					"com/ralraria/bhtsdk/barcode/DataEditingSettings$UpcE:Com.Ralraria.Bhtsdk.Barcode.DataEditingSettings_/UpcE_",
					"com/ralraria/bhtsdk/barcode/DecodeSettings:Com.Ralraria.Bhtsdk.Barcode.DecodeSettings_",
					"com/ralraria/bhtsdk/barcode/DecodeSettings$InvertMode:Com.Ralraria.Bhtsdk.Barcode.DecodeSettings_/InvertMode_",
					"com/ralraria/bhtsdk/barcode/DecodeSettings$MultiLineMode:Com.Ralraria.Bhtsdk.Barcode.DecodeSettings_/MultiLineMode_",
					"com/ralraria/bhtsdk/barcode/DecodeSettings$PointScanMode:Com.Ralraria.Bhtsdk.Barcode.DecodeSettings_/PointScanMode_",
					"com/ralraria/bhtsdk/barcode/DecodeSettings$ReverseMode:Com.Ralraria.Bhtsdk.Barcode.DecodeSettings_/ReverseMode_",
					"com/ralraria/bhtsdk/barcode/MultiLineSymbology:Com.Ralraria.Bhtsdk.Barcode.MultiLineSymbology_",
					"com/ralraria/bhtsdk/barcode/MultiLineSymbology$MultiLineSymbologyType:Com.Ralraria.Bhtsdk.Barcode.MultiLineSymbology_/MultiLineSymbologyType_",
					"com/ralraria/bhtsdk/barcode/NotificationSettings:Com.Ralraria.Bhtsdk.Barcode.NotificationSettings_",
					"com/ralraria/bhtsdk/barcode/NotificationSettings$NotificationLed:Com.Ralraria.Bhtsdk.Barcode.NotificationSettings_/NotificationLed_",
					"com/ralraria/bhtsdk/barcode/NotificationSettings$NotificationSound:Com.Ralraria.Bhtsdk.Barcode.NotificationSettings_/NotificationSound_",
					"com/ralraria/bhtsdk/barcode/NotificationSettings$NotificationVibrate:Com.Ralraria.Bhtsdk.Barcode.NotificationSettings_/NotificationVibrate_",
					"com/ralraria/bhtsdk/barcode/NotificationSettings$UsageType:Com.Ralraria.Bhtsdk.Barcode.NotificationSettings_/UsageType_",
					"com/ralraria/bhtsdk/barcode/ScannerStatusChangedEvent:Com.Ralraria.Bhtsdk.Barcode.ScannerStatusChangedEvent_",
					"com/ralraria/bhtsdk/barcode/ScannerStatusChangedEvent$ScannerStatus:Com.Ralraria.Bhtsdk.Barcode.ScannerStatusChangedEvent_/ScannerStatus_",
					"com/ralraria/bhtsdk/barcode/ScanSettings:Com.Ralraria.Bhtsdk.Barcode.ScanSettings_",
					"com/ralraria/bhtsdk/barcode/ScanSettings$LightMode:Com.Ralraria.Bhtsdk.Barcode.ScanSettings_/LightMode_",
					"com/ralraria/bhtsdk/barcode/ScanSettings$MarkerMode:Com.Ralraria.Bhtsdk.Barcode.ScanSettings_/MarkerMode_",
					"com/ralraria/bhtsdk/barcode/ScanSettings$SideLightMode:Com.Ralraria.Bhtsdk.Barcode.ScanSettings_/SideLightMode_",
					"com/ralraria/bhtsdk/barcode/ScanSettings$TriggerMode:Com.Ralraria.Bhtsdk.Barcode.ScanSettings_/TriggerMode_",
					"com/ralraria/bhtsdk/barcode/Symbologies:Com.Ralraria.Bhtsdk.Barcode.Symbologies_",
					"com/ralraria/bhtsdk/barcode/Symbologies$AddOn:Com.Ralraria.Bhtsdk.Barcode.Symbologies_/AddOn_",
					"com/ralraria/bhtsdk/barcode/Symbologies$Codabar:Com.Ralraria.Bhtsdk.Barcode.Symbologies_/Codabar_",
					"com/ralraria/bhtsdk/barcode/Symbologies$Code128:Com.Ralraria.Bhtsdk.Barcode.Symbologies_/Code128_",
					"com/ralraria/bhtsdk/barcode/Symbologies$Code39:Com.Ralraria.Bhtsdk.Barcode.Symbologies_/Code39_",
					"com/ralraria/bhtsdk/barcode/Symbologies$Code93:Com.Ralraria.Bhtsdk.Barcode.Symbologies_/Code93_",
					"com/ralraria/bhtsdk/barcode/Symbologies$DataMatrix:Com.Ralraria.Bhtsdk.Barcode.Symbologies_/DataMatrix_",
					"com/ralraria/bhtsdk/barcode/Symbologies$DataMatrix$Rectangle:Com.Ralraria.Bhtsdk.Barcode.Symbologies_/DataMatrix_/Rectangle_",
					"com/ralraria/bhtsdk/barcode/Symbologies$DataMatrix$Square:Com.Ralraria.Bhtsdk.Barcode.Symbologies_/DataMatrix_/Square_",
					"com/ralraria/bhtsdk/barcode/Symbologies$DataMatrixBase:Com.Ralraria.Bhtsdk.Barcode.Symbologies_/DataMatrixBase_",
					"com/ralraria/bhtsdk/barcode/Symbologies$Ean13UpcA:Com.Ralraria.Bhtsdk.Barcode.Symbologies_/Ean13UpcA_",
					"com/ralraria/bhtsdk/barcode/Symbologies$Ean8:Com.Ralraria.Bhtsdk.Barcode.Symbologies_/Ean8_",
					"com/ralraria/bhtsdk/barcode/Symbologies$EanUpcBase:Com.Ralraria.Bhtsdk.Barcode.Symbologies_/EanUpcBase_",
					"com/ralraria/bhtsdk/barcode/Symbologies$Gs1Composite:Com.Ralraria.Bhtsdk.Barcode.Symbologies_/Gs1Composite_",
					"com/ralraria/bhtsdk/barcode/Symbologies$Gs1DataBar:Com.Ralraria.Bhtsdk.Barcode.Symbologies_/Gs1DataBar_",
					"com/ralraria/bhtsdk/barcode/Symbologies$Gs1DataBarExpanded:Com.Ralraria.Bhtsdk.Barcode.Symbologies_/Gs1DataBarExpanded_",
					"com/ralraria/bhtsdk/barcode/Symbologies$Gs1DataBarLimited:Com.Ralraria.Bhtsdk.Barcode.Symbologies_/Gs1DataBarLimited_",
					"com/ralraria/bhtsdk/barcode/Symbologies$Interleaved2of5:Com.Ralraria.Bhtsdk.Barcode.Symbologies_/Interleaved2of5_",
					"com/ralraria/bhtsdk/barcode/Symbologies$IqrCode:Com.Ralraria.Bhtsdk.Barcode.Symbologies_/IqrCode_",
					"com/ralraria/bhtsdk/barcode/Symbologies$IqrCode$Rectangle:Com.Ralraria.Bhtsdk.Barcode.Symbologies_/IqrCode_/Rectangle_",
					"com/ralraria/bhtsdk/barcode/Symbologies$IqrCode$Square:Com.Ralraria.Bhtsdk.Barcode.Symbologies_/IqrCode_/Square_",
					"com/ralraria/bhtsdk/barcode/Symbologies$MaxiCode:Com.Ralraria.Bhtsdk.Barcode.Symbologies_/MaxiCode_",
					"com/ralraria/bhtsdk/barcode/Symbologies$MicroPdf417:Com.Ralraria.Bhtsdk.Barcode.Symbologies_/MicroPdf417_",
					"com/ralraria/bhtsdk/barcode/Symbologies$MicroQr:Com.Ralraria.Bhtsdk.Barcode.Symbologies_/MicroQr_",
					"com/ralraria/bhtsdk/barcode/Symbologies$Msi:Com.Ralraria.Bhtsdk.Barcode.Symbologies_/Msi_",
					"com/ralraria/bhtsdk/barcode/Symbologies$Pdf417:Com.Ralraria.Bhtsdk.Barcode.Symbologies_/Pdf417_",
					"com/ralraria/bhtsdk/barcode/Symbologies$QrCode:Com.Ralraria.Bhtsdk.Barcode.Symbologies_/QrCode_",
					"com/ralraria/bhtsdk/barcode/Symbologies$QrCode$Model1:Com.Ralraria.Bhtsdk.Barcode.Symbologies_/QrCode_/Model1_",
					"com/ralraria/bhtsdk/barcode/Symbologies$QrCode$Model2:Com.Ralraria.Bhtsdk.Barcode.Symbologies_/QrCode_/Model2_",
					"com/ralraria/bhtsdk/barcode/Symbologies$QrCodeBase:Com.Ralraria.Bhtsdk.Barcode.Symbologies_/QrCodeBase_",
					"com/ralraria/bhtsdk/barcode/Symbologies$SplitModeIqr:Com.Ralraria.Bhtsdk.Barcode.Symbologies_/SplitModeIqr_",
					"com/ralraria/bhtsdk/barcode/Symbologies$SplitModeQr:Com.Ralraria.Bhtsdk.Barcode.Symbologies_/SplitModeQr_",
					"com/ralraria/bhtsdk/barcode/Symbologies$Sqrc:Com.Ralraria.Bhtsdk.Barcode.Symbologies_/Sqrc_",
					"com/ralraria/bhtsdk/barcode/Symbologies$Standard2of5:Com.Ralraria.Bhtsdk.Barcode.Symbologies_/Standard2of5_",
					"com/ralraria/bhtsdk/barcode/Symbologies$Symbology1dBase:Com.Ralraria.Bhtsdk.Barcode.Symbologies_/Symbology1dBase_",
					"com/ralraria/bhtsdk/barcode/Symbologies$Symbology1dBaseWithLength:Com.Ralraria.Bhtsdk.Barcode.Symbologies_/Symbology1dBaseWithLength_",
					"com/ralraria/bhtsdk/barcode/Symbologies$UpcE:Com.Ralraria.Bhtsdk.Barcode.Symbologies_/UpcE_",
				};
			}
			// The table keys are full JNI names, so klass has to include the package path. A bare
			// name such as BarcodeManager, or one written with dots instead of slashes, matches no
			// entry and comes back null.
			return Lookup (package_com_ralraria_bhtsdk_barcode_mappings, klass);
		}

		/// <summary>
		/// Converter for com/ralraria/bhtsdk/expandedsystemsettings, a different package from
		/// com/ralraria/expandedsystemsettingsservice further down. It has four entries: the
		/// library class, its nested service-connection class, the exception class and that
		/// exception's nested ErrorCode.
		/// </summary>
		static Type lookup_com_ralraria_bhtsdk_expandedsystemsettings_package (string klass)
		{
			if (package_com_ralraria_bhtsdk_expandedsystemsettings_mappings == null) {
				package_com_ralraria_bhtsdk_expandedsystemsettings_mappings = new string[] {
					"com/ralraria/bhtsdk/expandedsystemsettings/ExpandedSystemSettingsLibrary:Com.Ralraria.Bhtsdk.Expandedsystemsettings.ExpandedSystemSettingsLibrary_",
					"com/ralraria/bhtsdk/expandedsystemsettings/ExpandedSystemSettingsLibrary$ExpandedSystemSettingsLibraryServiceConnection:Com.Ralraria.Bhtsdk.Expandedsystemsettings.ExpandedSystemSettingsLibrary_/ExpandedSystemSettingsLibraryServiceConnection",
					"com/ralraria/bhtsdk/expandedsystemsettings/ExpandedSystemSettingsLibraryException:Com.Ralraria.Bhtsdk.Expandedsystemsettings.ExpandedSystemSettingsLibraryException_",
					"com/ralraria/bhtsdk/expandedsystemsettings/ExpandedSystemSettingsLibraryException$ErrorCode:Com.Ralraria.Bhtsdk.Expandedsystemsettings.ExpandedSystemSettingsLibraryException_/ErrorCode_",
				};
			}
			// Only the four listed names resolve. Any other class in this package, including an
			// unlisted nested class, gives null.
			return Lookup (package_com_ralraria_bhtsdk_expandedsystemsettings_mappings, klass);
		}

		/// <summary>
		/// Converter for com/ralraria/bhtsdk/keyremap. This is a different package from
		/// com/ralraria/keyremap, which has its own table and converter below. A KeyRemapInvoker
		/// name looked up there would not be found.
		/// </summary>
		static Type lookup_com_ralraria_bhtsdk_keyremap_package (string klass)
		{
			if (package_com_ralraria_bhtsdk_keyremap_mappings == null) {
				package_com_ralraria_bhtsdk_keyremap_mappings = new string[] {
					"com/ralraria/bhtsdk/keyremap/KeyRemapInvoker:Com.Ralraria.Bhtsdk.Keyremap.KeyRemapInvoker_",
					"com/ralraria/bhtsdk/keyremap/KeyRemapInvoker$RemapServiceConnection:Com.Ralraria.Bhtsdk.Keyremap.KeyRemapInvoker_/RemapServiceConnection_",
					"com/ralraria/bhtsdk/keyremap/KeyRemapLibrary:Com.Ralraria.Bhtsdk.Keyremap.KeyRemapLibrary_",
					"com/ralraria/bhtsdk/keyremap/KeyRemapLibrary$KeyCode:Com.Ralraria.Bhtsdk.Keyremap.KeyRemapLibrary_/KeyCode_",
					"com/ralraria/bhtsdk/keyremap/KeyRemapLibrary$ScanCode:Com.Ralraria.Bhtsdk.Keyremap.KeyRemapLibrary_/ScanCode_",
				};
			}
			// For example, com/ralraria/bhtsdk/keyremap/KeyRemapLibrary$ScanCode yields the
			// managed name Com.Ralraria.Bhtsdk.Keyremap.KeyRemapLibrary_/ScanCode_ before
			// Type.GetType is tried.
			return Lookup (package_com_ralraria_bhtsdk_keyremap_mappings, klass);
		}

		/// <summary>
		/// Converter for com/ralraria/bhtsdk/sntpsettings, with five entries: the setting-info
		/// class, the exception and its ErrorCode, and the library and its nested
		/// service-connection class.
		/// </summary>
		static Type lookup_com_ralraria_bhtsdk_sntpsettings_package (string klass)
		{
			if (package_com_ralraria_bhtsdk_sntpsettings_mappings == null) {
				package_com_ralraria_bhtsdk_sntpsettings_mappings = new string[] {
					"com/ralraria/bhtsdk/sntpsettings/SntpSettingInfo:Com.Ralraria.Bhtsdk.Sntpsettings.SntpSettingInfo_",
					"com/ralraria/bhtsdk/sntpsettings/SntpSettingsException:Com.Ralraria.Bhtsdk.Sntpsettings.SntpSettingsException_",
					"com/ralraria/bhtsdk/sntpsettings/SntpSettingsException$ErrorCode:Com.Ralraria.Bhtsdk.Sntpsettings.SntpSettingsException_/ErrorCode_",
					"com/ralraria/bhtsdk/sntpsettings/SntpSettingsLibrary:Com.Ralraria.Bhtsdk.Sntpsettings.SntpSettingsLibrary_",
					"com/ralraria/bhtsdk/sntpsettings/SntpSettingsLibrary$SNTPServiceConnection:Com.Ralraria.Bhtsdk.Sntpsettings.SntpSettingsLibrary_/SNTPServiceConnection_",
				};
			}
			// Names from com/ralraria/sntpsettingsservice never reach this table, because that
			// path is registered separately with its own converter.
			return Lookup (package_com_ralraria_bhtsdk_sntpsettings_mappings, klass);
		}

		/// <summary>
		/// Converter for com/ralraria/bhtsdk/systemsettings. Its four entries are the exception
		/// with its nested ErrorCode and the library with its nested service connection.
		/// </summary>
		static Type lookup_com_ralraria_bhtsdk_systemsettings_package (string klass)
		{
			if (package_com_ralraria_bhtsdk_systemsettings_mappings == null) {
				package_com_ralraria_bhtsdk_systemsettings_mappings = new string[] {
					"com/ralraria/bhtsdk/systemsettings/SystemSettingsException:Com.Ralraria.Bhtsdk.Systemsettings.SystemSettingsException_",
					"com/ralraria/bhtsdk/systemsettings/SystemSettingsException$ErrorCode:Com.Ralraria.Bhtsdk.Systemsettings.SystemSettingsException_/ErrorCode_",
					"com/ralraria/bhtsdk/systemsettings/SystemSettingsLibrary:Com.Ralraria.Bhtsdk.Systemsettings.SystemSettingsLibrary_",
					"com/ralraria/bhtsdk/systemsettings/SystemSettingsLibrary$SystemServiceConnection:Com.Ralraria.Bhtsdk.Systemsettings.SystemSettingsLibrary_/SystemServiceConnection_",
				};
			}
			return Lookup (package_com_ralraria_bhtsdk_systemsettings_mappings, klass);
		}

		/// <summary>
		/// Converter for com/ralraria/bhtsdk/systemupdate. Its four entries are the update class,
		/// its result class, and the exception with its nested ErrorCode.
		/// </summary>
		static Type lookup_com_ralraria_bhtsdk_systemupdate_package (string klass)
		{
			if (package_com_ralraria_bhtsdk_systemupdate_mappings == null) {
				package_com_ralraria_bhtsdk_systemupdate_mappings = new string[] {
					"com/ralraria/bhtsdk/systemupdate/SystemUpdate:Com.Ralraria.Bhtsdk.Systemupdate.SystemUpdate_",
					"com/ralraria/bhtsdk/systemupdate/SystemUpdateException:Com.Ralraria.Bhtsdk.Systemupdate.SystemUpdateException_",
					"com/ralraria/bhtsdk/systemupdate/SystemUpdateException$ErrorCode:Com.Ralraria.Bhtsdk.Systemupdate.SystemUpdateException_/ErrorCode_",
					"com/ralraria/bhtsdk/systemupdate/SystemUpdateResult:Com.Ralraria.Bhtsdk.Systemupdate.SystemUpdateResult_",
				};
			}
			return Lookup (package_com_ralraria_bhtsdk_systemupdate_mappings, klass);
		}

		/// <summary>
		/// Converter for com/ralraria/expandedsystemsettingsservice. Like the other service
		/// packages, its table maps just two Java names: the interface's $Stub class and the nested
		/// $Stub$Proxy.
		/// </summary>
		static Type lookup_com_ralraria_expandedsystemsettingsservice_package (string klass)
		{
			if (package_com_ralraria_expandedsystemsettingsservice_mappings == null) {
				package_com_ralraria_expandedsystemsettingsservice_mappings = new string[] {
					"com/ralraria/expandedsystemsettingsservice/IExpandedSystemSettingsService$Stub:Com.Ralraria.Expandedsystemsettingsservice.ExpandedSystemSettingsServiceStub",
					"com/ralraria/expandedsystemsettingsservice/IExpandedSystemSettingsService$Stub$Proxy:Com.Ralraria.Expandedsystemsettingsservice.ExpandedSystemSettingsServiceStub/Proxy",
				};
			}
			return Lookup (package_com_ralraria_expandedsystemsettingsservice_mappings, klass);
		}

		/// <summary>
		/// Converter for com/ralraria/keyremap, holding only the IRemapAPI stub pair.
		/// com/ralraria/keyremap/IRemapAPI$Stub$Proxy maps to
		/// Com.Ralraria.Keyremap.RemapAPIStub/Proxy.
		/// </summary>
		static Type lookup_com_ralraria_keyremap_package (string klass)
		{
			if (package_com_ralraria_keyremap_mappings == null) {
				package_com_ralraria_keyremap_mappings = new string[] {
					"com/ralraria/keyremap/IRemapAPI$Stub:Com.Ralraria.Keyremap.RemapAPIStub",
					"com/ralraria/keyremap/IRemapAPI$Stub$Proxy:Com.Ralraria.Keyremap.RemapAPIStub/Proxy",
				};
			}
			return Lookup (package_com_ralraria_keyremap_mappings, klass);
		}

		/// <summary>
		/// Converter for com/ralraria/sntpsettingsservice and the last package in the registration
		/// arrays. It maps only the ISntpSettingsAPI $Stub and $Stub$Proxy classes.
		/// </summary>
		static Type lookup_com_ralraria_sntpsettingsservice_package (string klass)
		{
			if (package_com_ralraria_sntpsettingsservice_mappings == null) {
				package_com_ralraria_sntpsettingsservice_mappings = new string[] {
					"com/ralraria/sntpsettingsservice/ISntpSettingsAPI$Stub:Com.Ralraria.Sntpsettingsservice.SntpSettingsAPIStub",
					"com/ralraria/sntpsettingsservice/ISntpSettingsAPI$Stub$Proxy:Com.Ralraria.Sntpsettingsservice.SntpSettingsAPIStub/Proxy",
				};
			}
			// As in every converter, a name missing from this two-entry table returns null without
			// calling Type.GetType.
			return Lookup (package_com_ralraria_sntpsettingsservice_mappings, klass);
		}
	}
}
