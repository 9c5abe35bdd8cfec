/*
 * Each frame marks the creature aggressive when any of its three attack components reports
 * attacking. It derives visibility from that state and asks the material manager to fade to opaque
 * when visible or to 0.979 transparency otherwise. A command spawn shows the creature at once and
 * keeps it visible for its first 3 seconds. It also stops Start from replacing the leash position
 * with the shared spawn point.
 */
using CallOfTheVoid.CreatureUtil;
using UnityEngine;

namespace CallOfTheVoid.Mono.Creatures.Silence
{
    public class SilenceBehavior : Creature
    {
        private SilenceMaterialManager _materialManager;
        private SilenceSenses _senses;
        private AttackDetectedNoise _attackNoise;
        private SilenceMeleeAttack _meleeAttack;
        private LungeAtRememberedNoise _randomLunge;
        private float _timeCanAttackAgain;
        private float _timeSpawned;
        private bool _spawnedWithCommand;
        private float _silenceTransparencyLevel = 0.979f;
        public bool CurrentlyAttacking { get; private set; }
        public bool CurrentlyVisible { get; private set; }
        public bool OnAttackCooldown => Time.time < _timeCanAttackAgain;
        
        private void Awake()
        {
            _materialManager = GetComponent<SilenceMaterialManager>();
            _senses = GetComponent<SilenceSenses>();
            _attackNoise = GetComponent<AttackDetectedNoise>();
            _meleeAttack = GetComponent<SilenceMeleeAttack>();
            _randomLunge = GetComponent<LungeAtRememberedNoise>();
            _timeSpawned = Time.time;
        }

        public override void Start()
        {
            base.Start();
            // OnSpawnWithCommand only keeps the existing leash position if it runs before this
            // Start.
            if (!_spawnedWithCommand) leashPosition = SilenceUtil.SilenceSpawnPoint;
        }
        
        private void Update()
        {
            // Set before visibility, because GetIsVisible reads CurrentlyAttacking.
            CurrentlyAttacking = GetIsAggressive();
            CurrentlyVisible = GetIsVisible();
            _materialManager.SetTransparency(CurrentlyVisible ? 0 : _silenceTransparencyLevel);
        }

        public void OnSpawnWithCommand()
        {
            _spawnedWithCommand = true;
            _materialManager.SetTransparencyInstantly(0);
        }
        
        public void StartAttackCooldown()
        {
            // OnAttackCooldown stays true for 10 seconds from this call.
            _timeCanAttackAgain = Time.time + 10;
        }

        private bool GetIsVisible()
        {
            if (_spawnedWithCommand && Time.time < _timeSpawned + 3)
            {
                return true;
            }
            if (_meleeAttack.Attacking || _meleeAttack.JustAttacked)
            {
                return true;
            }
            if (CurrentlyAttacking)
            {
                // While aggressive it shows only near the remembered target position: within 55
                // units when the player is in a sub, otherwise within 25.
                return Vector3.Distance(_senses.LastKnownPosition, transform.position) < (Player.main.GetCurrentSub() != null ? 55 : 25);
            }
            return false;
        }
        
        private bool GetIsAggressive()
        {
            if (_attackNoise.Attacking || _meleeAttack.Attacking || _randomLunge.Attacking) return true;
            return false;
        }
    }
}
