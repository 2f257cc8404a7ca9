// Does Android's part for the app on this machine: starts MainActivity on the Android stand-in,
// shows the current screen as text and passes on touches, typing, scans and keys.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Keycode = Android.Views.Keycode;
using AndroidStandIn;
using Xamarin.Forms;

namespace DalsaVia.Host
{
    public class Device
    {
        private readonly List<(string Text, Action Touch, Action<string> Type)> _touchables = new List<(string, Action, Action<string>)>();
        // Toasts from _toastsFrom on are new since the last input's screen; a screen has shown
        // those before _toastsShown.
        private int _toastsFrom, _toastsShown;

        /// <summary>
        /// The device keeps the app's files (HOME, where the runtime's personal folder lies), its
        /// shared storage and its saved WLANs in this folder; the WLAN offers the given networks and
        /// joins the saved one it was connected to.
        /// </summary>
        public Device(string folder, IDictionary<string, string> networks)
        {
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("HOME", folder);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
            AndroidStandIn.Host.BaseFolder = folder;
            foreach (var network in networks)
                AndroidStandIn.Host.Wifi.AddNetwork(network.Key, network.Value);
            AndroidStandIn.Host.Wifi.Restore();
        }

        public void Start()
        {
            AndroidStandIn.Host.Launch<DalsaVia.Droid.MainActivity>();
            Settle();
        }

        /// <summary>
        /// Waits until the app has done what the last input started.
        /// </summary>
        public void Settle()
        {
            AndroidStandIn.Host.WaitIdle(TimeSpan.FromMilliseconds(400));
            // A page that shows it is loading is waited for, up to a minute.
            if (AndroidStandIn.Host.WaitUntil(() => !(AndroidStandIn.Host.CurrentPage?.BindingContext?.GetType().GetProperty("IsLoading")
                    ?.GetValue(AndroidStandIn.Host.CurrentPage.BindingContext) is true) || AndroidStandIn.Host.CurrentAlert != null, TimeSpan.FromMinutes(1)))
                AndroidStandIn.Host.WaitIdle(TimeSpan.FromMilliseconds(400));
        }

        /// <summary>
        /// Waits until the screen shows the text, and gives the screen.
        /// </summary>
        public string WaitFor(string text, int seconds = 30)
        {
            string screen = Screen();
            for (int i = 0; i < seconds * 5 && screen.IndexOf(text, StringComparison.OrdinalIgnoreCase) < 0; i++)
            {
                System.Threading.Thread.Sleep(200);
                screen = Screen();
            }
            return screen;
        }

        /// <summary>
        /// The screen as text: title, texts, numbered touchable elements, an open alert or picker
        /// (which covers the page: only its buttons are listed), the toasts shown since the last input.
        /// </summary>
        public string Screen()
        {
            return AndroidStandIn.Host.Run(() =>
            {
                _touchables.Clear();
                var text = new StringBuilder();
                var page = AndroidStandIn.Host.CurrentPage;
                text.AppendLine($"== {page?.Title} ==");
                var alert = AndroidStandIn.Host.CurrentAlert;
                if (page != null && alert == null && AndroidStandIn.Host.CurrentDialog == null)
                    Read(page, text);
                if (alert != null)
                {
                    text.AppendLine($"-- {alert.Title} --").AppendLine(alert.Message);
                    foreach (var button in new[] { alert.Accept, alert.Cancel }.Where(b => b != null))
                        Add(text, button, () => AndroidStandIn.Host.AnswerAlert(button));
                }
                if (AndroidStandIn.Host.CurrentDialog is Android.App.Dialog dialog)
                {
                    text.AppendLine($"-- {dialog} -- (date YYYY-MM-DD, time HH:MM)");
                    Add(text, "Abbrechen", () => AndroidStandIn.Host.Back());
                }
                var toasts = AndroidStandIn.Host.Toasts;
                foreach (string toast in toasts.Skip(_toastsFrom))
                    text.AppendLine("(Toast) " + toast.Replace('\n', ' '));
                _toastsShown = toasts.Count;
                return text.ToString();
            });
        }

        /// <summary>
        /// One line of input: tap, enter, scan, key, back, date, time.
        /// </summary>
        public void Input(string line)
        {
            var parts = line.Trim().Split(' ', 2);
            string arg = parts.Length > 1 ? parts[1].Trim() : "";
            _toastsFrom = _toastsShown;
            switch (parts[0])
            {
                case "tap":
                    AndroidStandIn.Host.Run(Find(arg).Touch);
                    break;
                case "enter":
                    var enter = arg.Split(' ', 2);
                    var field = Find(enter[0]);
                    AndroidStandIn.Host.Run(() => field.Type(enter.Length > 1 ? enter[1] : ""));
                    break;
                case "scan":
                    var scan = arg.Split(' ');
                    if (!AndroidStandIn.Host.Scan(scan[0], scan.Length > 1 ? scan[1] : null))
                        throw new InvalidOperationException("Der Scanner ist nicht bereit.");
                    break;
                case "key":
                    AndroidStandIn.Host.KeyDown(int.TryParse(arg, out int code) ? (Keycode)code : Enum.Parse<Keycode>(arg, true));
                    break;
                case "back":
                    AndroidStandIn.Host.Back();
                    break;
                case "date":
                    AndroidStandIn.Host.AnswerDate(DateTime.Parse(arg));
                    break;
                case "time":
                    AndroidStandIn.Host.AnswerTime(TimeSpan.Parse(arg));
                    break;
                default:
                    throw new ArgumentException($"Unbekannte Eingabe: {line}");
            }
            Settle();
            // The next input finds its element on the screen as it is then.
            _touchables.Clear();
        }

