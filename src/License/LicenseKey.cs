using System;
using System.Reflection;
using System.Timers;
namespace SOLNOTEC.License
{
    /// <summary>
    /// The licence of one product: checks its key with the licence server when the key changes and
    /// again at a fixed interval, and raises onLicensed when the answer changes.
    /// </summary>
    public class LicenseKey : IDisposable
    {
        #region Delegates
        public Action onLicensed;
        #endregion
        #region Private members
        private readonly string _product;
        private readonly Timer _timer;
        private readonly object _lock = new object();
        private string _id;
        private string _bundle;
        private string _key;
        private bool _isLicensed;
        #endregion
        #region Constructors
        /// <summary>
        /// The key is checked again every seconds.
        /// </summary>
        public LicenseKey(Assembly assembly, int seconds)
        {
            _product = assembly.GetName().Name;
            _timer = new Timer(seconds * 1000d)
            {
                AutoReset = true
            };
            _timer.Elapsed += (o, e) => check();
            _timer.Start();
        }
        #endregion
        #region Accessors
        public bool isLicensed
        {
            get
            {
                return this._isLicensed;
            }
        }
        public void setID(string id)
        {
            this._id = id;
        }
        public void setBundle(string bundle)
        {
            this._bundle = bundle;
        }
        #endregion
        #region Methods
        /// <summary>
        /// Takes the key from the configuration (none when not found) and checks it when it changed.
        /// </summary>
        public void applyKey(bool found, bool changed, string key)
        {
            _key = found ? key : null;
            if (changed)
            {
                check();
            }
        }
        public void Dispose()
        {
            _timer.Dispose();
        }
        private void check()
        {
            bool answer = Stubs.LicenseServer.Check(_product, _id, _bundle, _key);
            lock (_lock)
            {
                if (answer == _isLicensed)
                {
                    return;
                }

                _isLicensed = answer;
            }

            onLicensed?.Invoke();
        }
        #endregion
    }
}
