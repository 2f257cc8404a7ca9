/*
 * Keeps the app's local settings in one Realm object in the settings realm and pulls server-side
 * values (mode, pharmacy info, users) through remote query services. The constructor loads that
 * single object, creating it if absent, and every property reads the cached managed object
 * directly. Each setter opens its own Realm write transaction. Remote calls run through
 * Task.Factory.StartNew inside the ExceptionHandler wrapper with a user message, and
 * LoadServerSettings stores their results. Enums are stored as ints and versions as strings, and
 * both fall back to defaults on read when the stored value is undefined or unparsable.
 */
using VelviTix.Data;
using VelviTix.Serialization;
using VelviTix.Service;
using VelviTix.Service.current;
using DalsaVia.Extensions;
using DalsaVia.IO.Share;
using DalsaVia.Logging;
using DalsaVia.Persistence;
using DalsaVia.Resources.Enums;
using DalsaVia.Resources.Messages;
using DalsaVia.Services.Api;
using DalsaVia.Services.Base;
using DalsaVia.Services.Exceptions;
using BDS.Logging;
using Microsoft.Extensions.Logging;
using Polly;
using Realms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace DalsaVia.Services.Impl
{
	public class SettingsService : RealmService, ISettingsService
    {
		/// <summary>
		/// Persisted settings record; only one instance is kept in the realm. Enum-typed settings
		/// are stored as plain ints and cast by the service's properties.
		/// </summary>
		public class Settings : RealmObject
		{
			public int? Betriebsnummer
			{
				get;
				set;
			}

			public string ApothekenName
			{
				get;
				set;
			}

			/// <summary>
			/// Holds an ApplicationMode cast to int; a fresh record starts as Unknown until
			/// LoadServerSettings stores the server's mode.
			/// </summary>
			public int Modus
			{
				get;
				set;
			} = (int)ApplicationMode.Unknown;

			public int WifiState
			{
				get;
				set;
			}

			public bool IsLeftHanded
			{
				get;
				set;
			} = false;

			public bool WareneingangVPAnzeigen
			{
				get;
				set;
			} = false;

			public bool WareneingangSortierteErfassung
			{
				get;
				set;
			} = true;

			public int LagerortBezeichnung
			{
				get;
				set;
			} = (int)AIT2LagerortLabelEnum.Code;

			public int SollBestandAnzeigenTyp
			{
				get;
				set;
			} = (int)AIT2SollBestandAnzeigenEnum.AlleLagerorte;


			public bool InventurVPAnzeigen
			{
				get;
				set;
			} = false;

			/// <summary>
			/// Stored as a whole number of months; the service converts it to a TimeSpan relative
			/// to the current date.
			/// </summary>
			public int VerfallWarnfristMonth
			{
				get;
				set;
			} = 6;

            
			public int VerfallAblehnungsfristMonth
			{
				get;
				set;
			} = 3;

			/// <summary>
			/// Backing string for ServerDatabaseVersion; the Version wrapper has custom accessors,
			/// so only this raw string is persisted.
			/// </summary>
			private string ServerDatabaseVersionRaw
			{
				get;
				set;
			}

			public Version ServerDatabaseVersion
			{
				get
				{
					// A null or unparsable raw string yields 0.0 rather than null. For example,
					// "2.1" gives 2.1 and a missing value gives 0.0.
					if (!Version.TryParse(ServerDatabaseVersionRaw, out Version v))
                    {
						return new Version(0,0);
                    }
					return v;
				}
				set => ServerDatabaseVersionRaw = value.ToString();
			}

			private string ServerERPSystemVersionRaw
			{
				get;
				set;
			}

			public Version ServerERPSystemVersion
            {
				get
				{
					if (!Version.TryParse(ServerERPSystemVersionRaw, out Version v))
					{
						return new Version(0, 0);
					}
					return v;
				}
				set => ServerERPSystemVersionRaw = value.ToString();
			}



			/// <summary>
			/// Returns an unmanaged instance that is never added to the realm. The migration and
			/// the enum getters use it only as a source of default values.
			/// </summary>
			public static Settings CreateDefault()
            {
				return new Settings()
				{
					ServerDatabaseVersion = new Version(0, 0),
					ServerERPSystemVersion = new Version(0, 0)
				};
            }
		}

		/// <summary>
		/// Schema version 6; each bump needs a matching branch in the migration callback below,
		/// because existing stored realms are upgraded there.
		/// </summary>
		private static RealmConfiguration _config = new RealmConfiguration(RealmHelper.SETTINGS_realm)
		{
			SchemaVersion = 6,
			ObjectClasses = new[] { typeof(Settings) },
			MigrationCallback = (migration, oldSchemaVersion) =>
			{
				// The branches are cumulative. A realm stored at version 3 runs the <4, <5 and <6
				// blocks, and one at version 1 runs all four.
				var settings = migration.NewRealm.All<Settings>().SingleOrDefault();

                if (oldSchemaVersion < 2)
                {
					settings.Modus = (int)ApplicationMode.Unknown;
                }
				var defaultSettings = Settings.CreateDefault();
				if (oldSchemaVersion < 4)
				{
					settings.WareneingangSortierteErfassung = true;
					settings.WifiState = (int)WifiState.Connected;
				}

				if(oldSchemaVersion < 5)
                {
					settings.LagerortBezeichnung = defaultSettings.LagerortBezeichnung;
				}

				if (oldSchemaVersion < 6)
				{
					
						settings.ServerERPSystemVersion = defaultSettings.ServerERPSystemVersion;
						settings.ServerDatabaseVersion = defaultSettings.ServerDatabaseVersion;
					
				}
			}
		};
		private readonly Microsoft.Extensions.Logging.ILogger _logger;
		private readonly IAIT2ApothekenInfoLightServiceQuery _queryService;
		private readonly IStatusService _statusService;
		private readonly IAIT2UserLightServiceQuery _userService;
		/// <summary>
		/// Managed live object: reads reflect the realm, and every change to it must happen inside
		/// _realm.Write.
		/// </summary>
		private Settings _settings;

        public SettingsService(Microsoft.Extensions.Logging.ILogger<ISettingsService> logger,
            IAIT2ApothekenInfoLightServiceQuery queryService,
			IStatusService statusService,
			IAIT2UserLightServiceQuery userService
			)
			: base(logger, _config)
        {
            _logger = logger;
            _queryService = queryService;
            _statusService = statusService;
            _userService = userService;

            // Guarantees that _settings is non-null after construction by adding an empty record
            // in a write transaction on first start.
            _settings = _realm.All<Settings>().SingleOrDefault();

            if (_settings == null)
            {
                _realm.Write(() =>
                {
                    _settings = new Settings();
                    _realm.Add(_settings);
                });
            }
        }
        public async Task LoadServerSettings(bool refresh)
        {
			// With refresh set and a Betriebsnummer already stored, the method returns without
			// contacting the server. With refresh false, it always fetches.
			if (refresh)
            {
				if(_settings.Betriebsnummer.HasValue)
                { 
					return;
                }
            }
			

			
				
				// The blocking remote call runs on a task-pool thread. The mode is saved before
				// the pharmacy info is requested, so a failure in the second call leaves the new
				// Modus stored next to the old info.
				var modus = await Task.Factory.StartNew(() =>
				{
					return ExceptionHandler.WrapInRemoteExceptionWithUserMsg("beim Abfragen des Modus")
                            .Execute(() =>
							{
								return _statusService.GetMode();
							});
				});

				_realm.Write(() =>
				{
					_settings.Modus = (int)modus;
				});

				var info = await Task.Factory.StartNew(() =>
				{
					return ExceptionHandler.WrapInRemoteExceptionWithUserMsg("beim Abfragen der Apothekeninfo")
							.Execute(() =>
							{
								return _queryService.GetGeneralInfo();
							});
				});

				// All four server values change in one transaction, so readers never see a mix of
				// old and new pharmacy data.
				_realm.Write(() =>
				{
					_settings.Betriebsnummer = info.Betriebsnummer;
					_settings.ApothekenName = info.ApothekenName;
					_settings.ServerDatabaseVersion = info.DatabaseVersion;
					_settings.ServerERPSystemVersion = info.ERPSystemVersion;
				});
			

		}


        /// <summary>
        /// Queries the server each time and returns the number without storing it; the cached value
        /// comes from LoadServerSettings.
        /// </summary>
        public async Task<int> GetBetriebsnummer()
        {
            var info = await Task.Factory.StartNew(() =>
            {
                return ExceptionHandler.WrapInRemoteExceptionWithUserMsg("beim Abfragen der Betriebsnummer")
                        .Execute(() =>
                        {
                            return _queryService.GetGeneralInfo();
                        });
            });
            return info.Betriebsnummer;
        }

        public async Task<ApplicationMode> GetModus()
        {
			return await Task.Factory.StartNew(() =>
				{
					return ExceptionHandler.WrapInRemoteExceptionWithUserMsg("beim Abfragen des Modus")
							.Execute(() =>
							 {
								 return _statusService.GetMode();
							 });
				});
		}

		/// <summary>
		/// Returns the task unawaited; any exception from the wrapper surfaces only when the caller
		/// awaits it.
		/// </summary>
		public Task<List<UserLightPocoV1>> GetUsers()
        {
			return Task.Factory.StartNew(() =>
				{
					return ExceptionHandler.WrapInRemoteExceptionWithUserMsg("beim Abfragen der Benutzer")
							.Execute(() =>
							{
								return _userService.GetUsers();
							});
				});

		}

        /// <summary>
        /// Each assignment commits its own write transaction immediately, so setting several
        /// properties makes several separate commits.
        /// </summary>
        public bool IsLeftHanded
		{
			get
			{
				return _settings.IsLeftHanded;
			}

			set
			{
				_realm.Write(() =>
				{
					_settings.IsLeftHanded = value;
				});
			}
		}

		public WifiState WifiState
		{
			get
			{
				return (WifiState)_settings.WifiState;
			}

			set
			{
				_realm.Write(() =>
				{
					_settings.WifiState = (int)value;
				});
			}
		}

		public bool WareneingangVPAnzeigen
		{
			get
			{
				return _settings.WareneingangVPAnzeigen;
			}

			set
			{
				_realm.Write(() =>
				{
					_settings.WareneingangVPAnzeigen = value;
				});
			}
		}

		public bool InventurVPAnzeigen
		{
			get
			{
				return _settings.InventurVPAnzeigen;
			}

			set
			{
				_realm.Write(() =>
				{
					_settings.InventurVPAnzeigen = value;
				});
			}
		}

		public bool WareneingangSortierteErfassung
		{
			get
			{
				return _settings.WareneingangSortierteErfassung;
			}

			set
			{
				_realm.Write(() =>
				{
					_settings.WareneingangSortierteErfassung = value;
				});
			}
		}

		public AIT2LagerortLabelEnum LagerortBezeichnung
		{
			get
			{
				var enumValue = _settings.LagerortBezeichnung;

				// An int with no matching member, for example one stored by a different build,
				// falls back to the default Code label instead of returning an undefined enum
				// value.
				if (!Enum.IsDefined(typeof(AIT2LagerortLabelEnum), enumValue))
				{
					enumValue = Settings.CreateDefault().LagerortBezeichnung;
				}

				return (AIT2LagerortLabelEnum)enumValue;
			}

			set
			{
				_realm.Write(() =>
				{
					_settings.LagerortBezeichnung = (int)value;
				});
			}
		}

		public AIT2SollBestandAnzeigenEnum SollBestandAnzeigenTyp
		{
			get
			{
				var enumValue = _settings.SollBestandAnzeigenTyp;

				// Same fallback as LagerortBezeichnung, here to AlleLagerorte.
				if (!Enum.IsDefined(typeof(AIT2SollBestandAnzeigenEnum), enumValue))
				{
					enumValue = Settings.CreateDefault().SollBestandAnzeigenTyp;
				}

				return (AIT2SollBestandAnzeigenEnum)enumValue;
			}

			set
			{
				_realm.Write(() =>
				{
					_settings.SollBestandAnzeigenTyp = (int)value;
				});
			}
		}

		public string ApothekenName
		{
			get
			{
				return _settings.ApothekenName;
			}
		}

		public int? Betriebsnummer
		{
			get
			{
				return _settings.Betriebsnummer;
			}
		}

		/// <summary>
		/// Unknown until LoadServerSettings runs, and set back to Unknown by Reset and
		/// SetWifiState.
		/// </summary>
		public ApplicationMode Modus
		{
			get
			{
				return (ApplicationMode)_settings.Modus;
			}
			
		}

		public TimeSpan VerfallWarnfrist
		{
			get
			{
				// The span depends on the current date. With the default 6 months on January 15 of
				// a non-leap year, it runs to July 15, which is 181 days.
				return DateTime.Now.AddMonths(_settings.VerfallWarnfristMonth) - DateTime.Now;
			}
		}
		public TimeSpan VerfallAblehnungsfrist
		{
			get
			{
				return DateTime.Now.AddMonths(_settings.VerfallAblehnungsfristMonth) - DateTime.Now;
			}
		}

		/// <summary>
		/// Raw month count behind VerfallWarnfrist; the setter stores the value as given.
		/// </summary>
		public int VerfallWarnfristMonate
		{
			get
			{
				return _settings.VerfallWarnfristMonth;
			}
			set
			{
				_realm.Write(() =>
				{
					_settings.VerfallWarnfristMonth = value;
				});
			}
		}

		public int VerfallAblehnungsfristMonate
		{
			get
			{
				return _settings.VerfallAblehnungsfristMonth;
			}
			set
			{
				_realm.Write(() =>
				{
					_settings.VerfallAblehnungsfristMonth = value;
				});
			}
		}

		/// <summary>
		/// Reports 0.0 until LoadServerSettings has stored a server version.
		/// </summary>
		public Version ServerERPSystemVersion
		{
			get
			{
				return _settings.ServerERPSystemVersion;
			}
		}

		public Version ServerDatabaseVersion 
		{ 
			get 
			{ 
				return _settings.ServerDatabaseVersion; 
			}
		}

		/// <summary>
		/// Reset only returns the mode to Unknown; every other setting keeps its value.
		/// </summary>
		public override void Reset()
		{
			_realm.Write(() =>
			{
				_settings.Modus = (int)ApplicationMode.Unknown;
			});
		}

		/// <summary>
		/// Whatever the connecting flag says, this only sets the mode to Unknown and leaves WifiState
		/// untouched.
		/// </summary>
		public Task SetWifiState(bool connecting)
		{
			_realm.Write(() =>
			{
				_settings.Modus = (int)ApplicationMode.Unknown;
			});
			return Task.CompletedTask;
		}
    }
}
