/*
 * Bindable button item that pairs an editable display text with the order data object it stands
 * for.
 */
using AIT2.Poco.Light;
using Prism.Mvvm;

namespace DalsaVia.ViewModels.Common
{
	public class BestellungViewModel : ButtonViewModel
	{
		private string _bezeichnung;

		public string Bezeichnung {
			get => _bezeichnung;
			set => SetProperty(ref _bezeichnung, value);
		}

		public AIT2BestellungLightPocoV2 Poco { get; set; }

	}
}
