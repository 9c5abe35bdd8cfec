/*
 * Runs the creature's attack on a sub. GrabSubRoot makes the sub kinematic, turns off its
 * far-freezing and starts a coroutine. Update draws the sub onto the attach bone over half a
 * second and then pins it there. The coroutine shakes the camera and plays a sound. At 2.8 seconds
 * it spawns leak effects and deals 500 damage. At 5.5 seconds it releases the sub and starts a
 * 10-second grab cooldown, and it removes the leaks six seconds after that. ReleaseSub restores
 * the sub's physics and is also called from OnDisable.
 */
using System;
using System.Collections.Generic;
using CallOfTheVoid.Utility;
using ECCLibrary;
using Nautilus.Utility;
using UnityEngine;
using UWE;

namespace CallOfTheVoid.Mono.Creatures.Silence
{
    public class SilenceCyclopsGrab : MonoBehaviour
    {
        private static readonly FMODAsset AttackSound = AudioUtils.GetFmodAsset("SilenceCyclopsAttack");
        
        private SubRoot _heldSub;
        private Animator _animator;
        private Rigidbody _silenceRigidbody;
        private float _timeVehicleGrabbed;
        private Quaternion _vehicleInitialRotation;
        private Vector3 _vehicleInitialPosition;
        private Transform _attachPointTransform;
        private float _timeVehicleCanBeGrabbedAgain;
        private GameObject _leakFx;
        
        public bool HoldingSub => _heldSub != null;
        
        /// <summary>
        /// True only strictly after the cooldown set at release, and only while no sub is held.
        /// </summary>
        public bool CanGrab => Time.time > _timeVehicleCanBeGrabbedAgain && !HoldingSub;
        
        private void Awake()
        {
            _animator = GetComponentInChildren<Animator>();
            _silenceRigidbody = GetComponent<Rigidbody>();
            _attachPointTransform = gameObject.SearchChild("AttachBone_cyclops", ECCStringComparison.Equals).transform;
        }
        
        public void GrabSubRoot(SubRoot sub)
        {
            // Must be set before the coroutine starts, since GrabCoroutine reads it on its first
            // step.
            _heldSub = sub;
            
            // Unfreeze vehicle for duration of attack
            FreezeRigidbodyWhenFar frozenBody = sub.gameObject.GetComponent<FreezeRigidbodyWhenFar>();
            if (frozenBody) frozenBody.enabled = false;
            // Kinematic so that Update can place the sub by transform without physics pushing
            // back; the creature's own body is made kinematic below for the same span.
            UWE.Utils.SetIsKinematicAndUpdateInterpolation(sub.GetComponent<Rigidbody>(), true);
            
            _animator.SetTrigger("cyclops_attack");
            _timeVehicleGrabbed = Time.time;
            _vehicleInitialRotation = sub.transform.rotation;
            _vehicleInitialPosition = sub.transform.position;
            _silenceRigidbody.isKinematic = true;
            
            StartCoroutine(GrabCoroutine());
        }
        
        private void OnDisable()
        {
            // Releasing on disable keeps a sub from staying kinematic and unfrozen after the
            // creature is disabled or destroyed; the coroutine stops then, so its leaks go too.
            ReleaseSub();
            if (_leakFx) Destroy(_leakFx);
        }
        
        public void ReleaseSub()
        {
            // Can be called repeatedly; only the first call after a grab restores the sub's
            // freezing and physics.
            if (_heldSub == null) return;

            FreezeRigidbodyWhenFar frozenBody = _heldSub.gameObject.GetComponent<FreezeRigidbodyWhenFar>();
            if (frozenBody) frozenBody.enabled = true;
            UWE.Utils.SetIsKinematicAndUpdateInterpolation(_heldSub.GetComponent<Rigidbody>(), false);

            _silenceRigidbody.isKinematic = false;

            _heldSub = null;
        }

        public void Update()
        {
            if (!HoldingSub) return;
            
            // Reaches 1 after 0.5 seconds: at 0.25 seconds the factor is 0.5 and the sub sits
            // halfway between where it was grabbed and the bone.
            var lerpFactor = Mathf.Clamp01((Time.time - _timeVehicleGrabbed) * 2);
            if (lerpFactor >= 1)
            {
                // Once the blend ends, the sub is pinned to the bone every frame, so it follows
                // the attack animation.
                _heldSub.transform.position = _attachPointTransform.position;
                _heldSub.transform.rotation = _attachPointTransform.rotation;
                return;
            }
            
            // Unclamped linear blend written out by hand; the bone's current position is read each
            // frame, so the sub tracks a moving target.
            _heldSub.transform.position = (_attachPointTransform.position - _vehicleInitialPosition) * lerpFactor + _vehicleInitialPosition;
            _heldSub.transform.rotation = Quaternion.Lerp(_vehicleInitialRotation, _attachPointTransform.rotation, lerpFactor);
        }
        
