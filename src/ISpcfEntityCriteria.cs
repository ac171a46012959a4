namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity
{
	using Intuit.Jalrato.Foundations.Portability;
	using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection;
	using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Query;

	/// <summary>
	/// {@code SpcfEntityCriteria} defines a criteria object which also inspects the {@link SpcfDynamicEntityType#CanFetchEagerly() property for fetching dynamic values eagerly}
	/// when preparing for query execution.  This allows for another layer of optimization in the case that retrieving the dynamic values eagerly along with executing a query via
	/// {@link com.intuit.jalrato.spi.common.util.Query.SpcfFilter SpcfFilter} would not open any additional cross realm joins.  This class satisfies its requirement
	/// with the property {@code EagerLoadDynamicValues}, which generically defaults to {@code false} (otherwise eager load on dynamic types that is not required
	/// could unnecessarily hurt performance)
	/// </summary>
	public interface ISpcfEntityCriteria : ISpcfCriteria
	{
		/// <summary>
		/// Returns {@code true} if this criteria contains any expressions involving dynamic content, or {@code false} if it does not
		/// </summary>
		/// <returns>whether this criteria contains dynamic expressions</returns>
		bool HasDynamicExpressions();
		
		/// <summary>
		/// Should be set to {@code true} to indicate that this criteria should have dynamic values eagerly loaded, and {@code false} otherwise
		/// </summary>

		bool EagerLoadDynamicValues
		{
			// Per the summary above, this is expected to default to false.
			get;
			set;
		}
	}
}
