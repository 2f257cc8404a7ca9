/*
 * XAML value converters that map bound booleans, strings, numbers and dates to view values such as
 * layout options, colours, grid ratios and formatted text. BooleanConverter<T> holds the shared
 * true/false choice, and its empty subclasses fix T so a resource can be declared without type
 * arguments. Five converters work one way only and throw NotSupportedException from ConvertBack.
 */
using System;
using System.Globalization;
using DalsaVia.Resources.Controls;
using Xamarin.Forms;

namespace DalsaVia.Resources.Converters
{
    public class NegateBooleanConverter : IValueConverter
    {
        /// <summary>
        /// Only a boxed true gives false; null and non-bool values give true. ConvertBack negates
        /// the same way, so a two-way binding round-trips.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);
    }

    public class IsNotNullOrEmptyConverter : IValueConverter
    {
        /// <summary>
        /// Goes by the text form: null and empty text give false, while 0 or a blank string give
        /// true.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !string.IsNullOrEmpty(value?.ToString());
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    public class IntToKeyboardModeConverter : IValueConverter
    {
        /// <summary>
        /// Convert.ToInt32 takes numbers and numeric strings and turns null into 0; the enum cast
        /// does not check that the number is a defined mode.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => (KeyboardModes)System.Convert.ToInt32(value);
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => (int)(KeyboardModes)value;
    }

    /// <summary>
    /// Gives OptionTrue for true and OptionFalse for anything else.
    /// </summary>
    public class BooleanConverter<T> : IValueConverter
    {
        public T OptionTrue { get; set; }
        public T OptionFalse { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is bool b && b ? OptionTrue : OptionFalse;
        /// <summary>
        /// Equality is tested with Equals, so a value equal to OptionFalse also maps back to true
        /// when both options are the same.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Equals(value, OptionTrue);
    }

    public class BooleanToLayoutOptionConverter : BooleanConverter<LayoutOptions> { }

    public class BooleanToDoubleConverter : BooleanConverter<double> { }

    public class BooleanToIntConverter : BooleanConverter<int> { }

    /// <summary>
    /// A ratio for star-sized grid rows and columns.
    /// </summary>
    public class BooleanToRatioConverter : IValueConverter
    {
        public double OptionTrue { get; set; }
        public double OptionFalse { get; set; }

        /// <summary>
        /// With OptionTrue 2 and OptionFalse 1, true gives a 2* length, twice the share of a 1*
        /// row.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            new GridLength(value is bool b && b ? OptionTrue : OptionFalse, GridUnitType.Star);
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    public class BooleanToColorConverter : BooleanConverter<Color> { }

    public class BooleanToStringConverter : BooleanConverter<string> { }

    public class SmallDateTimeConverter : IValueConverter
    {
        /// <summary>
        /// Two-digit year and 24-hour clock in the given culture; any other type, null included,
        /// gives an empty string.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is DateTime d ? d.ToString("dd.MM.yy HH:mm", culture) : value is DateTimeOffset o ? o.ToString("dd.MM.yy HH:mm", culture) : "";
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// The whole part of a decimal, rounded or cut off.
    /// </summary>
    public class DecimalToIntConverter : IValueConverter
    {
        public bool Round { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            decimal d = System.Convert.ToDecimal(value ?? 0m);
            // Math.Round on decimal sends midpoints to the even neighbour, so 2.5 gives 2;
            // Truncate cuts toward zero, so -2.7 gives -2. The int cast throws OverflowException
            // outside the int range.
            return (int)(Round ? Math.Round(d) : Math.Truncate(d));
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// The first Digits decimal places of a decimal as a number, e.g. 12.345 with 2 digits gives
    /// 35 when rounded and 34 when cut off.
    /// </summary>
    public class DecimalPlacesToIntConverter : IValueConverter
    {
        public bool Round { get; set; }
        public int Digits { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The sign is dropped, so -12.345 yields the same places as 12.345.
            decimal d = Math.Abs(System.Convert.ToDecimal(value ?? 0m));
            decimal places = (d - Math.Truncate(d)) * (decimal)Math.Pow(10, Digits);
            // Rounding can carry into the whole part: 0.999 with Digits 2 gives 99.9, rounds to
            // 100 and is capped at 99 so the result keeps Digits digits.
            return (int)(Round ? Math.Min(Math.Round(places), (decimal)Math.Pow(10, Digits) - 1) : Math.Truncate(places));
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
