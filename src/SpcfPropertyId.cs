using System;

using Intuit.Jalrato.Foundations.Portability;
using Intuit.Jalrato.Foundations.Portability.Util;
using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util;
using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Exception;

namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity
{
  /// <summary>
  /// Use this base class to create compile-time visible IDs for properties on
  /// your entity.
  /// </summary>
  public abstract class SpcfPropertyId : SpcfBasicPropertyId
    {
      private Type mOwningType;
      private SpcfPropertyId mPropertyIdForUniqueId;
      private SpcfPropertyDefinition mPropertyDefinition;

      ////////////////////////////////////////////////////////////////////////////
      // Abstract
      ////////////////////////////////////////////////////////////////////////////
      public abstract Object DefaultValue { get; }


      /// <summary>
      /// This method returns a simple, informative string about this property
      /// ID.
      /// </summary>
      /// <returns>A simple, informative string</returns>
      public override String ToString()
      {
        if (IsPropertyDefinitionSet())
          {
            return "Entity Property ID: '" + this.PropertyIdName
             + "' for " + this.PropertyDefinition.SafeDisplayName;
          }
        else
          {
            return "Entity Property ID: '" + this.PropertyIdName
             + "', <Property Definition not set>";
          }
      }


      ////////////////////////////////////////////////////////////////////////////
      // Protected Constructors
      ////////////////////////////////////////////////////////////////////////////
      protected SpcfPropertyId(Type owningType,
        String name,
        SpcfPropertyId propertyIdForUniqueId) : base(name)
      {
        // This form requires an id for the unique id; the other constructor leaves it null.
        SpcfParamValidator.CheckIsNotNull(owningType, "owningType",
          SpcfArchitectureModuleEnum.DataAccess.Id);
        SpcfParamValidator.CheckIsNotNull(propertyIdForUniqueId,
          "propertyIdForUniqueId",
          SpcfArchitectureModuleEnum.DataAccess.Id);

        mOwningType = owningType;
        mPropertyIdForUniqueId = propertyIdForUniqueId;
      }

      /// <summary>
      /// Leaves the unique-id property id null.
      /// </summary>
      protected SpcfPropertyId(Type owningType, String name) : base(name)
      {
        SpcfParamValidator.CheckIsNotNull(owningType, "owningType",
          SpcfArchitectureModuleEnum.DataAccess.Id);

        mOwningType = owningType;
      }


      ////////////////////////////////////////////////////////////////////////////
      // Public
      ////////////////////////////////////////////////////////////////////////////

      public Type OwningType
        {
          get
            {
              return mOwningType;
            }
        }

      public SpcfPropertyId PropertyIdForUniqueId
        {
          get
            {
              return mPropertyIdForUniqueId;
            }
        }

      public SpcfPropertyDefinition PropertyDefinition
        {
          get
            {
              // If no metadata is loaded, return an unbound property def
              // we can guarantee uniqueness (so that maps using them as keys
              // don't break).
              if (!SpcfEntityInfo.IsMetadataInitialized())
                {
                  // Note that a null mPropertyDefinition could happen if
                  // we're running in generic DAS mode and/or are using
                  // a datasource subsystem that supports dynamic entity types.
                  // Dynamic entities, though, always have their property definitions
                  // populated.
                  if (mPropertyDefinition == null)
                    {
                      mPropertyDefinition = new SpcfPropertyDefinition();
                      mPropertyDefinition.Name = "Temporary";
                      mPropertyDefinition.SetLookupName(
                        SpcfEntityEnumerations.SpcfPropertyKind.Standard, null, null);
                      mPropertyDefinition.SetPropertyIndex(
                        SpcfMath.RandomInt(Int32.MaxValue),
                        // temporary
                        0,
                        null);
                    }
                }
              else
                {
                  if (mPropertyDefinition == null)
                    {
                      // Presume an incorrectly opened project (either not
                      // opened, or the wrong one opened) as a likely reason
                      // for this exception.
                      throw new SpcfNotInitializedException("Property Definition "
                        + "(was Property ID '" + PropertyIdName
                        + "' initialized?)",
                        SpcfArchitectureModuleEnum.DataAccess.Id);
                    }
                }
              return mPropertyDefinition;
            }

          // Note that an SpcfSpcfPropertyDefinitionId could set this property.
          internal set
            {
              SpcfParamValidator.CheckIsNotNull(value, "propertyDefinition",
                SpcfArchitectureModuleEnum.DataAccess.Id);
              if (mPropertyDefinition != null &&
                SpcfEntityInfo.IsMetadataInitialized() &&
                (!mPropertyDefinition.Equals(value)))
                {
                  throw new SpcfPropertyAlreadySetException("Property Definition",
                    mPropertyDefinition, value);
                }
              else
                {
                  mPropertyDefinition = value;
                }
            }
        }


      public override sealed String InternalName
        {
          get
            {
              return this.PropertyDefinition.LookupName;
            }
        }

      // This include is meant for internal SDAS API use only.
      internal virtual int MetamodelPropertyIndex
        {
          get
            {
              // -1 means no metamodel index; subclasses that have one override this.
              return -1;
            }
        }

      internal Boolean IsPropertyDefinitionSet()
        {
          return mPropertyDefinition != null;
        }
    }
}
