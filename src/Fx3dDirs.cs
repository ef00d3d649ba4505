using System;
using System.IO;

namespace FluidX3D
{
    public static class Fx3dDirs
    {
        /// <summary>The given working directory, or ~/Eddy3D when it is empty.</summary>
        public static string ResolveWorkingDirectory(string dir) =>
            string.IsNullOrWhiteSpace(dir)
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Eddy3D")
                : dir.Trim();
    }
}
