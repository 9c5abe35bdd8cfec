/*
 * Drives the park mod's Crowd Control effects through a ParkSession, which sends each effect code
 * to the mod and returns its response. Each test checks both the change in the game and, where an
 * effect cannot apply, the failure message. Every test builds and disposes its own session.
 */
using System;
using System.Linq;
using System.Threading;
using ConnectorLib.JSON;
using Unity.Netcode;
using UnityEngine;
using Xunit;
using static Tests.ParkSession;

namespace Tests
{
    public class CrowdControlParkTests
    {
        /// <summary>
        /// Creates an attraction and runs one engine frame so the new component is set up before a
        /// request acts on it. The wear argument sets how much durability it loses per in-game
        /// hour.
        /// </summary>
        private static AttractionInteraction Attraction(string name, float wear = 0f)
        {
            var a = new GameObject(name).AddComponent<AttractionInteraction>();
            a.DurabilityDropInGameHour = wear;
            Engine.Frame();
            return a;
        }

        [Fact]
        public void MoneyIsGivenWithANotificationAndTakingMoreThanThereIsFails()
        {
            using var park = new ParkSession();
            var money = park.Park.FinanceSystem.CurrentMoney;
            money.Value = 0f;
            Succeeds(park.Request("givemoney_small"));
            Succeeds(park.Request("givemoney_medium"));
            Succeeds(park.Request("givemoney_large"));
            // Starting from zero, the three gifts add 1600 in total.
            Assert.Equal(1600f, money.Value);
            var shown = UnityEngine.Object.FindObjectsOfType<NotificationUI>().Single(n => n.Message == "$100 given by Alice!");
            Assert.Equal(ENotificationType.Objective, shown.Type);
            // Just over two seconds later, the notification is gone from the session's list.
            Engine.Run(2.1f);
            Assert.DoesNotContain("$100 given by Alice!", park.Notifications);

            money.Value = 999f;
            // 999 is not enough for the large take, and the failed take leaves the money
            // unchanged.
            Fails(park.Request("takemoney_large"), "Not enough money to take.");
            Assert.Equal(999f, money.Value);
        }

        [Fact]
        public void ParkOpensReopensAttractionsAndCloses()
        {
            using var park = new ParkSession();
            var ride = Attraction("ride_Carousel01");
            // A new park starts closed, so the first close fails.
            Fails(park.Request("park_close"), "Park is already closed.");

            Succeeds(park.Request("park_open"));
            Assert.Equal(EGameStage.OpenForBusiness, park.Park.dhh());
            Fails(park.Request("park_open"), "Park and all attractions are already open.");

            Succeeds(park.Request("park_close"));
            Assert.Equal(EGameStage.CLOSED, park.Park.dhh());
            Assert.False(ride.IsOpen);
            Assert.Contains("Park Closed by Alice!", park.Notifications);

            // After a close, the first open reopens only the park and leaves the ride shut. The
            // park then does not count as fully open, so a second open succeeds and reopens the
            // ride.
            Succeeds(park.Request("park_open"));
            Assert.False(ride.IsOpen);
            Succeeds(park.Request("park_open"));
            Assert.True(ride.IsOpen);
        }

        [Fact]
        public void StarsMoveByOneWithinZeroToFive()
        {
            using var park = new ParkSession();
            // Stars move by one and stay within 0 to 5: removing at 0 and adding at 5 both fail.
            Fails(park.Request("remove_star"), "Park already has minimum 0 stars.");
            Succeeds(park.Request("add_star"));
            Assert.Equal(1f, park.Park.ParkPrestige.Value);
            park.Park.ParkPrestige.Value = 5f;
            Fails(park.Request("add_star"), "Park already has maximum 5 stars.");
            Succeeds(park.Request("remove_star"));
            Assert.Equal(4f, park.Park.ParkPrestige.Value);
        }

