/*
 * Holds a ushort analog value and reports changes through the onAnalog event. Raise and Lower step
 * by one while a button is held: one step at once, another after startTimer, then one per
 * incrementTimer until Min or Max or Stop. Ramp moves toward a target over roughly two seconds,
 * and updateAnalog sets a value directly. Every change happens under _lock and bumps a produced
 * counter; deliver then raises onAnalog outside the lock from one thread at a time, merging values
 * produced meanwhile. Static helpers convert between percentages and the 0 to 65535 Crestron
 * range.
 */
using System;
using System.Timers;
namespace SOLNOTEC.Support
{
    public class SOLNOTECAnalog : IDisposable
    {
        #region Delegates
        /// <summary>
        /// Receives exceptions thrown by onAnalog handlers, tagged Invoke; the delivery loop
        /// carries on after each one.
        /// </summary>
        public Action<string, Exception> onException;
        #endregion
        #region Statics
        public const ushort Crestron0Percent = 0;
        /// <summary>
        /// ToCrestron multiplies by this and FromCrestron divides by it, so 99 percent maps to
        /// 65142 and only 100 percent maps to 65535.
        /// </summary>
        public const ushort Crestron1Percent = 658;
        public const ushort Crestron99Percent = 65142;
        public const ushort Crestron100Percent = 65535;
        #endregion
        #region Private members
        private ushort _min;
        private ushort _max;
        private ushort _incrementTimer;
        private ushort _startTimer;
        private ushort _value;
        /// <summary>
        /// Guards _value, _timer, _generation and the produced and delivered counters; onAnalog is
        /// never raised while it is held.
        /// </summary>
        private readonly object _lock = new object();
        private Timer _timer;
        /// <summary>
        /// Bumped by every stopTimer; each timer callback captures the value when its timer is
        /// created and does nothing if it has changed, so a tick already queued for a stopped or
        /// replaced timer cannot move the value.
        /// </summary>
        private int _generation;
        /// <summary>
        /// setValue bumps _produced and deliver copies it into _delivered, so unequal counters mean
        /// a change not yet reported.
        /// </summary>
        private int _produced;
        private int _delivered;
        /// <summary>
        /// 1 while a thread is inside deliver's callback loop; set by CompareExchange and cleared
        /// in a finally.
        /// </summary>
        private int _delivering;
        #endregion
        #region Constructors
        public SOLNOTECAnalog()
        {
            // Defaults step between 0 and 100, with the second step after 250 ms and later steps
            // every 100 ms.
            Min = 0;
            Max = 100;
            incrementTimer = 100;
            startTimer = 250;
        }
        #endregion
        #region Events
        public event SOLNOTECAnalogChanged onAnalog;
        #endregion
        #region Accessors
        public ushort Min
        {
            get
            {
                return this._min;
            }
            set
            {
                this._min = value;
            }
        }
        public ushort Max
        {
            get
            {
                return this._max;
            }
            set
            {
                this._max = value;
            }
        }
        /// <summary>
        /// Not less than 10.
        /// </summary>
        public ushort incrementTimer
        {
            get
            {
                return this._incrementTimer;
            }
            set
            {
                this._incrementTimer = value;
            }
        }
        /// <summary>
        /// Typically less than incrementTimer.
        /// </summary>
        public ushort startTimer
        {
            get
            {
                return this._startTimer;
            }
            set
            {
                this._startTimer = value;
            }
        }