        private (string Text, Action Touch, Action<string> Type) Find(string what)
        {
            if (_touchables.Count == 0 || !int.TryParse(what, out _))
                Screen();
            if (int.TryParse(what, out int n) && n >= 1 && n <= _touchables.Count)
                return _touchables[n - 1];
            return _touchables.FirstOrDefault(t => string.Equals(t.Text, what, StringComparison.OrdinalIgnoreCase)) is var exact && exact.Touch != null
                ? exact
                : _touchables.FirstOrDefault(t => t.Text.IndexOf(what, StringComparison.OrdinalIgnoreCase) >= 0) is var part && part.Touch != null
                    ? part
                    : throw new ArgumentException($"Nichts zum Antippen: {what}");
        }

        private void Add(StringBuilder text, string label, Action touch, Action<string> type = null)
        {
            _touchables.Add((label, touch, type ?? (_ => touch())));
            text.AppendLine($"[{_touchables.Count}] {label}");
        }

        // A view moved aside by its whole width (a swiped keyboard panel) is off the screen.
        private static bool Shown(Element element) =>
            !(element is VisualElement v) || (v.IsVisible && v.Opacity > 0 && !(v.Width > 0 && Math.Abs(v.TranslationX) >= v.Width));

        private void Read(Element element, StringBuilder text)
        {
            if (!Shown(element))
                return;
            switch (element)
            {
                case Button button:
                    if (button.IsEnabled && !string.IsNullOrEmpty(button.Text))
                        Add(text, button.Text, () => ((IButtonController)button).SendClicked());
                    return;
                case Entry entry:
                    Add(text, $"{entry.Placeholder}: {entry.Text}", () => entry.Focus(), value => entry.Text = value);
                    return;
                case Switch toggle:
                    Add(text, $"{Texts(toggle.Parent)} [{(toggle.IsToggled ? "an" : "aus")}]", () => toggle.IsToggled = !toggle.IsToggled);
                    return;
                case Picker picker:
                    // Entering an item's text chooses it, as touching it in the picker's list would.
                    Add(text, $"{picker.Title}: {(picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : "")} ({string.Join(", ", picker.Items)})", () => picker.Focus(),
                        value => picker.SelectedIndex = picker.Items.IndexOf(value) is int i && i >= 0 ? i : throw new ArgumentException($"Keine Auswahl: {value}"));
                    return;
                case Label label:
                    if (!string.IsNullOrWhiteSpace(label.Text ?? label.FormattedText?.ToString()))
                        text.AppendLine(label.Text ?? label.FormattedText.ToString());
                    return;
                case ListView list:
                    ReadItems(list, text);
                    return;
            }
            if (element is View view && Touch(view) is Action touch && !HasTouchableInside(view))
            {
                string label = Texts(view);
                Add(text, label.Length > 0 ? label : view.AutomationId ?? view.GetType().Name, touch);
                return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                Read(child, text);
        }

        /// <summary>
        /// How a finger acts on a view: its tap gesture, its MR.Gestures down and up, or the
        /// platform's touch handling (touch effect, renderer).
        /// </summary>
        private static Action Touch(View view)
        {
            var tap = view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
            if (tap != null)
                return () => tap.SendTapped(view);
            if (view is MR.Gestures.Grid grid)
                return () =>
                {
                    grid.RaiseDown(new MR.Gestures.DownUpEventArgs());
                    grid.RaiseUp(new MR.Gestures.DownUpEventArgs());
                };
            if (view.Effects.Any(e => e is RoutingEffect))
                return () => AndroidStandIn.Host.Tap(view);
            return null;
        }

        /// <summary>
        /// A touchable area that holds smaller ones (a keyboard and its keys) is read key by key.
        /// </summary>
        private static bool HasTouchableInside(Element element) =>
            ((IElementController)element).LogicalChildren.Any(c => Shown(c) && (c is Button || (c is View v && Touch(v) != null) || HasTouchableInside(c)));

        private static string Texts(Element element)
        {
            if (!Shown(element))
                return "";
            if (element is Label label)
                return label.Text ?? "";
            if (element is Button button)
                return button.Text ?? "";
            return string.Join(" ", ((IElementController)element).LogicalChildren.Select(Texts).Where(t => t.Length > 0));
        }

        /// <summary>
        /// A list shows one row per item, made from its template; touching a row taps it.
        /// </summary>
        private void ReadItems(ListView list, StringBuilder text)
        {
            var groups = list.IsGroupingEnabled
                ? (list.ItemsSource ?? new object[0]).Cast<object>().Select(g => ((IEnumerable)g).Cast<object>().ToList()).ToList()
                : new List<List<object>> { (list.ItemsSource ?? new object[0]).Cast<object>().ToList() };
            for (int g = 0; g < groups.Count; g++)
            {
                for (int i = 0; i < groups[g].Count; i++)
                {
                    object item = groups[g][i];
                    var template = list.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, list) : list.ItemTemplate;
                    var cell = template?.CreateContent() as Cell ?? new TextCell { Text = item?.ToString() };
                    cell.BindingContext = item;
                    cell.Parent = list;
                    string label = cell is ViewCell viewCell ? Texts(viewCell.View) : cell is TextCell textCell ? textCell.Text : item?.ToString();
                    int group = g, index = i;
                    Add(text, label, () =>
                    {
                        if (list.IsGroupingEnabled)
                            list.NotifyRowTapped(group, index, cell);
                        else
                            list.NotifyRowTapped(index, cell);
                    });
                }
            }
        }
    }
}
