/*
 * Holds one typed value for the owner's entity and reports it to the entity's
 * PropertyChangeTracker under its key. It reports once when constructed and again on each set that
 * changes the value. A set equal to the current value reports nothing.
 */
using System.Collections.Generic;
namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// A property the host sees: its first value and each change are reported to the host.
    /// </summary>
    public class SOLNOTECProperty<T>
    {
        #region Private members
        private readonly ICPLLCOwner _owner;
        private readonly string _key;
        private T _value;
        #endregion
        #region Constructors
        public SOLNOTECProperty(ICPLLCOwner owner, string key, T value)
        {
            _owner = owner;
            _key = key;
            _value = value;
            // The starting value is reported at once, so the tracker holds the key before any
            // change.
            owner.Entity.PropertyChangeTracker.Changed(key, value);
        }
        #endregion
        #region Accessors
        public T Value
        {
            get
            {
                return this._value;
            }
            set
            {
                // Default equality decides; for a reference type that does not override Equals, an
                // equal but distinct instance still counts as a change.
                if (EqualityComparer<T>.Default.Equals(this._value, value))
                {
                    return;
                }

                this._value = value;
                _owner.Entity.PropertyChangeTracker.Changed(_key, value);
            }
        }
        #endregion
    }
}
