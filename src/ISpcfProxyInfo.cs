namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity
{
	/// <summary>
	/// Information about a proxy object for an {@code SpcfEntity}, which is often needed if the internal implementation fails when a persistent entity is re-obtained from JPA using
	/// a method like {@code EntityManager.getReference}
	/// </summary>
	public interface ISpcfProxyInfo
	{
		/// <summary>
		/// These resolve a possible proxy to the type and object behind it. IsInitialized reports
		/// whether a lazily loaded proxy has been loaded yet.
		/// </summary>
		System.Type GetActualType(object obj);
		object GetActualObject(object obj);
		
		bool IsInitialized(object obj);
		
		bool IsLazyInitializationException(System.Exception e);
	}
}