        private System.Collections.IEnumerator GrabCoroutine()
        {
            GameObject cyclops = _heldSub.gameObject;
            LiveMixin lm = cyclops.GetComponent<LiveMixin>();
            
            // The shake happens only when the player is aboard this sub or the camera is within 80
            // units of it.
            if (Player.main.GetCurrentSub() == _heldSub || Vector3.Distance(_heldSub.transform.position, MainCameraControl.main.transform.position) < 80)
                MainCameraControl.main.ShakeCamera(5f, 5f, MainCameraControl.ShakeMode.Linear, 1f);

            SoundUtil.AddTemporaryFMODEmitter(gameObject, AttackSound, 10f);

            yield return new WaitForSeconds(2.8f);
            
            // The local copy lets this run destroy its own effects later, and the field lets
            // OnDisable remove them if the coroutine is cut short.
            GameObject leakFx = _leakFx = SpawnPilotWindowLeakFX(_heldSub.gameObject);

            if (lm)
            {
                // Damage is applied only if the sub has a LiveMixin.
                lm.TakeDamage(500, damageType: DamageType.Normal);
                lm.NotifyCreatureDeathsOfCreatureAttack();
            }

            yield return new WaitForSeconds(2.7f);
            
            // The 10-second cooldown counts from this release, and the leaks remain for six
            // seconds more.
            ReleaseSub();
            _timeVehicleCanBeGrabbedAgain = Time.time + 10;
            
            yield return new WaitForSeconds(6);
            Destroy(leakFx);
        }

        private static GameObject SpawnPilotWindowLeakFX(GameObject cyclops)
        {
            // Clones the sub's own leak effect group under the sub, keeping its world placement;
            // every Find below expects its named child to exist, and a missing one throws.
            GameObject leaks = Instantiate(cyclops.transform.Find("FX/CyclopsLeaks").gameObject, cyclops.transform, true);
            Transform leakTransform = leaks.transform;
            
            Transform helmFXHolder = leakTransform.Find("Helm");
            helmFXHolder.gameObject.SetActive(true);
            // Each holder is switched on and placed in the clone's local space, and some of its
            // child effects are turned off.
            helmFXHolder.localPosition = new Vector3(-1.428f, 0f, -3.686f);
            helmFXHolder.localEulerAngles = new Vector3(0f, 358f, 0f);

            Transform seamothRoomFXHolder = leakTransform.Find("SeamothRoom");
            seamothRoomFXHolder.gameObject.SetActive(true);
            seamothRoomFXHolder.localPosition = new Vector3(-0.5f, 0f, -24.5f);
            seamothRoomFXHolder.localEulerAngles = new Vector3(0f, 274.2f, 0f);
            seamothRoomFXHolder.Find("x_WaterLeakSpray_01 (5)").gameObject.SetActive(false);
            seamothRoomFXHolder.Find("x_CyclopsFlood_RainPlane_SeamothRoom_02").gameObject.SetActive(false);
            seamothRoomFXHolder.Find("x_CyclopsFlood_WallDecal_SeamothRoom_01").gameObject.SetActive(false);
            seamothRoomFXHolder.Find("x_CyclopsFlood_WallDecal_SeamothRoom_02").gameObject.SetActive(false);
            seamothRoomFXHolder.Find("x_CyclopsFlood_WallDecal_SeamothRoom_02 (1)").gameObject.SetActive(false);
            seamothRoomFXHolder.Find("x_WaterLeakSpray_01 (2)").gameObject.SetActive(false);
            seamothRoomFXHolder.Find("x_WaterLeakSpray_01 (2)").gameObject.SetActive(false);

            Transform engineRoomFXHolder = leakTransform.Find("EngineRoom");
            engineRoomFXHolder.gameObject.SetActive(true);
            engineRoomFXHolder.localPosition = new Vector3(-0.7f, 0f, -29f);
            engineRoomFXHolder.localEulerAngles = new Vector3(0f, 0f, 0f);
            engineRoomFXHolder.Find("x_WaterLeakSpray_01 (4)").gameObject.SetActive(false);

            Transform buildRoomFXHolder = leakTransform.Find("BuildRoom");
            buildRoomFXHolder.gameObject.SetActive(true);
            buildRoomFXHolder.localPosition = new Vector3(-0.5f, 0f, -13f);
            buildRoomFXHolder.localEulerAngles = new Vector3(0f, 8f, 0f);
            
            return leaks;
        }
    }
}
