using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;

/// <summary>The host's part, for the example and the tests: feed a component's inputs, solve it once, read what it gave.</summary>
internal static class Host
{
    /// <summary>Feeds each input (IEnumerable as a list, null as nothing), solves once, returns the component.</summary>
    public static T Solve<T>(T component, params object[] inputs) where T : GH_Component
    {
        for (int i = 0; i < inputs.Length; i++)
        {
            if (inputs[i] is IEnumerable list && !(inputs[i] is string))
                component.Params.Input[i].AddVolatileDataList(new GH_Path(0), list);
            else if (inputs[i] != null)
                component.Params.Input[i].AddVolatileData(new GH_Path(0), 0, inputs[i]);
        }
        component.ComputeData();
        return component;
    }

    public static List<object> Out(this GH_Component component, int index) =>
        component.Params.Output[index].VolatileData.AllData();

    public static List<TItem> Out<TItem>(this GH_Component component, int index) =>
        component.Out(index).Cast<TItem>().ToList();

    public static IList<string> Errors(this GH_Component component) =>
        component.RuntimeMessages(GH_RuntimeMessageLevel.Error);

    public static IList<string> Warnings(this GH_Component component) =>
        component.RuntimeMessages(GH_RuntimeMessageLevel.Warning);

    /// <summary>A closed rectangle polyline curve in World XY.</summary>
    public static Curve Rectangle(double x0, double y0, double x1, double y1) =>
        new PolylineCurve(new Polyline(new[]
        {
            new Point3d(x0, y0, 0), new Point3d(x1, y0, 0), new Point3d(x1, y1, 0), new Point3d(x0, y1, 0), new Point3d(x0, y0, 0)
        }));
}
