/*
 * Resolves the case folder (FluidX3D) and export folder (VTK) under the working directory. When
 * preparing, it checks for a source tree, writes the building mesh as binary STL and maps the
 * inputs onto FluidX3DAblSettings for FluidX3DAblWorkflow.Prepare. It then runs the generated
 * build script to completion and, if a run was asked for, starts the run script without waiting.
 * Status text and both folder paths come back as a tuple, and failures arrive as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Rhino.Geometry;

namespace FluidX3D
{
    /// <summary>Prepares a FluidX3D ABL case for the Run component, builds its solver and, when asked, launches it.</summary>
    public static class FluidX3DCaseRunner
    {
        /// <summary>
        /// runRequested only has effect when prepareRequested is also true, since the run needs the
        /// freshly built solver.
        /// </summary>
        public static (string Status, string CaseRoot, string ExportDirectory) Execute(
            Mesh building, double uref, double zref, double z0, double flowDirectionX, double flowDirectionY,
            string workingDirectory, FluidX3DRunSettings settings, bool prepareRequested, bool runRequested)
        {
            string baseDir = Path.GetFullPath(Fx3dDirs.ResolveWorkingDirectory(workingDirectory));
            string caseRoot = Path.Combine(baseDir, "FluidX3D"), exportDirectory = Path.Combine(baseDir, "VTK");
            // Without Prepare nothing touches the disk: empty status, paths only.
            if (!prepareRequested) return ("", caseRoot, exportDirectory);
            // source receives the folder that was checked, so the exception names the place looked
            // in.
            if (!FluidX3DRunCMP.IsSourceInstalled(settings.SourceDirectory, out string source))
                throw new DirectoryNotFoundException($"No FluidX3D source tree in {source}.");

            Directory.CreateDirectory(caseRoot);
            string stl = Path.Combine(caseRoot, "buildings.stl");
            // Lowering by GroundZ puts the ground at z=0, where setup.cpp places its solid floor.
            WriteBinaryStl(building, stl, settings.GroundZ);
            var ablSettings = new FluidX3DAblSettings
            {
                Uref = uref, Zref = zref, Z0 = z0,
                FlowDirectionX = flowDirectionX, FlowDirectionY = flowDirectionY,
                MemoryMb = settings.MemoryMb,
                WindowWidth = settings.WindowWidth, WindowHeight = settings.WindowHeight,
                Interactive = settings.Interactive,
                SimSeconds = settings.SimSeconds, ExportIntervalSeconds = settings.ExportIntervalSeconds
            };
            ablSettings.BuildingStlFiles.Add(stl);
            var prepared = FluidX3DAblWorkflow.Prepare(ablSettings, caseRoot, exportDirectory, Path.GetFullPath(source));

            string buildLog = Path.Combine(caseRoot, "build.log");
            // This blocks the solve for the whole compile; a non-zero exit throws and leaves
            // build.log for inspection.
            using (var build = StartScript(prepared, "build", buildLog))
            {
                build.WaitForExit();
                if (build.ExitCode != 0) throw new InvalidOperationException($"Building the FluidX3D solver failed; see {buildLog}");
            }
            string status = $"Solver built in {caseRoot}/solver/bin; build output: {buildLog}";
            if (!runRequested) return (status, caseRoot, exportDirectory);

            // Grasshopper does not wait on the solver: its output goes to a log file in the case.
            string runLog = Path.Combine(caseRoot, "run.log");
            // Disposing only releases the process handle; the solver keeps running with its output
            // redirected to run.log by the shell.
            StartScript(prepared, "run", runLog).Dispose();
            return ($"{status}\nSolver launched; its output goes to {runLog}", caseRoot, exportDirectory);
        }

        /// <summary>Runs the case's script for this platform with its output in log.</summary>
        private static Process StartScript(FluidX3DAblPrepareResult prepared, string mode, string log)
        {
            // The shell does the redirection, merging stderr into the log. cmd /c strips the
            // outermost pair of quotes, hence the extra pair around the whole command.
            var start = RuntimeInformation.IsOSPlatform(OSPlatform.Windows)
                ? new ProcessStartInfo("cmd.exe", $"/c \"\"{prepared.BatchScriptPath}\" {mode} > \"{log}\" 2>&1\"")
                : new ProcessStartInfo("/bin/sh", $"-c \"sh '{prepared.LaunchScriptPath}' {mode} > '{log}' 2>&1\"");
            start.UseShellExecute = false;
            start.CreateNoWindow = true;
            return Process.Start(start);
        }

        /// <summary>Binary STL (FluidX3D reads no other): quads become two triangles, lowered by groundZ.</summary>
        private static void WriteBinaryStl(Mesh mesh, string path, double groundZ)
        {
            // Quads split along the A–C diagonal: face (0,3,2,1) gives triangles (0,3,2) and
            // (0,2,1).
            var triangles = new List<int[]>();
            foreach (MeshFace f in mesh.Faces)
            {
                triangles.Add(new[] { f.A, f.B, f.C });
                if (f.IsQuad) triangles.Add(new[] { f.A, f.C, f.D });
            }
            using var writer = new BinaryWriter(File.Create(path));
            // Layout: zeroed 80-byte header, uint32 triangle count, then 50 bytes per triangle (12
            // normal, 36 vertex floats, 2 attribute), so three triangles make 234 bytes.
            writer.Write(new byte[80]);
            writer.Write((uint)triangles.Count);
            foreach (var triangle in triangles)
            {
                writer.Write(new byte[12]); // normal: FluidX3D reads only the vertices
                foreach (int i in triangle)
                {
                    Point3f v = mesh.Vertices[i];
                    writer.Write(v.X);
                    writer.Write(v.Y);
                    // The ground offset is subtracted in double before narrowing to float; X and Y
                    // are written as stored.
                    writer.Write((float)(v.Z - groundZ));
                }
                writer.Write((ushort)0);
            }
        }
    }
}
