namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity
{
	/// <summary>
	/// Callbacks for the APIs in {@code SpcfEntityUtil} to invoke against specified entities and their properties and values
	/// </summary>
	public interface ISpcfEntityVisitor
	{
		/// <summary>
		/// Invoked with the given entity at the given depth
		/// </summary>
		/// <param name="entity"> an entity which is part of the graph being visited </param>
		/// <param name="depth"> the given entity's depth in the graph being visited, with the zero-based depth of the entity on which the visit was started being zero </param>
		void VisitEntity( SpcfEntity entity, int depth);

		/// <summary>
		/// Invoked with the given Data Access Object at the given depth
		/// </summary>
		/// <param name="dataObject"> the Data Access Object which is part of the graph being visited </param>
		/// <param name="depth"> the given Data Access Object's depth in the graph being visited, with the zero-based depth of the entity on which the visit was started being zero </param>
		void VisitDataObject( object dataObject, int depth);

		/// <summary>
		/// Invoked with the property, its value, the owning entity which holds it, and the value's depth in the graph, in order for the clients to visit that property in an appropriate manner.
		/// </summary>
		/// <param name="owningEntity"> the entity which holds the property being visited </param>
		/// <param name="abstractPropertyDefinition"> the property being visited </param>
		/// <param name="propertyValue"> the property's value; this value will get visited (exactly once) even if it is {@code null} </param>
		/// <param name="depth"> the graph depth of the given property's value, with the zero-based depth of the entity on which the visit was started being zero </param>
		void VisitProperty( SpcfEntity owningEntity, SpcfAbstractPropertyDefinition abstractPropertyDefinition, object propertyValue, int depth);

		/// <summary>
		/// Invoked before visiting to validate required and calculated property values </summary>
		/// <param name="owningEntity">the entity containing the property</param>
		/// <param name="propertyDefinition">the property definition of the property being validated</param>
		/// <param name="propertyValue">the value to validate</param>
		void ValidateProperty(SpcfEntity owningEntity, SpcfAbstractPropertyDefinition propertyDefinition, object propertyValue);
	}
}
