/*
 * A creature action that makes a short lunge toward a position estimated by SilenceSenses while
 * suspicion is low but a position is saved. Evaluate scores it only while the player is in a sub,
 * after the SilenceGracePeriodPatch end time, and outside both its own interval and the
 * SilenceBehavior attack cooldown. StartPerform fixes the target once, so unlike
 * AttackDetectedNoise the lunge does not follow later updates. StopPerform rolls the timers again
 * and starts the shared cooldown.
 */
using CallOfTheVoid.Patches;
using ECCLibrary;
using UnityEngine;

namespace CallOfTheVoid.Mono.Creatures.Silence
{
    public class LungeAtRememberedNoise : CreatureAction
    {
        #region[Declarations]

        public float chargeVelocity = 40f;
        public float minSuspicionToAttack = 0f;
        public float maxSuspicionToAttack = 0.6f;
        public float minAttackDurationMinimum = 6f;
        public float minAttackDurationMaximum = 8f;
        public float attackIntervalMinimum = 30f;
        public float attackIntervalMaximum = 45f;
        public bool Attacking { get; private set; }
        
        private SilenceSenses _senses;
        private SilenceBehavior _behavior;
        private float _timeAttackEnd;
        private float _timeNextAttackAllowed;
        /// <summary>
        /// A second timer rolled over a third of the interval; with the defaults, 30 to 45 seconds
        /// becomes 10 to 15.
        /// </summary>
        private float _timeNextAttackAllowedCyclops;
        private Vector3 _attackLocation;

        #endregion

        #region[UnityMessages]

        public override void Awake()
        {
            base.Awake();
            _senses = GetComponent<SilenceSenses>();
            _behavior = GetComponent<SilenceBehavior>();

            // Rolling the timers in Awake means no lunge can start during the first interval after
            // the component wakes.
            UpdateTimer();
        }
        
        private void UpdateTimer()
        {
            _timeNextAttackAllowed = Time.time + Random.Range(attackIntervalMinimum, attackIntervalMaximum);
            _timeNextAttackAllowedCyclops = Time.time + Random.Range(attackIntervalMinimum, attackIntervalMaximum) / 3;
        }
        
        private void Update()
        {
            if (Attacking)
            {
                swimBehaviour.SwimTo(_attackLocation, chargeVelocity);
            }
        }

        #endregion

        #region[Methods]
        public override float Evaluate(Creature creature, float time)
        {
            if (Player.main.GetCurrentSub() == null)
                return 0;
            if(Time.time < SilenceGracePeriodPatch.TimeGracePeriodEnd)
                return 0;
            // Once the window has passed during an attack, the action scores 0 and loses its
            // selection.
            if ((Attacking && Time.time > _timeAttackEnd)
                || Time.time < (Player.main.GetCurrentSub() != null ? _timeNextAttackAllowedCyclops : _timeNextAttackAllowed)
                || _behavior.OnAttackCooldown)
            {
                return 0;
            }

            // The && operator binds tighter than ||, so this reads as (suspicion in [min, max) and
            // a saved position) or still inside the attack window. Example with the defaults:
            // suspicion 0.3 with a saved position selects the action, but 0.6 does not.
            if (_senses.SuspicionStat >= minSuspicionToAttack && _senses.SuspicionStat < maxSuspicionToAttack && _senses.HasSavedPosition || Time.time < _timeAttackEnd)
            {
                return GetEvaluatePriority();
            }

            return 0;
        }

        public override void StartPerform(Creature creature, float time)
        {
            _timeAttackEnd = Time.time + Random.Range(minAttackDurationMinimum, minAttackDurationMaximum);
            Attacking = true;

            // The target is captured once here; Update swims to this fixed point for the whole
            // lunge.
            _attackLocation = _senses.EstimateCurrentObjectPosition();
        }

        public override void StopPerform(Creature creature, float time)
        {
            UpdateTimer();

            _behavior.StartAttackCooldown();

            Attacking = false;
        }

        #endregion
    }
}
