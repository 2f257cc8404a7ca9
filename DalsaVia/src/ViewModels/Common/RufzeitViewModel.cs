/*
 * Shows an order call time as a selectable button, reading two flags from the time value itself. A
 * time of 00:00 marks Express, and nonzero seconds mark a Nachruf whose number is the seconds
 * value.
 */
using AIT2.Poco.Light;
using DalsaVia.ContractResources.Lang;
using Prism.Mvvm;
using System;

namespace DalsaVia.ViewModels.Common
{
    public class RufzeitViewModel : ButtonViewModel
    {
        private DateTime _datum;
        public DateTime Datum
        {
            get
            { return _datum; }
            set
            {
                if (SetProperty(ref _datum, value)) 
                {
                    RaisePropertyChanged(nameof(IsExpress));
                    RaisePropertyChanged(nameof(IsNachruf));
                    // Bezeichnung, IsExpress and IsNachruf are computed from Datum, so the view
                    // only refreshes them through these notifications.
                    RaisePropertyChanged(nameof(Bezeichnung)); 
                }
            }
        }

        public bool IsExpress => Datum.Hour == 0 && Datum.Minute == 0;

        public bool IsNachruf => Datum.Second != 0;

        public string Bezeichnung
        {
            get
            {
                string formatString;
                // 14:30:02 gives "dd.MM.yyyy - 14:30-2", 00:00:03 gives "... - Exp-3", and
                // 00:00:00 gives "... - Exp".
                if (!IsExpress && IsNachruf)
                    formatString = "{0:dd.MM.yyyy} - {0:HH:mm-s}";
                else if (IsExpress && !IsNachruf)
                    formatString = "{0:dd.MM.yyyy} - Exp";
                else if (IsExpress && IsNachruf)
                    formatString = "{0:dd.MM.yyyy} - Exp{0:-s}";
                else
                    formatString = "{0:dd.MM.yyyy - HH:mm}";
                return String.Format(formatString, Datum);
            }
        }

        private bool _isChecked;
        public bool IsChecked
        {
            get
            { return _isChecked; }
            set
            { SetProperty(ref _isChecked, value); }
        }

        public AIT2BestellungLightPocoV2 Poco { get; set; }
    }
}
