/*
 * Stub stocktaking-by-date service that keeps its session only in memory. CreateSession ignores
 * its start time, while CancelSession and SubmitSession drop the session. The date properties
 * report yesterday and the sortiment is always empty.
 */
using DalsaVia.Persistence;
using DalsaVia.Persistence.Mapper;
using DalsaVia.Services.Mappers;
using VelviTix.Data;
using Realms;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DalsaVia.Services.Mock
{
    public class StichtagsinventurServiceMock : IStichtagsinventurService
    {
        public string RealmName { get; } = RealmHelper.STICHTAGSINVENTUR;

        public StichtagsinventurEntity CurrentSession { get; private set; }

        /// <summary>
        /// Computed on every read from DateTime.Today, so the value moves on when the day changes.
        /// </summary>
        public DateTime? LatestSortiment => DateTime.Today.AddDays(-1);

        public DateTime? LastSessionStart => DateTime.Today.AddDays(-1);

        public IReadOnlyList<AIT2ArtikelLightPocoV3> Sortiment => new List<AIT2ArtikelLightPocoV3>();
        public async Task UpdateSortiment()
        {
            // Waits two seconds to imitate an update, and Sortiment stays empty afterwards.
            await Task.Delay(2000);
        }

        public void CancelSession()
        {
            CurrentSession = null;
        }

        public void CreateSession(DateTime start)
        {
            CurrentSession = new StichtagsinventurEntity();
        }

        public Task SubmitSession()
        {
            CurrentSession = null;
            return Task.CompletedTask;
        }

        public DateTime GetInventurStartVorschlag(bool vortagFortsetzen)
        {
            if (vortagFortsetzen)
            {
                // Continuing from the previous day suggests 18:00 yesterday; otherwise the
                // suggestion is 18:00 today. For example, false gives today at 18:00.
                return DateTime.Today.AddDays(-1).AddHours(18);
            }
            return DateTime.Today.AddHours(18);
        }

        public Task<int> GetInvGebucht(int artikelTypNr)
        {
            // Reports one booked unit for every article number.
            return Task.FromResult(1);
        }

        public void Reset()
        {
        }
    }
}
