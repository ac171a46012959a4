using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using Intuit.Jalrato.Foundations.Portability;
using Intuit.Jalrato.Foundations.Portability.Collections;
using Intuit.Jalrato.Foundations.Portability.Reflect;
using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util;
using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Exception;
using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Query;
namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity {
	/**
	 * <p> A query expression that is supplied as the criteria for a query, which
	 * is usually computed by a query element association navigation
	 * operation, almost always operating on an Entity.</p>
	 *
	 * <p> This subclass implements additional logic for queries on Entities,
	 * validating the Property IDs, orders, paths and expressions that are
	 * added to it.</p>
	 */
	public sealed class SpcfEntityCriteria : SpcfCriteria, ISpcfEntityCriteria {
		/// <summary>
		/// Holds the type checked in the constructor and used by every property lookup; it is
		/// always non-null once construction completes.
		/// </summary>
		private SpcfAbstractEntityType    mAbstractEntityType;
		/// <summary>
		/// Counts added expressions that compare a dynamic property. AddExpression raises it and
		/// RemoveExpression lowers it, so both must classify expressions the same way for the count
		/// to return to zero.
		/// </summary>
		private Int32                mDynamicExpressionsCount;
		private Boolean              mEagerLoadDynamicValues;
		/**
		 * <p> Creates a query criteria instance of the specified class. </p>
		 *
		 * @param  c the class of the object, which must a subclass of
		 *         Entity.
		 *
		 * @throws TypeMismatchException If c is not a subclass of
		 *         Entity.
		 *
		 * @throws UndefinedTypeException If c is a subclass of
		 *         Entity, but the subclass has no defining metadata.
		 */

		public SpcfEntityCriteria(Type c) : base(c) {
			// The subclass check has to run before the metadata lookup, so a non-Entity type fails
			// with a type mismatch rather than as undefined.
			SpcfClass cls = SpcfClass.CreateInstance(c);
			if (!cls.IsSubclassOf(typeof(SpcfEntity))) {
				throw new SpcfTypeMismatchException("Specified criteria '" + cls.FullName
				                                 + "' is for a class that is not a subclass"
				                                 + " of Entity");
			}
			// A null result here means the Entity subclass has no defining metadata.
			mAbstractEntityType = SpcfAbstractEntityType.GetEntityType(c);
			if (mAbstractEntityType == null) {
				throw new SpcfUndefinedTypeException("Specified criteria '" + cls.FullName
				                                  + "' is for a subclass of Entity, but the"
				                                  + " subclass has no defining metadata");
			}
		}

		/**
		 * <p> Converts a SpcfDynamicEntityType into a class to use to create and
		 * return a query criteria instance of the associated class. </p>
		 *
		 * @param  dynamicEntityType an object indicating a subclass of
		 *         Entity and specifying an optional specialization name
		 *         that applies in certain circumstances.
		 *
		 * @return the Type of a class whose members should be used for
		 *         creating a query criteria instance.
		 *
		 * @throws IllegalArgumentException If dynamicEntityType is
		 *         not specified.
		 *         
		 * @throws InvalidOperationException If dynamicEntityType
		 *         is for a customization.
		 */

		private static Type GetClassFromType(SpcfDynamicEntityType dynamicEntityType) {
			// This runs inside the base constructor call, so a null or customizing type is
			// rejected before the base class is built.
			SpcfParamValidator.CheckIsNotNull(dynamicEntityType, "dynamicEntityType", 0, 0,
			                               SpcfArchitectureModuleEnum.DataAccess.Id);
			if (dynamicEntityType.IsCustomization()) {
				throw new SpcfInvalidOperationException(dynamicEntityType.SafeDisplayName +
				                                     " cannot be used to create Entity criteria"
				                                     + " because it is a customizing type", 0, 0,
				                                     SpcfArchitectureModuleEnum.DataAccess.Id);
			}
			return dynamicEntityType.ActualSpecializedType;
		}
		/**
		 * <p> Creates a query criteria instance with a dynamic entity type.
		 * </p>
		 *
		 * <p> This constructor also takes a type that indicates a specific
		 * subclass of Entity and optionally specifies a
		 * specialization name to use in those cases in which an artifact
		 * applies to a specialized subclass. </p>
		 *
		 * @param  dynamicEntityType an object indicating a subclass of
		 *         Entity and specifying an optional specialization name
		 *         that applies in certain circumstances.
		 *
		 * @throws IllegalArgumentException If dynamicEntityType is
		 *         not specified.
		 *         
		 * @throws InvalidOperationException If dynamicEntityType
		 *         is for a customization.
		 */

		public SpcfEntityCriteria(SpcfDynamicEntityType dynamicEntityType) : base (GetClassFromType(dynamicEntityType)) {
			// Keeps the dynamic type itself rather than the metadata of its specialized class, so
			// lookups use the dynamic type's own properties.
			mAbstractEntityType = dynamicEntityType;
		}

		/**
		 * <p> Returns the equivalent Property Definition that is referenced by
		 * the specified Basic Property ID, which could indicate an
		 * Extension Property, but only if the Entity Type is defined on
		 * an Extension.</p>
		 *
		 * @param  basicPropertyId a Property ID for the same Entity Type.
		 *
		 * @return the Definition object for the specified Property ID.
		 *
		 * @throws IllegalArgumentException If basicPropertyId is
		 *         not specified.
		 *
		 * @throws IllegalArgumentException If an Extension Property ID
		 *         is used in a query on a non-extension Entity.
		 *
		 * @throws UndefinedPropertyException If the specified
		 *         Property does not exist for the Entity Type.
		 */

		private SpcfAbstractPropertyDefinition ResolvePropertyDefinition(SpcfBasicPropertyId basicPropertyId) {
			// Check for valid inputs.

			SpcfParamValidator.CheckIsNotNull(basicPropertyId, "basicPropertyId", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);

			// Resolve the Property Definition.

			SpcfAbstractEntityType queryType = EntityType;
			// An Extension Property ID is only allowed on an Extension query type. On an
			// Extension, a basic ID is renamed into the extension lookup form.
			Boolean isEntityTypeAnExtension = queryType.IsExtension();
			Boolean isExtensionProperty = (basicPropertyId is SpcfExtensionPropertyId);
			if (isExtensionProperty && !isEntityTypeAnExtension) {
				throw new SpcfIllegalArgumentException("Cannot only use Extension Property IDs in queries on"
				                                    + " Extensions", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
			}            
			String lookupName = basicPropertyId.InternalName;
			if (isEntityTypeAnExtension && !isExtensionProperty) {
				String modelAlias = queryType.ModelAlias;
				// When no model alias is set, the simple model name is used to build the extension
				// lookup name.
				if (modelAlias == null) modelAlias = queryType.SimpleModelName;
				lookupName = SpcfEntityNamesAndTypes.CreateExtensionPropertyLookupName(basicPropertyId.PropertyIdName, modelAlias,
				                                                                    queryType.SimpleTypeName());
			}
			// The lookup covers the type's whole closure, so inherited properties are found too.
			SpcfAbstractPropertyDefinition pd = mAbstractEntityType.FindPropertyDefinitionInClosure(lookupName);
			if (pd == null) {
				throw new SpcfUndefinedPropertyException(SpcfEntityNamesAndTypes.PrettyPrint(basicPropertyId.InternalName) + " is not a valid Property"
				                                      + " for criteria for " + mAbstractEntityType.SafeDisplayName);
			}
			// A dynamic ID gets its definition bound at validation time, against this criteria's
			// type. It is not replaced if already set, so an ID bound in a path context such as
			// Address keeps that binding.
			if (basicPropertyId is SpcfBasicDynamicPropertyId) {
				SpcfBasicDynamicPropertyId dynPropertyId = (SpcfBasicDynamicPropertyId)basicPropertyId;
				// Lazy initialization in runtime will not work in expressions like "Person.Address.country.Name = 'Us'" because the property id of country has context of Address.
				if (!dynPropertyId.IsDynamicPropertyDefinitionSet()) {
					// This cast assumes that a dynamic ID always resolves to a dynamic definition.
					dynPropertyId.DynamicPropertyDefinition = (SpcfDynamicPropertyDefinition)pd;
				}
			}
			return pd;
		}
		/**
		 * <p> {@inheritDoc} This class adds logic to validate a Property ID
		 * in the specified order.</p>
		 * 
		 * @param order {@inheritDoc}
		 *
		 * @throws UndefinedPropertyException {@inheritDoc}
		 */
		public override void AddOrder(SpcfCriteriaOrder order) {
			// Check for valid inputs.

			SpcfParamValidator.CheckIsNotNull(order, "order", 0, 0,
			                               SpcfArchitectureModuleEnum.DataAccess.Id);

			// Resolving also rejects unknown or misplaced property IDs before the order is stored.
			SpcfBasicPropertyId propertyId = order.PropertyId;
			SpcfAbstractPropertyDefinition pd = ResolvePropertyDefinition(propertyId);
			// Only dynamic properties have the precision limit. A precision of 18 is accepted and
			// 19 is rejected, while standard properties are not checked.
			if (pd.IsDynamic() && pd.Precision > 18) {
				throw new SpcfQueryException(SpcfEntityNamesAndTypes.PrettyPrint(propertyId.InternalName) + " has"
				                          + " a precision constraint that is greater that"
				                          + " the maximum allowed for queries");
			}

			// Add the order.

			base.AddOrder(order);
		}
		
		/**
		 * <p> {@inheritDoc} </p>
		 *
		 * @param orders {@inheritDoc}
		 *
		 * @throws IllegalArgumentException {@inheritDoc}
		 *
		 * @throws UndefinedPropertyException {@inheritDoc}
		 */
		public override void AddOrders(SpcfList<SpcfCriteriaOrder> orders) {
			// Check for valid inputs.

			SpcfParamValidator.CheckIsNotNull(orders, "orders", 0, 0,
			                               SpcfArchitectureModuleEnum.DataAccess.Id);

			// Orders are added one at a time, so if a later one is invalid, the earlier ones are
			// already added.
			foreach (SpcfCriteriaOrder order in orders) {
				// Call AddOrder so that the order gets validated.

				AddOrder(order);
			}
		}

		/**
		 * <p> {@inheritDoc} This class adds logic to validate all the Property
		 * IDs in the specified path.</p>
		 * 
		 * @param path {@inheritDoc}
		 *
		 * @throws UndefinedPropertyException {@inheritDoc}
		 */
		public sealed override void AddPath(SpcfPath path) {
			// Check for valid inputs.

			SpcfParamValidator.CheckIsNotNull(path, "path", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);

			// Validate the path.

			SpcfList<SpcfBasicPropertyId> segments = path.Segments;
			// Every segment is validated against this criteria's root type, not against the type
			// reached by the previous segment.
			foreach (SpcfBasicPropertyId propertyId in segments) {
				// Dynamic-values segments have no property definition in the closure, so resolving
				// them would throw.
				if (propertyId is SpcfDynamicValuesPropertyId) {
					// Special: ignore it.

				} else {
					ResolvePropertyDefinition(propertyId);
				}
			}

			// Add the path.
			base.AddPath(path);
		}

		/**
		 * <p> {@inheritDoc} </p>
		 *
		 * @param paths {@inheritDoc}
		 *
		 * @throws IllegalArgumentException {@inheritDoc}
		 *
		 * @throws UndefinedPropertyException {@inheritDoc}
		 */
		public sealed override void AddPaths(SpcfList<SpcfPath> paths) {
			// Check for valid inputs.

			SpcfParamValidator.CheckIsNotNull(paths, "paths", 0, 0,
			                               SpcfArchitectureModuleEnum.DataAccess.Id);

			// As with orders, the paths before a failing one stay added.
			foreach (SpcfPath path in paths) {
				// Validate and add the path.

				AddPath(path);
			}
		}

		/// <summary>
		/// <p> Validates the non-logical expression in a query criteria entry.
		/// that references a Property or all the non-logical expressions in
		/// a logical expression if the specified expression is a logical
		/// expression, and counts the expressions that are on Dynamic
		/// Property Values. </p>
		/// </summary>
		/// 
		/// <param name="expression"> the non-logical or logical expression
		///        to validate. </param>
		///
		/// <exception cref="IllegalArgumentException">
		///               If <c>expression</c> is not specified. </exception>
		///
		/// <exception cref="UndefinedPropertyException">
		///                If a Property ID that is adjacent to an operator
		///                in the specified expression is invalid. </exception>
		///
		/// <exception cref="TypeMismatchException"> 	
		///                If a Property ID that is adjacent to an operator
		///                in the specified expression indicates a value of
		///                a different type, is specified as a between range
		///                with low and high values of different types, or a
		///                in list, which contains values of different types.</exception>

		private void ValidateExpression(ISpcfExpression expression) {
			// Check for valid inputs.

			SpcfParamValidator.CheckIsNotNull(expression, "expression", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);

			// Validate the expression.

			Boolean isDynamicPropertyExpression = false;
			// Property expressions are validated directly. Logical and not expressions recurse
			// into their operands and return early, so only leaf expressions reach the counting
			// step at the end.
			if (expression is SpcfPropertyExpression) {
				// IdEqual leaves are neither validated nor counted as dynamic.
				if (expression.ExpressionType == SpcfExpressionType.IdEqual) {
					// Id expressions for an Entity don't need validation.

					return;
				}
				// Dynamic if either side of the comparison is a dynamic ID. A match with two
				// dynamic sides still counts once.
				isDynamicPropertyExpression = false;
				SpcfBasicPropertyId propertyId = ((SpcfPropertyExpression)expression).PropertyId;
				SpcfAbstractPropertyDefinition pd = ResolvePropertyDefinition(propertyId);
				if (propertyId is SpcfBasicDynamicPropertyId) {
					isDynamicPropertyExpression = true;
				}
				if (expression is SpcfMatchPropertyExpression) {
					// When there is a second property, pd becomes that property's definition, and
					// the value type checks below use it.
					propertyId = ((SpcfMatchPropertyExpression)expression).OtherPropertyId;
					pd = ResolvePropertyDefinition(propertyId);
					if (propertyId is SpcfBasicDynamicPropertyId) {
						isDynamicPropertyExpression = true;
					}
				} 
				// Values compared with dynamic properties are not type-checked here.
				if (!isDynamicPropertyExpression) {
					// Validate the type of the value(s) for the property.
					Type propertyType = pd.ActualType;
					SpcfClass propertyInstancesClass = SpcfClass.CreateInstance(propertyType);
					SpcfClass valueClass = null;
					if (expression is SpcfBetweenExpression) {
						SpcfBetweenExpression between = (SpcfBetweenExpression)expression;
						// Each bound is checked on its own, so both must be assignable to the
						// property type. For example, an Int32 bound against a String property
						// throws.
						valueClass = SpcfClass.CreateInstance(between.LowValue.GetType());
						if (!propertyInstancesClass.IsAssignableFrom(valueClass)) {
							throw new SpcfTypeMismatchException("Between expression low value is type '"
									+ valueClass.FullName + "', which does not match "
									+ pd.SafeDisplayName);
						}
						valueClass = SpcfClass.CreateInstance(between.HighValue.GetType());
						if (!propertyInstancesClass.IsAssignableFrom(valueClass)) {
							throw new SpcfTypeMismatchException("Between expression high value is type '"
									+ valueClass.FullName + "', which does not match "
									+ pd.SafeDisplayName);
						}
					} else if (expression is SpcfMatchValueExpression) {
						// Getter PropertyValue checks for not null.
						SpcfMatchValueExpression matchValue = (SpcfMatchValueExpression)expression;
						Object propertyValue = matchValue.PropertyValue;
						// Like is allowed only when the property type is exactly String (a
						// subclass does not count), and the match value must be a string as well.
						if (expression.ExpressionType == SpcfExpressionType.Like) {
							if (propertyType != typeof(String)) {
								throw new SpcfTypeMismatchException("Match-value expression is a like expression, which can"
								                                 + " only operate on strings, but " + pd.SafeDisplayName
								                                 + " does not define a string-valued Property");
							}
							if (!(propertyValue is String)) {
								throw new SpcfTypeMismatchException("Match value for like expression must be a string");
							}
						}
						// This check compares the runtime type of the value with the property's
						// type.
						valueClass = SpcfClass.CreateInstance(propertyValue.GetType());
						if (!propertyInstancesClass.IsAssignableFrom(valueClass)) {
							throw new SpcfTypeMismatchException("Match-value expression value is type '"
									+ valueClass.FullName + "', which does not match "
									+ pd.SafeDisplayName);
						}
					} else if (expression is SpcfInExpression) {
						SpcfInExpression inExpression = (SpcfInExpression)expression;
						// Every element in the list is checked. An empty list passes, and a null
						// element would fail on GetType.
						Object[] propertyValues = inExpression.Values;
						foreach (Object propertyValue in propertyValues) {
							valueClass = SpcfClass.CreateInstance(propertyValue.GetType());
							if (!propertyInstancesClass.IsAssignableFrom(valueClass)) {
								throw new SpcfTypeMismatchException("In expression in value is type '"
										+ valueClass.FullName + "', which does not match "
										+ pd.SafeDisplayName);
							}
						}
					}
				}
			} else if (expression is SpcfLogicalExpression) {
				// Recursively call this method to validate the non-logical
				// expressions of the logical expression.

				SpcfLogicalExpression logicalExpression = (SpcfLogicalExpression)expression;
				// Both sides are validated before the node is counted. If a child fails part-way,
				// any counts already made by earlier leaves are kept.
				ValidateExpression(logicalExpression.Lhs);
				ValidateExpression(logicalExpression.Rhs);
				return;
			} else {
				// It must be a not expression.

				ValidateExpression(((SpcfNotExpression)expression).Rhs);
				return;
			}
			// Reached only by leaf property expressions other than IdEqual.
			if (isDynamicPropertyExpression) {
				mDynamicExpressionsCount++;
			}
		}

		/// <summary>
		/// <p> {@inheritDoc} This class adds logic to validate a Property ID
		/// in the specified logical expression. </p>
		/// 
		/// <p> The base class method only performs this validation when
		/// actually using the expression for a query.  That approach was
		/// selected because queries are used more commonly than are criteria
		/// objects and the other modules may not be available at the time an
		/// expression is added or the validation can be performed. </p>
		/// </summary>
		/// <param name="expression"> {@inheritDoc} </param>
		///        
		/// <exception cref="UndefinedPropertyException"> {@inheritDoc} </exception>
		///                
		/// <exception cref="TypeMismatchException"> {@inheritDoc} </exception>

		public sealed override void AddExpression(ISpcfExpression expression) {
			// Do the validation.

			ValidateExpression(expression);

			// Add the expression.

			base.AddExpression(expression);
		}

		/// <summary>
		/// <p> {@inheritDoc} This class adds logic to validate the Property IDs
		/// in the logical expressions in the specified list of logical
		/// expressions. </p>
		///
		/// <p> The base class method only performs this validation when
		/// actually using the expression for a query.  That approach was
		/// selected because queries are used more commonly than are criteria
		/// objects and the other modules may not be available at the time an
		/// expression is added or the validation can be performed. </p>
		///
		/// </summary>
		/// <param name="expressions"> {@inheritDoc} </param>
		///        
		/// <exception cref="IllegalArgumentException"> {@inheritDoc} </exception>
		///                
		/// <exception cref="UndefinedPropertyException"> {@inheritDoc} </exception>
		///                
		/// <exception cref="TypeMismatchException"> {@inheritDoc} </exception>
		///                
		/// <seealso cref="SpcfEntityCriteria.AddExpression(ISpcfExpression)"></seealso>

		public sealed override void AddExpressions(SpcfList<ISpcfExpression> expressions) {
			// Each expression is validated and added in turn, so if a later one fails, the earlier
			// ones are already added.
			SpcfParamValidator.CheckIsNotNull(expressions, "expressions", 0, 0,
			                               SpcfArchitectureModuleEnum.DataAccess.Id);

			foreach (ISpcfExpression expression in expressions) {
				// Call AddExpression to ensure the expression gets validated.

				AddExpression(expression);
			}
		}

		/// <summary>
		/// Mirrors the dynamic classification in ValidateExpression without resolving definitions,
		/// so a removal reverses the count from the matching add.
		/// </summary>
		private void UnregisterExpression(ISpcfExpression expression) {
			if (expression is SpcfPropertyExpression) {
				SpcfBasicPropertyId propertyId = ((SpcfPropertyExpression)expression).PropertyId;
				Boolean isDynamicPropertyExpression = false;
				if (propertyId is SpcfBasicDynamicPropertyId) {
					isDynamicPropertyExpression = true;
				}
				if (expression is SpcfMatchPropertyExpression) {
					propertyId = ((SpcfMatchPropertyExpression)expression).OtherPropertyId;
					if (propertyId is SpcfBasicDynamicPropertyId) {
						isDynamicPropertyExpression = true;
					}
				}
				if (isDynamicPropertyExpression) {
					mDynamicExpressionsCount--;
				}
			} else if (expression is SpcfLogicalExpression) {
				// Recursively call this method to unregister the non-logical expressions of the logical expression.
				SpcfLogicalExpression logicalExpression = (SpcfLogicalExpression)expression;
				UnregisterExpression(logicalExpression.Lhs);
				UnregisterExpression(logicalExpression.Rhs);
			} else {
				// It must be a not expression.
				UnregisterExpression(((SpcfNotExpression)expression).Rhs);
			}
		}
		
		/// <summary>
		/// The count is reduced before the base removal, whether or not the base actually held the
		/// expression.
		/// </summary>
		public sealed override void RemoveExpression(ISpcfExpression expression) {
			SpcfParamValidator.CheckIsNotNull(expression, "expression", 0, 0, SpcfArchitectureModuleEnum.DataAccess.Id);
			UnregisterExpression(expression);
			base.RemoveExpression(expression);
		}

		/// <summary>
		/// A count kept as a running number, so this answer depends on expressions being removed
		/// only through RemoveExpression.
		/// </summary>
		public Boolean HasDynamicExpressions() {
			return mDynamicExpressionsCount > 0;
		}

		public SpcfAbstractEntityType EntityType {
			get {
				return mAbstractEntityType;
			}
		}

		/// <summary>
		/// Stored only as a flag here; it is not used when validating or counting.
		/// </summary>
		public Boolean EagerLoadDynamicValues {
			get { return mEagerLoadDynamicValues; }
			set { mEagerLoadDynamicValues = value; }
		}
	}
}
