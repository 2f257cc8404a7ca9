/*
 * Manages one locally persisted Nachraeumliste session in the Realm database inherited from
 * RealmService, and submits its taken-over positions to the server as relocations. The constructor
 * restores a stored session. CreateSession builds a new one from NachraeumListeInformation items,
 * storing missing locations first. SubmitSession validates quantities, marks the session completed
 * and sends one request per destination location. It then clears the store through Reset and, if
 * asked, starts a new session from the positions not taken over. CurrentSession is shared state:
 * it must be null for CreateSession and set for SubmitSession.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AIT2.Poco.Light;
using VelviTix.Data;
using VelviTix.Service.current;
using DalsaVia.Persistence;
using DalsaVia.Persistence.Mapper;
using DalsaVia.Services.Exceptions;
using DalsaVia.Services.Base;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Polly;
using Polly.Retry;
using DalsaVia.ViewModels.Common;
using DalsaVia.Resources.Enums;
using DalsaVia.ViewModels.Sichtkontrolle.Data;
using DalsaVia.Helper;

namespace DalsaVia.Services.Impl
{
    public class NachraeumListeService : RealmService, INachraeumlisteService
    {
        private readonly IAIT2LagerortLightServiceCommand commandService;
        private readonly ILagerstandService lagerstandService;

        public NachraeumListeService(ILogger<NachraeumListeService> logger, IAIT2LagerortLightServiceCommand commandService, ILagerstandService lagerstandService)
            : base(logger, "Nachraeumliste")
        {
            // SingleOrDefault yields null when no session is stored and throws if more than one
            // NachraeumListeEntity exists.
            CurrentSession = _realm.All<NachraeumListeEntity>().SingleOrDefault();
            this.commandService = commandService;
            this.lagerstandService = lagerstandService;
        }


        public NachraeumListeEntity CurrentSession { get; private set; }

        public bool IsActiveWithoutLagerortSelected { get; private set; }

        /// <summary>
        /// Allowed when a stored session exists or IsActiveWithoutLagerortSelected is set;
        /// otherwise it throws before anything is removed.
        /// </summary>
        public void CancelSession()
        {
            if (CurrentSession == null && IsActiveWithoutLagerortSelected == false)
            {
                throw new System.InvalidOperationException("Es ist keine offene Sitzung vorhanden!");
            }
            Reset();
        }

        public async Task SubmitSession(bool resetPartially)
        {
            if (CurrentSession == null)
            {
                throw new System.InvalidOperationException("Es ist keine offene Sitzung vorhanden!");
            }

            // Quantities are checked per article and per barcode before anything is written. A
            // position with both appears in both sequences, and one with neither is not checked.
            Helper.Helper.CheckMaxMengen(
                CurrentSession.NachraeumPositionen.Where(p => p.Artikel != null).Select(p => Tuple.Create(p.Artikel, p.MengeErfasst)),
                CurrentSession.NachraeumPositionen.Where(p => p.Strichcode != null).Select(p => Tuple.Create(p.Strichcode, p.MengeErfasst)));

            // IsCompleted is persisted before the server calls. If one of them throws, the stored
            // session remains marked completed, and earlier groups have already been sent.
            _realm.Write(() =>
            {
                CurrentSession.IsCompleted = true;
            });




            var umlagerungList = ConvertToUmlagerungPocoList();

            // Each destination's relocation runs on the thread pool and is awaited before the next
            // is started.
            foreach (var umlagerung in umlagerungList)
            {
                await Task.Factory.StartNew(() =>
                {
                    string errorMsg = "bei der Verarbeitung der Nachräumliste";
                    // The onRetry callback throws, so the first ArgumentException, FormatException
                    // or AIT2CouldNotWriteToDataStoreException becomes a RemoteException with the
                    // support text instead of a second attempt.
                    RetryPolicy errors = Policy.Handle<ArgumentException>().Or<FormatException>().Or<VelviTix.Exceptions.AIT2CouldNotWriteToDataStoreException>().Retry(1, (ex, count) =>
                    {
                        throw new RemoteException($"Am Server ist ein Fehler {errorMsg} aufgetreten.\n\nSollte dies wiederholt auftreten, wenden Sie sich bitte an Ihren Bridalin-Kundenbetreuer.", ex);
                    });
                    ExceptionHandler.WrapInRemoteExceptionWithUserMsg(errorMsg).Wrap(errors).Execute(() =>
                        commandService.UpdateLagerortForArtikelList(umlagerung)
                    );
                });
            }

            // Positions not taken over are copied to pocos before Reset, because Reset deletes the
            // entities they are read from.
            var sichtkontrolleFails = resetPartially
                                          ? CurrentSession.NachraeumPositionen.Where(p => !p.IsUebernommen)
                                                .Select(p => p.ToPoco()).ToList()
                                          : null;
            Reset();

            if (sichtkontrolleFails != null)
            {
                // Only the remaining positions with their MengeNachraeumen go into the new
                // session; their captured quantity starts again at zero in CreateSession.
                var list = sichtkontrolleFails.Select(p => new NachraeumListeInformation(
                    LagerortViewModel.Fill(AIT2LagerortLabelEnum.Bezeichnung,
                                           p.DestinationLagerort), LagerortViewModel.Fill(AIT2LagerortLabelEnum.Bezeichnung, p.SourceLagerort),
                                           p.Artikel, p.MengeNachraeumen));

                CreateSession(list);
            }
        }


        /// <summary>
        /// Deletes every stored object of the six entity types, not just those linked to the
        /// current session, in a single write transaction. It clears both session states.
        /// </summary>
        public override void Reset()
        {
            _realm.Write(() =>
            {
                _realm.RemoveAll<NachraeumListeEntity>();
                _realm.RemoveAll<NachraeumListePositionEntity>();
                _realm.RemoveAll<LagerortEntity>();
                _realm.RemoveAll<ArtikelScanEntity>();
                _realm.RemoveAll<ArtikelEntity>();
                _realm.RemoveAll<DataMatrixCodeEntity>();
                CurrentSession = null;
            });
            IsActiveWithoutLagerortSelected = false;
        }


        public void CreateSession(IEnumerable<NachraeumListeInformation> nrlInfo)
        {
            if (CurrentSession != null)
            {
                throw new System.InvalidOperationException("Es ist bereits eine offene Sitzung vorhanden!");
            }

            // The session is built outside the Realm and added only after all positions are
            // attached. Its positions and articles are then stored together with it in the final
            // write.
            CurrentSession = new NachraeumListeEntity() { Guid = Guid.NewGuid().ToString() };
            foreach (NachraeumListeInformation nachraeumPos in nrlInfo)
            {
                // Locations are looked up by ID and created only when missing, so Add with update:
                // false never meets an existing key. A location repeated in nrlInfo is found after
                // its first insert.
                LagerortEntity sourceLagerortEntity = _realm.Find<LagerortEntity>(nachraeumPos.SourceLagerort.ID);
                if (sourceLagerortEntity == null)
                {
                    sourceLagerortEntity =
                        new LagerorteLightPocoV3
                        {
                            ID = nachraeumPos.SourceLagerort.ID,
                            IsVorrat = nachraeumPos.SourceLagerort.IsVorratsLager,
                            Kuerzel = nachraeumPos.SourceLagerort.Kuerzel,
                            Name = nachraeumPos.SourceLagerort.Bezeichnung
                        }.ToEntity();
                    _realm.Write(() =>
                    {
                        _realm.Add(sourceLagerortEntity, update: false);
                    });
                }
                LagerortEntity destLagerortEntity = _realm.Find<LagerortEntity>(nachraeumPos.VerkaufsLager.ID);
                if (destLagerortEntity == null)
                {
                    // The destination's Name comes from DisplayName, while the source above takes
                    // Bezeichnung.
                    destLagerortEntity = new LagerorteLightPocoV3
                    {
                        ID = nachraeumPos.VerkaufsLager.ID,
                        IsVorrat = nachraeumPos.VerkaufsLager.IsVorratsLager,
                        Kuerzel = nachraeumPos.VerkaufsLager.Kuerzel,
                        Name = nachraeumPos.VerkaufsLager.DisplayName
                    }.ToEntity();
                    _realm.Write(() =>
                    {
                        _realm.Add(destLagerortEntity, update: false);
                    });
                }

                CurrentSession.NachraeumPositionen.Add(new NachraeumListePositionEntity()
                {
                    Artikel = nachraeumPos.Artikel.ToEntity(),
                    ID = Guid.NewGuid().ToString(),
                    SourceLagerort = sourceLagerortEntity,
                    DestinationLagerort = destLagerortEntity,
                    MengeErfasst = 0,
                    MengeNachraeumen = nachraeumPos.Menge
                });
            }
            _realm.Write(() =>
            {
                _realm.Add(CurrentSession, update: false);
            });
        }

        /// <summary>
        /// Only positions with IsUebernommen are sent. They are grouped by destination location
        /// using LagerortViewModel.KeyEqComparer, giving one UmlagerungPocoV1 per location; two
        /// positions bound for the same location become one entry with two info items.
        /// </summary>
        private IEnumerable<UmlagerungPocoV1> ConvertToUmlagerungPocoList()
        {
            var umlagerungList = new List<UmlagerungPocoV1>();
            foreach (var lager in
                CurrentSession.NachraeumPositionen.Where(v => v.IsUebernommen).Select(p => p.ToPoco()).GroupBy(p => LagerortViewModel.Fill(AIT2LagerortLabelEnum.Bezeichnung, p.DestinationLagerort), LagerortViewModel.KeyEqComparer))
            {
                // Amount is MengeErfasst plus CurrentVerkaufsLagerstand: 4 captured with a current
                // value of 6 sends 10. ArtikelTypNr.Value throws if the article has no type
                // number.
                var umlagerung = new UmlagerungPocoV1
                {
                    Lagerort =
                        new LagerorteLightPocoV3()
                        {
                            ID = lager.Key.ID,
                            IsVorrat = lager.Key.IsVorratsLager,
                            Kuerzel = lager.Key.Kuerzel,
                            Name = lager.Key.DisplayName
                        },
                    UmlagerungInformation =
                        lager.Select(p => new AIT2ArtikelLightUmlagerungInfoPocoV1
                        {
                            Amount = p.MengeErfasst + p.CurrentVerkaufsLagerstand,
                            ArtikelNr = p.Artikel.ArtikelTypNr.Value
                        }).ToList()
                };
                umlagerungList.Add(umlagerung);
            }
            return umlagerungList;
        }
    }
}
