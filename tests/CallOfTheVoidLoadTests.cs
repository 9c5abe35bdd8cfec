/*
 * Checks, on one shared SilenceWorld, that The Silence mod has loaded. Its load steps are logged
 * in order with no error before the last one, and its Harmony patches sit on the expected methods.
 * Its creatures come with entries, scan times, icons and food recipes, and its world prefabs stand
 * where expected. One test moves the player and another adds a creature in that shared world, so
 * the spawner test puts the player back when it finishes.
 */
using System.Linq;
using CallOfTheVoid.CreatureUtil;
using CallOfTheVoid.Mono.Creatures.Silence;
using CallOfTheVoid.Prefabs.Creatures;
using ECCLibrary;
using HarmonyLib;
using Nautilus.Assets;
using Nautilus.Handlers;
using Story;
using TerrainPatcher;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// IClassFixture makes xUnit build one SilenceWorld for this class and hand the same instance
    /// to every test, so one test's changes are visible to the others.
    /// </summary>
    public class CallOfTheVoidLoadTests : IClassFixture<SilenceWorld>
    {
        private readonly SilenceWorld m_world;

        public CallOfTheVoidLoadTests(SilenceWorld world) => m_world = world;

        /// <summary>
        /// Allows 0.01 units of difference because positions and directions come out of float
        /// quaternion math and rarely match exactly.
        /// </summary>
        private static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 0.01f, $"{actual} is not {expected}");

        [Fact]
        public void LoadsWithEveryPatchApplied()
        {
            var log = m_world.Log;
            var steps = new[] { "Patching creatures...", "Creatures patched.", "Initializing silence...", "Finished initializing silence stuff.", "Patching Prefabs...", "Prefabs Patched.", "The Silence 1.0.0 loaded." };
            // Sorting the steps by where each first appears in the log, then comparing with the
            // written order, proves the order. A missing step gets index -1 and sorts first, so a
            // missing first step would still pass this check; that is why presence is asserted
            // next.
            Assert.Equal(steps, steps.OrderBy(s => log.IndexOf(s)).ToArray());
            Assert.All(steps, s => Assert.Contains(s, log));
            // The loaded line is known to be present here, so IndexOf is not -1. Cutting the log
            // there ignores errors logged later, such as the one from the blank-icon registration.
            Assert.DoesNotContain("[Error", log.Substring(0, log.IndexOf("The Silence 1.0.0 loaded.")));

            // Lists each Harmony-patched method whose owners include this mod's id, named as type
            // and method.
            var patched = Harmony.GetAllPatchedMethods().Where(m => Harmony.GetPatchInfo(m).Owners.Contains("com.norletec.thesilence")).Select(m => $"{m.DeclaringType.Name}.{m.Name}").ToList();
            // Ordinal sorting makes the comparison independent of patch order. A method patched
            // more than once still appears once, so the two postfixes on Player.Start are counted
            // separately below.
            Assert.Equal(new[] { "CyclopsDecoy.Start", "CyclopsNoiseManager.Start", "Player.CanEject", "Player.SetCurrentSub", "Player.Start", "PrecursorComputerTerminal.OnStoryHandTarget",
                "SNCameraRoot.SonarPing", "Utils.CreatePrefab", "VoidGhostLeviathansSpawner.UpdateSpawn" }, patched.OrderBy(n => n, System.StringComparer.Ordinal));
            Assert.Equal(2, Harmony.GetPatchInfo(typeof(Player).GetMethod("Start", AccessTools.all)).Postfixes.Count(p => p.owner == "com.norletec.thesilence"));
        }

        [Fact]
        public void CreaturesAreRegisteredWithEntriesIconsAndFoods()
        {
            var silence = PDAEncyclopedia.mapping["Silence"];
            Assert.Equal("Lifeforms/Fauna/Leviathans", silence.path);
            Assert.Equal("Silence_Ency", silence.image.name);
            Assert.Equal("Silence_Popup", silence.popup.name);
            Assert.Equal("The Silence", Language.main.Get("Ency_Silence"));
            var boomerangType = EnumHandler.AddTechType("VoidBoomerang");
            Assert.Equal(4f, PDAScanner.mapping[EnumHandler.AddTechType("Silence")].scanTime);
            Assert.Equal(2.6f, PDAScanner.mapping[boomerangType].scanTime);
            Assert.Equal("Lifeforms/Fauna/SmallHerbivores", PDAEncyclopedia.mapping["VoidBoomerang"].path);
            Assert.Equal("VoidBoomerang_Icon", SpriteManager.Get(boomerangType).name);

            var cooked = EnumHandler.AddTechType("CookedVoidBoomerang");
            var cured = EnumHandler.AddTechType("CuredVoidBoomerang");
            // Single also fails unless each recipe has exactly one ingredient: raw boomerang into
            // cooked, then cooked into cured.
            Assert.Equal(boomerangType, CraftDataHandler.GetRecipeData(cooked).Ingredients.Single().techType);
            Assert.Equal(cooked, CraftDataHandler.GetRecipeData(cured).Ingredients.Single().techType);
            Assert.Equal("Cooked Void Boomerang", Language.main.Get("CookedVoidBoomerang"));
            Assert.Equal("Cured_VoidBoomerang_Icon", SpriteManager.Get(cured).name);
            var cookedFood = PrefabHandler.GetPrefab("CookedVoidBoomerang").GetComponent<Eatable>();
            Assert.Equal((18f, 9f, 0.015f, true), (cookedFood.foodValue, cookedFood.waterValue, cookedFood.kDecayRate, cookedFood.decomposes));
            // Passing true lets inactive children count when looking for the renderer.
            Assert.Equal("VoidBoomerang_Color", PrefabHandler.GetPrefab("CuredVoidBoomerang").GetComponentInChildren<Renderer>(true).material.GetTexture("_MainTex").name);

            // Registers an extra creature whose icon name is a single space, to check that an
            // error is logged and no sprite is registered. The creature stays in the shared world
            // afterwards.
            var blank = new Voidboomerang(PrefabInfo.WithTechType("BlankIconBoomerang"));
            CreatureRegister.RegisterCreature(blank, "Lifeforms/Fauna/SmallHerbivores", 1f, true, " ", null);
            Assert.Contains("[Error  :The Silence] Invalid icon name given for creature: BlankIconBoomerang.", m_world.Log);
            Assert.Null(SpriteManager.Get(blank.TechType));
        }

        [Fact]
        public void WorldLoadPlacesTheSilenceAndThePrefabs()
        {
            var silence = Object.FindObjectsOfType<SilenceBehavior>().Single();
            Near(SilenceUtil.SilenceSpawnPoint, silence.transform.position);
            Assert.Equal(SilenceUtil.SilenceSpawnPoint, silence.leashPosition);
            // GetComponentInChildren also checks the object itself, so each of these may sit on
            // the root or on a child.
            foreach (var type in new[] { typeof(SilenceAuraGenerator), typeof(SilenceMaterialManager), typeof(SilenceSenses), typeof(SilenceSmallVehicleGrab),
                         typeof(SilenceCyclopsGrab), typeof(LungeAtRememberedNoise), typeof(PlayerCinematicController), typeof(TrailManager) })
                Assert.NotNull(silence.GetComponentInChildren(type));
            Assert.Equal(0.8f, silence.GetComponent<AttackDetectedNoise>().evaluatePriority);
            var melee = silence.GetComponent<SilenceMeleeAttack>();
            Assert.Equal("AttackTrigger", melee.mouth.name);
            Assert.Same(silence.GetComponent<PlayerCinematicController>(), melee.eatPlayerCinematic);
            Assert.Equal(new[] { "Tail_01", "Tail_02", "Tail_03" }, silence.GetComponentInChildren<TrailManager>().trails.Select(t => t.name));

            // Twelve copies of this prefab are expected; one is singled out by its position, and
            // its scale and facing are checked.
            var floaters = SilenceWorld.WithClassId("37ea521a-6be4-437c-8ed7-6b453d9218a8");
            Assert.Equal(12, floaters.Length);
            var first = floaters.Single(f => Vector3.Distance(f.transform.position, new Vector3(-107f, -701f, 3235.81f)) < 0.01f);
            Near(Vector3.one * 0.4f, first.transform.localScale);
            // Facing is compared as a forward vector rather than as a quaternion, since different
            // quaternions or Euler triples can give the same orientation.
            Near(Quaternion.Euler(58.571f, 111.429f, 180f) * Vector3.forward, first.transform.forward);

            Near(new Vector3(-80f, -650f, 3200f), SilenceWorld.WithClassId("VoidBoomerangSpawner").Single().transform.position);

            var beacon = SilenceWorld.WithClassId("SilenceSignal").Single().GetComponent<Beacon>();
            Assert.Equal("Unidentified Signal", beacon.beaconLabel.labelName);
            Assert.Equal(PingType.Signal, beacon.beaconLabel.pingInstance.pingType);
            // Child indexes follow the prefab's hierarchy order, so reordering the prefab's
            // children breaks these checks.
            Assert.False(beacon.transform.GetChild(0).gameObject.activeSelf);
            Assert.Null(beacon.GetComponent<Pickupable>());

            var terminal = SilenceWorld.WithClassId("PrecursorDataTerminal").Single();
            Assert.Equal(("PrecursorDataTerminal", GoalType.Encyclopedia), (terminal.GetComponent<StoryHandTarget>().goal.key, terminal.GetComponent<StoryHandTarget>().goal.goalType));
            Assert.False(terminal.transform.GetChild(2).GetChild(5).gameObject.activeSelf);
            Assert.Equal("DownloadedData/Precursor/Terminal", PDAEncyclopedia.mapping["PrecursorDataTerminal"].path);
            Assert.Equal("Precursor submersible data", Language.main.Get("Ency_PrecursorDataTerminal"));

            var platform = SilenceWorld.WithClassId("PrecursorPlatform").Single();
            Near(new Vector3(-55.5f, -680.2f, 3219f), platform.transform.position);
            // The wireframe is found by its instantiated name, which carries the (Clone) suffix
            // that copies get.
            var wireframe = GameObject.Find("SubWireframe(Clone)");
            Near(new Vector3(-50.84f, -677.50f, 3220.9f), wireframe.transform.position);
            Near(Vector3.one * 0.7f, wireframe.transform.localScale);
        }

        [Fact]
        public void SpawnerMakesOneBoomerangOnceThePlayerIsNear()
        {
            // At z 3700 the player is 500 units from the spawner at z 3200 and nothing appears. At
            // z 3550 it is 350 units away and exactly one boomerang spawns, so the trigger range
            // lies between 350 and 500.
            var player = Player.main.transform;
            player.position = new Vector3(-80f, -650f, 3700f);
            Engine.Run(2f);
            Assert.Empty(SilenceWorld.WithClassId("VoidBoomerang"));
            player.position = new Vector3(-80f, -650f, 3550f);
            Engine.Run(2f);
            Assert.Single(SilenceWorld.WithClassId("VoidBoomerang"));
            // Returns the player to the origin for the other tests sharing the fixture; this step
            // is skipped if an assertion above fails.
            player.position = Vector3.zero;
        }

        [Fact]
        public void TerrainPatchReachesTerrainPatcher()
        {
            // Last picks the most recently registered patch of this name if it was registered more
            // than once.
            var patch = TerrainRegistry.Patches.Last(p => p.Name == "silence.optoctreepatch");
            Assert.Equal(0u, patch.BatchCount);
        }
    }
}
