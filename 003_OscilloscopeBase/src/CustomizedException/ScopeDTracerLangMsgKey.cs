/*
 * Message keys for DataTracer errors, prompts and status texts. It is a separate type from the
 * DataLogger keys, although many names are the same. Values count up from 0 in declaration order,
 * so CFG_DATATRACER_CONFIG_FILE_INVALID, the last member, is 45.
 */
namespace OscilloscopeBase.CustomizedException
{
	/// <summary>
	/// DataTracer 固有のError定義(現在使われていないものがある)
	/// </summary>
	public enum ScopeDTracerLangMsgKey
	{
		Msg_SymbolAndDeviceCannotEmpty,
		Msg_CannotRecognizeSymbolName,
		Msg_CannotRecognizeDeviceName,
		Msg_NotBitDevice,
		Msg_NotWordDevice,
		Msg_MaxMonitorDeviceNum,
		Msg_SamplePointsCannotExceedMax,
		Msg_SamplePeriodCannotExceedMax,
		Msg_MonitorDeviceNotConfigured,
		Msg_NotInteger,
		Msg_MustBiggerThanZero,
		Msg_ExportCurveSuccessfully,
		Msg_SaveSuccessfully,
		Msg_WriteFileError,
		Msg_ExportSampleConfigSuccessfully,
		Msg_DownloadSampleParamsSuccessfully,
		Msg_UploadSampleParamsSuccessfully,
		Msg_PLCNotConfigureSampleParams,
		Msg_ConfirmContinueRecordDataAfterUploadRecords,
		Msg_Confirmation,
		Msg_ConfirmContinueRecordDataAfterWriteDeviceDataToMemoryCard,
		Msg_WriteDeviceDataToMemoryCardSuccessfully,
		Msg_ConfirmDownloadConfigForPLCNotConfigured,
		Msg_DownloadSuccessfully,
		Msg_ConfirmUploadPLCConfigForDifferentConfigs,
		Msg_ConfirmDeletThisRecord,
		Msg_ConfirmOverwriteFilesWhenFilesExisted,
		Msg_Connection_Error,
		Msg_IspNeedsConnectToPlcFirst,
		Msg_CustomizedTimeCannotEmpty,
		Msg_CannotCheckBitCondition,
		Msg_CannotCheckWordCondition,
		Msg_WaitForTriggerData,
		Msg_DownloadConf_IllegalRegister,
		Msg_DownloadConf_IncorrectByteLength,
		Msg_DownloadConf_LoggerIsRunning,
		Msg_DownloadConf_SamplePeriodOutRange,
		/// <summary>
		/// These TriggConf_ keys, Msg_TriggDeviceMustComeFromSampleSource, and
		/// Msg_CustomizedTimeCannotEmpty through Msg_WaitForTriggerData have no counterpart in the
		/// DataLogger enum.
		/// </summary>
		Msg_TriggConf_TriggPosOutRange,
		Msg_TriggConf_TriggTypeOutRange,
		Msg_UploadConf_NoDeviceOrSampleParamsDefined,
		Msg_UploadRecord_SpecificRegiserOutRange,
		Msg_Common_InvalidDataTypeOrActType,
		Msg_TriggConf_TriggModeOutRange,
		Msg_TriggConf_InvalidTriggValue,
		Msg_TriggDeviceMustComeFromSampleSource,
		/// <summary>
		/// The project's .ini/.ptg pair given at start could not be read.
		/// </summary>
		CFG_DATATRACER_CONFIG_FILE_INVALID,
	}

}
