/*
 * Shows Android date and time dialogs and returns a task that completes with the picked value, or
 * with null on cancel; the static Context must be set before either method is called.
 */
using Android.App;
using Android.Content;
using DalsaVia.Dependencies;
using System;
using System.Threading.Tasks;

namespace DalsaVia.Droid
{
    public class Picker : IPicker
    {
        public static Context Context { get; set; }

        public Task<DateTime?> ShowDatePicker(DateTime date)
        {
            TaskCompletionSource<DateTime?> tcs = new TaskCompletionSource<DateTime?>();
            // Android months run 0–11, so March (Month 3) is passed as 2, and a picked 2 becomes 3
            // again.
            DatePickerDialog dialog = new DatePickerDialog(Context, (o, args) => { tcs.SetResult(new DateTime(args.Year, args.Month + 1, args.DayOfMonth)); }, date.Year, date.Month - 1, date.Day);
            dialog.CancelEvent += (s, e) => { tcs.SetResult(null); };
            dialog.Show();

            return tcs.Task;
        }

        public Task<TimeSpan?> ShowTimePicker(TimeSpan time)
        {
            TaskCompletionSource<TimeSpan?> tcs = new TaskCompletionSource<TimeSpan?>();
            // The result's seconds are always 0, and the dialog uses a 24-hour clock.
            TimePickerDialog dialog = new TimePickerDialog(Context, (o, args) => { tcs.SetResult(new TimeSpan(args.HourOfDay, args.Minute, 0)); }, time.Hours, time.Minutes, true);
            dialog.CancelEvent += (s, e) => { tcs.SetResult(null); };
            dialog.Show();

            return tcs.Task;
        }
    }
}
