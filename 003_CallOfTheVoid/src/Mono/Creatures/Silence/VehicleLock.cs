using UnityEngine;

namespace CallOfTheVoid.Mono.Creatures.Silence
{
    /// <summary>Put on a vehicle while the Silence holds it; the player cannot leave a locked vehicle.</summary>
    public class VehicleLock : MonoBehaviour
    {
    }
}
