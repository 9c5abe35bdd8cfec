using UnityEngine;

namespace CallOfTheVoid.Mono.Creatures.Silence
{

    /// <summary>
    /// Causes the player to be automatically detected while motion activated, and always otherwise. Scaled when in a vehicle.
    /// </summary>
    public class PlayerNoiseEmitter : NoiseEmitter
    {
        #region[Methods]

        public override float GetVolume(Vector3 atPosition)
        {
            return base.GetVolume(atPosition) * GetVolumeScale();
        }

        private float GetVolumeScale()
        {
            // Inside a walkable space the player is silent unless it is a base.
            if (Player.main.IsInsideWalkable())
            {
                if (Player.main.currentSub == null || !Player.main.currentSub.isBase) return 0;
            }

            if (Player.main.IsInsidePoweredVehicle())
            {
                // Powered vehicles and the Seaglide double the player's noise.
                return 2;
            }
            if (Player.main.motorMode == Player.MotorMode.Seaglide)
            {
                return 2;
            }

            return 1;
        }
        #endregion
    }
}
