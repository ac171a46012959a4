namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity
{
	/// <summary>
	/// Container for dynamic values on an entity
	/// </summary>
	public interface ISpcfEntityDynamicValues
	{
		/// <summary>
		/// Restores the dynamic values on the given entity
		/// </summary>
		/// <param name="entity"> the owning entity </param>
		void RestoreDynamicValues(SpcfEntity entity);
	}
}
