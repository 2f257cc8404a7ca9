/*
 * Holds a set of LagerortViewModel items plus a type label, and raises change notifications like
 * any observable collection.
 */
using System.Collections.Generic;
using DalsaVia.ViewModels.Common;
using System.Collections.ObjectModel;

namespace DalsaVia.ViewModels.Umlagerung
{
	public class UmlagerungGroupViewModel : ObservableCollection<LagerortViewModel>
    {
        /// <summary>
        /// The base constructor copies the given items, so later changes to the source sequence are
        /// not reflected here.
        /// </summary>
        public UmlagerungGroupViewModel(IEnumerable<LagerortViewModel> collection, string lagerortTyp) : base(collection)
        {
            LagerortTyp = lagerortTyp;
        }

        public string LagerortTyp { get; set; }
    }
}
