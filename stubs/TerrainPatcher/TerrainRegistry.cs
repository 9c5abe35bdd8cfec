// Stand-in for the TerrainPatcher library: it takes terrain patch files and keeps what it read.
// A patch starts with its format version and its batch count, each a little-endian 32-bit number.
using System.Collections.Generic;
using System.IO;

namespace TerrainPatcher
{
    public static class TerrainRegistry
    {
        public sealed class Patch
        {
            public string Name;
            public uint Version;
            public uint BatchCount;
            public long Length;
        }

        public static readonly List<Patch> Patches = new();

        public static void PatchTerrain(string patchName, Stream patchFile)
        {
            var reader = new BinaryReader(patchFile);
            var patch = new Patch { Name = patchName, Version = reader.ReadUInt32(), BatchCount = reader.ReadUInt32(), Length = patchFile.Length };
            if (patch.Version != 0) throw new InvalidDataException($"Unknown terrain patch version {patch.Version} in {patchName}.");
            Patches.Add(patch);
        }
    }
}
