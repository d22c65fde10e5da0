/*
 * Message keys for DataLogger errors, prompts and status texts, where each member names a text
 * rather than holding it. Members take implicit values from 0 in declaration order, so inserting
 * one renumbers every later member.
 */
namespace OscilloscopeBase.CustomizedException
{
	/// <summary>
	/// DataLogger 固有のError定義
	/// </summary>
	public enum ScopeDLoggerLangMsgKey
	{
		/// <summary>
		/// Msg_SymbolAndDeviceCannotEmpty through Msg_ConfirmOverwriteFilesWhenFilesExisted match
		/// the DataTracer key enum in both name and value, 0 to 26.
		/// </summary>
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
		Msg_WritingDeviceDataToMemoryCard,
		/// <summary>
		/// The DataTracer enum has a key with the same name but a different value: it is 28 here
		/// and 27 there, because this enum also declares Msg_WritingDeviceDataToMemoryCard just
		/// before it.
		/// </summary>
		Msg_Connection_Error,
		Msg_IspNeedsConnectToPlcFirst,
		Msg_ConfirmIfUploadRecordsWhenRecordingFinished,
		Msg_RecordingData,
		Msg_UploadingRecordData,
		Msg_NoRecordedRecords,
		Msg_DownloadConf_IllegalRegister,
		Msg_DownloadConf_IncorrectByteLength,
		Msg_DownloadConf_LoggerIsRunning,
		Msg_DownloadConf_SamplePeriodOutRange,
		Msg_DownloadConf_SamplePointOutRange,
		Msg_DownloadConf_RingBufferOutRange,
		Msg_UploadConf_NoDeviceOrSampleParamsDefined,
		Msg_UploadRecord_SpecificRegiserOutRange,
		Msg_Common_InvalidDataTypeOrActType,
		Msg_0000_WriteMemoryCardFail,
		Msg_0000_NoMemoryCard,
		/// <summary>
		/// Exception 0x8203: more devices than the logger takes. The text takes the limit as {0}.
		/// </summary>
		Msg_DownloadConf_DeviceCountOutRange,
		/// <summary>
		/// The project .ini/.ptg pair given at start could not be read.
		/// </summary>
		Msg_ReadConfigFileFailed,
	}

}
