/*
 * Identifies a dynamic specialization property. The constructor hands the name to the base class
 * and computes a lookup name from it once. InternalName returns that lookup name, and ToString
 * shows it next to PropertyIdName.
 */
using Intuit.Jalrato.Foundations.Portability;



namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity
{
    public
    sealed
    class SpcfDynamicPropertyId
    :
        SpcfBasicDynamicPropertyId
    {
        public
        override
        string
        ToString()
        {
            return
            (
                    "Dynamic Specialization Property ID: '"
                +   PropertyIdName
                +   "', internal name '"
                +   mInternalName
                +   "'"
            );
        }


        public
        SpcfDynamicPropertyId
        (
                string      name
        )
        :
            base (name)
            {
                // Computed once at construction, so every InternalName call returns the same
                // string without recomputing it.
                mInternalName =
                        SpcfEntityNamesAndTypes
                        .CreateDynamicSpecializationPropertyLookupName (name);
            }


        #region Local

        string  mInternalName;

        #endregion // Local

        public
        sealed
        override
        string
        InternalName
        {
            get
            {
                return mInternalName;
            }
        }


    }
}
