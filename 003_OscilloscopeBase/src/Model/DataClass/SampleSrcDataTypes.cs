namespace OscilloscopeBase.Model.DataClass
{
	// デバイスのタイプ
	public enum SampleSrcDataTypes
	{
		Type_Bit,				// ビットデバイス
		Type_Word,				// ワードデバイス
		/// <summary>
		/// Both bit and word devices mixed in one source.
		/// </summary>
		Type_BitAndWord,		// Bit / Word混在デバイス(保存時に混在させるケースは無いはずだが...)
	};
}
