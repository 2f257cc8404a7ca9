/*
 * Button item for an article type with a bindable label. CompareTo sorts items alphabetically by
 * that label, using the string's own culture-sensitive comparison.
 */
using System;
using AIT2.Poco.Light;
using Prism.Mvvm;
using Xamarin.Forms;

namespace DalsaVia.ViewModels.Common
{
    public class LagerArtikeltypViewModel : ButtonViewModel, IComparable
    {
		private string _bezeichnung;

		public string Bezeichnung {
			get => _bezeichnung;
			set => SetProperty(ref _bezeichnung, value);
		}

		public AIT2.AIT2ArzneiTypEnum ArzneiTyp { get;set; }

		public int CompareTo(object obj) {
			if (obj == null || obj.GetType() != GetType())
				return -42; 
			var b = obj as LagerArtikeltypViewModel;
			return this.Bezeichnung.CompareTo(b.Bezeichnung);
		}
	}
}
