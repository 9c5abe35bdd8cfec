// Stand-in for Nautilus's custom prefabs: tech types for new items, prefabs registered under their
// class IDs (a given object, a clone of a vanilla prefab, or a factory), and where they spawn.
using System;
using System.Collections.Generic;
using Nautilus.Handlers;
using UnityEngine;

namespace Nautilus.Assets
{
    public class PrefabInfo
    {
        public string ClassID { get; private set; }
        public TechType TechType { get; private set; }
        public string PrefabFileName => ClassID + "Prefab";

        /// <summary>A new tech type for the class ID; a name and description given here become its language lines.</summary>
        public static PrefabInfo WithTechType(string classId, string displayName = null, string description = null, string language = "English", bool unlockAtStart = true)
        {
            // The language and unlockAtStart arguments are ignored in this stub, while Nautilus
            // stores the lines under the given language and, when unlockAtStart is true, makes the
            // item known from the start of a game.
            var techType = EnumHandler.AddTechType(classId);
            if (displayName != null) LanguageHandler.SetLanguageLine(classId, displayName);
            if (description != null) LanguageHandler.SetLanguageLine("Tooltip_" + classId, description);
            return new PrefabInfo { ClassID = classId, TechType = techType };
        }
    }

    public struct SpawnLocation
    {
        public SpawnLocation(Vector3 position, Vector3 eulerAngles = default, Vector3? scale = null)
        {
            Position = position;
            EulerAngles = eulerAngles;
            Scale = scale ?? Vector3.one;
        }

        public Vector3 Position { get; }
        public Vector3 EulerAngles { get; }
        public Vector3 Scale { get; }
    }

    public class SpawnInfo
    {
        public SpawnInfo(string classId, Vector3 spawnPosition) : this(classId, spawnPosition, Vector3.zero, Vector3.one) { }

        public SpawnInfo(string classId, Vector3 spawnPosition, Vector3 rotation) : this(classId, spawnPosition, rotation, Vector3.one) { }

        public SpawnInfo(string classId, Vector3 spawnPosition, Vector3 rotation, Vector3 scale)
        {
            ClassId = classId;
            SpawnPosition = spawnPosition;
            Rotation = rotation;
            Scale = scale;
        }

        public string ClassId { get; }
        public Vector3 SpawnPosition { get; }
        public Vector3 Rotation { get; }
        public Vector3 Scale { get; }
    }

    public class CustomPrefab
    {
        private Func<GameObject> m_build;
        private readonly List<SpawnLocation> m_spawns = new();

        public CustomPrefab(PrefabInfo info) => Info = info;

        public PrefabInfo Info { get; }

        public CustomPrefab SetGameObject(GameObject prefab)
        {
            m_build = () => prefab;
            return this;
        }

        public CustomPrefab SetGameObject(PrefabTemplates.PrefabTemplate template)
        {
            m_build = template.Build;
            return this;
        }

        public CustomPrefab SetGameObject(Func<GameObject> prefab)
        {
            m_build = prefab;
            return this;
        }

        public CustomPrefab SetSpawns(params SpawnLocation[] spawnLocations)
        {
            m_spawns.Clear();
            m_spawns.AddRange(spawnLocations);
            return this;
        }

        /// <summary>Registers the prefab under its class ID, with its spawns.</summary>
        public void Register()
        {
            var build = m_build;
            var classId = Info.ClassID;
            PrefabHandler.Register(classId, () =>
            {
                var prefab = build();
                prefab.name = classId;
                return prefab;
            });
            foreach (var spawn in m_spawns)
                CoordinatedSpawnsHandler.RegisterCoordinatedSpawn(new SpawnInfo(classId, spawn.Position, spawn.EulerAngles, spawn.Scale));
        }
    }
}

namespace Nautilus.Assets.PrefabTemplates
{
    public abstract class PrefabTemplate
    {
        protected PrefabTemplate(PrefabInfo info) => Info = info;

        protected PrefabInfo Info { get; }

        public abstract GameObject Build();
    }

    /// <summary>A copy of a vanilla prefab that takes the new class ID and tech type, changed by ModifyPrefab.</summary>
    public class CloneTemplate : PrefabTemplate
    {
        private readonly string m_classIdToClone;

        public CloneTemplate(PrefabInfo info, TechType techTypeToClone) : this(info, CraftData.GetClassIdForTechType(techTypeToClone)) { }

        public CloneTemplate(PrefabInfo info, string classIdToClone) : base(info) => m_classIdToClone = classIdToClone;

        public Action<GameObject> ModifyPrefab { get; set; }

        public override GameObject Build()
        {
            var vanilla = PrefabHandler.GetPrefab(m_classIdToClone);
            var prefab = UnityEngine.Object.Instantiate(vanilla);
            prefab.MarkAsPrefab();
            prefab.EnsureComponent<PrefabIdentifier>().ClassId = Info.ClassID;
            prefab.EnsureComponent<TechTag>().type = Info.TechType;
            ModifyPrefab?.Invoke(prefab);
            return prefab;
        }
    }
}
