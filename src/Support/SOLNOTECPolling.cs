using System;
using System.Collections.Generic;
using System.Timers;
namespace SOLNOTEC.Support
{
    /// <summary>
    /// Runs onTimedout each time its interval passes, until disposed; each Failed doubles the
    /// interval up to backoffMaximum seconds. Pollings belong to a scope, which release stops.
    /// </summary>
    public class SOLNOTECPolling : IDisposable
    {
        #region Statics
        /// <summary>
        /// The owner that new pollings take as their scope.
        /// </summary>
        public static object ambient;
        private static readonly List<SOLNOTECPolling> _running = new List<SOLNOTECPolling>();
        #endregion
        #region Delegates
        public Action<string, Exception> onException;
        public Action onTimedout;
        #endregion
        #region Public members
        public object scope = ambient;
        public double backoffMaximum = 900;
        #endregion
        #region Private members
        private Timer _timer;
        private double _seconds;
        #endregion
        #region Methods
        public void Start(double seconds)
        {
            _seconds = seconds;
            _timer = new Timer(seconds * 1000)
            {
                AutoReset = true
            };
            _timer.Elapsed += (o, e) => timedout();
            lock (_running)
            {
                _running.Add(this);
            }

            _timer.Start();
        }
        /// <summary>
        /// Back off: double the interval, up to backoffMaximum.
        /// </summary>
        public void Failed()
        {
            _seconds = Math.Min(_seconds * 2, backoffMaximum);
            if (_timer != null)
            {
                _timer.Interval = _seconds * 1000;
            }
        }
        public void Dispose()
        {
            lock (_running)
            {
                _running.Remove(this);
            }

            _timer?.Dispose();
        }
        /// <summary>
        /// Stop the owner's pollings; the owner stops being the ambient one.
        /// </summary>
        public static void release(object owner)
        {
            List<SOLNOTECPolling> owned;
            lock (_running)
            {
                owned = _running.FindAll(p => p.scope == owner);
            }

            owned.ForEach(p => p.Dispose());
            if (ambient == owner)
            {
                ambient = null;
            }
        }
        private void timedout()
        {
            try
            {
                onTimedout?.Invoke();
            }
            catch (Exception e)
            {
                onException?.Invoke("Polling", e);
            }
        }
        #endregion
    }
}
