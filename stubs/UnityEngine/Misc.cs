// Stand-in for Unity's logging, physics queries (there is no physics solver: a ray hits nothing)
// and the rendering types the plug-ins touch (kept as plain data, nothing is drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>Every line logged since the last Engine.Reset, in order.</summary>
        public static readonly List<string> Lines = new();

        /// <summary>Where each line goes besides Lines; the console by default.</summary>
        public static Action<string> Output = Console.WriteLine;

        public static void Write(string line)
        {
            lock (Lines) Lines.Add(line);
            Output?.Invoke(line);
        }

        public static void Log(object message) => Write($"[Info   : Unity Log] {message}");
        public static void LogWarning(object message) => Write($"[Warning: Unity Log] {message}");
        public static void LogError(object message) => Write($"[Error  : Unity Log] {message}");
        public static void LogException(Exception e) => Write($"[Error  : Unity Log] {e}");
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
    }

    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default;
            return false;
        }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        /// <summary>
        /// Unity's materials getter returns a new array of per-renderer copies; this stub returns
        /// the stored array itself.
        /// </summary>
        public Material[] materials { get; set; } = { new Material() };
        /// <summary>
        /// In Unity, material gives this renderer its own copy of the first material and leaves
        /// sharedMaterial untouched. Here both read and write the same first entry, so a change
        /// shows through either one.
        /// </summary>
        public Material material { get => materials[0]; set => materials[0] = value; }
        public Material sharedMaterial { get => materials[0]; set => materials[0] = value; }
        public Material[] sharedMaterials { get => materials; set => materials = value; }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> m_properties = new();
        private readonly HashSet<string> m_keywords = new();

        public Material() { }
        public Material(Material source)
        {
            foreach (var p in source.m_properties) m_properties[p.Key] = p.Value;
            m_keywords.UnionWith(source.m_keywords);
            shader = source.shader;
        }

        public Shader shader { get; set; }
        public void EnableKeyword(string keyword) => m_keywords.Add(keyword);
        public void DisableKeyword(string keyword) => m_keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => m_keywords.Contains(keyword);
        public void SetFloat(int id, float value) => SetFloat(Shader.NameOf(id), value);
        public float GetFloat(int id) => GetFloat(Shader.NameOf(id));
        public void SetInt(int id, int value) => SetFloat(Shader.NameOf(id), value);
        public void SetInt(string property, int value) => SetFloat(property, value);
        public void SetColor(int id, Color value) => SetColor(Shader.NameOf(id), value);
        public Color GetColor(int id) => GetColor(Shader.NameOf(id));

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public void SetTexture(string property, Texture texture) => m_properties[property] = texture;
        public Texture GetTexture(string property) => m_properties.TryGetValue(property, out var v) ? v as Texture : null;
        public void SetFloat(string property, float value) => m_properties[property] = value;
        public float GetFloat(string property) => m_properties.TryGetValue(property, out var v) && v is float f ? f : 0f;
        public void SetColor(string property, Color value) => m_properties[property] = value;
        public Color GetColor(string property) => m_properties.TryGetValue(property, out var v) && v is Color c ? c : Color.white;
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
    }

    public class Sprite : Object
    {
    }
}
