/*
 * Drives the park plug-in's effect requests end to end: each test opens its own ParkSession with
 * using, sends effect codes through Request and checks the response status and message as well as
 * the game objects the effect changed. Visitors are placed through park.Park.AINetManager.ens,
 * staff come from hiring requests, and rides, pools and messes are plain GameObjects with the
 * game's components added. Succeeds and Fails come from ParkSession through using static.
 */
using System.Collections.Generic;
using System.Linq;
using CayplayAI;
using ConnectorLib.JSON;
using UnityEngine;
using Xunit;
using static Tests.ParkSession;

namespace Tests
{
    public class CrowdControlVisitorTests
    {
        /// <summary>
        /// Places count visitors through ens at x = 0, 1, …, count − 1 on the line z = 40 and
        /// returns them in that order.
        /// </summary>
        private static List<AIBrain> Visitors(ParkSession park, int count) =>
            Enumerable.Range(0, count).Select(i => park.Park.AINetManager.ens(new Vector3(i, 0f, 40f))).ToList();

        /// <summary>
        /// Finds the notification showing exactly this message and returns its style; Single throws
        /// when none or more than one carry the text, so each checked message must be unique in the
        /// scene.
        /// </summary>
        private static ENotificationType StyleOf(string message) =>
            Object.FindObjectsOfType<NotificationUI>().Single(n => n.Message == message).Type;

        [Fact]
        public void VisitorsSpawnOnlyInAnOpenPark()
        {
            using var park = new ParkSession();
            // Both spawn kinds refuse while the park is closed; the two expected messages differ
            // only by the final exclamation mark, and each is compared exactly.
            Fails(park.Request("spawnvisitor_paid"), "Park isn't open!");
            Fails(park.Request("spawn_queso_visitor"), "Park isn't open");
            // After dht is called with EGameStage.OPEN1, the same codes succeed.
            park.Park.dht(EGameStage.OPEN1);

            Succeeds(park.Request("spawnvisitor_paid"));
            var paid = park.Park.AINetManager.AIBrains.Single();
            Assert.True(paid.Data._DoesHaveTicket.Value);
            Assert.True(paid.CharacterCustomiserUtility.HasWristband);
            // With no viewer argument, Request sends the session's default viewer name, and that
            // name becomes the nameplate.
            Assert.Equal("Alice", paid.Nameplate.text);
            // The paid visitor appears at one of three fixed points: x = ±20 at z = 40, or x = 0
            // at z = 60.
            Assert.Contains(paid.transform.position, new[] { new Vector3(20f, 0f, 40f), new Vector3(-20f, 0f, 40f), new Vector3(0f, 0f, 60f) });
            Assert.Equal(1, park.Park.TotalAmountOfVisitors.Value);

            Succeeds(park.Request("spawnvisitor_new", "Bob"));
            // A visitor from spawnvisitor_new comes without a ticket.
            Assert.False(park.Park.AINetManager.AIBrains.Last().Data._DoesHaveTicket.Value);
            Succeeds(park.Request("spawnvisitor_sneak"));
            Assert.Equal(2, park.Park.AINetManager.AIBrains.Count);

            Succeeds(park.Request("spawn_queso_visitor", "Queso"));
            var queso = park.Park.AINetManager.AIBrains.Last();
            // The queso visitor carries exactly the two flags Dirty and RotMouthAccent, and its
            // nameplate is the viewer name passed as the second argument.
            Assert.Equal(CharacterTraits.Dirty | CharacterTraits.RotMouthAccent, queso.Data.Traits);
            Assert.Equal("Queso", queso.Nameplate.text);
        }

