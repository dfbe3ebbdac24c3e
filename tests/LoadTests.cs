/*
 * Loads the plugin the way Grasshopper does, reflecting over its assembly for the assembly info
 * and each concrete document object with a public parameterless constructor, then checks names,
 * ids, categories and menu exposure. The developer-only test loads the objects in separate
 * application domains with the CALVINIX_DEVELOPER environment variable unset and set, and compares
 * the exposure levels each load reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using GrasshopperComponents;
using Xunit;

namespace Tests
{
    public class LoadTests
    {
        // What the host does on load: every public component and parameter type with a public parameterless constructor.
        private static GH_DocumentObject[] LoadObjects() =>
            typeof(CalviNixUpdateInfo).Assembly.GetExportedTypes()
                .Where(t => !t.IsAbstract && typeof(GH_DocumentObject).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null)
                .Select(t => (GH_DocumentObject)Activator.CreateInstance(t))
                .ToArray();

        [Fact]
        public void PluginLoadsEveryComponentAndParameterWithItsOwnGuid()
        {
            // Single throws unless exactly one exported type derives from GH_AssemblyInfo.
            var info = (GH_AssemblyInfo)Activator.CreateInstance(typeof(CalviNixUpdateInfo).Assembly.GetExportedTypes()
                .Single(t => typeof(GH_AssemblyInfo).IsAssignableFrom(t)));
            Assert.Equal("CalviNix", info.Name);
            // The reported version must follow the assembly version.
            Assert.Equal(typeof(CalviNixUpdateInfo).Assembly.GetName().Version.ToString(), info.Version);
            Assert.NotNull(info.Icon);

            var objects = LoadObjects();
            // Adding or removing a public component or parameter type changes this count.
            Assert.Equal(23, objects.Length);
            // Any duplicate ComponentGuid would shrink the distinct count.
            Assert.Equal(objects.Length, objects.Select(o => o.ComponentGuid).Distinct().Count());
            Assert.All(objects, o => Assert.False(string.IsNullOrEmpty(o.Category) || string.IsNullOrEmpty(o.SubCategory)));
        }

        [Fact]
        public void DeveloperOnlyObjectsAreHiddenUnlessTheDeveloperFlagIsSet()
        {
            var developerOnly = new[]
            {
                "GridJsonToMeshComponent", "GridJsonToVoxelMeshComponent", "GridToVoxelMeshComponent",
                "SetGridHeightsByIdsComponent", "SunMeshCellIntersectionComponent", "SunVectorMeshComponent"
            };
            // Sorted by name before comparing, since reflection does not fix type order.
            Assert.Equal(developerOnly, ExposuresOnLoad(null).Where(e => e.Value == GH_Exposure.hidden).Select(e => e.Key).OrderBy(n => n));

            var shown = ExposuresOnLoad("1");
            // With the flag set nothing is hidden and developer-only objects get a visible level.
            Assert.DoesNotContain(GH_Exposure.hidden, shown.Values);
            Assert.Equal(GH_Exposure.secondary, shown["SliceBrepComponent"]);
            Assert.Equal(GH_Exposure.primary, shown["SunVectorMeshComponent"]);
        }

        // The flag is read once per load, so each load runs in a fresh application domain.
        private static Dictionary<string, GH_Exposure> ExposuresOnLoad(string flag)
        {
            // Set before the domain is created so the load inside it reads the flag.
            Environment.SetEnvironmentVariable("CALVINIX_DEVELOPER", flag);
            var domain = AppDomain.CreateDomain("load", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // StoreExposures runs inside the new domain and leaves its dictionary under a key;
                // GetData carries it back across the domain boundary.
                domain.DoCallBack(StoreExposures);
                return (Dictionary<string, GH_Exposure>)domain.GetData("exposures");
            }
            finally
            {
                // Done in finally so later tests see a default load even if the callback throws.
                AppDomain.Unload(domain);
                Environment.SetEnvironmentVariable("CALVINIX_DEVELOPER", null);
            }
        }

        /// <summary>
        /// Keyed by short type name; ToDictionary throws if two types share one.
        /// </summary>
        private static void StoreExposures() =>
            AppDomain.CurrentDomain.SetData("exposures", LoadObjects().ToDictionary(o => o.GetType().Name, o => o.Exposure));
    }
}
