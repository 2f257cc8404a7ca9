/*
 * Groups article positions under a name and an id for a grouped list; the group itself is the
 * observable collection of its positions.
 */
using System.Collections.Generic;
using System.ComponentModel;
using DalsaVia.ViewModels.ArtikelList;

namespace DalsaVia.ViewModels.PermanenteInventur
{
    public class PermanenteInventurGroupViewModel : System.Collections.ObjectModel.ObservableCollection<ArtikelPositionViewModel>
    {
        private string _name;

        public PermanenteInventurGroupViewModel(IEnumerable<ArtikelPositionViewModel> collection, string name, string id) : base(collection)
        {
            this.Name = name;
            this.Id = id;
        }

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                // Raises the collection's own PropertyChanged event so a bound group header
                // updates when Name changes; Id raises no notification.
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Name)));
            }
        }
        public string Id { get; set; }
    }

}