        /// <summary>
        /// Reads and writes under the lock but does not bump _produced, so setting it here raises
        /// no onAnalog event, unlike updateAnalog.
        /// </summary>
        public ushort uShortValue
        {
            get
            {
                lock (this._lock)
                {
                    return this._value;
                }
            }
            set
            {
                lock (this._lock)
                {
                    this._value = value;
                }
            }
        }
        #endregion
        #region Methods
        public override string ToString()
        {
            return $"{base.ToString()}: {uShortValue}";
        }
        /// <summary>
        /// Pressing starts stepping up; releasing stops whichever timer is running, whether from
        /// stepping or a ramp.
        /// </summary>
        public void Raise(bool press)
        {
            if (press)
            {
                startStepping(true);
            }
            else
            {
                Stop();
            }
        }
        public void Lower(bool press)
        {
            if (press)
            {
                startStepping(false);
            }
            else
            {
                Stop();
            }
        }
        /// <summary>
        /// The value is set under the lock and delivered after the lock is released, so handlers
        /// run without it held.
        /// </summary>
        public void updateAnalog(ushort analog)
        {
            lock (_lock)
            {
                setValue(analog);
            }

            deliver();
        }
        /// <summary>
        /// Stops any stepping or ramp and invalidates queued ticks, but delivers nothing.
        /// </summary>
        public void Stop()
        {
            lock (_lock)
            {
                stopTimer();
            }
        }
        public void Dispose()
        {
            Stop();
        }
        public void Ramp(ushort target)
        {
            lock (_lock)
            {
                stopTimer();
                ushort current = _value;
                // No Ramp since we are at the point we are trying to get to.
                if (target == current)
                {
                    // Already at the target: the value is still set so _produced changes and the
                    // deliver after the lock reports it.
                    setValue(target);
                }
                else
                {
                    // Aims to cover the distance in about 2000 ms at one unit per tick. Example: 0
                    // to 10 gives 200 ms ticks, ten ticks, two seconds.
                    double period = 2000d / Math.Abs(target - current);
                    int index = 1;
                    // Ticks are floored at 150 ms and the step grows instead. Example: 0 to 1000
                    // gives a 2 ms period, so index becomes round(75)+1 = 76 at 150 ms; after 13
                    // ticks the value is 988, and the 14th sets 1000 and stops, about 2.1 s.
                    if (period < 150)
                    {
                        // The percentage incrementor is minimum 150ms, so we are in 15 bit territory...
                        index = (int)Math.Round(150.0 / period) + 1;
                        period = 150;
                    }

                    bool increment = target > current;
                    int generation = _generation;
                    // Repeats until the target is reached; this branch returns inside the lock
                    // without delivering, so the first change is reported on the first tick.
                    _timer = new Timer(period)
                    {
                        AutoReset = true
                    };
                    _timer.Elapsed += (o, e) =>
                    {
                        lock (_lock)
                        {
                            if (generation != _generation)
                            {
                                return;
                            }

                            if (increment)
                            {
                                // The step is applied only while it stays short of the target, so
                                // the sum can neither pass the target nor wrap the ushort; the
                                // final tick lands exactly on the target and stops the timer.
                                if (_value + index < target)
                                {
                                    setValue((ushort)(_value + index));
                                }
                                else
                                {
                                    setValue(target);
                                    stopTimer();
                                }
                            }
                            else
                            {
                                // Mirror of the upward case: steps down while it stays above the
                                // target, then lands on it and stops.
                                if (_value > (target + index))
                                {
                                    setValue((ushort)(_value - index));
                                }
                                else
                                {
                                    setValue(target);
                                    stopTimer();
                                }
                            }
                        }

                        // Runs after the lock is left; a stale tick has already returned above and
                        // never gets here.
                        deliver();
                    };
                    _timer.Start();
                    return;
                }
            }

            deliver();
        }

        /// <summary>
        /// Clamps at 0 and 100; in between it multiplies by 658, so 50 gives 32900.
        /// </summary>
        public static ushort ToCrestron(int percentage)
        {
            if (percentage <= 0)
            {
                return Crestron0Percent;
            }

            if (percentage >= 100)
            {
                return Crestron100Percent;
            }

            // 99 * 658 is close enough to 65535.
            return (ushort)(percentage * Crestron1Percent);
        }

        /// <summary>
        /// Divides by 658 and adds 0.5 before truncation to round to nearest: 32900 gives 50, 65142
        /// gives 99, and 65535 maps to 100 directly.
        /// </summary>
        public static ushort FromCrestron(ushort percentage)
        {
            if (percentage == Crestron100Percent)
            {
                return 100;
            }

            return (ushort)(percentage / (float)Crestron1Percent + .5f);
        }

        /// <summary>
        /// Linear map from one range to another, truncated toward zero by the cast. Example: 5 in
        /// 0..10 mapped to 0..100 gives 50.
        /// </summary>
        public static short Scale(short value, short inLow, short inHigh, short outLow, short outHigh)
        {
            if (inHigh == inLow)
            {
                // Anything / 0 = 0 but we want the function minimum result.
                return outLow;
            }

            return (short)(((float)(value - inLow) / (inHigh - inLow)) * (outHigh - outLow) + outLow);
        }
        /// <summary>
        /// Adds one to the given value unless it is already at Max, compared against Min and Max
        /// rather than the Crestron constants; the stored value and onAnalog are untouched.
        /// </summary>
        public ushort IncrementCrestron(ushort percentage)
        {
            if (percentage < Max)
            {
                percentage++;
            }

            return percentage;
        }
        /// <summary>
        /// Subtracts one unless the value is already at Min, with the same rules as
        /// IncrementCrestron.
        /// </summary>
        public ushort DecrementCrestron(ushort percentage)
        {
            if (percentage > Min)
            {
                percentage--;
            }

            return percentage;
        }

