// Stand-in for the controller's driver SDK: the driver entity the host talks to. It keeps the actions
// and events a driver registers, runs an action by its key, and passes on the events fired and
// the property values that change.
using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel;

namespace Crestron.DeviceDrivers.SDK.EntityModel
{
    public abstract class DriverEntity : IDisposable
    {
        private readonly Dictionary<string, Action<string, IDictionary<string, DriverEntityValue>>> _actions =
            new Dictionary<string, Action<string, IDictionary<string, DriverEntityValue>>>();
        private readonly HashSet<string> _events = new HashSet<string>();

        protected DriverEntity(DriverControllerCreationArgs args)
        {
            Args = args;
        }

        public DriverControllerCreationArgs Args { get; }
        public Scripting.DataDrivenConfigurationController ConfigurationController { get; set; }
        public PropertyChangeTracker PropertyChangeTracker { get; } = new PropertyChangeTracker();

        /// <summary>
        /// The host sees the driver's definition change.
        /// </summary>
        public event Action DefinitionChanged;
        /// <summary>
        /// The host sees a registered event fire.
        /// </summary>
        public event Action<string> EventFired;

        public void RaiseDefinitionChangedEvent()
        {
            DefinitionChanged?.Invoke();
        }

        public void RegisterAction(string key, Action<string, IDictionary<string, DriverEntityValue>> handler)
        {
            _actions[key] = handler;
        }

        public void UnregisterAction(string key)
        {
            _actions.Remove(key);
        }

        /// <summary>
        /// The host runs the action registered under key; false when there is none.
        /// </summary>
        public bool ExecuteAction(string key, IDictionary<string, DriverEntityValue> parameters)
        {
            if (!_actions.TryGetValue(key, out var handler))
            {
                return false;
            }

            handler(key, parameters);
            return true;
        }

        public void RegisterEvent(string key)
        {
            _events.Add(key);
        }

        public void UnregisterEvent(string key)
        {
            _events.Remove(key);
        }

        public void RaiseEvent(string key)
        {
            if (_events.Contains(key))
            {
                EventFired?.Invoke(key);
            }
        }

        public virtual void Dispose()
        {
        }
    }

    /// <summary>
    /// Keeps each property value and passes each change on to the host, at once or at the end of a batch.
    /// </summary>
    public class PropertyChangeTracker
    {
        private List<KeyValuePair<string, object>> _batch;

        public IDictionary<string, object> Values { get; } = new SortedDictionary<string, object>();
        public event Action<string, object> PropertyChanged;

        public void Changed(string key, object value)
        {
            Values[key] = value;
            if (_batch != null)
            {
                _batch.Add(new KeyValuePair<string, object>(key, value));
                return;
            }

            PropertyChanged?.Invoke(key, value);
        }

        /// <summary>
        /// Holds the changes back until the returned object is disposed; with discard they are not passed on.
        /// </summary>
        public IDisposable StartBatchedUpdate(bool discard)
        {
            _batch = new List<KeyValuePair<string, object>>();
            return new Batch(this, discard);
        }

        private sealed class Batch : IDisposable
        {
            private readonly PropertyChangeTracker _tracker;
            private readonly bool _discard;

            public Batch(PropertyChangeTracker tracker, bool discard)
            {
                _tracker = tracker;
                _discard = discard;
            }

            public void Dispose()
            {
                var changes = _tracker._batch;
                _tracker._batch = null;
                if (_discard || changes == null)
                {
                    return;
                }

                foreach (var change in changes)
                {
                    _tracker.PropertyChanged?.Invoke(change.Key, change.Value);
                }
            }
        }
    }
}
