/*
 * Realm-persisted record that combines a string KopfNr and an integer PosNr with an optional
 * Datum, Menge and GpNr and two name strings. The nullable types let each of those three be stored
 * as absent rather than as zero.
 */
using AIT2;
using AIT2.Poco;
using DalsaVia.Interface.Services;
using Realms;
using System;

namespace DalsaVia.Persistence
{
    public class BesorgerEntity : RealmObject
    {
        [Preserve]
        public virtual string KopfNr { get; set; }
        [Preserve]
        public virtual int PosNr { get; set; }
        [Preserve]
        public virtual DateTimeOffset? Datum { get; set; }
        [Preserve]
        public virtual int? Menge { get; set; }
        [Preserve]
        public virtual int? GpNr { get; set; }
        [Preserve]
        public virtual string Vorname { get; set; }
        [Preserve]
        public virtual string Nachname { get; set; }
    }
}
