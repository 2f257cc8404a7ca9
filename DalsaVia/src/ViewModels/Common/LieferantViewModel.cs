/*
 * Button item for a supplier: a bindable name plus a list of call times. Assigning a different
 * list notifies bindings, but adding to or removing from the same list does not.
 */
using AIT2.Poco.Light;
using Prism.Mvvm;
using System.Collections.Generic;
using Xamarin.Forms;

namespace DalsaVia.ViewModels.Common
{
    public class LieferantViewModel : ButtonViewModel
    {

		private string _bezeichnung;
        public string Bezeichnung
        {
            get => _bezeichnung;
            set => SetProperty(ref _bezeichnung, value);
        }

        private List<RufzeitViewModel> _rufzeiten;
        public List<RufzeitViewModel> Rufzeiten {
            get => _rufzeiten;
            set => SetProperty(ref _rufzeiten, value);
        }

    }
}
