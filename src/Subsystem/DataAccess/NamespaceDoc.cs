using Intuit.Jalrato.Foundations.Subsystem.DataAccess.Entity;

namespace Intuit.Jalrato.Foundations.Subsystem.DataAccess
{
    /// <summary>
    /// The JALRATO Data Access Subsystem (SDAS) entity subsystem contains the code
    /// necessary to create an object-like factory for commonly used JALRATO data
    /// objects, the JALRATO Business Entity Types (SBETs).  The foundations
    /// generic data access subsystem contains classes that enable an
    /// application to create these SBETs without overly specific (as entity
    /// subsystems have properties that are only relevant to an SBET) entity
    /// subsystem code.
    /// </summary>
    internal class NamespaceDoc
    {
        /// <summary>
        /// This type exists only to carry the namespace summary above and holds no behaviour.
        /// </summary>
        public NamespaceDoc()
        {
        }
    }
}