        [Fact]
        public void ChatLinesOfAViewerShowOnTheirVisitor()
        {
            using var park = new ParkSession();
            park.Park.dht(EGameStage.OPEN1);
            // The third argument is a chat channel; the plug-in joins it on the chat server over
            // time, so RunUntil waits for the join before the second request.
            Succeeds(park.Request("spawnvisitor_paid", "Alice", "streamer"));
            Assert.True(park.RunUntil(() => park.Chat.HasJoined("streamer")));
            Succeeds(park.Request("spawnvisitor_new", "Bob", "streamer"));

            // The chatter's name is all lowercase while the nameplate is capitalised, so the
            // asserts expect the match to ignore case.
            park.Chat.Say("streamer", "alice", "hello park");
            var alice = park.Park.AINetManager.AIBrains[0];
            // The chat line is added to the nameplate after a newline; the other visitor keeps its
            // plain name.
            Assert.True(park.RunUntil(() => alice.Nameplate.text == "Alice\nhello park"));
            Assert.Equal("Bob", park.Park.AINetManager.AIBrains[1].Nameplate.text);
            // Two requests naming the same channel leave a single chat connection.
            Assert.Equal(1, park.Chat.Connections);
        }

        [Fact]
        public void CustomersAreRagdolledOrLaunchedUnlessAlreadyDown()
        {
            using var park = new ParkSession();
            // With no visitors, both the random and the all variants fail, each with its own
            // message.
            Fails(park.Request("ragdoll_random_customer"), "No customers available to ragdoll.");
            Fails(park.Request("launch_all_customers"), "No customers available to launch.");
            var visitors = Visitors(park, 3);

            Succeeds(park.Request("ragdoll_random_customer"));
            Assert.Single(visitors, v => v.AIRagdollSystem.RagdollEnabled);
            // Launching picks a customer that is not already down, so a second one ends up
            // ragdolled rather than the first one again.
            Succeeds(park.Request("launch_random_customer"));
            Assert.Equal(2, visitors.Count(v => v.AIRagdollSystem.RagdollEnabled));
            Succeeds(park.Request("ragdoll_all_customers"));
            Assert.All(visitors, v => Assert.True(v.AIRagdollSystem.RagdollEnabled));
            // Once every customer is down, launching all has no target and fails with the same
            // message as an empty park.
            Fails(park.Request("launch_all_customers"), "No customers available to launch.");
            // The notification from the first ragdoll gives the customer count and the requesting
            // viewer.
            Assert.Contains("1 customers ragdolled by Alice!", park.Notifications);
        }

        [Fact]
        public void MoodsAndCleanlinessChangeForSomeOrAllVisitors()
        {
            using var park = new ParkSession();
            Fails(park.Request("customers_happy_all"), "No visitors in the park.");
            var visitors = Visitors(park, 10);

            // The some variants act on 3 of the 10 visitors, as the counts here and after
            // clean_customers_random show.
            Succeeds(park.Request("customers_happy_some"));
            Assert.Equal(3, visitors.Count(v => v.ThoughtsSystem.Thoughts.Contains(VisitorThoughtType.Emotions_Happy)));
            // Pleasant effects post an Objective-style notification and the mad effect posts an
            // Error-style one.
            Assert.Equal(ENotificationType.Objective, StyleOf("3 customers made Happy by Alice!"));
            Succeeds(park.Request("customers_mad_all"));
            Assert.All(visitors, v => Assert.Contains(VisitorThoughtType.Emotions_Angry, v.ThoughtsSystem.Thoughts));
            Assert.Equal(ENotificationType.Error, StyleOf("10 customers made Mad by Alice!"));

            Succeeds(park.Request("customers_smelly_all"));
            // Smelly sets Cleanliness to exactly 0.1 and cleaning sets it to 1, so the count after
            // cleaning finds just the three cleaned visitors.
            Assert.All(visitors, v => Assert.Equal(0.1f, v.Data.Cleanliness));
            Succeeds(park.Request("clean_customers_random"));
            Assert.Equal(3, visitors.Count(v => v.Data.Cleanliness == 1f));
            Assert.Equal(ENotificationType.Objective, StyleOf("3 customers made Clean by Alice!"));
        }

