namespace FluidX3D
{
    /// <summary>
    /// A prepared FluidX3D case: paths to its files and folders.
    /// </summary>
    public sealed class FluidX3DAblPrepareResult
    {
        public string CaseRoot { get; set; }
        public string SetupPath { get; set; }
        public string DefinesPath { get; set; }
        /// <summary>
        /// Also what the Run component emits as its Case output for probing.
        /// </summary>
        public string ExportDirectory { get; set; }       // VTK output target
        public string ScriptsDirectory { get; set; }
        public string CommandScriptPath { get; set; }
        public string BatchScriptPath { get; set; }
        public string LaunchScriptPath { get; set; }
        public string ReadmePath { get; set; }
    }
}
