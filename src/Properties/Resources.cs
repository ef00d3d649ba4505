/*
 * Loads each embedded icon by using its property name as the manifest resource name and reading
 * the whole stream into a byte array.
 */
using System.IO;

namespace FluidX3D.Properties
{
    /// <summary>The components' icons, embedded: blank placeholders, the art is missing.</summary>
    internal static class Resources
    {
        internal static byte[] Eddy_fluidRun => Read(nameof(Eddy_fluidRun));
        internal static byte[] Eddy_fluidSettings => Read(nameof(Eddy_fluidSettings));

        private static byte[] Read(string name)
        {
            using var stream = typeof(Resources).Assembly.GetManifestResourceStream(name);
            return new BinaryReader(stream).ReadBytes((int)stream.Length);
        }
    }
}
