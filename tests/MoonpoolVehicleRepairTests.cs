/*
 * Checks the moonpool repair plug-in through its config file, its options panel and its effect on
 * docked vehicles. Start opens a GameSession, builds the world and loads Main. Dock builds a sub
 * of a given type with a docking bay as a child and docks a vehicle at a set health. The tests
 * then run engine time and read health and energy back.
 */
using System.IO;
using System.Linq;
using MoonpoolVehicleRepair.main;
using MoonpoolVehicleRepair.option;
using Nautilus.Handlers;
using Nautilus.Options;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class MoonpoolVehicleRepairTests
    {
        private static GameSession Start(out Main main)
        {
            var game = new GameSession();
            SubnauticaWorld.Create();
            main = game.Load<Main>();
            return game;
        }

        /// <summary>
        /// The bay is parented to the sub, so bay.subRoot is the TSub; the tests compare a BaseRoot
        /// against a plain SubRoot.
        /// </summary>
        private static (VehicleDockingBay bay, Vehicle vehicle) Dock<TSub>(float health) where TSub : SubRoot
        {
            var sub = new GameObject("Sub").AddComponent<TSub>();
            var bay = new GameObject("Moonpool").AddComponent<VehicleDockingBay>();
            bay.transform.SetParent(sub.transform);
            var vehicle = new GameObject("Seamoth").AddComponent<Vehicle>();
            vehicle.liveMixin.health = health;
            bay.DockVehicle(vehicle);
            return (bay, vehicle);
        }

        [Fact]
        public void SettingsAreWrittenWithRangesAndASavedValueIsHeldInRange()
        {
            using var game = Start(out _);
            var text = game.ConfigText("SN.MoonpoolVehicleRepair");
            Assert.Contains("RepairAmount = 5", text);
            Assert.Contains("ChargeAmount = 5", text);
            Assert.Contains("Multiplier = 1", text);
            // Split yields one more piece than there are matches, so three range lines give four
            // pieces.
            Assert.Equal(3, text.Split("# Acceptable value range: From 0 to 100").Length - 1);

            // A saved 250 lies above the 0 to 100 range; after the plug-in loads again, the value
            // is held at 100.
            File.WriteAllText(Path.Combine(game.GameFolder, "BepInEx", "config", "SN.MoonpoolVehicleRepair.cfg"), text.Replace("RepairAmount = 5", "RepairAmount = 250"));
            // Without Engine.Reset, a second Load returns no instance, as the last test shows.
            Engine.Reset();
            game.Load<Main>();
            Assert.Equal(100f, MoonpoolRepairConfig.RepairAmount.Value);
        }

        [Fact]
        public void OptionsPanelSliderSetsTheNextRepairTick()
        {
            using var game = Start(out _);
            var panel = OptionsPanelHandler.Panels.Last(p => p.Name == "Moonpool Repair Options");
            var sliders = panel.Options.Cast<ModSliderOption>().ToList();
            Assert.Equal(3, sliders.Count);
            Assert.All(sliders, s => Assert.True(s.MinValue == 1f && s.MaxValue == 100f));

            sliders.Single(s => s.Id == "RepairAmount").MoveTo(12f);
            // With the RepairAmount slider at 12, the first tick lifts a vehicle at 50 health to
            // 62.
            var (_, vehicle) = Dock<BaseRoot>(50f);
            Engine.Frame();
            Assert.Equal(62f, vehicle.liveMixin.health);
        }

        [Fact]
        public void BaseMoonpoolRepairsEveryFiveSecondsAndOtherSubsAreLeftAlone()
        {
            using var game = Start(out _);
            var (baseBay, damaged) = Dock<BaseRoot>(50f);
            var (subBay, inSub) = Dock<SubRoot>(50f);
            var (_, healthy) = Dock<BaseRoot>(100f);

            // The first tick comes within 0.1 s and adds the default 5 (50 → 55); five more
            // seconds add one more tick (60).
            Engine.Run(0.1f);
            Assert.True(baseBay.subRoot.vehicleRepairUpgrade);
            Assert.Equal(55f, damaged.liveMixin.health);
            Engine.Run(5f);
            Assert.Equal(60f, damaged.liveMixin.health);
            // A plain SubRoot gets no repair upgrade, and a vehicle already at 100 stays there.
            Assert.False(subBay.subRoot.vehicleRepairUpgrade);
            Assert.Equal(50f, inSub.liveMixin.health);
            Assert.Equal(100f, healthy.liveMixin.health);
        }

        [Fact]
        public void EnergyIsScaledByChargeAmountAndMultiplier()
        {
            using var game = Start(out _);
            var vehicle = new GameObject("Seamoth").AddComponent<Vehicle>();
            // Added energy is multiplied by ChargeAmount 5, so 2 becomes 10.
            vehicle.AddEnergy(2f);
            Assert.Equal(10f, vehicle.energy);

            MoonpoolRepairConfig.Multiplier.Value = 2f;
            vehicle.energy = 100f;
            // Engine use is scaled by ChargeAmount and Multiplier: 2 × 5 × 2 = 20, so 100 drops to
            // 80.
            vehicle.ConsumeEngineEnergy(2f);
            Assert.Equal(80f, vehicle.energy);
        }

        [Fact]
        public void ASecondInstanceDestroysItsOwnObjectAndBindsNothing()
        {
            using var game = Start(out var first);
            var repair = MoonpoolRepairConfig.RepairAmount;
            var panels = OptionsPanelHandler.Panels.Count;
            var second = game.Load<Main>();
            // Unity's overloaded equality is used, so an instance destroyed on load compares equal
            // to null; the first instance, its config entry and the panel count stay as they were.
            Assert.True(second == null);
            Assert.Same(first, Main.Instance);
            Assert.Same(repair, MoonpoolRepairConfig.RepairAmount);
            Assert.Equal(panels, OptionsPanelHandler.Panels.Count);
        }
    }
}
