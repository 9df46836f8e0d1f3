/*
 * Checks each job of the plug-in end to end. Every test sends scripted steps such as "key F8",
 * "click Refresh", "type DELETE", "wait 5.2" or "go Park", then asserts on the text that comes
 * back, on save files under Dir, on Plugin's config entries or on logged lines. A button is
 * reached either by its text or by "#N", the numbered form the stub prints as "[#N text]". The
 * names, XP figures and counts asserted here depend on the game state the tests run against.
 * Several tests change shared static state and then restore or clear it themselves, such as
 * player.ins, Plugin.ShowSpoilers and ActionDB.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using HarmonyLib;
using LoserCheats;
using UnityEngine;
using Xunit;

namespace Tests
{
    // One test a job the plug-in does, driven as the example host drives the plug-in.
    public class JobTests : Play
    {
        [Fact]
        public void Start_BindsTheConfigAppliesTheHookAndDrawsNothing()
        {
            Assert.Equal("F8", Plugin.MenuHotkey.Value.ToString());
            Assert.Equal("F9", Plugin.GuideHotkey.Value.ToString());
            Assert.NotNull(Plugin.FrameCap);
            // The hook must be applied exactly once, so a second application of the postfix would
            // fail this assertion.
            Assert.Single(Harmony.GetPatchInfo(AccessTools.Method(typeof(gamemanager), nameof(gamemanager.HotkeysEnabled))).Postfixes);
            // Every stub button prints as "[#N text]", so the absence of "[#" means the first
            // frame drew no menu or guide.
            Assert.DoesNotContain("[#", Do("frame"));
        }

        [Fact]
        public void Menu_HotkeyOpensAndClosesIt_AndTheCrossClosesIt()
        {
            // F8 toggles the menu, opening it on the first press and closing it on the second. The
            // third step reopens it and closes it with the × button, and Plugin.Show confirms it
            // ended closed.
            Assert.Contains("Cheats", Do("key F8"));
            Assert.DoesNotContain("Cheats", Do("key F8"));
            Assert.DoesNotContain("Cheats", Do("key F8", "click ×"));
            Assert.False(Plugin.Show);
        }

        [Fact]
        public void GameHotkeys_AreOffWhileTheMenuOrTheGuideIsOpen()
        {
            // Opening the menu (F8) or the guide (F9) turns the game's own hotkeys off, and
            // closing it turns them back on.
            Assert.Contains("hotkeys off", Do("key F8"));
            Assert.Contains("hotkeys on", Do("key F8"));
            Assert.Contains("hotkeys off", Do("key F9"));
            Assert.Contains("hotkeys on", Do("key F9"));
        }

        [Fact]
        public void SaveSlots_ListTenSlotsWithTheirDetails_RefreshAndRescan()
        {
            // The folder is emptied first. Save(i) writes file{i}.save, which is listed as Slot
            // i+1, so Save(0) is Slot 1 and Save(4) is Slot 5.
            foreach (var f in Directory.GetFiles(Dir, "*.save")) File.Delete(f);
            Save(0, "{\"buttonData\":{\"weekday\":\"Monday\",\"time\":14,\"currentLocation\":\"Park\",\"saveTime\":\"1 Dec 20:15\"}}");
            var o = Do("key F8", "click Refresh");
            Assert.Contains("Slot 1  Monday  14:00  ·  Park  saved 1 Dec 20:15  [#", o);
            Assert.Equal(9, o.Split('\n').Count(l => l.EndsWith("  Empty")));
            Save(4, "{}");
            // Slot 5 is written after the scan, so the next frame still shows it as Empty. After
            // 5.2 seconds it is listed, and a file of "{}" with no buttonData reads as Saved game.
            Assert.Contains("Slot 5  Empty", Do("frame"));
            Assert.Contains("Slot 5  Saved game", Do("wait 5.2"));
            Assert.Contains("OpenURL file:///" + Dir, Logged(() => Do("click Open folder")));
        }

        [Fact]
        public void DeleteOne_TakesDeleteThenConfirmOnTheSameRow()
        {
            Save(0, "{}"); Save(3, "{}");
            var o = Do("key F8", "click Refresh");
            // The first click leaves file3.save (Slot 4) in place and the row then offers
            // Confirm?; only the second click deletes the file.
            o = Do("click " + On(o, "Slot 4", "Delete"));
            Assert.True(File.Exists(Path.Combine(Dir, "file3.save")));
            o = Do("click " + On(o, "Slot 4", "Confirm?"));
            Assert.False(File.Exists(Path.Combine(Dir, "file3.save")));
            Assert.Contains("Slot 4  Empty", o);
            Assert.Contains("Deleted save slot 4", o);
            // After a delete, the game's save screen is rescanned and now lists only file0.save.
            Assert.Contains("save screen lists: file0.save", o);
            Assert.DoesNotContain("file3.save", o);
        }

        [Fact]
        public void DeleteAll_UnlocksWithTheWordDelete()
        {
            Save(1, "{}"); Save(2, "{}");
            // The folder is not emptied in this test, so n counts any saves already there as well
            // as slots 2 and 3.
            int n = Directory.GetFiles(Dir, "*.save").Length;
            var o = Do("key F8", "click Refresh");
            // Until DELETE is typed, the button is drawn disabled as "(off)", and a disabled stub
            // button never reports a click, so every file stays.
            Assert.Contains("Delete all " + n + " saves (off)]", Do("click Delete all"));
            Assert.Equal(n, Directory.GetFiles(Dir, "*.save").Length);
            o = Do("type DELETE", "click Delete all");
            Assert.Empty(Directory.GetFiles(Dir, "*.save"));
            Assert.Contains("Deleted " + n + " saves", o);
            Assert.Contains("save screen lists: none", o);
            Save(2, "{}");
            // The confirmation field is cleared after the bulk delete and stays empty on Refresh.
            Assert.Contains("[field: ]", Do("click Refresh"));
        }

        [Fact]
        public void Toasts_KeepTheNewestFourAtTheBottomAndFadeOut()
        {
            // Of five toasts, only the newest four are drawn, newest first, and note 1 is dropped.
            // After 3.3 seconds all of them have faded out.
            for (int i = 1; i <= 5; i++) Toasts.Add("note " + i);
            var o = Do("frame");
            Assert.Contains("note 5\nnote 4\nnote 3\nnote 2\n", o);
            Assert.DoesNotContain("note 1", o);
            Assert.DoesNotContain("note", Do("wait 3.3"));
        }

        [Fact]
        public void FrameRateCap_PickedInTheMenu_KeptAndReapplied()
        {
            // A cap of 60 sets the target rate and turns VSync off. The VSync choice stores -1 and
            // sets vSyncCount to 1. Off stores 0.
            Do("key F8", "click 60");
            Assert.Equal((60, 0, 60), (Application.targetFrameRate, QualitySettings.vSyncCount, Plugin.FrameCap.Value));
            Do("click VSync");
            Assert.Equal((-1, 1, -1), (Application.targetFrameRate, QualitySettings.vSyncCount, Plugin.FrameCap.Value));
            // When something outside the menu sets vSyncCount back to 0, the plug-in puts 1 back
            // within 2.1 seconds.
            QualitySettings.vSyncCount = 0;
            Do("wait 2.1");
            Assert.Equal(1, QualitySettings.vSyncCount);
            Do("click Off");
            Assert.Equal(0, Plugin.FrameCap.Value);
        }

        [Fact]
        public void Watchdog_RestartsAQueueStalledForTenSeconds()
        {
            // Three popups still waiting after 8 seconds is under the ten-second limit. By 11.5
            // seconds the queue has been restarted and drained to 0, and the message below has
            // been logged.
            var log = Logged(() =>
            {
                Assert.Contains("popups waiting 3", Do("popups 3", "wait 8"));
                Assert.Contains("popups waiting 0", Do("wait 3.5"));
            });
            Assert.Contains("Message queue was stuck with 3 waiting popups - restarted it.", log);
        }

        [Fact]
        public void GuideWindow_FadesIn_HidesByCrossOrHotkey_AndWantsAGame()
        {
            // Right after F9 the guide's Alpha is strictly between 0 and 1, and it reaches 1
            // within 0.3 seconds.
            Assert.Contains("F9 to hide", Do("frame", "key F9"));
            Assert.True(Guide.Alpha > 0f && Guide.Alpha < 1f);
            Do("wait 0.3");
            Assert.Equal(1f, Guide.Alpha);
            Do("click ×", "wait 0.3");
            Assert.DoesNotContain("F9 to hide", Do("frame"));
            Do("key F9", "wait 0.3");
            Assert.DoesNotContain("F9 to hide", Do("key F9", "wait 0.3"));
            // With no player.ins the guide shows the load-a-save notice instead. The finally block
            // restores the player for the tests that follow.
            var p = player.ins;
            player.ins = null;
            try { Assert.Contains("Load a save or start a new game first.", Do("key F9")); }
            finally { player.ins = p; }
        }

        [Fact]
        public void NextGoals_NearestRankUpsAndArchetypeChanges()
        {
            var o = Tab("Next goals");
            // Rank-ups are ordered by the XP still needed, so 100 - 30 = 70 comes before 200 - 120
            // = 80.
            Assert.True(o.IndexOf("rank 1  ·  70 XP to go  30 / 100") < o.IndexOf("rank 2  ·  80 XP to go  120 / 200"));
            Assert.Contains("Topics:  [#", o);
            Assert.DoesNotContain("Streaming", o);
            Assert.Contains("Becky → Bookish]  Ready", o);
            Assert.Contains("Becky → Sporty]  1 of 5 met", o);
            Assert.Contains("Mia - Loner", Do("click Mia → Gamer"));
        }

        [Fact]
        public void HereAndActionLearning_EachVisitedLocationKeepsItsActions()
        {
            Do("go Living Room", "wait 1.1");
            var o = Tab("Here");
            Assert.Contains("Do push-ups\n[#", o);
            Assert.Contains("OTHER ACTIONS HERE\nWatch TV", o);
            o = Do("go Park", "wait 1.1");
            Assert.Contains("Jog\n[#", o);
            Assert.Contains("Film a vlog\n+6 ??? (undiscovered)", o);
            Assert.Contains("2 of 6 locations recorded", o);
            // Two recorded locations plus the four not yet visited give the count of six.
            Assert.Contains("Not visited yet: Kitchen, School, Gym, Mall", o);
            gamemanager.ins.locations.First(l => l.ID == Location_list.Park).actions.Add(new LocationAction { Name = "Sit on a bench" });
            Assert.Contains("Feed the ducks  ·  Sit on a bench", Do("click Rescan"));

            // Clicking +8 Fitness lists the recorded actions that give Fitness XP, largest first,
            // so Jog at 8 comes ahead of push-ups at 5.
            o = Do("click +8 Fitness");
            Assert.True(o.IndexOf("Park  →  Jog  +8 XP") < o.IndexOf("Living Room  →  Do push-ups  +5 XP"));
            // Clearing ActionDB and loading it again brings back both locations and Jog's 8
            // Fitness XP, so recorded actions are stored and not only held in memory.
            ActionDB.All.Clear(); ActionDB.Locations.Clear();
            ActionDB.Load();
            Assert.Contains("Living Room", ActionDB.Locations);
            Assert.Equal(8, ActionDB.All["Park|Jog"].Xp["Fitness"]);
        }

        [Fact]
        public void Skills_RankProgressTrainingActionsAndRewards()
        {
            Tab("Skills");
            var o = Do("click Fitness");
            // Fitness is at rank 1 with 120 of the 300 XP its next rank needs, and its rank 1 row
            // is ticked because 120 is at least 100.
            Assert.Contains("1 undiscovered skills hidden", o);
            Assert.Contains("You: rank 1  120 / 300", o);
            Assert.Contains("Use topics tagged Sports in conversations. Physique adds bonus XP.", o);
            Assert.Contains("2 topics carry these tags. You have 1.", o);
            Assert.Contains("✓ Rank 1  ·  100 XP\nJogging is easier\n+1 Physique\nPerks:  [#", o);
            o = Do("click See them in Topics →");
            Assert.Contains("Filtered to tags: Sports", o);
            Assert.Contains("Running shoes", o);
            Assert.DoesNotContain("Physics notes", o);
            Do("click Clear");
        }

        [Fact]
        public void Perks_SearchOpenAndLinksFromOtherTabs()
        {
            Tab("Perks");
            // Searching for "ear" leaves two perks. Opening Early Riser shows its text and that it
            // is chosen at the start of a new game.
            var o = Do("type ear");
            Assert.Contains("2 results", o);
            Assert.Contains("Wake up with more energy.\nHow to get it: chosen at the start of a new game.", Do("click Early Riser"));
            Tab("Skills");
            Do("click Fitness");
            // A perk link from Skills opens Perks with the search cleared and the perk expanded,
            // and it links to Fitness rank 1 with the player's 120 XP beside the 100 needed.
            o = Do("click Iron Lungs");
            Assert.Contains("[field: ]", o);
            Assert.Contains("▾ Iron Lungs", o);
            Assert.Contains("How to get it: reach  [#", o);
            Assert.Contains("Fitness rank 1]  (100 XP)  ·  you have 120", o);
        }

        [Fact]
        public void Topics_SearchOwnedMarksAndDetail()
        {
            Tab("Topics");
            // An empty search lists all five topics and counts the one hidden for an undiscovered
            // skill, while "notes" narrows the list to one.
            var o = Do("type ");
            Assert.Contains("5 results", o);
            Assert.Contains("1 topics for undiscovered skills hidden.", o);
            Assert.Contains("▸ School gossip]  Transient  ·  owned", o);
            Assert.Contains("▸ Running shoes]  Gear\n", o);
            Assert.Contains("1 results", Do("type notes"));
            o = Do("click ▸ Physics notes");
            Assert.Contains("Notes from class.\nHandy before a test.\nTags: Science\nRequires: Study rank 1\nTrains:  [#", o);
            Assert.Contains("How to get it: reach  [#", o);
        }

        [Fact]
        public void Characters_NextStepsCheckEveryRequirement()
        {
            Tab("Characters");
            // Each requirement is ticked or crossed and shows its current value. The time-of-day
            // condition is crossed, leaving 1 of 5 met.
            var o = Do("click Becky", "click Next steps");
            Assert.Contains("Game hint: Requirements: Happy · owns Physics notes", o);
            Assert.Contains("✓  Becky's Happiness 20+  (now 30)\n✓  Have Physics notes\nReady.", o);
            Assert.Contains("✗  Interest: Running  -  raise Becky's preference: Fitness 60/100, then Encourage in a conversation", o);
            Assert.Contains("✗  Your Physique 5+  (now 3)\n✗  At a certain time of day\n1 of 5 requirements met.", o);
            o = Do("click Mia");
            Assert.Contains("Can't change archetype for 2 more weeks.", o);
            Assert.Contains("✗  Interest: Games  -  ready: choose Encourage in a conversation with Mia", o);
            Assert.Contains("✓  Mia is Loner\n✓  You have the perk Early Riser\n2 of 4 requirements met.", o);
        }

        [Fact]
        public void PathMap_BoxesWithFarNamesHiddenUntilClicked()
        {
            Tab("Characters");
            var o = Do("click Becky", "click Path map");
            Assert.Contains("Shy\n[#", o);
            Assert.Contains("Sporty\n[#", o);
            Assert.Equal(3, o.Split('\n').Count(l => l == "???"));
            Assert.Contains("CURRENT ARCHETYPE\nShy  ·  1 star\nKeeps to herself.\nLeads to: Bookish, Sporty", o);
            // The last box is the unlinked one.
            o = Do("click #" + Regex.Matches(o, @"\[#(\d+) \]").Last().Groups[1].Value);
            Assert.Contains("Rebel\nnot linked", o);
            Assert.Contains("Rebel  ·  4 stars\nLeads to: Shy\nNo other archetype leads here", o);
        }

        [Fact]
        public void Spoilers_SwitchAndRevealShowWhatUndiscoveredSkillsHide()
        {
            var o = Tab("Skills");
            Assert.DoesNotContain("Streaming", o);
            // Turning spoilers on stores true in the config and lists Streaming. The value is set
            // back to false before the Perks checks.
            o = Do("click " + On(o, "Show spoilers"));
            Assert.True(Plugin.ShowSpoilers.Value);
            Assert.Contains("Streaming]", o);
            Plugin.ShowSpoilers.Value = false;
            Tab("Perks");
            Do("type ");
            o = Do("click Night Owl");
            // With spoilers off, Night Owl's text waits for Reveal, and so do the rewards on the
            // Streaming skill page that its rank 2 link opens.
            Assert.Contains("Hidden: comes from an undiscovered skill", o);
            Assert.DoesNotContain("draw more viewers", o);
            Assert.Contains("Streams after midnight draw more viewers.", Do("click Reveal"));
            o = Do("click Streaming rank 2");
            Assert.Contains("Streaming\nhard skill", o);
            Assert.Contains("Hidden: rewards for an undiscovered skill", o);
            Assert.Contains("Your first followers", Do("click Reveal"));
        }
    }
}
