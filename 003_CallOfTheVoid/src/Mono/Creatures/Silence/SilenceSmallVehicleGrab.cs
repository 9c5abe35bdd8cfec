/*
 * Holds a small vehicle in the Silence's jaws for a fixed time. GrabVehicle marks the vehicle with
 * VehicleLock, makes its rigidbody kinematic and starts GrabCoroutine. While the vehicle is held,
 * Update pins it to the attach bone each frame. The coroutine bites once after timeToBite and
 * releases at holdDuration. ReleaseVehicle undoes the lock and the kinematic state and starts the
 * regrab cooldown that CanGrab checks; OnDisable releases too.
 */
using System.Collections;
using ECCLibrary;
using UnityEngine;

namespace CallOfTheVoid.Mono.Creatures.Silence
{
    /// <summary>
    /// Holds a small vehicle in the Silence's jaws as SilenceCyclopsGrab holds a sub: the vehicle is
    /// locked so the player cannot leave it, is bitten once, and is let go.
    /// </summary>
    public class SilenceSmallVehicleGrab : MonoBehaviour
    {
        public float damage = 150f;
        public float timeToBite = 1.5f;
        public float holdDuration = 4f;
        /// <summary>
        /// Seconds after a release before CanGrab is true again.
        /// </summary>
        public float regrabDelay = 10f;

        private Vehicle _heldVehicle;
        private Animator _animator;
        private Transform _attachPointTransform;
        /// <summary>
        /// Starts at 0, so a grab is allowed from the first moment Time.time is above 0.
        /// </summary>
        private float _timeCanGrabAgain;

        public bool IsHoldingVehicle => _heldVehicle != null;

        public bool CanGrab => Time.time > _timeCanGrabAgain && !IsHoldingVehicle;

        private void Awake()
        {
            _animator = GetComponentInChildren<Animator>();
            // Found by an exact name match among the children; the same bone is used for small
            // vehicles.
            _attachPointTransform = gameObject.SearchChild("AttachBone_cyclops", ECCStringComparison.Equals).transform;
        }

        public void GrabVehicle(Vehicle vehicle)
        {
            _heldVehicle = vehicle;
            vehicle.gameObject.EnsureComponent<VehicleLock>();
            // Made kinematic so physics doesn't fight the position that Update sets each frame.
            UWE.Utils.SetIsKinematicAndUpdateInterpolation(vehicle.GetComponent<Rigidbody>(), true);
            _animator?.SetTrigger("seamoth_attack");
            if (Player.main.currentMountedVehicle == vehicle)
                MainCameraControl.main.ShakeCamera(3f, 3f, MainCameraControl.ShakeMode.Linear, 1f);
            StartCoroutine(GrabCoroutine(vehicle));
        }

        public void ReleaseVehicle()
        {
            if (_heldVehicle == null) return;
            var vehicleLock = _heldVehicle.GetComponent<VehicleLock>();
            // DestroyImmediate removes the lock at once rather than at the end of the frame.
            if (vehicleLock != null) DestroyImmediate(vehicleLock);
            UWE.Utils.SetIsKinematicAndUpdateInterpolation(_heldVehicle.GetComponent<Rigidbody>(), false);
            _heldVehicle = null;
            // Releasing at t=20 with the default delay allows the next grab after t=30.
            _timeCanGrabAgain = Time.time + regrabDelay;
        }

        private void OnDisable() => ReleaseVehicle();

        private void Update()
        {
            if (!IsHoldingVehicle) return;
            _heldVehicle.transform.SetPositionAndRotation(_attachPointTransform.position, _attachPointTransform.rotation);
        }

        private IEnumerator GrabCoroutine(Vehicle vehicle)
        {
            yield return new WaitForSeconds(timeToBite);
            // If the vehicle was released in the meantime, or another vehicle was grabbed, this
            // coroutine ends without biting.
            if (_heldVehicle != vehicle) yield break;
            vehicle.liveMixin?.TakeDamage(damage, transform.position, DamageType.Normal, gameObject);
            // With the defaults, the bite lands at 1.5 s and the release at 4 s, after 2.5 s more.
            yield return new WaitForSeconds(holdDuration - timeToBite);
            if (_heldVehicle == vehicle) ReleaseVehicle();
        }
    }
}