        [Fact]
        public void EachJobIsHiredWithTheViewersNameAndFired()
        {
            using var park = new ParkSession();
            var staff = park.Park.StaffManager;
            // Capacity starts at 1 so the increase shows as 1 → 2; it is then raised to 20 so the
            // nine hires in the loop are not limited.
            staff.CurrentMaxStaffCapacity = 1;
            Succeeds(park.Request("increase_staff_capacity"));
            Assert.Equal(2, staff.CurrentMaxStaffCapacity);
            staff.CurrentMaxStaffCapacity = 20;

            var jobs = new Dictionary<string, EStaffJobType>
            {
                ["cleaner"] = EStaffJobType.Cleaner, ["maintenance"] = EStaffJobType.Maintenance, ["ticket_agent"] = EStaffJobType.TicketAgent,
                ["builder"] = EStaffJobType.Builder, ["healer"] = EStaffJobType.Healer, ["jack_of_all_trades"] = EStaffJobType.JackOfAllTrades,
                ["vendor"] = EStaffJobType.Vendor, ["restocker"] = EStaffJobType.Restocker, ["paramedic"] = EStaffJobType.Paramedic,
            };
            foreach (var (code, job) in jobs)
            {
                // Firing a job that nobody holds fails, so each pass starts with no staff of that
                // job.
                Fails(park.Request("fire_" + code));
                Succeeds(park.Request("hire_" + code, "Viewer_" + code));
                // Single proves that the hire added exactly one worker of this job to the list
                // read through enm.
                var hired = park.Park.AINetManager.enm().Single(s => s.StaffInfo.Value.JobType == job);
                Assert.Equal("Viewer_" + code, hired.Nameplate.text);
                Succeeds(park.Request("fire_" + code));
                // The fired worker is only gone after a frame, so the absence check follows
                // Engine.Frame.
                Engine.Frame();
                Assert.DoesNotContain(park.Park.AINetManager.enm(), s => s.StaffInfo.Value.JobType == job);
            }

            staff.CurrentMaxStaffCapacity = 1;
            // Every earlier hire was fired, so the cleaner fills the single slot and the builder
            // is refused with the count shown as 1/1.
            Succeeds(park.Request("hire_cleaner"));
            Fails(park.Request("hire_builder"), "Cannot hire - at max capacity (StaffManager: 1/1)");

            staff.CurrentMaxStaffCapacity = 20;
            // Taking the healer entry out of the shared staff generation settings leaves nothing
            // to build a healer from; the finally block puts it back even if the assert fails, so
            // later tests see the full list.
            var brains = GameSettings.egb().StaffGenerationSettings.StaffBrains;
            var healer = brains.Single(b => b.JobType == EStaffJobType.Healer);
            brains.Remove(healer);
            try { Fails(park.Request("hire_healer"), "Unable to hire staff."); }
            finally { brains.Add(healer); }
        }

        [Fact]
        public void MessesSpawnInFrontOfThePlayerAndAreCleanedByKind()
        {
            using var park = new ParkSession();
            var cleaning = park.Park.CleaningSystem;
            // An empty park refuses both the clean of every kind and the trash-only clean, with
            // different messages.
            Fails(park.Request("clean_all_everything"), "Park is already clean.");
            Fails(park.Request("clean_all_trash"), "No trash to clean.");

            Succeeds(park.Request("spawntrash_trash"));
            var trash = Assert.Single(cleaning.Trash);
            // The trash lands 2 units along the player's forward direction, on the ground: its
            // height is compared as 0, within 0.1.
            var front = park.Player.transform.position + park.Player.transform.forward * 2f;
            Assert.True(Vector3.Distance(new Vector3(front.x, 0f, front.z), trash.transform.position) < 0.1f);
            Succeeds(park.Request("spawntrash_puddle"));
            Succeeds(park.Request("spawntrash_birdpoop"));
            // Each kind goes into its own list: the puddle into Puddles and the bird droppings
            // into Dirt.
            Assert.Single(cleaning.Puddles);
            Assert.Single(cleaning.Dirt);

            // Cleaning one kind leaves the others, and repeating it fails because that list is now
            // empty.
            Succeeds(park.Request("clean_all_puddles"));
            Assert.Empty(cleaning.Puddles);
            Assert.Single(cleaning.Trash);
            Fails(park.Request("clean_all_puddles"), "No puddles to clean.");
            Succeeds(park.Request("clean_all_everything"));
            // Cleaned objects are removed only after a frame, so the lists and the scene search
            // are checked after Engine.Frame.
            Engine.Frame();
            Assert.Empty(cleaning.Trash);
            Assert.Empty(cleaning.Dirt);
            Assert.Empty(Object.FindObjectsOfType<CleanableMess>());
        }

