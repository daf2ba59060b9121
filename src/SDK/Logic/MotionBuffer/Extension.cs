/*
 * Implements a motion-buffer extension that turns touch-panel motion press and release actions
 * into events and a status title. The constructor hands fixed device and settings objects to the
 * base class, then wires a MotionEnableDisable helper and builds attributes and properties. Each
 * successful configuration apply rebuilds actions and events, publishes the UI definition and
 * finishes with onEnd. Press and release go through motionState, which checks the license, records
 * the state, fires the matching event only when enabled, and refreshes the display through
 * updateState, which enable or disable changes also call.
 */
using System;
using System.Collections.Generic;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Expection;
using SOLNOTEC.SDK.Extension;
using SOLNOTEC.Support;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.Scripting;
using SOLNOTEC.SDK;
using SOLNOTEC.SDK.Host;
using Debug = Crestron.SimplSharp.CrestronConsole;
namespace SOLNOTEC.SDK.Logic.MotionBuffer
{
    public class Extension : CPLLCSDKExtension
    {
        #region Private members
        /// <summary>
        /// Created in the constructor and dereferenced without null checks by most later methods,
        /// so it must exist before any configuration apply or touch-panel action arrives.
        /// </summary>
        private MotionEnableDisable _enableDisable;
        /// <summary>
        /// Last trigger string recorded by motionState; empty means no press or release has been
        /// seen yet, which updateState shows as Waiting.
        /// </summary>
        private string _state = string.Empty;
        #endregion

        #region Constructors
        /// <summary>
        /// createDevice and createSettings run before the base constructor, which reads these
        /// settings for the license key, license bundle and whether a UI is present.
        /// </summary>
        public Extension(DriverControllerCreationArgs args, DriverImplementationResources resources)
            : base(args, resources, createDevice(), createSettings(), "Motion Buffer")
        {
            try
            {
                onConsole?.Invoke($"{_module} construct, is testing {isTesting}");
                // The helper is wired before initializeAttributes and initializeProperties because
                // both call into it.
                _enableDisable = new MotionEnableDisable(this);
                _enableDisable.onConsole = toConsole;
                _enableDisable.onException = onException;
                // Enable or disable changes arrive at enableDisableChanged, which only refreshes
                // the displayed properties.
                _enableDisable.onValueChanged = enableDisableChanged;
                initializeAttributes();
                initializeProperties();
            }
            catch (Exception e)
            {
                // A failure anywhere above is reported through onException instead of escaping the
                // constructor.
                onException("Construct", e);
            }
        }
        #endregion
        #region Methods

