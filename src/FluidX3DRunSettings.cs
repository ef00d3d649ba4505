namespace FluidX3D
{
    /// <summary>What the Run Settings component hands to the Run component; defaults equal its input defaults.</summary>
    public sealed class FluidX3DRunSettings
    {
        public int MemoryMb { get; set; } = 1000;
        public double SimSeconds { get; set; } = 360.0;
        public double ExportIntervalSeconds { get; set; } = 30.0;
        public double GroundZ { get; set; } = 0.0;
        public string SourceDirectory { get; set; } = "";
        public bool Interactive { get; set; } = false;
        public int WindowWidth { get; set; } = 800;
        public int WindowHeight { get; set; } = 600;
    }
}
