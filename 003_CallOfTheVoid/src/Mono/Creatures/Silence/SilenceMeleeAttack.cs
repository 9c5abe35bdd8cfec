using UnityEngine;

namespace CallOfTheVoid.Mono.Creatures.Silence
{
    /// <summary>
    /// The Silence's bite, called by its attack trigger: a player in open water is eaten through the
    /// cinematic, a small vehicle is grabbed and a Cyclops is grabbed when it can be.
    /// </summary>
    public class SilenceMeleeAttack : MeleeAttack
    {
        public PlayerCinematicController eatPlayerCinematic;
        public float eatDamage = 1000f;
        public float justAttackedDuration = 4f;

        private SilenceSmallVehicleGrab _vehicleGrab;
        private SilenceCyclopsGrab _cyclopsGrab;
        private float _timeLastAttack = -100f;

        /// <summary>True while the Silence eats the player or holds a vehicle or sub.</summary>
        public bool Attacking => (eatPlayerCinematic != null && eatPlayerCinematic.cinematicModeActive) || _vehicleGrab.IsHoldingVehicle || _cyclopsGrab.HoldingSub;

        /// <summary>True for a few seconds after an attack.</summary>
        public bool JustAttacked => Time.time < _timeLastAttack + justAttackedDuration;

        private void Awake()
        {
            _vehicleGrab = GetComponent<SilenceSmallVehicleGrab>();
            _cyclopsGrab = GetComponent<SilenceCyclopsGrab>();
        }

        public override void OnTouch(Collider collider)
        {
            if (!enabled || Attacking) return;

            var player = collider.GetComponentInParent<Player>();
            if (player != null)
            {
                if (player.GetCurrentSub() != null || player.currentMountedVehicle != null) return;
                eatPlayerCinematic.StartCinematicMode(player);
                var health = player.GetComponent<LiveMixin>();
                if (health != null) health.TakeDamage(eatDamage, transform.position, DamageType.Normal, gameObject);
                _timeLastAttack = Time.time;
                return;
            }

            var vehicle = collider.GetComponentInParent<Vehicle>();
            if (vehicle != null)
            {
                if (!_vehicleGrab.CanGrab) return;
                _vehicleGrab.GrabVehicle(vehicle);
                _timeLastAttack = Time.time;
                return;
            }

            var sub = collider.GetComponentInParent<SubRoot>();
            if (sub != null && sub.isCyclops && _cyclopsGrab.CanGrab)
            {
                _cyclopsGrab.GrabSubRoot(sub);
                _timeLastAttack = Time.time;
            }
        }
    }
}