        [Fact]
        public void AttractionsThatWearBreakAndAreRepaired()
        {
            using var park = new ParkSession();
            // Three rides named ride_Coaster00 to ride_Coaster02 get a wear rate, and a bench gets
            // neither that name prefix nor a wear rate; the frame lets the new components start.
            var rides = Enumerable.Range(0, 3).Select(i => new GameObject("ride_Coaster0" + i).AddComponent<AttractionInteraction>()).ToList();
            rides.ForEach(r => r.DurabilityDropInGameHour = 0.1f);
            var bench = new GameObject("deco_Bench").AddComponent<AttractionInteraction>();
            Engine.Frame();

            Succeeds(park.Request("random_broken"));
            Assert.Single(rides, r => r.CurrentDurabilityLevel.Value == 0f);
            // The notification shows the ride as Coaster, without the ride_ prefix and the digits.
            Assert.Contains("Coaster broke by Alice!", park.Notifications);
            Succeeds(park.Request("all_broken"));
            Assert.All(rides, r => Assert.Equal(0f, r.CurrentDurabilityLevel.Value));
            // The bench keeps durability 1 through every effect, so only the rides count as
            // attractions here.
            Assert.Equal(1f, bench.CurrentDurabilityLevel.Value);
            // With every ride at 0, the random break has no target.
            Fails(park.Request("random_broken"), "All attractions are already broken.");

            Succeeds(park.Request("random_repaired"));
            Assert.Single(rides, r => r.CurrentDurabilityLevel.Value == 1f);
            Succeeds(park.Request("all_repaired"));
            Assert.All(rides, r => Assert.Equal(1f, r.CurrentDurabilityLevel.Value));
            // Repairs mirror breaks: once every ride is at 1, the repair fails with its own
            // message.
            Fails(park.Request("all_repaired"), "All attractions are already in good condition.");
        }

        [Fact]
        public void PoolsAreContaminatedOnlyInATwoStarPark()
        {
            using var park = new ParkSession();
            var pool = new GameObject("Pool").AddComponent<WaterSurface>();
            var small = new GameObject("KiddiePool").AddComponent<WaterSurface>();
            // The kiddie pool's dirtiness is capped at 30, so contamination sets 50 on the large
            // pool but stops at 30 on the small one.
            small.SetMaxDirtiness(30f);
            park.Park.ParkPrestige.Value = 1f;
            // Prestige 1 is below the two-star rule, and 2 is enough.
            Fails(park.Request("contaminate_all_water"), "Park must have at least 2 stars to pee in the pool.");

            park.Park.ParkPrestige.Value = 2f;
            Succeeds(park.Request("contaminate_all_water"));
            Assert.Equal(50f, pool.Dirtiness);
            Assert.Equal(30f, small.Dirtiness);
            // The contaminated pool's clarity drops to 0.5.
            Assert.Equal(0.5f, pool.Clarity);

            // Destroy takes effect after a frame; with the capped pool gone, the only pool left is
            // already at 50, so the request fails.
            Object.Destroy(small.gameObject);
            Engine.Frame();
            Fails(park.Request("contaminate_all_water"), "All pools are already contaminated.");
        }
    }
}
