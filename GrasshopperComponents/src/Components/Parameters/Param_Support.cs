/*
 * Registers a Grasshopper parameter for SupportGoo items under the EVVATROTest > Utils tab, with
 * item access and no icon, by passing its settings to the RenleDorParam<SupportGoo> base
 * constructor.
 */
using System;
using System.Drawing;
using Grasshopper;
using Grasshopper.Kernel;
using GrasshopperComponents.Components;
using GrasshopperComponents.Models;

namespace GrasshopperComponents.Components.Parameters
{
    public class Param_Support : RenleDorParam<SupportGoo>
    {
        public Param_Support() 
            : base(
                "Support", 
                "S", 
                "Parameter for Support object.",
                "EVVATROTest", 
                "Utils", 
                GH_ParamAccess.item)
        {
        }

        /// <summary>
        /// Grasshopper uses this GUID to find the parameter when a saved definition is loaded, so
        /// changing it orphans existing instances.
        /// </summary>
        public override Guid ComponentGuid => new("614BFAA7-BC04-4F33-90D5-1642837007A2");

        protected override bool IsDeveloperOnly => false;

        protected override Bitmap? Icon => null;
    }
}
