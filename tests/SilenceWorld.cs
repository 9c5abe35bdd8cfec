using System;
using System.Linq;
using CallOfTheVoid;
using UnityEngine;

namespace Tests
{
    /// <summary>Subnautica's starting world with the Call of the Void plug-in loaded and the world loaded around the player.</summary>
    public sealed class SilenceWorld : IDisposable
    {
        private readonly GameSession m_game = new();

        public SilenceWorld()
        {
            SubnauticaWorld.Create();
            m_game.Load<Plugin>();
            SubnauticaWorld.Load();
            Engine.Frame();
        }

        public string Log => m_game.Log;

        public static GameObject[] WithClassId(string classId) =>
            UnityEngine.Object.FindObjectsOfType<PrefabIdentifier>().Where(p => p.ClassId == classId).Select(p => p.gameObject).ToArray();

        public void Dispose() => m_game.Dispose();
    }
}
