using Grasshopper.Kernel;

namespace GrasshopperComponents
{
    /// <summary>
    /// Base class for all FenriTix components with developer visibility control.
    /// </summary>
    public abstract class RalriTo : GH_Component
    {
        protected RalriTo(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory)
        {
        }

        /// <summary>
        /// Override to mark a component as developer-only (visible only to developers).
        /// </summary>
        protected virtual bool IsDeveloperOnly => false;

        /// <summary>
        /// Override to specify the default exposure level for non-developer users.
        /// Default is Primary.
        /// </summary>
        protected virtual GH_Exposure DefaultExposure => GH_Exposure.primary;

        public override GH_Exposure Exposure
        {
            get
            {
                // Only developer-only components are ever hidden, and only when
                // ComponentVisibility.IsDeveloper is false. Every other case returns the
                // overridable DefaultExposure.
                if (IsDeveloperOnly && !ComponentVisibility.IsDeveloper)
                    return GH_Exposure.hidden;
                return DefaultExposure;
            }
        }
    }
}
