/*
 * Platform date and time pickers; results are nullable, so callers must handle no value.
 */
using System;
using System.Threading.Tasks;

namespace DalsaVia.Dependencies
{
    public interface IPicker
    {
        Task<TimeSpan?> ShowTimePicker(TimeSpan time);

        Task<DateTime?> ShowDatePicker(DateTime today);
    }
}
