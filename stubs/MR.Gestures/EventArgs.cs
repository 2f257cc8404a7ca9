// Stands in for the event args of the MR.Gestures package (not served here).
using System;
using Xamarin.Forms;

namespace MR.Gestures
{
    public class DownUpEventArgs : EventArgs
    {
        /// <summary>
        /// True when the touch ended without a release on the element (e.g. it turned into a pan).
        /// </summary>
        public bool Cancelled { get; set; }
    }

    public class PanEventArgs : EventArgs
    {
        /// <summary>
        /// Movement since the touch went down.
        /// </summary>
        public Point TotalDistance { get; set; }

        /// <summary>
        /// Movement since the previous pan event.
        /// </summary>
        public Point DeltaDistance { get; set; }

        /// <summary>
        /// Speed in units per second.
        /// </summary>
        public Point Velocity { get; set; }
    }
}
