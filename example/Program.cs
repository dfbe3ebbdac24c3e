// The start: does the host's part and no more. It loads the plug-in as Grasshopper does, lists what it
// finds, then solves one short chain on made-up input through the stand-in SDK (see README).
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using GrasshopperComponents;
using GrasshopperComponents.Components.Solar;
using GrasshopperComponents.Components.Utils;
using Rhino.Geometry;

internal static class Program
{
    private static int Main()
    {
        // Load: the GH_AssemblyInfo subclass, then every public component and parameter type.
        var assembly = Assembly.Load("GrasshopperComponents");
        var types = assembly.GetExportedTypes().Where(t => !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null).ToList();
        var info = (GH_AssemblyInfo)Activator.CreateInstance(types.Single(t => typeof(GH_AssemblyInfo).IsAssignableFrom(t)));
        Console.WriteLine($"{info.Name} {info.Version} by {info.AuthorName}");
        foreach (var type in types.Where(t => typeof(GH_DocumentObject).IsAssignableFrom(t)).OrderBy(t => t.Name))
        {
            var obj = (GH_DocumentObject)Activator.CreateInstance(type);
            Console.WriteLine($"  {obj.Name} [{obj.Category} / {obj.SubCategory}] {obj.Exposure}");
        }

        // Solve: Sun Vector SunCalc -> Create Context -> Create Windows -> Window Insolation (units: mm).
        var sunCalc = Solve(new SunVectorSunCalcComponent(), 55.75, 4, 22, 10);
        var config = sunCalc.Params.Output[1].VolatileData.AllData()[0];

        var house = Rectangle(0, 0, 20000, 10000);
        var block = Rectangle(0, -25000, 20000, -15000);
        var context = Solve(new CreateContextComponent(), new[] { house, block }, new[] { 9000.0, 30000.0 }, null);
        var meshes = context.Params.Output[0].VolatileData.AllData();

        var windows = Solve(new CreateWindowsComponent(), meshes[0], config);
        var southWindow = windows.Params.Output[0].VolatileData.AllData().First();
        Solve(new WindowInsolationComponent(), meshes, southWindow, config, false);
        return 0;
    }

    private static Curve Rectangle(double x0, double y0, double x1, double y1) =>
        new PolylineCurve(new Polyline(new[] { new Point3d(x0, y0, 0), new Point3d(x1, y0, 0), new Point3d(x1, y1, 0), new Point3d(x0, y1, 0), new Point3d(x0, y0, 0) }));

    // Feeds each input (a list for IEnumerable values, nothing for null), solves once and prints the results.
    private static GH_Component Solve(GH_Component component, params object[] inputs)
    {
        for (int i = 0; i < inputs.Length; i++)
        {
            if (inputs[i] is IEnumerable list && !(inputs[i] is string))
                component.Params.Input[i].AddVolatileDataList(new GH_Path(0), list);
            else if (inputs[i] != null)
                component.Params.Input[i].AddVolatileData(new GH_Path(0), 0, inputs[i]);
        }

        component.ComputeData();
        Console.WriteLine();
        Console.WriteLine($"== {component.Name}");
        foreach (var output in component.Params.Output)
        {
            var data = output.VolatileData.AllData();
            var shown = string.Join(", ", data.Take(4).Select(d => d?.ToString().Replace(Environment.NewLine, " | ")));
            Console.WriteLine($"  {output.Name} ({data.Count}): {shown}{(data.Count > 4 ? ", ..." : "")}");
        }
        foreach (GH_RuntimeMessageLevel level in Enum.GetValues(typeof(GH_RuntimeMessageLevel)))
            foreach (var message in component.RuntimeMessages(level))
                Console.WriteLine($"  {level}: {message}");
        return component;
    }
}