        /// <summary>
        /// Start/Stop: Begin with the fastest step, then decelerate if the button is held down.
        /// </summary>
        /// <param name="b"></param>
        private void startStepping(bool b)
        {
            lock (_lock)
            {
                stopTimer();
                // The first step happens at once; if it already reached a limit, no timer is
                // created and only the final deliver runs.
                if (step(b))
                {
                    int generation = _generation;
                    // One-shot timer for the second step; a zero startTimer becomes 1 ms. Example
                    // with defaults, held from 0: 1 at once, 2 at 250 ms, then one per 100 ms,
                    // reaching 100 after about 10 s.
                    _timer = new Timer(Math.Max(startTimer, (ushort)1))
                    {
                        AutoReset = false
                    };
                    _timer.Elapsed += (o, e) =>
                    {
                        lock (_lock)
                        {
                            if (generation != _generation)
                            {
                                return;
                            }

                            // The second step comes when startTimer elapses; at a limit the
                            // repeating timer never starts.
                            if (!step(b))
                            {
                                stopTimer();
                            }
                            else
                            {
                                // The repeating timer takes the one-shot's place in _timer and
                                // shares its captured generation, so one stopTimer cancels
                                // whichever is active.
                                _timer = new Timer(incrementTimer)
                                {
                                    AutoReset = true
                                };
                                _timer.Elapsed += (o2, e2) =>
                                {
                                    lock (_lock)
                                    {
                                        if (generation != _generation)
                                        {
                                            return;
                                        }

                                        // Stops once a step lands on the limit; that last value is
                                        // still delivered below.
                                        if (!step(b))
                                        {
                                            stopTimer();
                                        }
                                    }

                                    deliver();
                                };
                                _timer.Start();
                            }
                        }

                        deliver();
                    };
                    _timer.Start();
                }
            }

            deliver();
        }
        /// <summary>
        /// Increment (b) or decrement (!b).
        /// </summary>
        /// <param name="b"></param>
        /// <returns></returns>
        private bool step(bool b)
        {
            // Moves one unit toward Max or Min, clamping at the limit, and returns whether another
            // step can follow. setValue runs even when nothing moves, so a held button at the
            // limit still produces a delivery. Example: Max 100, value 99, stepping up gives 100
            // and false.
            ushort analog = _value;
            ushort adjusted;
            if (b)
            {
                adjusted = (analog < Max) ? (ushort)(analog + 1) : Max;
            }
            else
            {
                adjusted = (analog > Min) ? (ushort)(analog - 1) : Min;
            }

            setValue(adjusted);
            if (!b)
            {
                return adjusted > Min;
            }

            return adjusted < Max;
        }
        private void setValue(ushort analog)
        {
            _value = analog;
            // Every set counts as a change, even with an unchanged value, so deliver raises
            // onAnalog for it.
            _produced++;
        }
        private void stopTimer()
        {
            // Bumped even when no timer exists, so ticks queued by any earlier timer are ignored.
            _generation++;
            if (_timer == null)
            {
                return;
            }

            _timer.Stop();
            // For a single threaded app this really isn't necessary.
            _timer.Dispose();
            _timer = null;
        }
        /// <summary>
        /// Single threaded non-blocking delivery. May merge consecutive analog values.
        /// </summary>
        private void deliver()
        {
            while (true)
            {
                // Only one thread runs the callback loop; any other caller returns at once, and
                // the change it produced is picked up by the loop already running.
                if (System.Threading.Interlocked.CompareExchange(ref _delivering, 1, 0) != 0)
                {
                    return;
                }

                try
                {
                    while (true)
                    {
                        ushort analog;
                        lock (_lock)
                        {
                            if (_produced == _delivered)
                            {
                                break;
                            }

                            // Values produced since the last callback are merged and only the
                            // latest is sent. Example: three sets before this read give one
                            // callback carrying the third value.
                            _delivered = _produced;
                            analog = _value;
                        }

                        try
                        {
                            // Raised outside the lock, so a handler may call updateAnalog or Ramp;
                            // their nested deliver sees the flag and returns, and this loop
                            // reports the change.
                            onAnalog?.Invoke(analog);
                        }
                        catch (Exception e)
                        {
                            onException?.Invoke("Invoke", e);
                        }
                    }
                }
                finally
                {
                    System.Threading.Volatile.Write(ref _delivering, 0);
                }

                // A value set after the inner check but before the flag was cleared would
                // otherwise wait for the next change; the outer loop takes the flag again to send
                // it.
                lock (_lock)
                {
                    if (_produced == _delivered)
                    {
                        break;
                    }
                }
            }
        }
        #endregion
    }
}
