/*
 * Bindable view model for one scanned entry of a position, holding its count and last scan time.
 * It is built from a barcode, a data matrix code or a stored scan entity. A data matrix code
 * supplies batch label, serial number, expiry date and day tag, while a barcode supplies only a
 * label made of type and code. Setters raise change notifications, and changes to the expiry date
 * or the tag also refresh the formatted expiry label.
 */
using AIT2.Poco.Light;
using DalsaVia.Persistence;
using DalsaVia.Persistence.Mapper;
using Prism.Mvvm;
using System;

namespace DalsaVia.ViewModels.ArtikelList
{
    public class ScanViewModel : BindableBase
    {
        private string _label;
        private DateTime? _verfalldatum;
        private bool _hasVerfalldatumTag;
        private string _seriennummer;
        /// <summary>
        /// Number of scans merged into this entry. Both code constructors default it to 1.
        /// </summary>
        private int _anzahl;

        public AIT2StrichcodeLightPoco Strichcode { get; private set; }
        public AIT2DataMatrixCodeLightPoco DataMatrixCode { get; private set; }
        /// <summary>
        /// Set to now on creation, or taken from the stored entity.
        /// </summary>
        public DateTime TimestampLastScan { get; set; }    

        public ScanViewModel(AIT2StrichcodeLightPoco strichcode, int anzahl = 1)
        {
            _anzahl = anzahl;
            TimestampLastScan = DateTime.Now;
            InitStrichcode(strichcode);
        }

        public ScanViewModel(AIT2DataMatrixCodeLightPoco dataMatrixCode, int anzahl = 1)
        {
            _anzahl = anzahl;
            TimestampLastScan = DateTime.Now;
            InitDataMatrixCode(dataMatrixCode);
        }

        public ScanViewModel(ArtikelScanEntity scanEntity)
        {
            _anzahl = scanEntity.Anzahl;
            TimestampLastScan = scanEntity.TimestampLastScan.DateTime;

            // A stored entity with a data matrix code is rebuilt as one. Otherwise its barcode is
            // mapped.
            if (scanEntity.DataMatrixCode != null)
            {
                InitDataMatrixCode(DataMatrixCodeMapper.ToPoco(scanEntity.DataMatrixCode));
                return;
            }

            InitStrichcode(StrichcodeMapper.ToPoco(scanEntity.Strichcode));
        }

        private void InitStrichcode(AIT2StrichcodeLightPoco strichcode)
        {
            string typeLabel;
            // EAN8 and EAN13 share one label, so an EAN13 code 12345 gives "EAN: 12345". Any other
            // type reads "Unbekannt".
            switch (strichcode.Typ)
            {
                case AIT2.AIT2StrichcodeEnum.Code39:
                    typeLabel = "Code 39";
                    break;
                case AIT2.AIT2StrichcodeEnum.EAN8:
                case AIT2.AIT2StrichcodeEnum.EAN13:
                    typeLabel = "EAN";
                    break;
                case AIT2.AIT2StrichcodeEnum.UPC:
                    typeLabel = "UPC";
                    break;
                default:
                    typeLabel = "Unbekannt";
                    break;
            }
            _label = $"{typeLabel}: {strichcode.Code}";
            Strichcode = strichcode;
        }

        private void InitDataMatrixCode(AIT2DataMatrixCodeLightPoco dataMatrixCode)
        {
            _verfalldatum = dataMatrixCode.Verfalldatum;
            // A missing batch name or serial number is shown as "leer".
            _label = dataMatrixCode.Chargenbezeichnung ?? "leer";
            _seriennummer = dataMatrixCode.Seriennummer ?? "leer";
            _hasVerfalldatumTag = dataMatrixCode.HasVerfalldatumTag;
            DataMatrixCode = dataMatrixCode;
        }

        public string Label
        {
            get { return _label; }
            set { SetProperty(ref _label, value); }
        }

        public DateTime? Verfalldatum
        {
            get { return _verfalldatum; }
            set
            {
                // VerfalldatumLabel depends on both the date and the tag, so a change to either
                // also notifies the label.
                if (SetProperty(ref _verfalldatum, value))
                {
                    RaisePropertyChanged(nameof(VerfalldatumLabel));
                }
            }
        }

        public bool HasVerfalldatumTag
        {
            get { return _hasVerfalldatumTag; }
            set
            {
                if (SetProperty(ref _hasVerfalldatumTag, value))
                {
                    RaisePropertyChanged(nameof(VerfalldatumLabel));
                }
            }
        }

        public string VerfalldatumLabel
        {
            get
            {
                // No expiry date gives an empty label.
                if (_verfalldatum == null)
                {
                    return "";
                }
                // With the day tag the format is dd.MM.yyyy. Without it only MM.yyyy is shown,
                // because the day was not encoded.
                return _verfalldatum.Value.ToString(_hasVerfalldatumTag ? "dd.MM.yyyy" : "MM.yyyy");
            }
        }

        public string Seriennummer
        {
            get { return _seriennummer; }
            set { SetProperty(ref _seriennummer, value); }
        }

        public int Anzahl
        {
            get { return _anzahl; }
            set { SetProperty(ref _anzahl, value); }
        }
    }
}
