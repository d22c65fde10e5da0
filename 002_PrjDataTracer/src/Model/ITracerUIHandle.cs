namespace Prj_DataTracer.Model {
    /// <summary>
    /// TracerModeUIHandle: defines the external interfaces of DataTracerMode which must be implemented.
    /// </summary>
    public interface ITracerUIHandle {
        /// <summary>
        /// Adjust the oscilloscope screen so that the waveform is displayed completely.
        /// </summary>
        /// <param name="sender">Event source object. Response the event that the user want to adjust the screen so that waveform is displayed completely.</param>
        /// <returns>Whether adjusting fittable screen is completed or not</returns>
        bool FitToScopeView(object sender);
        /// <summary>
        /// Set the displayed tick numbers range of the vertical axis.
        /// </summary>
        /// <param name="yMin">Ticks minimum of vertical axis</param>
        /// <param name="yMax">Ticks maximum of vertical axis</param>
        void SetViewport(double yMin, double yMax);
        /// <summary>
        /// Message Dialog. Skin rendering parameter passed in order to display a message dialog uniformly.
        /// </summary>
        /// <param name="msg">Message Content</param>
        void ShowMessage(string msg);
        /// <summary>
        /// Update cached device information, sampling settings after connecting to the PLC or writing memory operations to make changes to "Config" settings page interface.
        /// </summary>
        /// <param name="bitDevices">Device address information stored in bits: input data</param>
        /// <param name="wordDevices">Device address information stored in words: input data</param>
        /// <param name="realDevices">Device address information stored in single precision floating point: input data</param>
        /// <param name="config">Sampling settings: input data</param>
        void UpdateSampleParamPage(uint[] bitDevices, uint[] wordDevices, uint[] realDevices, TracerSamplingConfig config);
        /// <summary>
        /// Get all associated monitoring device information, displayed on the "config" interface, used for downloading the settings to the PLC.
        /// </summary>
        /// <param name="bitDevices">Device address information stored in bits: Output data</param>
        /// <param name="wordDevices">Device address information stored in words: Output data</param>
        /// <param name="realDevices">Device address information stored in float: Output data</param>
        void GetDeviceAddr(ref uint[] bitDevices, ref uint[] wordDevices, ref uint[] realDevices);
        /// <summary>
        /// Refresh data setting interface to obtain the latest settings.
        /// </summary>
        /// <returns>Returns the current sampling settings</returns>
        TracerSamplingConfig GetSamplingConfig();
        /// <summary>
        /// Get the combination of all the current button is pressed.
        /// </summary>
        /// <param name="onOffline">Online/Offline</param>
        /// <param name="autoMode">Auto mode heartbeat surveillance</param>
        /// <param name="oneTrigMode">Single trigger mode</param>
        /// <param name="contTrigMode">Continuous Trigger mode</param>
        void GetBtnIsPressedValues(ref bool onOffline, ref bool autoMode, ref bool oneTrigMode, ref bool contTrigMode);
        /// <summary>
        /// Set the trigger line interface display state, Of sampling configuration trigger settings take effect.
        /// </summary>
        /// <param name="isVisible">Is it visible</param>
        void SetTriggerLine(bool isVisible);
        /// <summary>
        /// Update the measured values of all measurement lines.
        /// </summary>
        void UpdateMeasurementValues();
        /// <summary>
        /// Click the Online/Offline button back on the UI appearance transformation.
        /// </summary>
        void OnOfflineUIBehavior();
        /// <summary>
        /// Auto mode to monitor the heartbeat button to go back on the UI appearance transformation.
        /// </summary>
        void AutoModeUIBehavior();
        /// <summary>
        /// Single trigger mode button back on the UI transformation appearance.
        /// </summary>
        void OneShotTriggerUIBehavior();
        /// <summary>
        /// Continuous trigger mode button back on the UI appearance transformation.
        /// </summary>
        void ContTriggerUIBehavior();
    }
}
