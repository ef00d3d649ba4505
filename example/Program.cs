// Does Grasshopper's part for the plug-in and no more: creates the components, gives them input, wires each output
// to the next input as a canvas wire would, clicks Prepare or Run and prints what the components show.
// Arguments: prepare|run <FluidX3D source folder> <working folder> [interactive]
using System;
using FluidX3D;
using Grasshopper.Kernel;
using GUI;
using Rhino.Geometry;

internal static class Program
{
    private static void Main(string[] args)
    {
        var abl = Solve(new AblFlowCMP(), 5.0, 10.0, 0.1, new Vector3d(1.0, 1.0, 0.0));
        var settings = Solve(new FluidX3DRunSettingsCMP(), 20, 2.0, 1.0, null, args[1], args.Length > 3 && args[3] == "interactive");
        var run = Solve(new FluidX3DRunCMP(), Box(0.0, 0.0, 20.0, 30.0, 40.0), abl.Params.Output[0].VolatileData[0],
            settings.Params.Output[0].VolatileData[0], args[2]);
        run.Params.Input[0].VolatileData.Add(Box(40.0, 10.0, 10.0, 10.0, 15.0));
        ((GH_ToggleParam)run.Params.Input[args[0] == "run" ? 5 : 4]).Click();
        foreach (var component in new GH_Component[] { abl, settings, run })
        {
            Console.WriteLine($"{component.Name}: {component.Message}");
            foreach (GH_RuntimeMessageLevel level in Enum.GetValues(typeof(GH_RuntimeMessageLevel)))
                foreach (string message in component.RuntimeMessages(level))
                    Console.WriteLine($"  {level}: {message}");
        }
        for (int i = 0; i < 3; i++) Console.WriteLine($"{run.Params.Output[i].Name}: {run.Params.Output[i].VolatileData[0]}");
    }

    private static T Solve<T>(T component, params object[] inputs) where T : GH_Component
    {
        for (int i = 0; i < inputs.Length; i++)
            if (inputs[i] != null) component.Params.Input[i].VolatileData.Add(inputs[i]);
        component.ExpireSolution(true);
        return component;
    }

    /// <summary>A box building of w x d x h m standing at (x, y), as quads.</summary>
    private static Mesh Box(double x, double y, double w, double d, double h)
    {
        var mesh = new Mesh();
        foreach (double z in new[] { 0.0, h })
        {
            mesh.Vertices.Add(x, y, z);
            mesh.Vertices.Add(x + w, y, z);
            mesh.Vertices.Add(x + w, y + d, z);
            mesh.Vertices.Add(x, y + d, z);
        }
        mesh.Faces.AddFace(0, 3, 2, 1);
        mesh.Faces.AddFace(4, 5, 6, 7);
        for (int i = 0; i < 4; i++) mesh.Faces.AddFace(i, (i + 1) % 4, (i + 1) % 4 + 4, i + 4);
        return mesh;
    }
}
