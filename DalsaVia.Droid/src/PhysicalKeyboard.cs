/*
 * Translates Android key codes into the app's PhysicalKey values and raises them as KeyPressed
 * events. One lazily created shared Instance receives key codes through OnKeyPressed. Every object
 * built with the public constructor subscribes to that Instance and re-raises its events, so
 * subscribers on any such object hear keys delivered to the shared one.
 */
using Android.Runtime;
using Android.Views;
using DalsaVia.Dependencies;

namespace DalsaVia.Droid
{
    public class PhysicalKeyboard : Java.Lang.Object, IPhysicalKeyboard
    {
        /// <summary>
        /// Backing field for the shared object; it is created on the first read of Instance and
        /// never reset here.
        /// </summary>
        private static PhysicalKeyboard _instance;
        public static PhysicalKeyboard Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new PhysicalKeyboard(isStatic: true);
                }

                return _instance;
            }
        }

        /// <summary>
        /// The flag prevents endless recursion. The shared object must not subscribe to Instance,
        /// because _instance is still null while it is being built, and reading Instance would
        /// construct yet another object.
        /// </summary>
        private PhysicalKeyboard(bool isStatic)
        {
            if (!isStatic)
            {
                // Relays each key raised on the shared object to this object's own subscribers.
                Instance.KeyPressed += (key) => KeyPressed?.Invoke(key);
            }
        }

        /// <summary>
        /// Public entry point for callers who need their own object; the result is a relay of
        /// Instance rather than an independent key source.
        /// </summary>
        public PhysicalKeyboard() : this(isStatic: false) { }

        public event PhysicalKeyPressedEventHandler KeyPressed;

        /// <summary>
        /// Maps one Android key code to a PhysicalKey and raises KeyPressed on this object; keys
        /// with no mapping raise nothing. Calling it on Instance reaches every relay object, while
        /// calling it on a relay object reaches only that object's subscribers.
        /// </summary>
        internal void OnKeyPressed(Keycode keycode)
        {

            switch (keycode)
            {
                case Keycode.Back:
                    KeyPressed?.Invoke(PhysicalKey.Back);
                    break;
                case Keycode.Del:
                    KeyPressed?.Invoke(PhysicalKey.Backspace);
                    break;
                case Keycode.Enter:
                    KeyPressed?.Invoke(PhysicalKey.Enter);
                    break;
                case Keycode.DpadLeft:
                    KeyPressed?.Invoke(PhysicalKey.Left);
                    break;
                case Keycode.DpadDown:
                    KeyPressed?.Invoke(PhysicalKey.Down);
                    break;
                case Keycode.DpadUp:
                    KeyPressed?.Invoke(PhysicalKey.Up);
                    break;
                case Keycode.DpadRight:
                    KeyPressed?.Invoke(PhysicalKey.Right);
                    break;
                case Keycode.Num1:
                    KeyPressed?.Invoke(PhysicalKey.Num1);
                    break;
                case Keycode.Num2:
                    KeyPressed?.Invoke(PhysicalKey.Num2);
                    break;
                case Keycode.Num3:
                    KeyPressed?.Invoke(PhysicalKey.Num3);
                    break;
                case Keycode.Num4:
                    KeyPressed?.Invoke(PhysicalKey.Num4);
                    break;
                case Keycode.Num5:
                    KeyPressed?.Invoke(PhysicalKey.Num5);
                    break;
                case Keycode.Num6:
                    KeyPressed?.Invoke(PhysicalKey.Num6);
                    break;
                case Keycode.Num7:
                    KeyPressed?.Invoke(PhysicalKey.Num7);
                    break;
                case Keycode.Num8:
                    KeyPressed?.Invoke(PhysicalKey.Num8);
                    break;
                case Keycode.Num9:
                    KeyPressed?.Invoke(PhysicalKey.Num9);
                    break;
                case Keycode.Num0:
                    KeyPressed?.Invoke(PhysicalKey.Num0);
                    break;
                case Keycode.Period:
                    KeyPressed?.Invoke(PhysicalKey.Period);
                    break;
                case Keycode.Space:
                    KeyPressed?.Invoke(PhysicalKey.Space);
                    break;
                case Keycode.Escape:
                    KeyPressed?.Invoke(PhysicalKey.Escape);
                    break;
                // Only the left Shift key is mapped; ShiftRight goes to the default branch,
                // matches none of its numbers, and raises nothing.
                case Keycode.ShiftLeft:
                    KeyPressed?.Invoke(PhysicalKey.Shift);
                    break;
                case Keycode.F1:
                    KeyPressed?.Invoke(PhysicalKey.F1);
                    break;
                case Keycode.F2:
                    KeyPressed?.Invoke(PhysicalKey.F2);
                    break;
                case Keycode.F3:
                    KeyPressed?.Invoke(PhysicalKey.F3);
                    break;
                case Keycode.F4:
                    KeyPressed?.Invoke(PhysicalKey.F4);
                    break;
                case Keycode.VolumeUp:
                    KeyPressed?.Invoke(PhysicalKey.VolumeUp);
                    break;
                case Keycode.VolumeDown:
                    KeyPressed?.Invoke(PhysicalKey.VolumeDown);
                    break;
                default:
                    // Codes without a named case above are compared as raw integers, and any value
                    // other than the five listed is ignored.
                    switch ((int)keycode)
                    {
                        case 286:
                            KeyPressed?.Invoke(PhysicalKey.ScanQr);
                            break;
                        case 287:
                            KeyPressed?.Invoke(PhysicalKey.ScanBarcode);
                            break;
                        case 501:
                            KeyPressed?.Invoke(PhysicalKey.SelectPerson);
                            break;
                        case 511:
                            KeyPressed?.Invoke(PhysicalKey.Record);
                            break;
                        case 512:
                            KeyPressed?.Invoke(PhysicalKey.GoTop);
                            break;
                    }
                    break;
            }
        }
    }
}
