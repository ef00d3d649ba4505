/*
 * Writes one FluidX3D atmospheric-boundary-layer case folder: a setup.cpp generated from
 * FluidX3DAblSettings, a defines.hpp copied from the installed source with five switches forced on
 * or off, launch scripts for sh, macOS double-click and Windows, and a README. The scripts copy
 * the source tree into solver/, overlay the two generated files, compile, and start the binary.
 * The generated setup derives a log-law friction velocity from the reference wind, voxelizes the
 * STL buildings centred in the domain, and in batch mode writes velocity VTK files at each export
 * interval. Prepare returns every path it wrote in a FluidX3DAblPrepareResult.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace FluidX3D
{
    /// <summary>Writes a FluidX3D ABL case: setup.cpp, defines.hpp, build/run scripts, README.</summary>
    public static class FluidX3DAblWorkflow
    {
        /// <summary>Where the 'Install Engines' component puts FluidX3D's source tree.</summary>
        public static string GetDefaultSourceDirectory() =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Eddy3D", "Engines", "FluidX3D");

        /// <summary>True when dir holds what a case's build needs: src/defines.hpp and the platform's build file.</summary>
        public static bool IsValidSourceDirectory(string dir) =>
            File.Exists(Path.Combine(dir, "src", "defines.hpp")) &&
            File.Exists(Path.Combine(dir, RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? "FluidX3D.sln" : "makefile"));

        /// <summary>
        /// sourceDirectory must hold src/defines.hpp, or reading it throws after setup.cpp is
        /// already written; existing case files are overwritten each call.
        /// </summary>
        public static FluidX3DAblPrepareResult Prepare(FluidX3DAblSettings s, string caseRoot, string exportDirectory, string sourceDirectory)
        {
            // launch.sh and launch.bat change to the parent of their own folder, so the scripts
            // folder must stay directly under caseRoot for the relative setup.cpp, defines.hpp and
            // solver paths to resolve.
            string scripts = Path.Combine(caseRoot, "scripts");
            var r = new FluidX3DAblPrepareResult
            {
                CaseRoot = caseRoot,
                SetupPath = Path.Combine(caseRoot, "setup.cpp"),
                DefinesPath = Path.Combine(caseRoot, "defines.hpp"),
                ExportDirectory = exportDirectory,
                ScriptsDirectory = scripts,
                LaunchScriptPath = Path.Combine(scripts, "launch.sh"),
                CommandScriptPath = Path.Combine(scripts, "launch.command"),
                BatchScriptPath = Path.Combine(scripts, "launch.bat"),
                ReadmePath = Path.Combine(caseRoot, "README.md")
            };
            // Creating both folders before writing means a fresh case root needs no earlier setup.
            Directory.CreateDirectory(scripts);
            Directory.CreateDirectory(exportDirectory);

            // Each path becomes a quoted C++ string with forward slashes, joined into the
            // initializer list, e.g. C:\case\buildings.stl gives "C:/case/buildings.stl".
            string stlFiles = string.Join(", ", s.BuildingStlFiles.Select(f => $"\"{CppPath(f)}\""));
            // The $$ raw string keeps single braces as C++ braces and interpolates only {{...}}.
            // With Uref 6, Zref 12, z0 0.2 the friction velocity is 0.41*6/ln(61) ≈ 0.60 m/s.
            // set_m_kg_s pairs Nx cells with Lx and lattice speed 0.1 with the log-law speed at
            // the domain top. Meshes are centred on the domain by their joint footprint and raised
            // half a cell above the solid ground layer; the profile is sampled at cell centres
            // (z-0.5). Edge cells are flagged TYPE_E after their velocity is set, so they hold the
            // inflow profile. The batch loop runs in chunks of at least one step, writing VTK
            // after each, so 12 s at 3 s intervals gives four exports.
            File.WriteAllText(r.SetupPath, $$"""
                #include "setup.hpp"

                void main_setup() { // ABL wind around buildings
                	const float si_Lx={{F(s.DomainLx)}}f, si_Ly={{F(s.DomainLy)}}f, si_Lz={{F(s.DomainLz)}}f; // box [m]
                	const uint3 lbm_N = resolution(float3(si_Lx, si_Ly, si_Lz), {{s.MemoryMb}}u);
                	const float si_uref={{F(s.Uref)}}f, si_zref={{F(s.Zref)}}f, si_z0={{F(s.Z0)}}f;
                	const float si_nu=1.48E-5f, si_rho=1.225f; // air
                	const float si_ustar = 0.41f*si_uref/log((si_zref+si_z0)/si_z0); // log law U(z) = u*/k ln((z+z0)/z0)
                	units.set_m_kg_s((float)lbm_N.x, 0.1f, 1.0f, si_Lx, si_ustar/0.41f*log((si_Lz+si_z0)/si_z0), si_rho);
                	LBM lbm(lbm_N, 1u, 1u, 1u, units.nu(si_nu));
                	const float3 dir = normalize(float3({{F(s.FlowDirectionX)}}f, {{F(s.FlowDirectionY)}}f, 0.0f));
                	const vector<string> stl_files = { {{stlFiles}} };
                	vector<Mesh*> meshes;
                	float xmin=1E9f, xmax=-1E9f, ymin=1E9f, ymax=-1E9f;
                	for(const string& file : stl_files) { // real size and places
                		Mesh* mesh = read_stl(file, units.x(1.0f));
                		xmin = fmin(xmin, mesh->pmin.x); xmax = fmax(xmax, mesh->pmax.x); ymin = fmin(ymin, mesh->pmin.y); ymax = fmax(ymax, mesh->pmax.y);
                		meshes.push_back(mesh);
                	}
                	for(Mesh* mesh : meshes) { // centred, z = 0 on the ground
                		mesh->translate(float3(lbm.center().x-0.5f*(xmin+xmax), lbm.center().y-0.5f*(ymin+ymax), 0.5f));
                		lbm.voxelize_mesh_on_device(mesh);
                	}
                	const uint Nx=lbm.get_Nx(), Ny=lbm.get_Ny(), Nz=lbm.get_Nz(); parallel_for(lbm.get_N(), [&](ulong n) { uint x=0u, y=0u, z=0u; lbm.coordinates(n, x, y, z);
                		if(z==0u) { lbm.flags[n] = TYPE_S; return; } // ground
                		const float u = units.u(si_ustar/0.41f*log((units.si_x((float)z-0.5f)+si_z0)/si_z0));
                		if(lbm.flags[n]!=TYPE_S) { lbm.u.x[n] = u*dir.x; lbm.u.y[n] = u*dir.y; }
                		if(x==0u||x==Nx-1u||y==0u||y==Ny-1u||z==Nz-1u) lbm.flags[n] = TYPE_E; // sides and top
                	});
                #ifndef INTERACTIVE_GRAPHICS
                	const ulong lbm_T = units.t({{F(s.SimSeconds)}}f), lbm_dt = max(units.t({{F(s.ExportIntervalSeconds)}}f), (ulong)1u);
                	lbm.run(0u, lbm_T);
                	while(lbm.get_t()<lbm_T) {
                		lbm.run(min(lbm_dt, lbm_T-lbm.get_t()), lbm_T);
                		lbm.u.write_device_to_vtk("{{CppPath(exportDirectory)}}/");
                	}
                #else // INTERACTIVE_GRAPHICS
                	lbm.graphics.visualization_modes = VIS_FLAG_SURFACE|VIS_Q_CRITERION;
                	lbm.run();
                #endif // INTERACTIVE_GRAPHICS
                }

                """);

            // Derived from the installed defines.hpp, which holds far more than these switches.
            string defines = File.ReadAllText(Path.Combine(sourceDirectory, "src", "defines.hpp"));
            // With Multiline, ^ matches at each line start. The pattern takes an optional leading
            // // and surrounding blanks before "#define NAME" (NAME as a whole word) and rewrites
            // the line as "#define NAME" or "//#define NAME", dropping indentation. A switch
            // absent from the file is not added.
            foreach (var (name, on) in new[] { ("BENCHMARK", false), ("FP16S", true), ("EQUILIBRIUM_BOUNDARIES", true), ("SUBGRID", true), ("INTERACTIVE_GRAPHICS", s.Interactive) })
                defines = Regex.Replace(defines, $@"^[ \t]*(//)?[ \t]*#define {name}\b", (on ? "" : "//") + "#define " + name, RegexOptions.Multiline);
            // Written beside setup.cpp, not into the source tree; the build scripts copy both into
            // solver/src.
            File.WriteAllText(r.DefinesPath, defines);

            // FluidX3D's X11 window takes the display's size: the build sets the chosen size in its own copy.
            string windowSize = s.Interactive && s.WindowWidth > 0 && s.WindowHeight > 0
                ? $"sed -i.orig '/fallback if Xrandr fails/i\\\n\twidth = {s.WindowWidth}u; height = {s.WindowHeight}u; // window size set by this case\n' solver/src/graphics.cpp || exit 1"
                : "";
            // With no argument both the build block and the final exec run, "build" skips the
            // exec, and "run" skips the build. The sed line, present only for an interactive case
            // with both sizes positive, inserts the size before the line containing "fallback if
            // Xrandr fails" in solver's copy, keeping a .orig file; otherwise that line is blank.
            // chmod is needed because File.WriteAllText sets no execute bit, so launch.command
            // only becomes double-clickable after a first build.
            File.WriteAllText(r.LaunchScriptPath, $"""
                #!/bin/sh
                # "build" compiles FluidX3D's source with this case's setup.cpp and defines.hpp in solver/, "run" starts it, no argument does both.
                cd "$(dirname "$0")/.." || exit 1
                if [ "$1" != run ]; then
                	rm -rf solver && cp -R '{sourceDirectory}' solver && cp setup.cpp defines.hpp solver/src/ || exit 1
                	{windowSize}
                	case "$(uname)" in Darwin) target=macOS ;; *) target={(s.Interactive ? "Linux-X11" : "Linux")} ;; esac
                	make -C solver $target || exit 1
                	chmod +x scripts/launch.command
                fi
                [ "$1" = build ] || exec solver/bin/FluidX3D

                """);
            // Not interpolated; it calls launch.sh without an argument, so it builds and then
            // runs.
            File.WriteAllText(r.CommandScriptPath, """
                #!/bin/sh
                # Double-click (macOS) to build and run this case.
                exec sh "$(dirname "$0")/launch.sh"

                """);
            // Lines are converted to CRLF after interpolation, so cmd reads the whole file with
            // Windows line endings. "run" jumps past the build, and no window-size edit is made.
            // %~dp0.. is the case root.
            File.WriteAllText(r.BatchScriptPath, $"""
                @echo off
                rem As launch.sh, with Visual Studio's msbuild; the interactive window is full screen on Windows.
                cd /d "%~dp0.."
                if "%1"=="run" goto run
                if exist solver rmdir /s /q solver
                xcopy /e /i /q /y "{sourceDirectory}" solver >nul || exit /b 1
                copy /y setup.cpp solver\src\ >nul && copy /y defines.hpp solver\src\ >nul || exit /b 1
                msbuild solver\FluidX3D.sln /p:Configuration=Release /p:Platform=x64 || exit /b 1
                :run
                if not "%1"=="build" solver\bin\FluidX3D.exe

                """.Replace("\n", "\r\n"));
            // The README's second line switches between the interactive and batch descriptions on
            // s.Interactive.
            File.WriteAllText(r.ReadmePath, $"""
                # FluidX3D ABL case
                Wind {F(s.Uref)} m/s at {F(s.Zref)} m (z0 {F(s.Z0)} m) along ({F(s.FlowDirectionX)}, {F(s.FlowDirectionY)}) around {string.Join(", ", s.BuildingStlFiles)}.
                {(s.Interactive ? "Interactive: FluidX3D's own window, no VTK." : $"Batch: {F(s.SimSeconds)} s, velocity VTK every {F(s.ExportIntervalSeconds)} s into {exportDirectory}.")}
                scripts/launch.sh (launch.bat on Windows) `build` compiles {sourceDirectory} with setup.cpp and defines.hpp in solver/, `run` starts it; no argument, or launch.command on macOS, does both.

                """);
            return r;
        }

        /// <summary>
        /// Rounding through float first makes the text equal the C++ float literal. Invariant
        /// culture keeps a dot as the decimal separator, and at least one decimal is kept: 6 gives
        /// "6.0" and 0.2 gives "0.2".
        /// </summary>
        private static string F(double value) => ((float)value).ToString("0.0#######", CultureInfo.InvariantCulture);

        /// <summary>
        /// Forward slashes keep Windows paths from reading as C++ escape sequences, e.g. C:\w\VTK
        /// becomes C:/w/VTK.
        /// </summary>
        private static string CppPath(string path) => path.Replace('\\', '/');
    }
}
