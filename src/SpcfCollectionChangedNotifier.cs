namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity
{
    using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Util.Collection;

  
    
    #region SpcfCollectionChangedNotifier
    /// <summary>
    /// This object connects a monitored value collection to its owning entity and carries the
    /// property definition that identifies which collection changed.
    /// </summary>
    internal sealed class SpcfCollectionChangedNotifier : ISpcfCollectionChangedNotifier
    {
        #region Variables

        private SpcfEntityCommon mEntityCommon;

        /// <summary>
        /// PropertyDefinition of the container that is raising this OnCollectionChanged event.
        /// </summary>
        internal SpcfAbstractPropertyDefinition mPropertyDefinition;

        #endregion Variables

        #region Constructor
        /// <summary>
        /// Neither argument is checked here, so a null entity only fails later, when a change is
        /// reported.
        /// </summary>
        internal SpcfCollectionChangedNotifier(SpcfEntityCommon entityCommon, SpcfAbstractPropertyDefinition propertyDefinition)
        {            
            mEntityCommon = entityCommon;
            mPropertyDefinition = propertyDefinition;
        }
        #endregion Constructor

        #region Methods

        /// <summary>
        /// Informs the owing entity about a change to the value collection it is monitoring.
        /// </summary>
        public void OnCollectionChanged()
        {
            // Passing the stored definition lets the entity tell apart changes coming from
            // different collections it watches.
            mEntityCommon.OnCollectionChanged(mPropertyDefinition);
        }
        #endregion Methods
    } // End of SpcfCollectionChangedNotifier
    #endregion SpcfCollectionChangedNotifier
}
