using System.Collections.Generic;

namespace FluidX3D
{
    /// <summary>
    /// Configuration for a FluidX3D ABL wind case (reference speed / height / roughness / direction, run and domain settings).
    /// </summary>
    public sealed class FluidX3DAblSettings
    {
        /// <summary>
        /// Uref is the speed at height Zref; with the defaults the inflow profile reaches 5 m/s at
        /// 10 m above ground for roughness 0.1 m.
        /// </summary>
        public double Uref { get; set; } = 5.0;            // reference (boundary-layer) speed [m/s], at Zref
        public double Zref { get; set; } = 10.0;           // reference height [m]
        public double Z0 { get; set; } = 0.1;              // aerodynamic roughness length [m]
        /// <summary>
        /// Defaults point along +Y; the Run component always overwrites both components from the
        /// ABL input.
        /// </summary>
        public double FlowDirectionX { get; set; } = 0.0;  // horizontal flow direction
        public double FlowDirectionY { get; set; } = 1.0;
        public int MemoryMb { get; set; } = 1000;          // GPU memory budget (MB)
        /// <summary>
        /// Both zero means fullscreen, as set by the "Fullscreen" preset.
        /// </summary>
        public int WindowWidth { get; set; } = 800;        // interactive window size (X11 path on macOS; 0 = fullscreen)
        public int WindowHeight { get; set; } = 600;
        public bool Interactive { get; set; } = false;     // open FluidX3D's real-time window + on-the-fly render instead of batch export
        public double SimSeconds { get; set; } = 360.0;    // physical simulated time
        public double ExportIntervalSeconds { get; set; } = 30.0; // VTK export interval
        /// <summary>
        /// Defaults give a 300 x 200 x 100 m box; its voxel resolution follows from this and
        /// MemoryMb.
        /// </summary>
        public double DomainLx { get; set; } = 300.0;      // voxel domain size (m)
        public double DomainLy { get; set; } = 200.0;
        public double DomainLz { get; set; } = 100.0;
        /// <summary>
        /// Get-only list: callers add file paths to it rather than replacing it.
        /// </summary>
        public List<string> BuildingStlFiles { get; } = new List<string>();
    }
}
