using System;
using ConnectorLib.JSON;

namespace CrowdControl.Delegates.Effects
{
    /// <summary>
    /// The base of every effect class. The client builds one instance of each class and runs its
    /// Start for each request of one of its codes; Stop ends a timed effect when its time is up.
    /// </summary>
    public abstract class Effect
    {
        protected Effect(CrowdControlMod mod, NetworkClient client)
        {
            Mod = mod;
            Client = client;
        }

        protected CrowdControlMod Mod { get; }

        protected NetworkClient Client { get; }

        public abstract EffectResponse Start(EffectRequest request);

        public virtual EffectResponse Stop(EffectRequest request) => EffectResponse.Success(request.ID);
    }

    /// <summary>
    /// The effect codes a class answers to and, for a timed effect, how long it runs.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class EffectAttribute : Attribute
    {
        public EffectAttribute(params string[] codes)
        {
            Codes = codes;
        }

        public EffectAttribute(string code, float durationSeconds, bool flag)
        {
            Codes = new[] { code };
            DurationSeconds = durationSeconds;
            Flag = flag;
        }

        public EffectAttribute(string[] codes, bool flag)
        {
            Codes = codes;
            Flag = flag;
        }

        public string[] Codes { get; }

        /// <summary>0 for an effect that is over once it has started.</summary>
        public float DurationSeconds { get; }

        public bool Flag { get; }
    }
}
