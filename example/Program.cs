// The start: does the host's part and no more. It loads the plug-in as Grasshopper does, lists what it
// finds, then solves one short chain on made-up input through the stand-in SDK (see README).
using System;
using System.Linq;
using System.Reflection;
using Grasshopper.Kernel;
using GrasshopperComponents.Components.Solar;
using GrasshopperComponents.Components.Utils;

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
        var config = sunCalc.Out(1)[0];

        var house = Host.Rectangle(0, 0, 20000, 10000);
        var block = Host.Rectangle(0, -25000, 20000, -15000);
        var context = Solve(new CreateContextComponent(), new[] { house, block }, new[] { 9000.0, 30000.0 }, null);
        var meshes = context.Out(0);

        var windows = Solve(new CreateWindowsComponent(), meshes[0], config);
        var southWindow = windows.Out(0).First();
        Solve(new WindowInsolationComponent(), meshes, southWindow, config, false);
        return 0;
    }

    // Solves through the host's part, then prints each output and message.
    private static GH_Component Solve(GH_Component component, params object[] inputs)
    {
        Host.Solve(component, inputs);
        Console.WriteLine();
        Console.WriteLine($"== {component.Name}");
        for (int i = 0; i < component.Params.Output.Count; i++)
        {
            var data = component.Out(i);
            var shown = string.Join(", ", data.Take(4).Select(d => d?.ToString().Replace(Environment.NewLine, " | ")));
            Console.WriteLine($"  {component.Params.Output[i].Name} ({data.Count}): {shown}{(data.Count > 4 ? ", ..." : "")}");
        }
        foreach (GH_RuntimeMessageLevel level in Enum.GetValues(typeof(GH_RuntimeMessageLevel)))
            foreach (var message in component.RuntimeMessages(level))
                Console.WriteLine($"  {level}: {message}");
        return component;
    }
}
