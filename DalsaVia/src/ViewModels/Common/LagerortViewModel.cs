/*
 * Builds bindable stock-location items from either a light data object or a local entity. Each
 * public Fill overload creates a fresh view model from its source and passes it to the private
 * Fill. That method picks the label from the label option with fallbacks and sets the amount text
 * through a supplied formatter; the static helpers provide such formatters.
 */
using VelviTix.Data;
using DalsaVia.Persistence;
using DalsaVia.Resources.Enums;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace DalsaVia.ViewModels.Common
{
	public class LagerortViewModel : ButtonViewModel, IComparable
	{
		/// <summary>
		/// Shared comparer instance. Equality and hash look only at ID, so two items for the same
		/// location count as equal even when their labels differ.
		/// </summary>
		public static KeyEqualityComparer KeyEqComparer = new KeyEqualityComparer();
		public class KeyEqualityComparer : IEqualityComparer<LagerortViewModel>
		{
			public bool Equals(LagerortViewModel x, LagerortViewModel y)
			{
				return x.ID == y.ID;
			}

			public int GetHashCode(LagerortViewModel obj)
			{
				return obj.ID.GetHashCode();
			}
		}

		private string _displayname;
		public string DisplayName
		{
			get => _displayname;
			set => SetProperty(ref _displayname, value);
		}

		private string _displayamount;

		public string DisplayAmount {
			get => _displayamount;
			set => SetProperty(ref _displayamount, value);
		}


		// Helper for DRY
		public static string DisplayNothing(int number)
		{
			return "";
		}
		/// <summary>
		/// N0 gives no decimals and uses the group separators of the current culture, e.g. 1234
		/// becomes 1,234 under en-US.
		/// </summary>
		public static string DisplayLagerstand(int number)
		{
			return string.Format("{0:N0}", number);
		}
		public static string DisplayLagerstandWithHashtag(int number)
		{
			return string.Format("# {0:N0}", number);
		}
		/// <summary>
		/// Wraps a formatter so that counts at or below the limit give an empty string, e.g. with
		/// limit 0 and DisplayLagerstand, 7 gives "7" while 0 and -1 give "".
		/// </summary>
		public static Func<int, string> CreateDisplayIfGreaterThanWith(int limit, Func<int, string> displayWith)
		{
			return number => {
				return number > limit ? displayWith(number) : "";
			};
		}

		private string _bezeichnung;
		public string Bezeichnung {
			get => _bezeichnung;
			set => SetProperty(ref _bezeichnung, value);
		}
		private string _kuerzel;
		public string Kuerzel {
			get => _kuerzel;
			set => SetProperty(ref _kuerzel, value);
		}
		private string _id;
		public string ID {
			get => _id;
			set => SetProperty(ref _id, value);
		}
		public string LagerTypString {
			get => IsVorratsLager ? "Vorratslager" : "Verkaufslager";
		}
		private bool _isVorratsLager;
		public bool IsVorratsLager {
			get => _isVorratsLager;
			set => SetProperty(ref _isVorratsLager, value);
		}


		// Main conversions
		// A lot of overloaded methods :/
		public static LagerortViewModel Fill(AIT2LagerortLabelEnum option, AIT2LagerstandLightPocoV2 data, Func<int, string> lagerstandDisplay)
		{
			return Fill(option, CreateVMFrom(data.Lagerort), lagerstandDisplay, data.Lagerstand);
		}
		public static LagerortViewModel Fill(AIT2LagerortLabelEnum option, LagerorteLightPocoV3 data)
		{
			// -1 paired with DisplayNothing means no amount is shown, because DisplayNothing
			// ignores the number.
			return Fill(option, CreateVMFrom(data), DisplayNothing, -1);
		}
		public static LagerortViewModel Fill(AIT2LagerortLabelEnum option, LagerorteLightPocoV3 data, Func<int, string> display, int artikelCount)
		{
			return Fill(option, CreateVMFrom(data), display, artikelCount);
		}
		public static LagerortViewModel Fill(AIT2LagerortLabelEnum option, LagerortEntity ent)
		{
			return Fill(option, CreateVMFrom(ent), DisplayNothing, -1);
		}
		public static LagerortViewModel Fill(AIT2LagerortLabelEnum option, LagerortEntity ent, Func<int, string> display, int artikelCount)
		{
			return Fill(option, CreateVMFrom(ent), display, artikelCount);
		}


		// Helper for DRY
		private static LagerortViewModel CreateVMFrom(LagerorteLightPocoV3 data)
		{
			var mod = new LagerortViewModel {
				Bezeichnung = data.Name,
				Kuerzel = data.Kuerzel,
				ID = data.ID,
				IsVorratsLager = data.IsVorrat
			};
			return mod;
		}
		private static LagerortViewModel CreateVMFrom(LagerortEntity ent)
		{
			var mod = new LagerortViewModel {
				Bezeichnung = ent.Name,
				Kuerzel = ent.Kuerzel,
				ID = ent.ID,
				IsVorratsLager = ent.IsVorratsLager
			};
			return mod;
		}
		/// <summary>
		/// The option first picks Bezeichnung or Kuerzel, then blank results fall back to Kuerzel,
		/// then Bezeichnung, then ID. For any other option DisplayName is still null after
		/// CreateVMFrom, so the chain starts at Kuerzel. Example: option Code with Kuerzel "" and
		/// Bezeichnung "Keller" yields "Keller".
		/// </summary>
		private static LagerortViewModel Fill(AIT2LagerortLabelEnum option, LagerortViewModel mod,
			Func<int, string> displayFunc, int artikelCount = -1)
		{
			// Handle display variant
			if (option == AIT2LagerortLabelEnum.Bezeichnung) {
				mod.DisplayName = mod.Bezeichnung;
			} else if (option == AIT2LagerortLabelEnum.Code) {
				mod.DisplayName = mod.Kuerzel; 
			}
			if (string.IsNullOrWhiteSpace(mod.DisplayName)) {
				mod.DisplayName = mod.Kuerzel;
			}
			if (string.IsNullOrWhiteSpace(mod.DisplayName)) {
				mod.DisplayName = mod.Bezeichnung;
			}
			if (string.IsNullOrWhiteSpace(mod.DisplayName)) {
				mod.DisplayName = mod.ID;
			}


			// If we got Lagerstand, display it
			if (displayFunc != null) {
				mod.DisplayAmount = displayFunc(artikelCount);
			} else {
				// Otherwise hide the display
				mod.DisplayAmount = "";
			}

			return mod;
		
		}

	


		/// <summary>
		/// Orders by DisplayName and uses ID to break ties, so distinct locations with equal labels
		/// still get a fixed relative order. DisplayName has to be filled through Fill before
		/// sorting.
		/// </summary>
		public int CompareTo(object obj)
		{
			if (obj == null || obj.GetType() != GetType())
				return -42;
			var b = obj as LagerortViewModel;
			int nameCompare = this.DisplayName.CompareTo(b.DisplayName);
			if (0 == nameCompare && this.ID != b.ID) {
				return this.ID.CompareTo(b.ID);
			}
			return nameCompare;

		}
	}
}
