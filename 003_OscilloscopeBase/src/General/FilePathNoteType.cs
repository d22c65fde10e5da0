/*
 * Kinds of saved file paths for each tool: logger members are 0–3 and tracer members are 11–14.
 */
using OscilloscopeBase.Model.DataClass;

namespace OscilloscopeBase.General
{
	public enum FilePathNoteType
	{
		DataLogger_SaveAll,
		DataLogger_ExportSampleParam,
		DataLogger_ExportCurveData,
		DataLogger_ImportSampleParam,
		DataTracer_SaveAll = 11,
		DataTracer_ExportSampleParam,
		DataTracer_ExportCurveData,
		DataTracer_ImportSampleParam,
	}
}
