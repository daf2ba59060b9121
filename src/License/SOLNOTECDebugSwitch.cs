using System;
using System.Reflection;
using System.Timers;
using SOLNOTEC.Support;
namespace SOLNOTEC.License
{
    /// <summary>
    /// The debug switch of a module: on while testing or while its flag is set in the SOLNOTEC
    /// directory. Once started it watches the flag and reports each flip through onChanged.
    /// </summary>
    public class SOLNOTECDebugSwitch : IDisposable
    {
        #region Delegates
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action<bool> onChanged;
        #endregion
        #region Private members
        private readonly bool _testing;
        private Timer _timer;
        private bool _last;
        #endregion
        #region Constructors
        public SOLNOTECDebugSwitch(Assembly assembly, string module, bool testing)
        {
            _testing = testing;
            Flag = $"{assembly.GetName().Name}.{module}.debug";
            Logger = new SOLNOTECLogger(module);
        }
        #endregion
        #region Accessors
        /// <summary>
        /// The flag's file name in the SOLNOTEC directory.
        /// </summary>
        public string Flag { get; }
        public SOLNOTECLogger Logger { get; }
        public bool isOn
        {
            get
            {
                return _testing || SOLNOTECFile.Exists(SOLNOTECFile.getSOLNOTECDirectory, Flag);
            }
        }
        #endregion
        #region Methods
        public void Log(string message)
        {
            Logger.Log(message);
            onConsole?.Invoke(message);
        }
        /// <summary>
        /// Watch the flag, once a second.
        /// </summary>
        public void Start()
        {
            _last = isOn;
            _timer = new Timer(1000)
            {
                AutoReset = true
            };
            _timer.Elapsed += (o, e) => poll();
            _timer.Start();
        }
        public void Dispose()
        {
            _timer?.Dispose();
        }
        private void poll()
        {
            try
            {
                bool on = isOn;
                if (on == _last)
                {
                    return;
                }

                _last = on;
                onChanged?.Invoke(on);
            }
            catch (Exception e)
            {
                onException?.Invoke("DebugSwitch", e);
            }
        }
        #endregion
    }
}
