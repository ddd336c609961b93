namespace Pelmerel.Mobile.DeltaMaster.Core.Model
{
	/// <summary>
	/// The value class of an indicator as the server rates it: 0 is neutral, negative values are
	/// bad and positive values good.
	/// </summary>
	public struct IndicatorValueClass
	{
		public static readonly IndicatorValueClass Neutral = new IndicatorValueClass(0);

		public int ValueClass { get; }

		public IndicatorValueClass(int valueClass)
		{
			ValueClass = valueClass;
		}

		public static IndicatorValueClass? FromNullableInt(int? valueClass)
		{
			return valueClass.HasValue ? new IndicatorValueClass(valueClass.Value) : (IndicatorValueClass?)null;
		}
	}
}
