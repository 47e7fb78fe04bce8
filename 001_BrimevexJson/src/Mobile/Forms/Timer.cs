using System;

namespace Brimevex.Mobile.Forms
{
    /// <summary>
    /// Repeats the callback through the Xamarin.Forms timer while started and while the callback
    /// returns true.
    /// </summary>
    public class Timer
    {
        private readonly TimeSpan _interval;
        private readonly Func<bool> _callback;

        // Each Start begins a new run; a tick of an older run ends that run, so repeated Start
        // calls never leave two runs ticking.
        private int _run;

        public Timer(TimeSpan interval, Func<bool> callback)
        {
            _interval = interval;
            _callback = callback;
        }

        public void Start()
        {
            var run = ++_run;
            Xamarin.Forms.Device.StartTimer(_interval, () => run == _run && _callback());
        }

        public void Stop()
        {
            _run++;
        }
    }
}
