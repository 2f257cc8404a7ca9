/*
 * Drives the goods-receipt screen: it turns the wareneingang service's current session into a
 * header summary of the orders, a sorted list of position view models and a target quantity per
 * article, then lets the user scan, commit and finally submit them. Committed positions are
 * written back into the session's Realm, and a position left without a required expiry date is
 * stored as the session's active position so the next load reopens it. Load ends by waiting on a
 * semaphore that OnNavigatedTo releases, and AfterLoad replays any barcode or data-matrix code
 * that OnNavigatedTo took from the navigation parameters. Whenever the current position changes,
 * the article's stock level is fetched from the sortiment service and stored in Realm.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using VelviTix.Data;
using DalsaVia.Persistence;
using DalsaVia.Services;
using DalsaVia.Services.Exceptions;
using DalsaVia.Helper;
using DalsaVia.ViewModels.ArtikelList;
using Prism.Navigation;
using Prism.Services;
using DalsaVia.Dependencies;
using Microsoft.Extensions.Logging;
using AIT2.Poco.Light;
using DalsaVia.ViewModels.Common;
using System.Threading.Tasks;
using Realms;
using System.ComponentModel;
using Prism.Mvvm;
using DalsaVia.Persistence.Mapper;
using System.Threading;
using Bmbsqd.Async;
using Xamarin.Forms;

namespace DalsaVia.ViewModels.Wareneingang
{
	/// <summary>
	/// Goods-receipt list page that adds order targets, mandatory expiry dates and stock-level
	/// refreshes to the shared article list behaviour.
	/// </summary>
	public class WareneingangPageViewModel : ArtikelListViewModel, IPositionBezeichnungViewModel, IArtikelKennzeichenViewModel, IVerfalldatumViewModel
	{
		private readonly IWareneingangService _wareneingangService;
		private readonly ISortimentService _sortimentService;

		/// <summary>
		/// Header data for the page, filled by Load from the session's orders.
		/// </summary>
		public BestellungenViewModel Bestellungen { get; private set; } = new BestellungenViewModel();
		/// <summary>
		/// All order positions of the session flattened into one list, set by Load; while it is
		/// null, ArtikelMengeSoll yields null.
		/// </summary>
		private List<BestellPositionEntity> _bestellPositionen;
		/// <summary>
		/// Code passed in by navigation; AfterLoad processes it once and then clears it.
		/// </summary>
		private AIT2StrichcodeLightPoco _strichcodeParameter;
		private AIT2DataMatrixCodeLightPoco _dataMatrixParameter;
		private bool _ignoreSortimentException = false;
		/// <summary>
		/// True only while AfterLoad replays a code passed in by navigation; it lengthens the
		/// info-panel delays in OnArtikelScannedFirstTime.
		/// </summary>
		private bool _startArtikel;
		/// <summary>
		/// Set on leaving the page so that the next OnNavigatedTo refreshes the stock level of the
		/// current article.
		/// </summary>
		private bool _navigatedFrom = false;
		private AsyncLock _sortimentLock = new AsyncLock();
		private bool _isLagerstandAktuell;
		private bool _hasBestellung = true;
		/// <summary>
		/// Starts at zero; each OnNavigatedTo releases it once, and Load awaits it last, so Load
		/// cannot finish before the navigation parameters have been read.
		/// </summary>
		private SemaphoreSlim _navigated = new SemaphoreSlim(0);

		public WareneingangPageViewModel(ILogger<WareneingangPageViewModel> logger, INavigationService navigationService, IPageDialogService dialogService, IDependencyService dependencyService, ISettingsService settingsService, IStatusService statusService, IWifiService wifiService, IWareneingangService wareneingangService, ISortimentService sortimentService, IRealmDiagnosticsService realmDiagService, IPermanenteInventurService permanenteInventurService, IAppFeatureService appFeatureService)
			: base(logger, navigationService, dialogService, dependencyService, settingsService, statusService, wifiService, wareneingangService, sortimentService, permanenteInventurService, realmDiagService, appFeatureService)
		{
			Title = "Wareneingang";
			// The scanner stays ignored until Load has built the positions and enables it.
			Scanner.Preference = ScannerPreference.Ignore;
			_wareneingangService = wareneingangService;
			_sortimentService = sortimentService;
			// The view model listens to its own changes to keep the stock level and the
			// expiry-missing flag in step with the current position.
			PropertyChanged += WareneingangPageViewModel_PropertyChanged;
		}

		public bool WareneingangVPAnzeigen => SettingsService.WareneingangVPAnzeigen;

		public bool WareneingangSortierteErfassung => SettingsService.WareneingangSortierteErfassung;

		/// <summary>
		/// Stock level of the current article, kept up to date by UpdateLagerstand.
		/// </summary>
		public override int? ArtikelMengeExtern => CurrentPosition?.Artikel?.Lagerstand;

		public override int? ArtikelMengeIst => ArtikelMengeErfasst;

		/// <summary>
		/// Ordered quantity of the current article summed over every order position with the same
		/// ArtikelTypNr, with a null quantity counted as 0; two orders holding 3 and 2 of the
		/// article give 5.
		/// </summary>
		public override int? ArtikelMengeSoll => CurrentPosition?.Artikel == null ? null : _bestellPositionen?.Where(b => b.ArtikelTypNr == CurrentPosition?.Artikel?.ArtikelTypNr).Sum(b => b.Menge ?? 0);

		public bool IsLagerstandAktuell
		{
			get { return _isLagerstandAktuell; }
			set { SetProperty(ref _isLagerstandAktuell, value); }
		}

		public bool HasBestellung
		{
			get { return _hasBestellung; }
			set { SetProperty(ref _hasBestellung, value); }
		}

		public override bool IsVerfalldatumEingabeSupported()
		{
			return true;
		}

		/// <summary>
		/// Confirming is blocked while GoBack has raised the cancel prompt.
		/// </summary>
		public override bool CanConfirm => !ShouldCancel;

		public override string MengeLabel => "WE";

		public override void OnNavigatedFrom(INavigationParameters parameters)
		{
			base.OnNavigatedFrom(parameters);

			_navigatedFrom = true;
		}

		public override void OnNavigatedTo(INavigationParameters parameters)
		{
			base.OnNavigatedTo(parameters);

			// When both keys are present, only the barcode is kept.
			if (parameters.ContainsKey("strichcode"))
			{
				_strichcodeParameter = (AIT2StrichcodeLightPoco)parameters["strichcode"];
			}
			else if (parameters.ContainsKey("datamatrixcode"))
			{
				_dataMatrixParameter = (AIT2DataMatrixCodeLightPoco)parameters["datamatrixcode"];
			}

			_navigated.Release();

			// Coming back from another page refreshes the stock level, which may have changed
			// meanwhile.
			if (_navigatedFrom == true)
			{
				_navigatedFrom = false;
				UpdateLagerstand();
			}

		}

		protected override async Task Load()
		{
			await base.Load();

			// A completed session only sets IsNotUploaded; no positions are built and the scanner
			// is not started.
			if (_wareneingangService.CurrentSession.IsCompleted)
			{
				IsNotUploaded = true;
			}
			else
			{
				var bestellungen = _wareneingangService.CurrentSession.Bestellungen;

				if (bestellungen.Count == 1)
				{
					var bestellung = bestellungen.Single();
					if (bestellung.VorgangsNummer != null)
					{
						if (IsAIT2)
						{
							Bestellungen.Bezeichnung = "Bestellung " + bestellung.VorgangsNummer + " - " + bestellung.Lieferant;
						}
						else
						{
							// A time of exactly midnight prints the date without a time. Non-zero
							// seconds are added as "Exp-", so 00:00:07 yields "Rufzeit dd.MM.yyyy
							// - Exp-7 - " followed by the supplier.
							if (bestellung.Datum != null
								&& bestellung.Datum?.Hour == 0
								&& bestellung.Datum?.Minute == 0)
							{
								if ((bestellung.Datum?.Second ?? 0) == 0)
								{
									Bestellungen.Bezeichnung = "Rufzeit " + bestellung.Datum?.ToString("dd.MM.yyyy") + " - Exp - " + bestellung.Lieferant;
								}
								else
								{
									Bestellungen.Bezeichnung = string.Format("Rufzeit {0} - Exp-{1} - {2}", bestellung.Datum?.ToString("dd.MM.yyyy"), bestellung.Datum?.Second, bestellung.Lieferant);
								}
							}
							else if ((bestellung.Datum?.Second ?? 0) == 0)
							{
								Bestellungen.Bezeichnung = "Rufzeit " + (bestellung.Datum?.ToString("dd.MM.yyyy - HH:mm") ?? "?") + " - " + bestellung.Lieferant;
							}
							else
							{
								Bestellungen.Bezeichnung = "Rufzeit " + (bestellung.Datum?.ToString("dd.MM.yyyy - HH:mm-s") ?? "?") + " - " + bestellung.Lieferant;
							}
						}
					}
					else
					{
						// An order without a VorgangsNummer counts as a delivery without an order,
						// which clears HasBestellung.
						Bestellungen.Bezeichnung = "Lieferung ohne Bestellung";
						HasBestellung = false;
					}
				}
				else
				{
					Bestellungen.Bezeichnung = "Mehrere Rufzeiten - " + bestellungen.First().Lieferant;
				}

				// Packages are the summed quantities, and articles are the distinct ArtikelTypNr
				// values; positions 5× and 3× of one article plus 2× of another give 10 packages
				// and 2 articles.
				Bestellungen.AnzahlPackungen = bestellungen.Sum(b => b.Positionen.Sum(p => p.Menge ?? 0));
				Bestellungen.AnzahlArtikel = bestellungen.SelectMany(b => b.Positionen).Select(p => p.ArtikelTypNr).Distinct().Count();

				// This list keeps the session's order so that the IndexOf result below can index
				// into it; the displayed list is sorted separately using the view model's own
				// ordering.
				var wePositionen = _wareneingangService.CurrentSession.Positionen
					.Select(p => new ArtikelPositionViewModel(p, _wareneingangService.CurrentSession))
					.ToList();

				Positionen = new ObservableCollection<ArtikelPositionViewModel>
				(
					wePositionen.OrderBy(p => p).ToList()
				);

				// The active position was stored by AddOrUpdatePosition because its expiry date
				// was missing. It is reopened here and then cleared in Realm so it is restored
				// only once.
				if (_wareneingangService.CurrentSession.ActivePosition != null)
				{
					var activeIndex = _wareneingangService.CurrentSession.Positionen.IndexOf(_wareneingangService.CurrentSession.ActivePosition);
					if (activeIndex >= 0)
					{
						CurrentPosition = wePositionen[activeIndex];
						_wareneingangService.CurrentSession.Realm.Write(
							() => _wareneingangService.CurrentSession.ActivePosition = null
						);
					}
					else
					{
						_logger.LogWarning("ActivePosition nicht in Positionen enthalten! Starte ohne geladener Position.");
					}
				}

				_bestellPositionen = _wareneingangService.CurrentSession.Bestellungen.SelectMany(s => s.Positionen).ToList();

				RaisePropertyChanged(nameof(MengeGesamt));
				RaisePropertyChanged(nameof(MengeArtikelGesamt));

				Scanner.Preference = ScannerPreference.Enabled;

				await Scanner.Start();
			}

			await _navigated.WaitAsync();

		}

		/// <summary>
		/// Replays the code passed in by navigation as a regular scan. IsProcessingScan is set
		/// around it so that a failing commit reports that the scan was not processed.
		/// </summary>
		protected override async void AfterLoad()
		{
			base.AfterLoad();

			if (_strichcodeParameter != null)
			{
				_startArtikel = true;
				IsProcessingScan = true;
				await ExecuteAction(new ArtikelList.Actions.StrichcodeScanAction(this, _strichcodeParameter, IsVerfalldatumEingabeSupported(), ArtikelList.Actions.CodeScanAction.ArtikelChangedAction.CommitAndAdd, null, true));
				IsProcessingScan = false;
				_strichcodeParameter = null;
			}
			if (_dataMatrixParameter != null)
			{
				_startArtikel = true;
				IsProcessingScan = true;
				await ExecuteAction(new ArtikelList.Actions.DataMatrixCodeScanAction(this, _dataMatrixParameter, ArtikelList.Actions.CodeScanAction.ArtikelChangedAction.CommitAndAdd, null, true));
				IsProcessingScan = false;
				_dataMatrixParameter = null;
			}
			_startArtikel = false;
			RaisePropertyChanged(nameof(WareneingangVPAnzeigen));
		}

		/// <summary>
		/// Back acts in steps. For a session not yet uploaded it only toggles the cancel prompt.
		/// Otherwise it first dismisses an open prompt, cancels an empty session and returns to
		/// order selection, or commits the current position and then raises the prompt.
		/// </summary>
		protected override async Task GoBack()
		{
			if (IsNotUploaded)
			{
				if (ShouldCancel)
				{
					ShouldCancel = false;
					ConfirmCommand.ChangeCanExecute();
				}
				else
				{
					ShouldCancel = true;
					ConfirmCommand.ChangeCanExecute();
				}
			}
			else if (ShouldCancel)
			{
				ShouldCancel = false;
				ConfirmCommand.ChangeCanExecute();
			}
			else if (!Positionen.Any())
			{
				_wareneingangService.CancelSession();
				// The order-selection page depends on IsAIT, and the sortiment is not reloaded
				// there.
				await Navigate("../" + (IsAIT ? "AITBestellauswahlPage" : "AIT2BestellauswahlPage"), parameters: new NavigationParameters
				{
					{ "updateSortiment", false }
				});
			}
			else
			{
				// Committing with enforceConstraints false lets a position without an expiry date
				// through, so the user can still reach the prompt.
				if (CurrentPosition == null || await CommitCurrentPosition(false))
				{
					ShouldCancel = true;
					ConfirmCommand.ChangeCanExecute();
				}
			}
		}

		protected override async Task Confirm(bool backToStart)
		{
			// Submission starts only after the open position has been committed; a failed commit
			// leaves everything unchanged.
			if (CurrentPosition == null || await CommitCurrentPosition())
			{
				Scanner.Preference = ScannerPreference.Ignore;
				try
				{
					LoadingText = "Wareneingang übertragen";
					IsLoading = true;

					// Waiting for both tasks makes the loading state last at least SOUND_DELAY_MS,
					// even when submission is faster.
					await Task.WhenAll(
						Task.Delay(SOUND_DELAY_MS),
						_wareneingangService.SubmitSession()
					);

					await base.Confirm(false);
				}
				catch (DataValidationException ex)
				{
					_logger.LogError(ex, "Fehler beim Validieren des Wareneingangs");

					Scanner.Preference = ScannerPreference.Enabled;
					if (ex.Item is ArtikelEntity)
					{
						CurrentPosition = Positionen.FirstOrDefault(p => p.Artikel?.ArtikelTypNr == (ex.Item as ArtikelEntity).ArtikelTypNr);
					}
					else if (ex.Item is StrichcodeEntity)
					{
						CurrentPosition = Positionen.FirstOrDefault(p => p.Strichcode?.Code == (ex.Item as StrichcodeEntity).Code);
					}
					IsLoading = false;
					await DialogService.DisplayAlertAsync(ex.Title, ex.Message, "Weiter");
				}
				catch (RemoteException ex)
				{
					_logger.LogError(ex, "Fehler beim Übertragen des Wareneingangs");

					// A transfer error marks the session as not uploaded, which turns Back into a
					// toggle for the cancel prompt.
					IsNotUploaded = true;
					IsLoading = false;
					await DialogService.DisplayAlertAsync("Fehler beim Übertragen des Wareneingangs", ex.Message, "Weiter");
				}
			}
		}

		/// <summary>
		/// Searches the articles already in the session's Realm first. Only on a miss does it wait
		/// for the sortiment update and hand the sortiment to LoadArtikelServer; if the wait
		/// returns false, the sortiment passed is null.
		/// </summary>
		public override async Task<ArtikelResult> FindArtikel(AIT2StrichcodeLightPoco data)
		{
			IReadOnlyList<AIT2ArtikelLightPocoV3> sortiment = null;
			var artikel = Helper.Helper.FindArtikelByStrichcode(_wareneingangService.CurrentSession.Realm.All<ArtikelEntity>().ToList(), data);
			if (artikel != null)
			{
				return new ArtikelResult(artikel, _wareneingangService.CurrentSession, ArtikelResult_Source.Wareneingang);
			}

			if (_sortimentService.IsUpdating)
			{
				LoadingText = "Sortiment laden";
				IsLoading = true;
			}

			if (await _sortimentService.WaitForUpdate())
			{
				sortiment = _sortimentService.Sortiment;
			}

			return await LoadArtikelServer(data, _wareneingangService.CurrentSession.Realm, ArtikelResult_Source.Wareneingang, sortiment, _wareneingangService.CurrentSession);
		}

		public override async Task<bool> CommitCurrentPosition(bool enforceConstraints = true)
		{
			// The exclusive-or catches a half-entered date, only month or only year. This check
			// returns false even when enforceConstraints is false.
			if (CurrentPosition.VerfalldatumMonat.HasValue ^ CurrentPosition.VerfalldatumJahr.HasValue || IsEnteringVerfalldatum)
			{
				KeyboardMode = KEYBOARD_MODE_VERFALLDATUM;

				VerfalldatumBlinkingLabel = CurrentPosition.VerfalldatumLabel;

				// Setting false before true forces a change, so the blinking restarts even if it
				// was already on.
				IsVerfalldatumBlinking = false;
				IsVerfalldatumBlinking = true;
				IsArtikelBlinking = false;
				IsArtikelBlinking = true;
				IsArtikelError = true;
				IsVerfalldatumError = true;
				PlayWarning();
				if (IsProcessingScan)
				{
					ShowScanError("Der Scan wurde nicht verarbeitet. Die letzte Position wurde noch nicht abgeschlossen.", IsKeyboardCollapsed ? MessageLocation.BOTTOM : MessageLocation.TOP);
				}

				return false;
			}

			// Clears the partly typed expiry entry once month and year are consistent.
			CurrentPosition.VerfalldatumEingabe = "";

			// Without enforcement a missing expiry date only sets the flag and the commit goes on;
			// AddOrUpdatePosition then marks the position as active.
			if (IsVerfalldatumMissingNow())
			{
				if (enforceConstraints)
				{
					KeyboardMode = KEYBOARD_MODE_VERFALLDATUM;

					VerfalldatumBlinkingLabel = CurrentPosition.VerfalldatumLabel;

					IsVerfalldatumBlinking = false;
					IsVerfalldatumBlinking = true;
					IsVerfallkontrolleBlinking = false;
					IsVerfallkontrolleBlinking = true;
					IsArtikelBlinking = false;
					IsArtikelBlinking = true;
					IsArtikelError = true;
				}
				IsVerfalldatumMissing = true;
				if (enforceConstraints)
				{
					PlayWarning();

					if (IsProcessingScan)
					{
						ShowScanError("Der Scan wurde nicht verarbeitet. Die letzte Position wurde noch nicht abgeschlossen.", IsKeyboardCollapsed ? MessageLocation.BOTTOM : MessageLocation.TOP);
					}
				}
			}
			else
			{
				IsVerfalldatumMissing = false;
			}

			if (enforceConstraints && IsVerfalldatumMissing)
			{
				return false;
			}

			var success = await base.CommitCurrentPosition();

			if (success)
			{
				// Only a successful base commit is mirrored into the session's Realm.
				AddOrUpdatePosition(CurrentPosition);
			}

			return success;
		}

		public override async Task OnArtikelScannedFirstTime(ArtikelResult artikelResult)
		{
			await base.OnArtikelScannedFirstTime(artikelResult);

			// When the article has Besorger entries, the position info panel opens in timed steps,
			// more slowly for a code passed in by navigation, and then the Besorger field blinks
			// with a warning.
			if (artikelResult.Artikel?.Besorger != null && artikelResult.Artikel.Besorger.Any())
			{
				IsPositionInfoOpening = true;

				await Task.Delay(_startArtikel ? 1200 : 200);
				IsPositionInfoOpen = true;
				await Task.Delay(_startArtikel ? 700 : 500);
				IsPositionInfoBesorgerBlinking = false;
				IsPositionInfoBesorgerBlinking = true;
				IsPositionInfoOpening = false;
				PlayWarning(); ;
			}
		}

		public override async Task OnArtikelScannedAgain(ArtikelResult artikel)
		{
			await base.OnArtikelScannedAgain(artikel);

			// With sorted capture, scanning an article again while a different one is the last
			// position queues a multiple-capture warning.
			if (_settingsService.WareneingangSortierteErfassung)
			{
				if (LastPosition == null || !LastPosition.HasSameID(artikel))
				{
					_warnings.Add(() =>
					{
						IsMehrfacherfassung = false;
						IsMehrfacherfassung = true;
					});
				}
			}
			else if (!CurrentPosition.ScannedCodes.LastOrDefault()?.Verfalldatum.HasValue ?? true)
			{
				// When there are no scans, or the last scan carries no expiry, and no year is set,
				// the earliest expiry among positions of the same article is prefilled; dates of
				// 2026-03 and 2025-11 prefill 11/2025.
				if (!CurrentPosition.VerfalldatumJahr.HasValue)
				{
					var dates = new List<DateTime>();
					foreach (var pos in Positionen.Where(p => p.HasSameID(artikel)))
					{
						if (pos.Verfalldatum.HasValue)
						{
							dates.Add(pos.Verfalldatum.Value);
						}
						foreach (var scan in pos.ScannedCodes)
						{
							if (scan.Verfalldatum.HasValue)
							{
								dates.Add(scan.Verfalldatum.Value);
							}
						}
					}
					if (dates.Count > 0)
					{
						var min = dates.Min();
						CurrentPosition.VerfalldatumJahr = min.Year;
						CurrentPosition.VerfalldatumMonat = min.Month;
					}
				}
			}
		}

		protected override void CurrentPosition_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.CurrentPosition_PropertyChanged(sender, e);

			switch (e.PropertyName)
			{
				case nameof(ArtikelPositionViewModel.VerfalldatumLabel):
					IsVerfalldatumMissing = IsVerfalldatumMissingNow();
					// The label changes with the scanned codes, on which the expiry entry depends.
					RaisePropertyChanged(nameof(CanEnterVerfalldatum));
					break;
			}
		}

		protected override async Task Verwerfen()
		{
			// Before a session that is not uploaded is discarded, its Realm is backed up through
			// the diagnostics service.
			if (await DialogService.DisplayAlertAsync("Wareneingang verwerfen?", "Sind Sie sich sicher, dass sie die Erfassung des Wareneingangs verwerfen wollen?\n\nDie erfassten Daten werden unwiderruflich gelöscht.", "Verwerfen", "Abbrechen"))
			{
				if (IsNotUploaded)
				{
					_realmDiagService.BackupPart(_wareneingangService.RealmName);
				}
				_wareneingangService.CancelSession();
				await base.GoBack();
			}
		}

		/// <summary>
		/// Leaves the page without cancelling, so the session remains stored.
		/// </summary>
		protected override async Task Unterbrechen()
		{
			await base.GoBack();
		}

		/// <summary>
		/// Upserts the position into the session's Realm inside a single write, looking it up by ID
		/// and appending a new entity to the session if none is found.
		/// </summary>
		private void AddOrUpdatePosition(ArtikelPositionViewModel position)
		{
			var realm = _wareneingangService.CurrentSession.Realm;
			realm.Write(() =>
			{
				WareneingangPositionEntity positionEntity = realm.Find<WareneingangPositionEntity>(position.ID);
				if (positionEntity == null)
				{
					positionEntity = new WareneingangPositionEntity()
					{
						ID = position.ID
					};
					_wareneingangService.CurrentSession.Positionen.Add(positionEntity);
				}
				positionEntity.Timestamp = position.Timestamp.ToDateTimeOffset();
				positionEntity.Artikel = position.Artikel;
				positionEntity.Strichcode = position.Strichcode == null ? null : position.Strichcode.ToEntity();
				positionEntity.Menge = position.Menge;
				positionEntity.Verfalldatum = position.Verfalldatum?.ToDateTimeOffset();
				// The scans are rebuilt from scratch so the stored list matches ScannedCodes
				// exactly, with no duplicates from earlier commits.
				positionEntity.Scans.Clear();
				foreach (ScanViewModel scan in position.ScannedCodes)
				{
					positionEntity.Scans.Add(new ArtikelScanEntity
					{
						Strichcode = scan.Strichcode == null ? null : scan.Strichcode.ToEntity(),
						DataMatrixCode = scan.DataMatrixCode == null ? null : scan.DataMatrixCode.ToEntity(),
						Anzahl = scan.Anzahl,
						TimestampLastScan = scan.TimestampLastScan.ToDateTimeOffset()
					});
				}

				// A position saved without its required expiry date becomes the active position
				// that Load reopens.
				if (IsVerfalldatumMissing)
				{
					_wareneingangService.CurrentSession.ActivePosition = positionEntity;
				}
			});
		}

		/// <summary>
		/// Removes the stored entity if one exists; the view model is taken out of the list either
		/// way.
		/// </summary>
		public override void DeletePosition(ArtikelPositionViewModel position)
		{
			var realm = _wareneingangService.CurrentSession.Realm;
			realm.Write(() =>
			{
				var entity = _wareneingangService.CurrentSession.Positionen
					.Where(p => p.ID == position.ID)
					.SingleOrDefault();

				if (entity != null)
				{
					realm.Remove(entity);
				}
			});

			Positionen.Remove(position);
		}

		private void WareneingangPageViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				// A new current position resets expiry entry and recomputes the missing flag,
				// besides fetching its stock level.
				case nameof(CurrentPosition):
					UpdateLagerstand();
					IsEnteringVerfalldatum = false;
					IsVerfalldatumMissing = IsVerfalldatumMissingNow();
					break;
				case nameof(ArtikelMengeErfasst):
					RaisePropertyChanged(nameof(ArtikelMengeIst));
					break;
				case nameof(KeyboardMode):
					// Leaving the expiry keyboard ends expiry entry and recomputes whether the
					// date is still missing.
					if (KeyboardMode != KEYBOARD_MODE_VERFALLDATUM)
					{
						IsEnteringVerfalldatum = false;
						IsVerfalldatumMissing = IsVerfalldatumMissingNow();
					}
					break;
			}
		}

		/// <summary>
		/// Returns true only when expiry checking applies and the Besorgermenge is below
		/// ArtikelMengeErfasstOhneDatum, month or year is missing, an expiry can be entered, and no
		/// scanned code carries an expiry. With a Besorgermenge of 0 and 2 undated units this
		/// yields true.
		/// </summary>
		private bool IsVerfalldatumMissingNow()
		{
			if (CurrentPosition != null)
			{
				if (CurrentPosition.IsVerfallkontrolle
					&& CurrentPosition.Besorgermenge < ArtikelMengeErfasstOhneDatum)
				{
					if (!CurrentPosition.VerfalldatumMonat.HasValue || !CurrentPosition.VerfalldatumJahr.HasValue)
					{
						if (CanEnterVerfalldatum)
						{
							return CurrentPosition.ScannedCodes.All(s => !s.Verfalldatum.HasValue);
						}
					}
				}
				return false;
			}
			return false;
		}

		/// <summary>
		/// Fetches the stock level of the current article. If the value shown was current, a timer
		/// clears IsLagerstandAktuell after 2.5 seconds unless the request returns first and
		/// cancels it.
		/// </summary>
		private async void UpdateLagerstand()
		{
			var artTypNr = CurrentPosition?.Artikel?.ArtikelTypNr;
			if (artTypNr.HasValue)
			{
				int? lagerstand = null;
				var error = false;
				try
				{
					var cts = new CancellationTokenSource();
					if (IsLagerstandAktuell)
					{
						Task.Factory.StartNew(async () =>
						{
							try
							{
								await Task.Delay(2500, cts.Token);
								Device.BeginInvokeOnMainThread(() =>
								{
									if (!cts.IsCancellationRequested)
									{
										// The timer only clears the flag if the same article is
										// still current.
										if (artTypNr == CurrentPosition?.Artikel?.ArtikelTypNr)
										{
											IsLagerstandAktuell = false;
										}
									}
								});
							}
							catch (TaskCanceledException) { }
						});
					}
					lagerstand = await _sortimentService.GetLagerstand(artTypNr.Value);
					cts.Cancel();
				}
				catch (RemoteException ex)
				{
					_logger.LogError(ex, "Fehler beim Abfragen des Lagerstands");
					error = true;
				}

				// The result is dropped when the user has moved on to another article during the
				// request; an error marks the stock level as outdated.
				if (artTypNr == CurrentPosition?.Artikel?.ArtikelTypNr)
				{
					if (!error)
					{
						// The value is written to Realm only when it exists and differs, which
						// avoids needless writes and notifications.
						if (CurrentPosition.Artikel.Lagerstand != lagerstand && lagerstand.HasValue)
						{
							_wareneingangService.CurrentSession.Realm.Write(
								() => CurrentPosition.Artikel.Lagerstand = lagerstand
							);
							RaisePropertyChanged(nameof(ArtikelMengeExtern));
						}
						IsLagerstandAktuell = true;
					}
					else
					{
						IsLagerstandAktuell = false;
					}
				}
			}
		}

		/// <summary>
		/// Bindable header summary of the session's orders shown above the positions.
		/// </summary>
		public class BestellungenViewModel : BindableBase
		{
			private string _bezeichnung;
			private int _anzahlPackungen;
			private int _anzahlArtikel;
			private decimal _wert;

			public string Bezeichnung
			{
				get { return _bezeichnung; }
				set { SetProperty(ref _bezeichnung, value); }
			}
			public int AnzahlPackungen
			{
				get { return _anzahlPackungen; }
				set { SetProperty(ref _anzahlPackungen, value); }
			}
			public int AnzahlArtikel
			{
				get { return _anzahlArtikel; }
				set { SetProperty(ref _anzahlArtikel, value); }
			}
			public decimal Wert
			{
				get { return _wert; }
				set { SetProperty(ref _wert, value); }
			}
		}
	}
}
