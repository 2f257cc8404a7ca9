using AIT2.Poco.Light;
using VelviTix.Data;
using System;
using System.Collections.Generic;

namespace DalsaVia.ViewModels.Sichtkontrolle.Data
{
    /// <summary>
    /// One restock item: which article moves from SourceLagerort into DestinationLagerort, and how
    /// much of it has been recorded so far.
    /// </summary>
    public class NachraeumListePoco
    {
        /// <summary>
        /// Unique Identifier
        /// </summary>
        public virtual string ID { get; set; }

        /// <summary>
        /// Timestamp der erfassung
        /// </summary>
        public virtual DateTimeOffset Timestamp { get; set; }

        /// <summary>
        /// Übernommen und erfasste Menge >= Nachraeummenge
        /// </summary>
        public virtual bool IsVollErfasst => IsUebernommen && !(MengeErfasst < MengeNachraeumen);

        /// <summary>
        /// Gibt an, ob der Eintrag übernommen wurde
        /// </summary>
        public virtual bool IsUebernommen { get; set; }

        /// <summary>
        /// Artikel Information über den zu nachräumenden Artikel
        /// </summary>
        public virtual AIT2ArtikelLightPocoV3 Artikel { get; set; }

        /// <summary>
        /// Quell Lagerort aus dem Nachgeräumt werden muss
        /// </summary>
        public virtual LagerorteLightPocoV3 SourceLagerort { get; set; }

        /// <summary>
        /// Ziel Lagerort in den Nachgeräumt werden muss
        /// </summary>
        public virtual LagerorteLightPocoV3 DestinationLagerort { get; set; }

        /// <summary>
        /// Strichcode mit dem der Artikel identifiziert wurde
        /// </summary>
        public virtual AIT2StrichcodeLightPoco Strichcode { get; set; }

        /// <summary>
        /// anzahl der erfassten Artikel
        /// </summary>
        public virtual int MengeErfasst { get; set; }

        /// <summary>
        /// anzahl der nachzuräumenden Artikel
        /// </summary>
        public virtual int MengeNachraeumen { get; set; }

        /// <summary>
        /// aktueller Lagerstand im Verkaufslager
        /// </summary>
        public virtual int CurrentVerkaufsLagerstand { get; set; }

        /// <summary>
        /// Scans der einzelnen identifizierten Artikel
        /// </summary>
        public virtual IList<AIT2ArtikelScanPoco> Scans { get; set; }
    }
}
