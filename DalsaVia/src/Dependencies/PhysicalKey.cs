/*
 * Hardware keys reported by IPhysicalKeyboard.KeyPressed, from digits and arrows to scanner and
 * function keys.
 */
namespace DalsaVia.Dependencies
{
    public enum PhysicalKey
    {
        Back,
        Backspace,
        Scan,
        Enter,
        Left,
        Right,
        Up,
        Down,
        /// <summary>
        /// Num1 to Num9 come before Num0, so the numeric values are not the digits; Helper.ToDigit
        /// maps them by name.
        /// </summary>
        Num1,
        Num2,
        Num3,
        Num4,
        Num5,
        Num6,
        Num7,
        Num8,
        Num9,
        Num0,
        Period,
        Space,
        Escape,
        Shift,
        Fn,
        Alphabet,
        F1,
        F2,
        F3,
        F4,
        LeftUp,
        LeftDown,
        RightUp,
        RightDown,
        VolumeUp,
        VolumeDown,
        ScanQr,
        ScanBarcode,
        SelectPerson,
        Record,
        GoTop
    }
}
