namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity
{
	using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection;

	/// <summary>
	/// Delegate for an <seealso cref="SpcfEntity"/>'s logic. An implementing class
	/// defines custom JALRATO-related functions for an entity.
	/// 
	/// It is recommended that functions like getFooBarOverride() are used to separate custom logic from
	/// static entity properties like FooBar. Developers often convert the collection using addFooBar() or removeFooBar(), so
	/// a direct setFooBar() override might not get called.
	/// 
	/// This default implementation facilitates cases with property values stored in the JALRATO Property Store.
	/// </summary>
	public interface ISpcfPropertyLogicDelegate
	{
		/// <summary>
		/// Runs custom logic for one property access, and the returned processing value tells the
		/// caller how to continue.
		/// </summary>
		SpcfEntityEnumerations.SpcfPropertyProcessing
		Execute(
			SpcfEntity owningEntity,
			SpcfEntityEnumerations.SpcfPropertyAccess propertyAccess,
			SpcfAbstractPropertyDefinition abstractPropertyDefinition,
			object propertyValue);
		
		/// <summary>
		/// In the event a calculated dynamic property is included in a query result set as part of a span operation, we 
		/// need a way to obtain the calculated value without accessing the dynamic person.
		/// </summary>
		object GetCalculatedValue(
			SpcfEntity owningEntity,
			SpcfAbstractPropertyDefinition abstractPropertyDefinition);
	}
}
