using System;
using System.Collections.Generic;

using Realms;

namespace DalsaVia.Persistence
{
    /// Bitte auf Singleton-Verhalten achten, dh. niemals zwei Objekte dieses Typen im Repo vorfinden. Das Konstruktor-auslösende Repo-Feld kümmert sich um Initialsierung, falls es zum ersten Mal im Code aufgerufen wird...
    [Realms.Preserve(AllMembers = true)]
    public class StichtagsinventurSettingsEntity : RealmObject
    {
        /// <summary>
        /// Realm requires a parameterless constructor; the nullable dates below then start as null,
        /// meaning no sortiment update or upload has happened yet.
        /// </summary>
        [Realms.Preserve]
        public StichtagsinventurSettingsEntity()
        {
        }

        // das Datum der letztgemachten Sortiment-Aktualisierung
        // siehe : https://realm.io/docs/xamarin/latest/#nullables
        [Realms.Preserve]
        public virtual DateTimeOffset? SortimentTimestamp { get; set; /* default = null */ }
        
        // das Datum des letztgemachten Stichtagsinventur-Uploads - beim Einräumen wird dieser Zeitstampel zerstört!
        // siehe : https://realm.io/docs/xamarin/latest/#nullables
        [Realms.Preserve]
        public virtual DateTimeOffset? LatestSession { get; set; /* default = null */ }
        
        // das diese aus dem Inventurstart-Dialog, welcher beim Beginnen einer Stichtagsinventur angezeigt wird, übernommen werden soll.
        // siehe : https://realm.io/docs/xamarin/latest/#nullables
        [Realms.Preserve]
        public virtual DateTimeOffset? LatestSessionInventurstart { get; set; /* default = null */ }

        /// <summary>
        /// Getter only, as Realm manages the list; replacing the sortiment means clearing and
        /// refilling it inside a write transaction.
        /// </summary>
        [Realms.Preserve]
        public virtual IList<ArtikelEntity> Sortiment { get; }
    }
}
