// Stands in for MR.Gestures.Grid of the MR.Gestures package (not served here): a Xamarin.Forms Grid
// with touch events, raised by the host through the Raise methods.
using System;

namespace MR.Gestures
{
    public class Grid : Xamarin.Forms.Grid
    {
        public event EventHandler<DownUpEventArgs> Down;

        public event EventHandler<DownUpEventArgs> Up;

        public event EventHandler<PanEventArgs> Panning;

        public event EventHandler<PanEventArgs> Panned;

        public void RaiseDown(DownUpEventArgs e)
        {
            Down?.Invoke(this, e);
        }

        public void RaiseUp(DownUpEventArgs e)
        {
            Up?.Invoke(this, e);
        }

        public void RaisePanning(PanEventArgs e)
        {
            Panning?.Invoke(this, e);
        }

        public void RaisePanned(PanEventArgs e)
        {
            Panned?.Invoke(this, e);
        }
    }
}
