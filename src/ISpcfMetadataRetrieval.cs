namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity
{
	using Intuit.Jalrato.Foundations.Portability;
	using Intuit.Jalrato.Foundations.Portability.Collections;

	/// <summary>
	/// Loads metadata for update and from persistence. As stated below, the caller is responsible
	/// for any locking.
	/// </summary>
	public interface ISpcfMetadataRetrieval
	{
		/// <summary>
		/// This method does not apply a lock. </summary>
		/// <param name="id"> must not be <code>null</code> </param>
		/// <returns> the <code>SpcfDynamicEntityType</code> for the given ID if there is one; <code>null</code> otherwise </returns>
		SpcfDynamicEntityType GetDynamicEntityTypeForUpdate(
			SpcfUniqueId id);
		
		/// <summary>
		/// Entity types read directly from persistence, as opposed to the loaded in-memory
		/// metadata.
		/// </summary>
		SpcfList<SpcfEntityType> StaticEntityTypesFromPersistence
		{
			get;
		}
		
		SpcfList<SpcfDynamicEntityType> DynamicEntityTypesFromPersistence
		{
			get;
		}
    }
}
