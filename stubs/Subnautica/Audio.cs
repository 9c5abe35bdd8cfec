// Stand-in for FMOD as Subnautica uses it: mixer buses with a volume, sound assets, and emitters
// that play and stop. Nothing is heard; each keeps its state.
using System.Collections.Generic;
using UnityEngine;

namespace FMOD.Studio
{
    public enum STOP_MODE { ALLOWFADEOUT, IMMEDIATE }

    public struct Bus
    {
        internal static readonly Dictionary<string, float> Volumes = new();
        private readonly string m_path;

        internal Bus(string path) => m_path = path;

        public string Path => m_path;

        public bool isValid() => m_path != null && m_path.StartsWith("bus:/");

        public FMOD.RESULT setVolume(float volume)
        {
            if (!isValid()) return FMOD.RESULT.ERR_INVALID_HANDLE;
            lock (Volumes) Volumes[m_path] = volume;
            return FMOD.RESULT.OK;
        }

        public FMOD.RESULT getVolume(out float volume)
        {
            lock (Volumes) volume = m_path != null && Volumes.TryGetValue(m_path, out var v) ? v : 1f;
            return isValid() ? FMOD.RESULT.OK : FMOD.RESULT.ERR_INVALID_HANDLE;
        }
    }
}

namespace FMOD
{
    public enum RESULT { OK, ERR_INVALID_HANDLE }
}

namespace FMODUnity
{
    public static class RuntimeManager
    {
        /// <summary>The mixer bus at the path, such as "bus:/master/SFX_for_pause/nofilter/music".</summary>
        public static FMOD.Studio.Bus GetBus(string path) => new(path);
    }
}

public class FMODAsset : ScriptableObject
{
    public string path;
    public string id;
}

public class FMOD_CustomEmitter : MonoBehaviour
{
    public FMODAsset asset;
    public bool followParent;
    public bool playOnAwake;
    private bool m_playing;

    public bool playing => m_playing;

    public void SetAsset(FMODAsset newAsset) => asset = newAsset;

    public virtual void Play()
    {
        if (asset != null) m_playing = true;
    }

    /// <summary>
    /// The mode is ignored in this stub: ALLOWFADEOUT stops at once, like IMMEDIATE, whereas in
    /// FMOD it lets the sound fade out before it stops.
    /// </summary>
    public void Stop(FMOD.Studio.STOP_MODE mode = FMOD.Studio.STOP_MODE.ALLOWFADEOUT) => m_playing = false;

    private void OnDisable() => m_playing = false;
}

public class FMOD_CustomLoopingEmitter : FMOD_CustomEmitter
{
    public bool restartOnPlay;
    public bool stopImmediatelyOnDisable;
}
