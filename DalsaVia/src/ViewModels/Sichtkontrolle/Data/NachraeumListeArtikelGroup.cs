/*
 * Groups article position view models under a display name and an id, as an observable collection
 * that bound lists can watch for changes.
 */
using DalsaVia.ViewModels.ArtikelList;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace DalsaVia.ViewModels.Sichtkontrolle.Data
{
    public class NachraeumListeArtikelGroup : ObservableCollection<ArtikelPositionViewModel>
    {
        private string _name;

        public NachraeumListeArtikelGroup(IEnumerable<ArtikelPositionViewModel> collection, string name, string id) : base(collection)
        {
            Name = name;
            Id = id;
        }

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                // Each time Name is set, bindings are told it changed, even if the value is the
                // same, because the setter does not compare old and new values.
                OnPropertyChanged(new PropertyChangedEventArgs("Name"));
            }
        }

        /// <summary>
        /// Changing Id does not notify bindings.
        /// </summary>
        public string Id { get; set; }
    }
}
