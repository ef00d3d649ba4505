/*
 * Collects GPU solver options from Grasshopper inputs into a FluidX3DRunSettings object for the
 * FluidX3D Run component. Solve starts from local defaults that match the registered ones and
 * overwrites each with its input value. It then maps the window-size dropdown text to pixels and
 * outputs the object. Interactive mode on macOS only adds a warning and never stops the output.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using GUI;

namespace FluidX3D
{
    /// <summary>
    /// Solver settings for the FluidX3D GPU engine: memory budget, simulated time range, and the VTK export interval.
    /// </summary>
    public class FluidX3DRunSettingsCMP : GH_BeautifulComponent
    {
        public FluidX3DRunSettingsCMP()
            : base("FluidX3D Run Settings",
                   "Fx3D Settings",
                   "Solver controls for the FluidX3D GPU engine (memory, simulated time, export interval, and an interactive real-time window).",
                   "Eddy3D", "08 | FluidX3D")
        {
        }

        public override Guid ComponentGuid => new Guid("E1F2A3B4-1C2D-4E3F-9A0B-1C2D3E4F5A61");

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                byte[] iconBytes = Properties.Resources.Eddy_fluidSettings;
                if (iconBytes == null) return null;
                using var stream = new MemoryStream(iconBytes);
                return new System.Drawing.Bitmap(stream);
            }
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Input indices 0 to 6 here must stay in step with the da.GetData indices in Solve and
            // with the pManager[n].Optional lines.
            pManager.AddIntegerParameter("Memory", "M", "GPU memory budget (MB).", GH_ParamAccess.item, 1000);
            pManager.AddNumberParameter("Sim Time", "T", "Physical simulated time (s).", GH_ParamAccess.item, 360.0);
            pManager.AddNumberParameter("Export Interval", "E", "VTK export interval (s).", GH_ParamAccess.item, 30.0);
            pManager.AddNumberParameter("Ground Z", "Z", "Ground plane Z (model units).", GH_ParamAccess.item, 0.0);
            pManager.AddTextParameter("Source Dir", "S", "Optional override for the FluidX3D source folder. Leave empty to use the default install path.", GH_ParamAccess.item, "");
            pManager[4].Optional = true;
            pManager.AddBooleanParameter("Interactive", "I", "Open FluidX3D's native real-time GPU window (live render, on-the-fly camera + mode keys) instead of headless batch VTK export. No VTK is written in interactive mode — use batch mode to probe results. Windows: full support; macOS: requires XQuartz (X11).", GH_ParamAccess.item, false);
            pManager[5].Optional = true;
            // The dropdown's choices come from WindowSizePresets, and its initial text matches the
            // fallback case of ParseWindowSize.
            pManager.AddParameter(new GH_DropdownParam(
                WindowSizePresets,
                "Window Size",
                "W",
                @"Interactive real-time window size (macOS X11). ""Fullscreen"" sizes it to the display. Only applies in interactive mode; on Windows the window is always full-screen.",
                this,
                initialText: "800 x 600"));
            pManager[6].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Settings", "S", "FluidX3D run settings.", GH_ParamAccess.item);
        }

        /// <summary>"W x H" preset → size (Fullscreen maps to 0,0).</summary>
        private static (int width, int height) ParseWindowSize(string? preset) => preset switch
        {
            "1280 x 720"  => (1280,  720),
            "1920 x 1080" => (1920, 1080),
            "Fullscreen"  => (0,    0),
            _             => (800,  600),
        };

        protected override void Solve(IGH_DataAccess da)
        {
            // Clearing first makes a stale macOS warning disappear once Interactive is turned off.
            ClearRuntimeMessages();
            // These locals repeat the registered defaults; GetData leaves a variable unchanged
            // when it gets no value, so they also cover empty optional inputs.
            int memory = 1000;
            double simSeconds = 360.0;
            double exportIntervalSeconds = 30.0;
            double groundZ = 0.0;
            string sourceDir = "";
            bool interactive = false;
            string windowSize = "800 x 600";
            da.GetData(0, ref memory);
            da.GetData(1, ref simSeconds);
            da.GetData(2, ref exportIntervalSeconds);
            da.GetData(3, ref groundZ);
            // An unconnected Source Dir leaves this empty; the ?? below guards a null text value
            // so the settings never carry null.
            da.GetData(4, ref sourceDir);
            da.GetData(5, ref interactive);
            da.GetData(6, ref windowSize);

            (int winW, int winH) = ParseWindowSize(windowSize);
            // The window text is matched exactly: "1280 x 720" gives 1280×720, "Fullscreen" gives
            // 0×0, and null or any other text, including "800 x 600", falls through to 800×600.
            var settings = new FluidX3DRunSettings
            {
                MemoryMb = memory,
                SimSeconds = simSeconds,
                ExportIntervalSeconds = exportIntervalSeconds,
                GroundZ = groundZ,
                SourceDirectory = sourceDir ?? "",
                Interactive = interactive,
                WindowWidth = winW,
                WindowHeight = winH
            };

            // Interactive uses FluidX3D's native X11 window on macOS, so XQuartz is required there (Windows needs none).
            if (interactive && RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Interactive graphics on macOS needs XQuartz installed (brew install --cask xquartz); the run script then builds FluidX3D against it. On Windows it works without extra setup.");

            // The "0" format rounds to whole seconds, so 359.6 s with 1000 MB reads "360s @
            // 1000MB"; interactive mode shows only the memory.
            Message = interactive ? $"Interactive @ {memory}MB" : $"{simSeconds:0}s @ {memory}MB";
            // A new settings object is built on every solve, so downstream components never share
            // a mutated instance.
            da.SetData(0, settings);
        }

        /// <summary>
        /// The order sets the dropdown list; each entry must match a ParseWindowSize case exactly,
        /// or it maps to 800 x 600.
        /// </summary>
        private static readonly string[] WindowSizePresets = new[] { "800 x 600", "1280 x 720", "1920 x 1080", "Fullscreen" };
    }
}