        public override void Dispose()
        {
            // The helper is released before base.Dispose, which then disposes the license, debug
            // switch and polling objects.
            onConsole?.Invoke("Dispose");
            // Release stuff here
            _enableDisable?.Dispose();

            // Last thing to dispose
            base.Dispose();
        }
        /// <summary>
        /// Create a no license device.
        /// </summary>
        /// <returns></returns>
        private static SOLNOTECBaseDevice createDevice()
        {
            return new SOLNOTECBaseDevice()
            {
                Name = "Motion Buffer",
                URL = "https://docs.example/guides/motionbuffer"
            };
        }
        /// <summary>
        /// This is the child's settings.
        /// </summary>
        /// <returns></returns>
        private static CPLLCSDKDeviceSettings createSettings()
        {
            // Marks this as an extension rather than a device, with enable/disable support, every
            // prompt switched off, and click, room and tile-only defaults; the base class uses the
            // license key and bundle given here for its license check.
            return new CPLLCSDKDeviceSettings()
            {
                isExtension = true,
                licenseKey = "extension-motion-buffer",
                licenseBundle = "solnotec-all-extensions-v1",
                isDevice = false,
                hasEnableDisable = true,
                coverType = "Motion Buffer",
                uiTitle = "Motion Buffer",
                iconOpen = "Defaultevents",
                iconClose = "Defaultevents",
                hasClick = true,
                hasTileOnly = true,
                promptScreen = false,
                promptPin = false,
                promptClick = false,
                promptTileOnly = false,
                promptTransition = false,
                promptAuto = false,
                promptStop = false,
                promptFields = false,
                promptFeedback = false,
                promptIcons = false,
                promptPolling = false,
                defClick = true,
                defFeedback = false,
                defHome = false,
                defRoom = true,
                defTileOnly = true
            };
        }
        /// <summary>
        /// Set up the attributes.
        /// </summary>
        private void initializeAttributes()
        {
            onConsole?.Invoke("initializeAttributes");
            // The enable/disable attributes are added between beginExtension and endExtension, and
            // this class's ApplyConfigurationItems override is what gets passed to endExtension.
            beginExtension(true, true);
            _enableDisable.establishAttributes();
            endExtension(ApplyConfigurationItems);
        }
        /// <summary>
        /// Set up the properties.
        /// </summary>
        private void initializeProperties()
        {
            onConsole?.Invoke("establishProperties");
            // These calls create the properties that updateState and updateDefinition later look
            // up by name and cast.
            establishPropertiesUI();
            establishPropertiesMain();
            _enableDisable.establishProperties();
        }
        /// <summary>
        /// This function gets called when a configuration item has changed.
        /// </summary>
        /// <param name="action"></param>
        /// <param name="stepId"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId,
            IDictionary<string, DriverEntityValue?> values)
        {
            try
            {
                onConsole?.Invoke($"ApplyConfigurationItems for {_module} {action} : {stepId}");
                // The initializing step is ignored, as in the base class, so none of the
                // rebuilding below runs for it.
                if (stepId == kInitializing)
                {
                    return null;
                }

                // The base handles the native pool flag and license key under the same rule that
                // eDict must be empty.
                base.ApplyConfigurationItems(action, stepId, values);
                // When eDict holds entries, the whole rebuild is skipped and the method goes
                // straight to the shared return, leaving the previous actions and events in place.
                if (eDict.Count == 0)
                {
                    // Attribute values are read before actions and events are rebuilt, and onEnd
                    // runs last so the base class's license check, which calls onLicenseExpired
                    // when unlicensed, sees the published definition.
                    _enableDisable.retrieveAttributes();
                    initializeActions();
                    initializeEvents();
                    RaiseDefinitionChangedEvent();
                    updateDefinition();
                    onEnd();
                    onConsole?.Invoke("ApplyConfigurationItems DONE");
                }
            }
            catch (Exception e)
            {
                // Exceptions are reported and the normal return value is still produced below.
                onException("ApplyConfigurationItems", e);
            }

            return handleApplyConfigurationItemsReturn();
        }
        /// <summary>
        /// Set up the UI actions.
        /// </summary>
        private void initializeActions()
        {
            onConsole?.Invoke("initializeActions");
            _enableDisable.establishActions();
            // This runs on every successful apply, so the three actions are removed first and then
            // re-created with their handlers.
            SOLNOTECAction.Remove(this, CPLLCSDKUIX.aToggleVisibility);
            SOLNOTECAction.Remove(this, CPLLCSDKUIX.aMotionPress);
            SOLNOTECAction.Remove(this, CPLLCSDKUIX.aMotionRelease);
            SOLNOTECAction.UI(this, CPLLCSDKUIX.aToggleVisibility).onExecuted += onToggleVisibility;
            // Press and release are registered with their trigger strings; their handlers pass the
            // same action key and trigger string on to motionState.
            SOLNOTECAction.SQ(this, CPLLCSDKUIX.aMotionPress,
                    CPLLCSDKUIX.sTrigMotionPress).onExecuted +=
                onMotionPress;
            SOLNOTECAction.SQ(this, CPLLCSDKUIX.aMotionRelease,
                    CPLLCSDKUIX.sTrigMotionRelease).onExecuted +=
                onMotionRelease;
        }
        /// <summary>
        /// This callback is for UI visibility on the touch panel.
        /// </summary>
        /// <param name="i"></param>
        /// <param name="e"></param>
        private void onToggleVisibility(string i, IDictionary<string, DriverEntityValue> e)
        {
            // Flips the helper's current enable state.
            _enableDisable.toggle();
        }
        /// <summary>
        /// This is the TP test to set on.
        /// </summary>
        /// <param name="i"></param>
        /// <param name="e"></param>
        private void onMotionPress(string i, IDictionary<string, DriverEntityValue> e)
        {
            motionState(CPLLCSDKUIX.aMotionPress,
                CPLLCSDKUIX.sTrigMotionPress);
        }
        /// <summary>
        /// This is the TP test to set off.
        /// </summary>
        /// <param name="i"></param>
        /// <param name="e"></param>
        private void onMotionRelease(string i, IDictionary<string, DriverEntityValue> e)
        {
            motionState(CPLLCSDKUIX.aMotionRelease,
                CPLLCSDKUIX.sTrigMotionRelease);
        }
        /// <summary>
        /// Set up the SOLNOTECEvents.
        /// </summary>
        private void initializeEvents()
        {
            onConsole?.Invoke("initializeEvents");
            _enableDisable.establishEvents();
            // Old events under these keys are removed before new ones are stored, since this also
            // runs on every successful apply.
            SOLNOTECEvent.Remove(this, CPLLCSDKUIX.aMotionPress);
            SOLNOTECEvent.Remove(this, CPLLCSDKUIX.aMotionRelease);
            // Events are stored under the action key, the same key motionState passes to
            // triggerEvent.
            Events[CPLLCSDKUIX.aMotionPress] =
                new SOLNOTECEvent(this, CPLLCSDKUIX.aMotionPress,
                    CPLLCSDKUIX.sTrigMotionPress, true);
            Events[CPLLCSDKUIX.aMotionRelease] =
                new SOLNOTECEvent(this, CPLLCSDKUIX.aMotionRelease,
                    CPLLCSDKUIX.sTrigMotionRelease, true);
        }
        /// <summary>
        /// This conditionally handles the actual touch panel action.
        /// </summary>
        /// <param name="key"></param>
        /// Key name is the index into the events, state is the updated property to report to the UI.
        /// <param name="state"></param>
        private void motionState(string key, string state)
        {
            onConsole?.Invoke(
                $"{_module} state is {state}, isLicensed {isLicensed}, isEnabled {isEnabled}");
            try
            {
                // Without a license the press or release is dropped completely: neither _state nor
                // the display changes.
                if (!isLicensed)
                {
                    return;
                }

                // The state is recorded even while disabled. Example: disabled, a press arrives,
                // the title stays Disabled; after enabling, enableDisableChanged calls updateState
                // and the title becomes the press trigger string instead of Waiting.
                _state = state;
                // Don't send events and update the state if its not enabled.
                if (isEnabled)
                {
                    triggerEvent(key);
                }

                updateState();
            }
            catch (Exception e)
            {
                onException("State", e);
            }
        }
        /// <summary>
        /// Call this event if it exists.
        /// </summary>
        /// <param name="eName"></param>
        private void triggerEvent(string eName)
        {
            onConsole?.Invoke("crx " + eName);
            // A key with no stored event, such as before the first successful apply has run
            // initializeEvents, is skipped silently.
            if (Events.ContainsKey(eName))
            {
                Events[eName].Trigger();
            }
        }
        /// <summary>
        /// Callback for onEnableDisable.
        /// </summary>
        /// <param name="b"></param>
        private void enableDisableChanged(bool b)
        {
            onConsole?.Invoke($"{_module} onValueChanged {b}");
            updateState();
        }
        /// <summary>
        /// Update the state.
        /// </summary>
        private void updateState()
        {
            onConsole?.Invoke(
                $"{_module} updateUI _hasError {_hasError}, initializing {initializing}, isEnabled {isEnabled}, state {_state}");
            // While an error is flagged or initialization is still running, the properties are
            // left as they are.
            if (_hasError || initializing)
            {
                return;
            }

            // Disabled takes precedence over any recorded state; enabled with nothing recorded
            // shows Waiting; otherwise the last trigger string is shown.
            string state = (!isEnabled) ? "Disabled" : _state == string.Empty ? "Waiting" : _state;
            // The four writes are batched so they go out as one update; each cast assumes the
            // named property was created as a string property by initializeProperties.
            using (PropertyChangeTracker.StartBatchedUpdate(false))
            {
                ((SOLNOTECProperty<string>)Properties["PwrOn"]).Value = isEnabled
                    ? CPLLCSDKUIX.iOpen
                    : CPLLCSDKUIX.iClose;
                ((SOLNOTECProperty<string>)Properties["ClickMe"]).Value = string.Empty;
                ((SOLNOTECProperty<string>)Properties["EdgeText"]).Value = Settings.uiTitle;
                ((SOLNOTECProperty<string>)Properties["PageTitle"]).Value = state;
            }
        }
        /// <summary>
        /// Update the UI definition property.
        /// </summary>
        private void updateDefinition()
        {
            // The definition is written first and updateState then refreshes the four status
            // properties.
            onConsole?.Invoke("sdkg");
            ((SOLNOTECProperty<string>)Properties["UiDefinition"]).Value = uiDefinition();
            updateState();
        }
        /// <summary>
        /// Return the UI definition.
        /// </summary>
        /// <returns></returns>
        private string uiDefinition()
        {
            onConsole?.Invoke($"{_module} sdkl");
            // The definition is a header, one page tied to the toggle visibility action, the page
            // end and a footer, all built by CPLLCSDKUIX.
            return CPLLCSDKUIX.uiHeader(false, true, true, true, false)
                   + CPLLCSDKUIX.uiPageBegin(CPLLCSDKUIX.aToggleVisibility)
                   + CPLLCSDKUIX.uiPageEnd()
                   + CPLLCSDKUIX.uiFooter();
        }
        /// <summary>
        /// Update UI with its current definition.
        /// </summary>
        public override void updateUiDefinition()
        {
            onConsole?.Invoke($"{_module} updateUiDefinition");
            updateDefinition();
        }
        /// <summary>
        /// Tell the UI there is no definition or invalid definition.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="click"></param>
        /// <param name="tile"></param>
        public override void disableUIDefinition(string message = "", bool click = false, bool tile = true)
        {
            // Writes the same definition as updateDefinition, without refreshing the status
            // properties afterwards.
            onConsole?.Invoke($"{_module} disableUIDefinition {message}");
            ((SOLNOTECProperty<string>)Properties["UiDefinition"]).Value = uiDefinition();
        }
        /// <summary>
        /// Start working with the Crestron world.
        /// </summary>
        public override void onInitialize()
        {
            onConsole?.Invoke($"{_module} OnInitialize, {_hasError} : {initializing}");
            // Returns with isInitialized still false when an error is flagged or initialization is
            // in progress.
            if (_hasError || initializing)
            {
                return;
            }

            // The displayed state is pushed once before the instance is marked initialized.
            updateState();
            isInitialized = true;
        }
        #endregion
    }
}
