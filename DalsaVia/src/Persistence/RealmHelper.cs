/*
 * Builds the Realm configuration used to open the app's database files and upgrades older files
 * step by step. CreateConfiguration takes a file name, such as one of the name constants plus EXT,
 * and sets schema version 11 with a single migration callback. When Realm opens a file stored
 * under a lower version, the callback runs each block whose threshold is above that version, in
 * ascending order, filling new fields with defaults or with values copied from the old schema.
 */
using System;
using System.Linq;
using AIT2;
using static DalsaVia.Services.Impl.SettingsService;
using Realms;

namespace DalsaVia.Persistence
{
    public class RealmHelper
    {
        public static readonly string EXT = ".realm";
        public static readonly string PERMANENTE_INVENTUR = "permanente_inventur";
        public static readonly string WARENEINGANG = "wareneingang";
        public static readonly string STICHTAGSINVENTUR = "stichtagsinventur";
        public static readonly string SETTINGS = "settings";
        /// <summary>
        /// Relies on SETTINGS and EXT already being set, which holds because static initializers
        /// run in declaration order, and gives "settings.realm".
        /// </summary>
        public static readonly string SETTINGS_realm = SETTINGS + EXT;

        public static RealmConfiguration CreateConfiguration(string name)
        {
            // Raise SchemaVersion together with a new block below whenever an entity changes,
            // because Realm runs the callback only when the file's stored version is lower.
            var realmConfiguration = new RealmConfiguration(name)
            {
                SchemaVersion = 11,
                MigrationCallback = (migration, oldSchemaVersion) =>
                {
                    // The blocks are cumulative, not else-if: a file at version 7 runs the <8, <9
                    // and <11 blocks and skips <2 and <6.
                    if (oldSchemaVersion < 2)
                    {
                        var beNew = migration.NewRealm.All<BestellungEntity>();
                        var beOld = migration.OldRealm.All(nameof(BestellungEntity));

                        // Pairs new and old objects by index, so it relies on both collections
                        // listing the same objects in the same order.
                        for (var i = 0; i < beNew.Count(); i++)
                        {
                            var entityNew = beNew.ElementAt(i);

                            var entityOld = beOld.ElementAt(i);

                            entityNew.LieferantTyp = AIT2LieferantTypEnum.Unbekannt;
                            entityNew.WareneingangSubmitted = false;
                        }
                    }

                    if (oldSchemaVersion < 6)
                    {
                        foreach (var el in migration.NewRealm.All<PermanenteInventurEntity>())
                        {
                            el.Id = null;
                        }

                        foreach (var el in
                            migration.NewRealm.All<PermanenteInventurPositionEntity>())
                        {
                            el.IsZaehlung = false;
                        }

                        var beNew = migration.NewRealm.All<LagerortEntity>();
                        var beOld = migration.OldRealm.All(nameof(LagerortEntity));

                        for (int i = 0; i < beNew.Count(); i++)
                        {
                            var entityNew = beNew.ElementAt(i);

                            var entityOld = beOld.ElementAt(i);

                            // Kuerzel takes the value that the old schema stored in ID for the
                            // object at the same index.
                            entityNew.Kuerzel = entityOld.ID;
                        }
                    }

                    if (oldSchemaVersion < 8)
                    {
                        var beNew = migration.NewRealm.All<LagerortEntity>();

                        for (int i = 0; i < beNew.Count(); i++)
                        {
                            var entityNew = beNew.ElementAt(i);

                            entityNew.IsVorratsLager = false;
                        }
                    }

                    if (oldSchemaVersion < 9)
                    {
                        var beNew = migration.NewRealm.All<ArtikelEntity>();

                        for (int i = 0; i < beNew.Count(); i++)
                        {
                            var entityNew = beNew.ElementAt(i);

                            entityNew.IsLagerartikel = false;
                        }
                    }

                    if (oldSchemaVersion < 11)
                    {
                        // Expects at least one Settings object, because First throws
                        // InvalidOperationException on an empty collection, and only that first
                        // object is updated.
                        var beNew = migration.NewRealm.All<Services.Impl.SettingsService.Settings>().First();
                        var entityNew = beNew;

                        // Stored as int because the column holds the enum's numeric value.
                        entityNew.SollBestandAnzeigenTyp =
                            (int) Resources.Enums.AIT2SollBestandAnzeigenEnum.AlleLagerorte;
                    }
                },
            };

            return realmConfiguration;
        }
    }
}
