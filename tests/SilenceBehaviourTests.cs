/*
 * Exercises the plug-in's Silence in a built world. World opens a GameSession, builds the world,
 * loads the plug-in and places the player; SpawnSilence and Vanilla instantiate prefabs and run a
 * frame; Swim keeps the player moving so that its noise is heard. The tests advance time with
 * Engine.Run or Swim and read back noise volumes, suspicion, attack states, visibility, bus
 * volumes, health and story goals. s_angle is static, so the swim circle carries on across tests
 * from wherever the last one left it.
 */
using System.Linq;
using CallOfTheVoid.CreatureUtil;
using CallOfTheVoid.Mono.Creatures.Silence;
using ECCLibrary;
using FMOD.Studio;
using Nautilus.Handlers;
using Story;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class SilenceBehaviourTests
    {
        /// <summary>Open water at the Silence's spawn point, so its leash keeps it here.</summary>
        private static readonly Vector3 Open = SilenceUtil.SilenceSpawnPoint;

        /// <summary>A Silence from the plug-in's prefab, at a place.</summary>
        private static SilenceBehavior SpawnSilence(Vector3 at)
        {
            var silence = Object.Instantiate(PrefabHandler.GetPrefab("Silence"), at, Quaternion.identity);
            Engine.Frame();
            return silence.GetComponent<SilenceBehavior>();
        }

        private static GameObject Vanilla(TechType techType, Vector3 at)
        {
            // Finds the game's prefab by the class id of the tech type and places a copy of it.
            UWE.PrefabDatabase.TryGetPrefab(CraftData.GetClassIdForTechType(techType), out var prefab);
            var go = Object.Instantiate(prefab, at, Quaternion.identity);
            Engine.Frame();
            return go;
        }

        /// <summary>
        /// The angle on the player's swim circle, in radians, kept between calls.
        /// </summary>
        private static float s_angle;

        private static Vector3 Offset(float angle) => new(Mathf.Cos(angle), 0f, Mathf.Sin(angle));

        /// <summary>Swims the player in a small circle for a while, so its motion-activated emitter sounds.</summary>
        private static void Swim(float seconds)
        {
            // Counts 0.1 s per frame. Each step recovers the circle's centre from the current
            // angle, advances 0.3 rad and moves the player to the new point on a unit circle, a
            // chord of about 0.3 m, so the player keeps moving without drifting.
            for (float t = 0f; t < seconds; t += 0.1f)
            {
                var center = Player.main.transform.position - Offset(s_angle);
                s_angle += 0.3f;
                Player.main.transform.position = center + Offset(s_angle);
                Engine.Frame();
            }
        }

        /// <summary>Swims until the condition holds, for at most 20 seconds.</summary>
        private static void SwimUntil(System.Func<bool> condition)
        {
            // Takes at most 200 steps of 0.1 s, after which the condition must hold.
            for (int i = 0; i < 200 && !condition(); i++) Swim(0.1f);
            Assert.True(condition());
        }

        /// <summary>
        /// The alpha of the first child renderer's material colour, read as the Silence's
        /// visibility.
        /// </summary>
        private static float Alpha(SilenceBehavior silence) => silence.GetComponentInChildren<Renderer>().material.color.a;

        private static GameSession World(Vector3 playerAt)
        {
            var game = new GameSession();
            SubnauticaWorld.Create();
            game.Load<CallOfTheVoid.Plugin>();
            Player.main.transform.position = playerAt;
            return game;
        }

        [Fact]
        public void NoiseOfPlayerCyclopsDecoyAndSonar()
        {
            using var game = World(Open);
            var player = Player.main;
            var emitter = player.GetComponent<PlayerNoiseEmitter>();
            var cyclops = Vanilla(TechType.Cyclops, Open + Vector3.down * 100f);
            var seamoth = Vanilla(TechType.Seamoth, Open).GetComponent<Vehicle>();
            var listener = Open + Vector3.forward * 150f;
            // In open water the volume falls off linearly over 300 m, so at the listener 150 m
            // away it is about 0.5.
            float InOpenWater() => 1f - Vector3.Distance(player.transform.position, listener) / 300f;
            Swim(0.5f);
            Assert.Equal(InOpenWater(), emitter.GetVolume(listener), 3);
            player.motorMode = Player.MotorMode.Seaglide;
            // Both the Seaglide and a vehicle double the volume, while inside the Cyclops the
            // player makes no noise.
            Assert.Equal(2f * InOpenWater(), emitter.GetVolume(listener), 3);
            player.SetCurrentSub(cyclops.GetComponent<SubRoot>());
            Assert.Equal(0f, emitter.GetVolume(listener));
            player.SetCurrentSub(null);
            player.EnterVehicle(seamoth);
            Assert.Equal(2f * InOpenWater(), emitter.GetVolume(listener), 3);
            player.TryEject();

            var engine = cyclops.GetComponent<CyclopsSilenceNoiseEmitter>();
            cyclops.GetComponent<CyclopsNoiseManager>().noisePercent = 0.3f;
            for (int i = 0; i < 5; i++) { cyclops.transform.position += Vector3.right; Engine.Frame(); }
            // At noisePercent 0.3 the moving Cyclops is not heard 100 m above it; at 0.5 it reads
            // 2 at its own position.
            Assert.Equal(0f, engine.GetVolume(Open));
            cyclops.GetComponent<CyclopsNoiseManager>().noisePercent = 0.5f;
            Assert.Equal(2f, engine.GetVolume(cyclops.transform.position), 2);

            var decoy = new GameObject("Decoy").AddComponent<CyclopsDecoy>();
            decoy.transform.position = Open + Vector3.up * 500f;
            Engine.Run(0.5f);
            // The decoy reaches volume 0.9 within half a second; 600 damage destroys it, which the
            // Unity null comparison detects after a frame.
            Assert.Equal(0.9f, decoy.GetComponent<NoiseEmitter>().GetVolume(decoy.transform.position), 3);
            decoy.GetComponent<LiveMixin>().TakeDamage(600f);
            Engine.Frame();
            Assert.True(decoy == null);

            SNCameraRoot.main.SonarPing();
            var listenerAbove = player.transform.position + Vector3.up * 10f;
            // The sonar ping is the loudest source 10 m above the player, with volume 5 falling
            // off over 350 m: 5 × (1 − 10/350) ≈ 4.86. After 5.1 s it has faded.
            Assert.Equal(5f * (1f - 10f / 350f), NoiseEmitter.GetLoudestNoiseEmitter(listenerAbove).GetVolume(listenerAbove), 2);
            Engine.Run(5.1f);
            Assert.NotEqual("NoiseEmitter", NoiseEmitter.GetLoudestNoiseEmitter(listenerAbove)?.name);

            var silence = SpawnSilence(Open + Vector3.forward * 50f);
            cyclops.GetComponent<CyclopsNoiseManager>().noisePercent = 1f;
            cyclops.transform.position = Open + Vector3.back * 40f;
            for (int i = 0; i < 5; i++) { cyclops.transform.position += Vector3.right; player.transform.position += Vector3.up; Engine.Frame(); }
            // With the Cyclops at full noise and the player rising each frame, the Silence records
            // the Cyclops position as the last known one.
            Assert.Equal(cyclops.transform.position, silence.GetComponent<SilenceSenses>().LastKnownPosition);
        }

        [Fact]
        public void HighSuspicionChargesTheNoiseAndALungeWaitsOutTheGracePeriod()
        {
            using var game = World(Open);
            var silence = SpawnSilence(Open + Vector3.forward * 30f);
            var senses = silence.GetComponent<SilenceSenses>();
            var charge = silence.GetComponent<AttackDetectedNoise>();
            Swim(1f);
            // One second of swimming is not yet enough to start a charge.
            Assert.False(charge.Attacking);
            SwimUntil(() => senses.SuspicionStat > 0.9f);
            // The charge starts within 0.2 s after suspicion passes 0.9 and heads for the last
            // known position; 17 s later it has ended and the attack cooldown is on.
            Swim(0.2f);
            Assert.True(charge.Attacking);
            Assert.Equal(senses.LastKnownPosition, silence.GetComponent<SwimBehaviour>().target);
            Engine.Run(17f);
            Assert.False(charge.Attacking);
            Assert.True(silence.OnAttackCooldown);

            var lunge = silence.GetComponent<LungeAtRememberedNoise>();
            // Inside the Cyclops the player is silent, so suspicion decays. At 14 s it is below
            // 0.6 with the position still saved and no lunge yet; by 16 s the lunge has started
            // toward the estimated position.
            Player.main.SetCurrentSub(Vanilla(TechType.Cyclops, Open).GetComponent<SubRoot>());
            Engine.Run(14f);
            Assert.True(senses.SuspicionStat < 0.6f && senses.HasSavedPosition);
            Assert.False(lunge.Attacking);
            Engine.Run(2f);
            Assert.True(lunge.Attacking);
            Assert.Equal(senses.EstimateCurrentObjectPosition(), silence.GetComponent<SwimBehaviour>().target);
        }

        [Fact]
        public void TheSilenceFadesAndShowsWhenAttackingNearOrSpawnedByCommand()
        {
            using var game = World(Open);
            var silence = SpawnSilence(Open + Vector3.forward * 20f);
            Engine.Run(1f);
            // Unseen and not attacking, the Silence fades to an alpha under 0.05 within a second.
            Assert.True(Alpha(silence) < 0.05f);
            Assert.False(silence.CurrentlyVisible);
            SwimUntil(() => silence.CurrentlyAttacking);
            Swim(1f);
            Assert.True(silence.CurrentlyVisible);
            Assert.True(Alpha(silence) > 0.9f);

            // A Silence made through Utils.CreatePrefab is fully visible after one frame.
            var commanded = Utils.CreatePrefab(PrefabHandler.GetPrefab("Silence")).GetComponent<SilenceBehavior>();
            Engine.Frame();
            Assert.True(Alpha(commanded) > 0.99f);
        }

        [Fact]
        public void AuraQuietsBusesNearTheSilenceAndStartsTheHeartbeat()
        {
            // At 400 m the aura leaves the music bus at 1 and the territory goal open; at 150 m,
            // after 9 s, the bus is at 0.05 and the goal is complete, with one PDA warning logged.
            using var game = World(Open + Vector3.back * 400f);
            var silence = SpawnSilence(Open);
            var player = Player.main.transform;
            var music = FMODUnity.RuntimeManager.GetBus("bus:/master/SFX_for_pause/nofilter/music");
            Engine.Run(3f);
            music.getVolume(out var far);
            Assert.Equal(1f, far);
            Assert.False(StoryGoalManager.main.IsGoalComplete("EnteringSilenceTerritory"));

            player.position = Open + Vector3.back * 150f;
            Engine.Run(9f);
            music.getVolume(out var near);
            Assert.Equal(0.05f, near, 3);
            Assert.True(StoryGoalManager.main.IsGoalComplete("EnteringSilenceTerritory"));
            Assert.Single(PDALog.played, l => l.StartsWith("Warning: ambient sound levels"));

            // The heartbeat starts once suspicion passes 0.75 and stops within 3 s of moving 2000
            // m away; coming back to 150 m does not log the warning a second time.
            var heartbeat = Player.main.GetComponentInChildren<SilenceHeartbeatController>().emitter;
            Assert.False(heartbeat.playing);
            player.position = Open + Vector3.back * 60f;
            SwimUntil(() => silence.GetComponent<SilenceSenses>().SuspicionStat > 0.75f);
            Assert.True(heartbeat.playing);
            player.position = Open + Vector3.back * 2000f;
            Engine.Run(3f);
            Assert.False(heartbeat.playing);
            player.position = Open + Vector3.back * 150f;
            Engine.Run(3f);
            Assert.Single(PDALog.played, l => l.StartsWith("Warning: ambient sound levels"));
        }

        [Fact]
        public void BitesEatThePlayerHoldASeamothAndCrushACyclops()
        {
            using var game = World(Open);
            var silence = SpawnSilence(Open + Vector3.forward * 10f);
            var trigger = silence.GetComponentInChildren<OnTouchTrigger>();
            var melee = silence.GetComponent<SilenceMeleeAttack>();
            // A touch from the player's collider starts the eat cinematic, and the player's
            // cinematic controller is the Silence's own.
            trigger.OnTriggerEnter(Player.main.GetComponent<Collider>());
            Assert.True(melee.eatPlayerCinematic.cinematicModeActive);
            Assert.Same(silence.GetComponent<PlayerCinematicController>(), Player.main.cinematic);

            var second = SpawnSilence(Open + Vector3.back * 10f);
            var seamoth = Vanilla(TechType.Seamoth, Open).GetComponent<Vehicle>();
            Player.main.EnterVehicle(seamoth);
            // Biting the occupied Seamoth adds a VehicleLock that blocks ejecting; within 4.1 s
            // the lock is gone, the Seamoth has taken damage and ejecting works again.
            second.GetComponentInChildren<OnTouchTrigger>().OnTriggerEnter(seamoth.GetComponent<Collider>());
            Assert.NotNull(seamoth.GetComponent<VehicleLock>());
            Assert.False(Player.main.TryEject());
            Engine.Run(4.1f);
            Assert.Null(seamoth.GetComponent<VehicleLock>());
            Assert.True(seamoth.liveMixin.health < 300f);
            Assert.True(Player.main.TryEject());

            var third = SpawnSilence(Open + Vector3.up * 50f);
            var cyclops = Vanilla(TechType.Cyclops, Open + Vector3.up * 60f);
            var grab = third.GetComponent<SilenceCyclopsGrab>();
            // Grabbing the Cyclops lands a 500-point hit between 2.7 s and 2.9 s (1500 → 1000),
            // after which the helm sits under a CyclopsLeaks copy.
            third.GetComponentInChildren<OnTouchTrigger>().OnTriggerEnter(cyclops.GetComponent<Collider>());
            Assert.True(grab.HoldingSub);
            Engine.Run(2.7f);
            Assert.Equal(1500f, cyclops.GetComponent<LiveMixin>().health);
            Engine.Run(0.2f);
            Assert.Equal(1000f, cyclops.GetComponent<LiveMixin>().health);
            var shownHelm = Assert.Single(cyclops.GetComponentsInChildren<Transform>(), t => t.name == "Helm");
            Assert.Equal("CyclopsLeaks(Clone)", shownHelm.parent.name);
            // The hold ends by 5.6 s; grabbing is still blocked at 14.6 s and allowed again by
            // 15.8 s.
            Engine.Run(2.7f);
            Assert.False(grab.HoldingSub);
            Assert.False(grab.CanGrab);
            Engine.Run(9f);
            Assert.False(grab.CanGrab);
            Engine.Run(1.2f);
            Assert.True(grab.CanGrab);
        }

        [Fact]
        public void GhostsKeepOutOfTheSilentWatersAndTheTerminalClearsTheWireframe()
        {
            using var world = new SilenceWorld();
            var spawner = new GameObject("VoidGhostLeviathansSpawner").AddComponent<VoidGhostLeviathansSpawner>();
            // No ghost leviathans spawn at 150 m from the Silent Waters centre, but they do at 250
            // m.
            Player.main.transform.position = SilenceUtil.SilentWatersCenter + Vector3.right * 150f;
            Engine.Run(6f);
            Assert.Empty(spawner.spawned);
            Player.main.transform.position = SilenceUtil.SilentWatersCenter + Vector3.right * 250f;
            Engine.Run(6f);
            Assert.NotEmpty(spawner.spawned);

            // A beacon named Beacon 2 and the sub wireframe both exist before the terminal is
            // clicked, and both are gone one frame after.
            var placedBeacon = new GameObject("Beacon 2");
            Assert.NotNull(GameObject.Find("SubWireframe(Clone)"));
            SilenceWorld.WithClassId("PrecursorDataTerminal").Single().GetComponent<StoryHandTarget>().OnHandClick();
            Engine.Frame();
            Assert.Null(GameObject.Find("SubWireframe(Clone)"));
            Assert.True(placedBeacon == null);
        }
    }
}
