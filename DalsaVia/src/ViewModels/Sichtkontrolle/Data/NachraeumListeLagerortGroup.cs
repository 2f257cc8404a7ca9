/*
 * Groups storage-location view models under a type label in an observable collection, and can copy
 * stock amounts from a map keyed by location ID into each member's displayed amount.
 */
using DalsaVia.ViewModels.Common;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace DalsaVia.ViewModels.Sichtkontrolle.Data
{
    public class NachraeumListeLagerortGroup : ObservableCollection<LagerortViewModel>
    {
        private string _lagerTypString;

        public NachraeumListeLagerortGroup(IEnumerable<LagerortViewModel> collection, string name) : base(collection)
        {
            LagerTypString = name;
        }

        public string LagerTypString
        {
            get => _lagerTypString;
            set
            {
                _lagerTypString = value;
                // Bindings are notified on every set, including the first one in the constructor.
                OnPropertyChanged(new PropertyChangedEventArgs("LagerTypString"));
            }
        }

        /// <summary>
        /// Members whose ID is not in the map keep their current DisplayAmount. For example, the
        /// map {A: 5} with members A and B sets A to "5" and leaves B unchanged.
        /// </summary>
        public void ChangeDisplayAmount(Dictionary<string, int> lagerstandMap)
        {
            foreach (var lagerortVM in this)
            {
                if (lagerstandMap.ContainsKey(lagerortVM.ID))
                {
                    lagerortVM.DisplayAmount = lagerstandMap[lagerortVM.ID].ToString();
                }
            }
        }
    }
}
