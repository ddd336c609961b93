namespace Pelmerel.Mobile.DeltaMaster.Core.Model
{
	/// <summary>
	/// A key figure shown on a tile: title, formatted value and its value class.
	/// </summary>
	public class Indicator
	{
		public string Title { get; set; }

		public string ViewDescription { get; set; }

		public string FormattedValue { get; set; }

		public IndicatorValueClass? ValueClass { get; set; }

		public Indicator()
		{
		}

		public Indicator(Indicator other)
		{
			Title = other.Title;
			ViewDescription = other.ViewDescription;
			FormattedValue = other.FormattedValue;
			ValueClass = other.ValueClass;
		}

		public virtual Indicator Clone()
		{
			return new Indicator(this);
		}

		/// <summary>
		/// Returns a copy of this indicator, of its runtime type, in which every value that the
		/// other indicator has replaces this one's.
		/// </summary>
		public Indicator MergeWith(Indicator other)
		{
			var merged = Clone();
			if (other != null)
			{
				merged.Title = other.Title ?? Title;
				merged.ViewDescription = other.ViewDescription ?? ViewDescription;
				merged.FormattedValue = other.FormattedValue ?? FormattedValue;
				merged.ValueClass = other.ValueClass ?? ValueClass;
			}
			return merged;
		}
	}
}
