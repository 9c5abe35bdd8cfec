// Stand-in for Unity's assets and the components the plug-ins set up without an engine behind them:
// asset bundles, shaders, audio clips, rigidbodies, colliders, animators and cameras. There is no
// physics solver and nothing is drawn or heard; each keeps the state that is set on it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// An asset bundle in the stand-in's plain text format: one asset a line, "Type Name", where a
    /// GameObject line may end in ": Component Component…" and is followed by its children, each
    /// indented two spaces further. Lines starting with # are comments.
    /// </summary>
    public class AssetBundle : Object
    {
        private readonly Dictionary<string, Object> m_assets = new();

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path)) return null;
            var bundle = new AssetBundle { name = Path.GetFileName(path) };
            var stack = new List<(int indent, GameObject go)>();
            foreach (var raw in File.ReadAllLines(path))
            {
                if (raw.Trim().Length == 0 || raw.TrimStart().StartsWith("#")) continue;
                int indent = raw.Length - raw.TrimStart().Length;
                var parts = raw.Trim().Split(':', 2);
                var head = parts[0].Trim().Split(' ', 2);
                var (type, assetName) = (head[0], head[1].Trim());
                if (type != "GameObject")
                {
                    bundle.m_assets[assetName] = CreateAsset(type, assetName);
                    continue;
                }
                var go = new GameObject(assetName);
                if (parts.Length > 1)
                    foreach (var component in parts[1].Split(' ', StringSplitOptions.RemoveEmptyEntries))
                        go.AddComponent(Type.GetType("UnityEngine." + component) ?? throw new InvalidDataException($"Unknown component {component} in {path}"));
                stack.RemoveAll(e => e.indent >= indent);
                if (stack.Count > 0) go.transform.SetParent(stack[^1].go.transform, false);
                else
                {
                    go.MarkAsPrefab();
                    bundle.m_assets[assetName] = go;
                }
                stack.Add((indent, go));
            }
            return bundle;
        }

        private static Object CreateAsset(string type, string assetName)
        {
            Object asset = type switch
            {
                "Texture2D" => new Texture2D(),
                "Sprite" => new Sprite(),
                "AudioClip" => new AudioClip(),
                "Material" => new Material(),
                _ => throw new InvalidDataException($"Unknown asset type {type}"),
            };
            asset.name = assetName;
            return asset;
        }

        public T LoadAsset<T>(string assetName) where T : Object => m_assets.TryGetValue(assetName, out var a) ? a as T : null;
    }

    public class AudioClip : Object
    {
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> s_ids = new();
        private static readonly Dictionary<string, Shader> s_shaders = new();

        public static int PropertyToID(string property)
        {
            lock (s_ids)
            {
                if (!s_ids.TryGetValue(property, out var id)) s_ids[property] = id = s_ids.Count + 1;
                return id;
            }
        }

        internal static string NameOf(int id)
        {
            lock (s_ids) return s_ids.First(p => p.Value == id).Key;
        }

        public static Shader Find(string shaderName)
        {
            lock (s_shaders)
            {
                // Any name gives a shader here, made on first request and reused after that, where
                // Unity's Shader.Find gives null for a shader it does not have.
                if (!s_shaders.TryGetValue(shaderName, out var shader)) s_shaders[shaderName] = shader = new Shader { name = shaderName };
                return shader;
            }
        }
    }

    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public RigidbodyInterpolation interpolation { get; set; }
    }

    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }

    public class Collider : Component
    {
        public bool isTrigger { get; set; }
        public bool enabled { get; set; } = true;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
    }

    public class SphereCollider : Collider
    {    }

    public class BoxCollider : Collider
    {
    }

    public class CapsuleCollider : Collider
    {
    }

    public class Animator : Behaviour
    {
        public readonly List<string> Triggers = new();
        private readonly Dictionary<string, object> m_parameters = new();

        /// <summary>
        /// Triggers are only appended and never cleared, and parameters of any name are kept, where
        /// Unity's Animator warns about unknown parameters and resets a trigger once a transition
        /// consumes it.
        /// </summary>
        public void SetTrigger(string triggerName) => Triggers.Add(triggerName);
        public void SetBool(string parameter, bool value) => m_parameters[parameter] = value;
        public void SetFloat(string parameter, float value) => m_parameters[parameter] = value;
    }

    public class Camera : Behaviour
    {
    }
}
