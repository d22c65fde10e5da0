/*
 * Tags which group a message belongs to: plain text, keys shared by both tools, or tool-specific
 * keys.
 */
using System.Windows;
#pragma warning disable 1591

namespace OscilloscopeBase.CustomizedException
{
	public enum ScopeExceptionType
	{
		PlainText,			// ScopeExceptionBase以下では直接Dialog表示可能
		ScopeApBase,		// DataTracer / DataLogger両方で使用されている共通Error
		Scope_DataTracer,	// DataTracer固有のError
		Scope_DataLogger,	// DataLogger固有のError
	}
}
