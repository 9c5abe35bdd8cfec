/*
 * Drives a creature action that charges at the LastKnownPosition from SilenceSenses once suspicion
 * passes a threshold. Evaluate checks two cooldowns first: this action's own interval and the
 * attack cooldown on SilenceBehavior. It then returns the priority while suspicion is high or an
 * attack window is still open. StartPerform opens that window and sets Attacking, which makes
 * Update steer the swim behaviour every frame. StopPerform rolls the next allowed time, starts the
 * SilenceBehavior cooldown and clears the flag.
 */
using ECCLibrary;
using UnityEngine;

namespace CallOfTheVoid.Mono.Creatures.Silence
{
    /// <summary>
    /// Prevents the silence from sitting still at distances and swimming away.
    /// Gets triggered when the player is both detected and uses an emitter, causing it to make an attack in the direction of the emitter.
    /// </summary>
    public class AttackDetectedNoise : CreatureAction
    {
       #region[Declarations]

        /// <summary>
        /// Speed passed to SwimTo on every frame of the charge.
        /// </summary>
        public float chargeVelocity = 40f;
        /// <summary>
        /// Suspicion must be strictly above this value to select the action; a value equal to it
        /// does not count.
        /// </summary>
        public float minSuspicionToAttack = 0.9f;
        /// <summary>
        /// Bounds for the random length of the attack window rolled in StartPerform. With 14 and
        /// 16, the action keeps its priority for 14 to 16 seconds after it starts, even if
        /// suspicion drops.
        /// </summary>
        public float minAttackDurationMinimum = 14f;
        public float minAttackDurationMaximum = 16f;
        /// <summary>
        /// Bounds for the random delay after StopPerform before Evaluate can return a nonzero value
        /// again.
        /// </summary>
        public float attackIntervalMinimum = 8;
        public float attackIntervalMaximum = 11;
        public bool Attacking { get; private set; }

        private SilenceBehavior _behavior;
        private SilenceSenses _senses;

        /// <summary>
        /// Absolute Time.time values that start at 0, so neither one blocks the first Evaluate.
        /// </summary>
        private float _timeAttackEnd;
        private float _timeNextAttackAllowed;

        #endregion

        #region[UnityMessages]

        public override void Awake()
        {
            base.Awake();
            _behavior = GetComponent<SilenceBehavior>();
            _senses = GetComponent<SilenceSenses>();
        }
        
        private void Update()
        {
            if (Attacking)
            {
                // The target is read again every frame, so the charge follows LastKnownPosition as
                // SilenceSenses updates it.
                swimBehaviour.SwimTo(_senses.LastKnownPosition, chargeVelocity);
            }
        }
        
        #endregion

        #region[Methods]

        public override float Evaluate(Creature creature, float time)
        {
            // Either cooldown is enough to block. LungeAtRememberedNoise also starts the
            // SilenceBehavior cooldown, so a lunge suppresses this action too.
            if (Time.time < _timeNextAttackAllowed || _behavior.OnAttackCooldown)
            {
                return 0;
            }

            // The time check keeps the action selected for the rest of its window after suspicion
            // falls. Example: suspicion 0.95 beats 0.9; StartPerform at t=100 rolls 15, so the
            // action stays selected until t=115.
            if (_senses.SuspicionStat > minSuspicionToAttack || Time.time < _timeAttackEnd)
            {
                return GetEvaluatePriority();
            }

            return 0;
        }

        public override void StartPerform(Creature creature, float time)
        {
            _timeAttackEnd = Time.time + Random.Range(minAttackDurationMinimum, minAttackDurationMaximum);
            Attacking = true;
        }


        public override void StopPerform(Creature creature, float time)
        {
            _timeNextAttackAllowed = Time.time + Random.Range(attackIntervalMinimum, attackIntervalMaximum);

            _behavior.StartAttackCooldown();

            Attacking = false;

        }

        #endregion
    }
}
