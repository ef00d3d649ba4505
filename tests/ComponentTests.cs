using System;
using System.IO;
using System.Threading;
using FluidX3D;
using Grasshopper.Kernel;
using GUI;
using Rhino.Geometry;
using Xunit;

public class ComponentTests : IDisposable
{
    /// <summary>
    /// Climbs four folders from the test binary folder to reach the repository's stubs/FluidX3D.
    /// </summary>
    private static readonly string StandIn = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/FluidX3D"));
    /// <summary>
    /// xUnit builds a new class instance per test, so every test gets its own fresh folder.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
    }

    private static T Solve<T>(T component, params object[] inputs) where T : GH_Component
    {
        for (int i = 0; i < inputs.Length; i++)
            if (inputs[i] != null) component.Params.Input[i].VolatileData.Add(inputs[i]);
        component.ExpireSolution(true);
        return component;
    }

    private static object Output(GH_Component component, int index) => component.Params.Output[index].VolatileData[0];

    /// <summary>The canvas: ABL Flow and Run Settings wired into Run, then the Prepare (4) or Run (5) toggle clicked.</summary>
    private FluidX3DRunCMP Click(int toggle, string source = null, bool interactive = false, bool abl = true, bool buildings = true, bool settings = true, double wind = 1.0)
    {
        var mesh = new Mesh();
        // A quad at z=2 plus a triangle up to z=7 make three STL triangles. With GroundZ 2 the
        // first vertex's z, at byte 84+12+8 = 104, becomes 0.
        foreach (var (x, y, z) in new[] { (0, 0, 2), (4, 0, 2), (4, 4, 2), (0, 4, 2), (0, 0, 7) }) mesh.Vertices.Add(x, y, z);
        mesh.Faces.AddFace(0, 1, 2, 3);
        mesh.Faces.AddFace(0, 1, 4);
        var flow = Solve(new AblFlowCMP(), 6.0, 12.0, 0.2, new Vector3d(wind, 0.0, 0.0));
        // A null leaves that input unwired, so Run falls back or reports an error. Settings inputs
        // are memory, sim seconds, export interval, ground z, source, interactive and window
        // preset.
        var run = Solve(new FluidX3DRunCMP(), buildings ? mesh : null, abl ? Output(flow, 0) : null,
            settings ? Output(Solve(new FluidX3DRunSettingsCMP(), 64, 12.0, 3.0, 2.0, source ?? StandIn, interactive, "1280 x 720"), 0) : null, _dir);
        ((GH_ToggleParam)run.Params.Input[toggle]).Click();
        return run;
    }

    private string Case(string file) => File.ReadAllText(Path.Combine(_dir, "FluidX3D", file));

    private string RunLog()
    {
        string log = Path.Combine(_dir, "FluidX3D", "run.log");
        // Polls for up to 10 s (100 × 100 ms) until the log ends with "}\n", the tail of
        // setup.cpp, then reads whatever is there.
        for (int i = 0; i < 100 && !(File.Exists(log) && File.ReadAllText(log).EndsWith("}\n")); i++) Thread.Sleep(100);
        return File.ReadAllText(log);
    }

    [Fact]
    public void RunSettingsTurnInputsIntoSettings()
    {
        var component = Solve(new FluidX3DRunSettingsCMP(), 64, 12.0, 3.0, 2.5, "/fx3d", true, "1920 x 1080");
        var s = (FluidX3DRunSettings)Output(component, 0);
        Assert.Equal((64, 12.0, 3.0, 2.5, "/fx3d", true, 1920, 1080),
            (s.MemoryMb, s.SimSeconds, s.ExportIntervalSeconds, s.GroundZ, s.SourceDirectory, s.Interactive, s.WindowWidth, s.WindowHeight));
        Assert.Equal("Interactive @ 64MB", component.Message);
        Assert.Empty(component.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
    }

    [Fact]
    public void WindowSizePresets()
    {
        // "Fullscreen" is expected to give 0 × 0; "640 x 480" is expected to leave the 800 × 600
        // defaults.
        foreach (var (preset, width, height) in new[] { ("Fullscreen", 0, 0), ("640 x 480", 800, 600) })
        {
            var s = (FluidX3DRunSettings)Output(Solve(new FluidX3DRunSettingsCMP(), null, null, null, null, null, null, preset), 0);
            Assert.Equal((width, height), (s.WindowWidth, s.WindowHeight));
        }
    }

    [Fact]
    public void PrepareWritesTheCaseAndBuildsTheSolver()
    {
        var run = Click(4);
        // The toggle is expected back at false after the solve, so the next solve doesn't prepare
        // again.
        Assert.Equal(("Prepared", false), (run.Message, run.Params.Input[4].PersistentData));
        Assert.Equal((Path.Combine(_dir, "FluidX3D"), Path.Combine(_dir, "VTK")), (Output(run, 1), Output(run, 2)));
        foreach (string value in new[] { "si_uref=6.0f, si_zref=12.0f, si_z0=0.2f", "float3(1.0f, 0.0f, 0.0f)", "64u)", "units.t(12.0f)", "units.t(3.0f)", $"(\"{_dir}/VTK/\")" })
            Assert.Contains(value, Case("setup.cpp"));
        // Expected with \n line endings: BENCHMARK commented out, the two boundary and subgrid
        // switches on, and INTERACTIVE_GRAPHICS off for a batch case.
        Assert.Contains("//#define BENCHMARK\n#define EQUILIBRIUM_BOUNDARIES\n#define SUBGRID\n//#define INTERACTIVE_GRAPHICS", Case("defines.hpp"));
        var stl = File.ReadAllBytes(Path.Combine(_dir, "FluidX3D", "buildings.stl"));
        Assert.Equal((84 + 3 * 50, 3u, 0f), (stl.Length, BitConverter.ToUInt32(stl, 80), BitConverter.ToSingle(stl, 104)));
        Assert.True(File.Exists(Path.Combine(_dir, "FluidX3D", "solver", "bin", "FluidX3D")));
    }

    [Fact]
    public void PrepareFallsBackOnDefaults()
    {
        // With Run Settings unwired, the test expects the source folder to come from this
        // variable, which is cleared after the click.
        Environment.SetEnvironmentVariable("EDDY_FLUIDX3D_SOURCE", StandIn);
        Assert.Equal("Prepared", Click(4, settings: false, wind: 0.0).Message);
        Environment.SetEnvironmentVariable("EDDY_FLUIDX3D_SOURCE", null);
        Assert.Contains("1000u)", Case("setup.cpp"));
        // A zero wind vector is expected to become (0, -1, 0) in setup.cpp.
        Assert.Contains("float3(0.0f, -1.0f, 0.0f)", Case("setup.cpp"));
    }

    [Fact]
    public void RunErrorPaths()
    {
        // Without a mesh, the test expects no message and no case folder at all.
        var noBuildings = Click(4, buildings: false);
        Assert.Null(noBuildings.Message);
        Assert.False(Directory.Exists(Path.Combine(_dir, "FluidX3D")));
        Assert.Contains("Connect an 'ABL Flow' component", Click(4, abl: false).RuntimeMessages(GH_RuntimeMessageLevel.Error)[0]);
        // An absent source tree is expected to raise both a warning and an error that name the
        // folder.
        var missing = Click(4, source: "/no/fx3d");
        Assert.Contains("looked in: /no/fx3d", missing.RuntimeMessages(GH_RuntimeMessageLevel.Warning)[0]);
        Assert.Contains("/no/fx3d", missing.RuntimeMessages(GH_RuntimeMessageLevel.Error)[0]);
    }

    [Fact]
    public void RunLaunchesTheBuiltSolver()
    {
        var run = Click(5);
        Assert.Equal(("Launched", false), (run.Message, run.Params.Input[5].PersistentData));
        Assert.Contains("switches on: FP16S EQUILIBRIUM_BOUNDARIES SUBGRID\n#include \"setup.hpp\"", RunLog());
        Assert.Contains("si_uref=6.0f", RunLog());
    }

    [Fact]
    public void InteractiveSetsTheWindowAndExportsNoVtk()
    {
        Assert.Equal("Interactive", Click(5, interactive: true).Message);
        Assert.Contains("width = 1280u; height = 720u;", Case("solver/src/graphics.cpp"));
        Assert.Contains("SUBGRID INTERACTIVE_GRAPHICS\n", RunLog());
    }
}
