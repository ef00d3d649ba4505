/*
 * Turns building meshes and an ABL boundary into a FluidX3D case and can launch it, as a
 * Grasshopper component. Solve first resolves the optional settings and the working directory, so
 * the Folder and Case outputs point at those directories even when nothing is prepared. It then
 * needs meshes, an IAblBoundary and a pressed toggle before it merges the meshes and passes
 * everything to FluidX3DCaseRunner.Execute. The three fields carry the last status and paths from
 * one solve to the next, and Republish writes them to the outputs on every exit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using GUI;
using Rhino.Geometry;

namespace FluidX3D
{
    /// <summary>
    /// Prepares and launches a FluidX3D case. Prepare just writes the case;
    /// Run prepares (if needed) and launches the GPU solver.
    /// </summary>
    public class FluidX3DRunCMP : GH_BeautifulComponent
    {
        /// <summary>
        /// Only a finished or failed Execute changes this, so early returns keep publishing the
        /// previous run's log.
        /// </summary>
        private string _status = "";
        private string _caseDir = "";
        /// <summary>
        /// Like _caseDir, this is first derived from the working directory on each solve and then
        /// replaced by the runner's path after a successful Execute.
        /// </summary>
        private string _vtkDir = "";

        public FluidX3DRunCMP()
            : base("FluidX3D Run",
                   "Fx3D Run",
                   "Prepare and launch a FluidX3D GPU wind simulation (builds the solver from source, runs on the GPU).\n\n" +
                   "LICENSE: FluidX3D (ProjectPhysX) is free for NON-COMMERCIAL use only — public research, education, or personal use. Commercial use is not permitted. See the FluidX3D LICENSE.",
                   "Eddy3D", "08 | FluidX3D")
        {
        }

        public override Guid ComponentGuid => new Guid("E1F2A3B4-2C2D-4E3F-9A0B-1C2D3E4F5A62");

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                byte[] iconBytes = Properties.Resources.Eddy_fluidRun;
                if (iconBytes == null) return null;
                using var stream = new MemoryStream(iconBytes);
                return new System.Drawing.Bitmap(stream);
            }
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Buildings", "B", "Building geometry to voxelize.", GH_ParamAccess.list);
            // Index 1 is left required; Solve accepts either the raw boundary object or one
            // wrapped in GH_ObjectWrapper.
            pManager.AddGenericParameter("ABL", "ABL", "ABL inflow from the 'ABL Flow' component — the SAME boundary condition OpenFOAM uses. Supplies reference speed, reference height, roughness length and flow direction. Uses the first wind direction (FluidX3D runs one direction per case).", GH_ParamAccess.item);
            pManager.AddGenericParameter("Settings", "S", "FluidX3D run settings (optional; defaults used otherwise).", GH_ParamAccess.item);
            // Each Optional flag uses the index of the parameter added just before it, so
            // inserting an input means renumbering these and every da.GetData index in Solve.
            pManager[2].Optional = true;
            pManager.AddTextParameter("Working Directory", "Dir", "Working directory (optional; default ~/Eddy3D/FluidX3D).", GH_ParamAccess.item, "");
            pManager[3].Optional = true;
            pManager.AddParameter(new GH_ToggleParam("Prepare", "P", "Build the case + solver from source (does not launch).", this, false));
            pManager[4].Optional = true;
            pManager.AddParameter(new GH_ToggleParam("Run", "R", "Prepare (if needed) and launch the GPU solver.", this, false));
            pManager[5].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Logs", "L", "Run log / status.", GH_ParamAccess.item);
            pManager.AddTextParameter("Folder", "F", "FluidX3D case root folder.", GH_ParamAccess.item);
            pManager.AddTextParameter("Case", "C", "FluidX3D result (VTK directory) — plug into the Probe component's Case input.", GH_ParamAccess.item);
        }

        protected override void Solve(IGH_DataAccess da)
        {
            // ---------- inputs ----------
            object settingsObj = null;
            // A missing Settings input leaves settingsObj null, and anything that is not a
            // FluidX3DRunSettings after unwrapping falls back to defaults rather than raising an
            // error.
            da.GetData(2, ref settingsObj);
            if (settingsObj is GH_ObjectWrapper sw) settingsObj = sw.Value;
            var settings = settingsObj as FluidX3DRunSettings ?? new FluidX3DRunSettings();

            string workingDirectory = "";
            da.GetData(3, ref workingDirectory);
            // Paths are derived before any validation so the outputs show where the case would go;
            // a base directory D gives D/FluidX3D and D/VTK.
            string baseDir = Fx3dDirs.ResolveWorkingDirectory(workingDirectory);
            _caseDir  = Path.Combine(baseDir, "FluidX3D");
            _vtkDir   = Path.Combine(baseDir, "VTK");

            // A missing source tree only adds a warning; it does not stop the solve.
            if (!IsSourceInstalled(settings.SourceDirectory, out string resolvedSource))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"FluidX3D is not installed (looked in: {resolvedSource}). Install it via the 'Install Engines' component (tick Install FluidX3D), or set EDDY_FLUIDX3D_SOURCE.");
            }

            var meshList = new List<Mesh>();
            // With no meshes there is nothing to voxelize; this returns before the toggles are
            // read, so a pressed toggle is not reset on this path.
            if (!da.GetDataList(0, meshList) || meshList.Count == 0)
            {
                Republish(da);
                return;
            }

            object ablObj = null;
            bool prepareClicked = false, runClicked = false;
            da.GetData(1, ref ablObj);
            da.GetData(4, ref prepareClicked);
            da.GetData(5, ref runClicked);
            if (ablObj is GH_ObjectWrapper aw) ablObj = aw.Value;
            if (ablObj is not IAblBoundary abl)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Connect an 'ABL Flow' component (supplies reference speed, height, roughness and direction).");
                Republish(da);
                return;
            }

            double uref   = abl.ReferenceSpeed;
            double zref   = abl.ReferenceHeight;
            double z0     = abl.RoughnessLength;
            Vector3d wind = abl.FlowDirection;
            // An invalid or near-zero direction falls back to a unit vector along -Y; only X and Y
            // reach the runner, so any Z component is dropped.
            if (!wind.IsValid || wind.IsTiny()) wind = new Vector3d(0.0, -1.0, 0.0);

            if (!prepareClicked && !runClicked)
            {
                Republish(da);
                return;
            }

            // The toggles are reset before the mesh merge and Execute, so this happens even if
            // Execute then throws.
            if (prepareClicked) ResetToggle("Prepare");
            if (runClicked) ResetToggle("Run");

            // Non-commercial license notice — shown on every run so it can't be missed.
            AddRuntimeMessage(GH_RuntimeMessageLevel.Blank,
                "FluidX3D is free for NON-COMMERCIAL use only (research / education / personal). Commercial use is not permitted — see the FluidX3D LICENSE (ProjectPhysX/FluidX3D).");
            if (settings.Interactive)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Blank,
                    "Interactive mode (set on Run Settings): FluidX3D opens its own real-time window (P = pause, 1-9 = modes, mouse/WASD = camera). No VTK is exported — use batch mode to probe.");

            var building = new Mesh();
            // All non-null meshes are merged into one mesh; null list items are skipped silently.
            foreach (var m in meshList)
                if (m != null) building.Append(m);

            try
            {
                // Run implies prepare: prepareRequested is true for either toggle and runRequested
                // only for Run; the raw workingDirectory string is passed here, not the resolved
                // baseDir.
                var result = FluidX3DCaseRunner.Execute(
                    building: building,
                    uref: uref, zref: zref, z0: z0,
                    flowDirectionX: wind.X, flowDirectionY: wind.Y,
                    workingDirectory: workingDirectory,
                    settings: settings,
                    prepareRequested: prepareClicked || runClicked,
                    runRequested: runClicked);

                _status  = result.Status;
                _caseDir = result.CaseRoot;
                _vtkDir  = result.ExportDirectory;
                // With Run and Interactive the label is "Interactive", with Run alone "Launched",
                // and with Prepare alone "Prepared"; after an exception the previous label stays.
                Message = runClicked ? (settings.Interactive ? "Interactive" : "Launched") : "Prepared";
            }
            catch (Exception ex)
            {
                // An error becomes both the Logs output and a red runtime message, while _caseDir
                // and _vtkDir keep the paths derived from the working directory.
                _status = $"Error: {ex.Message}";
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
            }

            Republish(da);
        }

        private void Republish(IGH_DataAccess da)
        {
            da.SetData(0, _status);
            da.SetData(1, _caseDir);
            da.SetData(2, _vtkDir);
        }

        /// <summary>True if the FluidX3D source tree is installed (override > env > default), false otherwise.</summary>
        internal static bool IsSourceInstalled(string overrideDir, out string resolved)
        {
            // The precedence is a non-blank override (trimmed), then EDDY_FLUIDX3D_SOURCE, then
            // the default directory; resolved is returned even on failure so the warning can name
            // the path that was checked.
            resolved = !string.IsNullOrWhiteSpace(overrideDir)
                ? overrideDir.Trim()
                : Environment.GetEnvironmentVariable("EDDY_FLUIDX3D_SOURCE");
            if (string.IsNullOrWhiteSpace(resolved)) resolved = FluidX3DAblWorkflow.GetDefaultSourceDirectory();
            // Any exception while validating counts as not installed, which keeps a bad path from
            // failing Solve.
            try { return FluidX3DAblWorkflow.IsValidSourceDirectory(resolved); } catch { return false; }
        }
    }
}
