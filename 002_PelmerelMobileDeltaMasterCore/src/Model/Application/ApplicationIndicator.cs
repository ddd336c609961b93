/*
 * Extends the base indicator with a HasResult flag and keeps copy and merge results typed as
 * ApplicationIndicator.
 */
namespace Pelmerel.Mobile.DeltaMaster.Core.Model.Application
{
	public class ApplicationIndicator : Indicator, IBundle
	{
		public bool HasResult { get; set; }

		public ApplicationIndicator()
		{
		}

		public ApplicationIndicator(ApplicationIndicator other) : base(other)
		{
			HasResult = other.HasResult;
		}

		public override Indicator Clone()
		{
			return new ApplicationIndicator(this);
		}

		public new ApplicationIndicator MergeWith(ApplicationIndicator other)
		{
			// The cast throws InvalidCastException if the base merge returns any other indicator
			// type.
			return (ApplicationIndicator) base.MergeWith(other);
		}
	}
}
