/*
 * Wraps Nachraeumliste entities in an observable collection labelled with a storage-location type
 * string that the constructor fixes.
 */
using DalsaVia.Persistence;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DalsaVia.ViewModels.Sichtkontrolle.Data
{
    public class NachraeumListeGroupByLagerTyp : ObservableCollection<NachraeumListeEntity>
    {
        public NachraeumListeGroupByLagerTyp(
            IEnumerable<NachraeumListeEntity> collection,
            string lagerTypString) : base(collection)
        {
            LagerortTyp = lagerTypString;
        }

        /// <summary>
        /// This property is read-only and never raises a change notification.
        /// </summary>
        public string LagerortTyp { get; }
    }
}
