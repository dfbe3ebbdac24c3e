using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace GrasshopperComponents
{
    /// <summary>
    /// Base class for all FenriTix parameters with developer visibility control.
    /// </summary>
    public abstract class RenleDorParam<T> : GH_Param<T> where T : class, IGH_Goo
    {
        protected RenleDorParam(
            string name,
            string nickname,
            string description,
            string category,
            string subCategory,
            GH_ParamAccess access)
            : base(name, nickname, description, category, subCategory, access)
        {
        }

        /// <summary>
        /// When true, the parameter is hidden for non-developer users.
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
                // This follows the same rule as RalriTo. The parameter is hidden only
                // when it is developer-only and the current user is not a developer. Otherwise
                // DefaultExposure is returned unchanged.
                if (IsDeveloperOnly && !ComponentVisibility.IsDeveloper)
                    return GH_Exposure.hidden;
                return DefaultExposure;
            }
        }
    }
}
