using System;
using System.Drawing;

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

		/// <summary>
		/// Red for bad, green for good, grey for neutral.
		/// </summary>
		public Color BaseColor => ValueClass < 0 ? Color.FromArgb(226, 0, 26) : ValueClass > 0 ? Color.FromArgb(0, 150, 64) : Color.FromArgb(128, 128, 128);

		/// <summary>
		/// The base colour, paler the closer the class is to neutral (classes reach from -3 to 3).
		/// </summary>
		public Color Color
		{
			get
			{
				var strength = ValueClass == 0 ? 0.25 : Math.Min(Math.Abs(ValueClass), 3) / 3.0;
				int Blend(int channel) => (int)Math.Round(255 - (255 - channel) * strength);
				return Color.FromArgb(Blend(BaseColor.R), Blend(BaseColor.G), Blend(BaseColor.B));
			}
		}

		public static IndicatorValueClass? FromNullableInt(int? valueClass)
		{
			return valueClass.HasValue ? new IndicatorValueClass(valueClass.Value) : (IndicatorValueClass?)null;
		}
	}
}
