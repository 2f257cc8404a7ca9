/*
 * Realm-persisted record that links to one StrichcodeEntity and adds a Seriennummer, a
 * Chargennummer and an optional Verfalldatum.
 */
using AIT2;
using AIT2.Poco;
using DalsaVia.Interface.Services;
using Realms;
using System;

namespace DalsaVia.Persistence
{
    public class DataMatrixCodeEntity : RealmObject
    {
        [Preserve]
        public virtual StrichcodeEntity Code { get; set; }
        [Preserve]
        public virtual string Seriennummer { get; set; }
        [Preserve]
        public virtual string Chargennummer { get; set; }
        [Preserve]
        public virtual DateTimeOffset? Verfalldatum { get; set; }
        /// <summary>
        /// Kept independently of Verfalldatum, since nothing here ties this flag to whether that
        /// date is null.
        /// </summary>
        [Preserve]
        public bool HasVerfalldatumTag { get; set; }
    }
}
