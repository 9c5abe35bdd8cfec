using System.IO;
using System.Reflection;
using TerrainPatcher;

namespace CallOfTheVoid.Terrain;

internal static class TerrainHandler
{
    /// <summary>Hands each terrain patch file of the Terrain folder beside the plug-in to TerrainPatcher.</summary>
    public static void RegisterTerrainFolder()
    {
        var folder = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Terrain");
        if (!Directory.Exists(folder)) return;
        foreach (var file in Directory.GetFiles(folder, "*.optoctreepatch"))
        {
            using var stream = File.OpenRead(file);
            TerrainRegistry.PatchTerrain(Path.GetFileName(file), stream);
        }
    }
}