        [Fact]
        public void PlayerIsRagdolledLaunchedRespawnedAndFrozenForAWhile()
        {
            using var park = new ParkSession();
            var player = park.Player;
            Succeeds(park.Request("ragdoll_player"));
            Assert.True(player.RagdollSystem.RagdollEnabled);
            // The ragdoll ends on its own within about three seconds.
            Engine.Run(3.1f);
            Assert.False(player.RagdollSystem.RagdollEnabled);

            Succeeds(park.Request("launch_player"));
            Engine.Run(0.5f);
            Assert.True(player.transform.position.y > 50f);

            player.transform.position = new Vector3(40f, 0f, 40f);
            // This code differs from ragdoll_player: it also moves the player to the point
            // PlayerManager.dwd gives.
            Succeeds(park.Request("player_ragdoll"));
            Assert.True(player.RagdollSystem.RagdollEnabled);
            Assert.Equal(PlayerManager.Instance.dwd(), player.transform.position);

            // A timed effect answers twice on the same id. Await first returns the start response
            // with 5000 ms left, then the finished one. While the effect lasts, move and sprint
            // speed drop from 5 and 10 to 0.5 and 1.
            var frozen = park.App.Send("frozen_player", "Alice");
            var started = park.Await(frozen);
            Succeeds(started);
            Assert.Equal(5000, started.timeRemaining);
            Assert.Equal(0.5f, player.PlayerMovementController.MoveSpeed);
            Assert.Equal(1f, player.PlayerMovementController.SprintSpeed);
            var finished = park.Await(frozen);
            Assert.Equal(EffectStatus.Finished, finished.status);
            Assert.True(Time.time >= 4.9f);
            Assert.Equal(5f, player.PlayerMovementController.MoveSpeed);
            Assert.Equal(10f, player.PlayerMovementController.SprintSpeed);

            // Two overlapping freezes must each start and finish, and the speeds must end back at
            // 5 and 10, not stuck at the frozen values.
            var overlapping = new[] { park.App.Send("frozen_player", "Alice"), park.App.Send("frozen_player", "Bob") };
            foreach (var id in overlapping) Succeeds(park.Await(id));
            foreach (var id in overlapping) Assert.Equal(EffectStatus.Finished, park.Await(id).status);
            Assert.Equal(5f, player.PlayerMovementController.MoveSpeed);
            Assert.Equal(10f, player.PlayerMovementController.SprintSpeed);
        }

        [Fact]
        public void PlayerIsTeleportedToASpawnPointOrOutsideThePark()
        {
            using var park = new ParkSession();
            Succeeds(park.Request("teleport_random_park"));
            var spawns = new[] { new Vector3(20f, 0f, 40f), new Vector3(-20f, 0f, 40f), new Vector3(0f, 0f, 60f) };
            // The random teleport picks one of three park spawn points, while outside the park is
            // one fixed point.
            Assert.Contains(park.Player.transform.position, spawns);

            Succeeds(park.Request("teleport_outside_park"));
            Assert.Equal(new Vector3(0f, 2f, -20f), park.Player.transform.position);
        }

        [Fact]
        public void SelectedOrAllItemsAreDroppedAndAnEmptyInventoryFails()
        {
            using var park = new ParkSession();
            var inventory = park.Player.InventorySystem;
            Fails(park.Request("drop_item"), "No item to drop.");
            Fails(park.Request("drop_all_items"), "No items to drop.");

            foreach (var type in new[] { EItemType.Broom, EItemType.Mop, EItemType.Soda })
            {
                var item = ScriptableObject.CreateInstance<ItemSO>();
                item.Type = type;
                inventory.PickUp(item);
            }
            // Slot 1 holds the mop, the second item picked up, so only that slot empties. Dropping
            // all then clears the broom and soda, giving three dropped items in all.
            inventory.SelectItem(1);
            Succeeds(park.Request("drop_item"));
            Assert.Null(inventory.PlayerInventory[1].ItemSO);
            Assert.NotNull(inventory.PlayerInventory[0].ItemSO);
            Assert.Contains("Mop dropped by Alice!", park.Notifications);

            Succeeds(park.Request("drop_all_items"));
            Assert.All(inventory.PlayerInventory, slot => Assert.Null(slot.ItemSO));
            Assert.Equal(3, UnityEngine.Object.FindObjectsOfType<DroppedItem>().Length);
        }

        [Fact]
        public void EmployeeCapChangesByOneButNeverBelowOne()
        {
            using var park = new ParkSession();
            var staff = park.Park.StaffManager;
            staff.CurrentMaxStaffCapacity = 2;
            // From 2 the cap goes to 3, then down twice to 1, where a further decrease fails.
            Succeeds(park.Request("increase_employee_cap"));
            Assert.Equal(3, staff.CurrentMaxStaffCapacity);
            Succeeds(park.Request("decrease_employee_cap"));
            Succeeds(park.Request("decrease_employee_cap"));
            Assert.Equal(1, staff.CurrentMaxStaffCapacity);
            Fails(park.Request("decrease_employee_cap"), "Cannot decrease employee cap below 1.");
        }

        [Fact]
        public void ClientsUnknownCodesAndAClosedAppAreHandled()
        {
            using var park = new ParkSession();
            // An unknown effect code fails; its message is not checked.
            Fails(park.Request("no_such_effect"));

            // Running as a client makes host-only effects fail. Starting the host again restores
            // the server role for the rest of the test.
            NetworkManager.Singleton.StartClient();
            Fails(park.Request("givemoney_small"), "Host only effect (must be server).");
            NetworkManager.Singleton.StartHost();

            // The action handed to RestartApp keeps running engine frames for one wall-clock
            // second. WaitForGame must then report the game within eight seconds before a request
            // succeeds again.
            park.RestartApp(() =>
            {
                var end = DateTime.UtcNow.AddSeconds(1);
                while (DateTime.UtcNow < end) Engine.Frame();
            });
            Assert.True(park.App.WaitForGame(TimeSpan.FromSeconds(8)));
            Succeeds(park.Request("givemoney_small"));
        }
    }
}
