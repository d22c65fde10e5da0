namespace OscilloscopeBase.Model
{
	/// <summary>
	/// Scope上で定義されたX軸の種類
	/// Used by DataTracer
	/// </summary>
	public enum AvailableHorizAxis 
	{
		/// <summary>
		/// The X axis counts sample indexes.
		/// </summary>
		IntegerAxis,
		DateTimeAxis,
	}
}
