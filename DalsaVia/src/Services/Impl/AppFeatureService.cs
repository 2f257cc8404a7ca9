using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DalsaVia.Services.Impl
{
    /// <summary>
    /// The features this build offers, and the server ERP version that some of them need.
    /// </summary>
    public class AppFeatureService : IAppFeatureService
    {
        /// <summary>
        /// Features without a page or function in this build stay off: AMVS, help, camera view,
        /// price labels and delivery without order only answer "not available".
        /// </summary>
        private static readonly HashSet<FeatureFlag> Enabled = new HashSet<FeatureFlag>
        {
            FeatureFlag.Stichtagsinventur,
            FeatureFlag.Umlagerung,
            FeatureFlag.PermanenteInventur,
            FeatureFlag.Sichtkontrolle,
            FeatureFlag.Wifi,
            FeatureFlag.Settings,
            FeatureFlag.PositionMenu_Lagerkorrektur,
            FeatureFlag.PositionMenu_Inventurvormerkung
        };

        /// <summary>
        /// Lowest server ERP version each feature works with; features not listed need none.
        /// </summary>
        private static readonly Dictionary<FeatureFlag, Version> MinimumServerERPVersion = new Dictionary<FeatureFlag, Version>
        {
            [FeatureFlag.Stichtagsinventur] = new Version(1, 0),
            [FeatureFlag.PermanenteInventur] = new Version(1, 0)
        };

        private readonly ISettingsService _settingsService;

        public AppFeatureService(ISettingsService settingsService)
        {
            _settingsService = settingsService;
        }

        public bool IsEnabled(FeatureFlag flag)
        {
            return Enabled.Contains(flag);
        }

        public Task<bool> CheckServerERPVersionSatisfied(FeatureFlag flag)
        {
            return Task.FromResult(!MinimumServerERPVersion.TryGetValue(flag, out Version minimum)
                                   || _settingsService.ServerERPSystemVersion >= minimum);
        }
    }
}
