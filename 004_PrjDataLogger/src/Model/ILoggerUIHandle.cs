namespace Prj_DataLogger.Model
{
    /// <summary>
    /// This is the contract the logging logic uses to drive the screen: reading button states,
    /// device lists and sampling settings, and pushing results and status back. The ref parameters
    /// of GetDeviceAddr and GetBtnIsPressedValues must be assigned before the call, as C# requires.
    /// Default values of optional parameters come from this interface at the call site, so an
    /// implementation's own defaults are ignored when it is called through the interface.
    /// </summary>
    public interface ILoggerUIHandle
    {
        /// <summary>
        /// When scope is connected to Conductor, scope will transmit data to Conductor . 
        /// FitToScopeView() is to requrie scope to calculate a proper value to set Y axis of curve.
        /// </summary>
        /// <param name="sender">Sender object from OscilloscopePage.cs</param>
        bool FitToScopeView(object sender);

        /// <summary>
        /// Logger will write directly devices data into channel 1
        /// When scope is connected to Conductor, set a proper value for curve' Y axis in Oscilloscop UI.
        /// </summary>
        void SetViewport(double yMin, double yMax);

        /// <summary>
        /// Notice user message in status bar.
        /// </summary>
        void ShowMessage(string msg);

        /// <summary>
        /// Update sample params page if customer changes and send them to it. 
        /// </summary>
        void UpdateSampleParamPage(uint[] bitDevices, uint[] wordDevices, uint[] realDevices, 
            LoggerSamplingConfig config, bool disableProportionAndShift = false);

        /// <summary>
        /// Get device soutces if uploading from PLC or uploading from memory card.
        /// </summary>
        void GetDeviceAddr(ref uint[] bitDevices, ref uint[] wordDevices, ref uint[] realDevices);

        /// <summary>
        /// Get sample configurations when writing data to memory card directly. 
        /// </summary>
        LoggerSamplingConfig GetSamplingConfig();

        /// <summary>
        /// Get button sttus from UI. 
        /// || onOffline : online/offline.
        /// || AutoMode : oneshot or autonomous in refresh.
        /// || recordingMode : Recording mode or Real-time refresh.
        /// </summary>
        void GetBtnIsPressedValues(ref bool onOffline, ref bool autoMode, ref bool recordingMode);

        /// <summary>
        /// Update measurement data in UI.
        /// </summary>
        void UpdateMeasurementValues();

        /// <summary>
        /// Notice status bar show which step process is proceeding now.
        /// </summary>
        void SetProcessStatusPanelVisibility(bool isVisible, string msg = "");

        /// <summary>
        /// Update drop down list of channels.
        /// </summary>
        void UpdateCBUsingYAxis();

        /// <summary>
        /// Status switch when online/offline status changes.
        /// </summary>
        void OnOfflineUIBehavior();

        /// <summary>
        /// Status switch when capture mode changes.
        /// </summary>
        void RecordingModeUIBehavior();

        /// <summary>
        /// Status switch when autoMode changes.
        /// </summary>
        void AutoModeUIBehavior();
    }
}
