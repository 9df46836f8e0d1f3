/*
 * Xunit facts that drive the mod's window through the Play base class and assert on the text it
 * renders, or call its helpers such as Cache, Guide and FpsCap directly. Each fact sets up its own
 * state first: save files written into Dir, perks appended to the game's shared perk list, or
 * frame-rate values. Some facts read private members by reflection, so renaming PathMap's nodes,
 * AT or Depth fields breaks them.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using LoserCheats;
using UnityEngine;
using Xunit;

namespace Tests
{
    // The rules, branches and error paths that the jobs rest on.
    public class RuleTests : Play
    {
        [Fact]
        public void SlotDetails_AreReadFromTheStartOfButtonData()
        {
            // Deleting every .save file first leaves exactly these four slots, so no other fact's
            // files can add rows.
            foreach (var f in Directory.GetFiles(Dir, "*.save")) File.Delete(f);
            // Save indexes are zero-based while rows count from one, so Save(0) shows as Slot 1;
            // with no buttonData object it falls back to "Saved game".
            Save(0, "{\"weekday\":\"Sunday\"}");
            // Duplicate weekday keys: the expected row shows Sunday, so the first one wins, and a
            // time of -1 prints unclamped as -1:00.
            Save(1, "{\"buttonData\":{\"weekday\":\"Sunday\",\"weekday\":\"Monday\",\"time\":-1}}");
            // A weekday placed after 2000 characters of padding is not found, so this slot also
            // falls back to "Saved game".
            Save(2, "{\"buttonData\":{\"pad\":\"" + new string('x', 2000) + "\",\"weekday\":\"Tuesday\"}}");
            // A saveTime with no weekday renders as "saved noon".
            Save(3, "{\"buttonData\":{\"saveTime\":\"noon\"}}");
            var o = Do("key F8", "click Refresh");
            Assert.Contains("Slot 1  Saved game  [#", o);
            Assert.Contains("Slot 2  Sunday  -1:00  [#", o);
            Assert.Contains("Slot 3  Saved game  [#", o);
            Assert.Contains("Slot 4  saved noon  [#", o);
        }

        [Fact]
        public void DeleteConfirm_StaysWithTheLastRowArmed_AndLapsesAfterFiveSeconds()
        {
            // Save(5) and Save(6) appear as Slot 6 and Slot 7; arming Slot 7 after Slot 6 leaves
            // only one row asking Confirm?.
            Save(5, "{}"); Save(6, "{}");
            var o = Do("key F8", "click Refresh");
            o = Do("click " + On(o, "Slot 6", "Delete"));
            o = Do("click " + On(o, "Slot 7", "Delete"));
            Assert.NotEqual("#", On(o, "Slot 6", "Delete"));
            Assert.NotEqual("#", On(o, "Slot 7", "Confirm?"));
            // After 5.2 seconds the armed confirmation has lapsed, and both files still exist, so
            // lapsing never deletes.
            Assert.DoesNotContain("Confirm?", Do("wait 5.2"));
            Assert.True(File.Exists(Path.Combine(Dir, "file5.save")) && File.Exists(Path.Combine(Dir, "file6.save")));
        }

        [Fact]
        public void PathMap_RowsRunFromTheFirstArchetype_AndUnreachedOnesGoBelow()
        {
            Tab("Characters");
            Do("click Becky", "click Path map");
            // nodes is a private static list; each element's AT archetype and Depth are read by
            // reflection and keyed by archetype name.
            var nodes = (IList)typeof(PathMap).GetField("nodes", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var depth = nodes.Cast<object>().ToDictionary(n => ((ArcheType)n.GetType().GetField("AT").GetValue(n))._NAME, n => (int)n.GetType().GetField("Depth").GetValue(n));
            Assert.Equal(new[] { 0, 1, 1, 2, 2, 3 }, new[] { "Shy", "Bookish", "Sporty", "Scholar", "Athlete", "Rebel" }.Select(k => depth[k]));
        }

        [Fact]
        public void RankThresholds_FollowTheSkillsDifficulty()
        {
            Tab("Skills");
            // Medium gives 100/200/400 and hard gives 100/300/600, so the first threshold is the
            // same and only the later ones change with difficulty.
            Assert.Contains("medium skill  ·  Social  ·  ranks at 100 / 200 / 400 XP", Do("click Conversation"));
            Assert.Contains("hard skill  ·  Mental  ·  ranks at 100 / 300 / 600 XP", Do("click Study"));
        }

        [Fact]
        public void RequirementRows_NameEachKindAndCheckItAgainstTheGame()
        {
            var becky = characters.ins.GetCharacter(CharacterList.Becky);
            var shoes = Inventory.ins.Master_TopicList.First(t => t.ID == 3);
            // Every field is filled with invert set, yet only the MultiFlag row is expected to
            // read "Not:", so the other kinds ignore invert.
            Reqs.requirement Who(Reqs.charType t) => new Reqs.requirement { _characterReq = new Reqs.characterReq { _Person = CharacterList.Becky, type = t, Outfit = shoes, Mood = Reqs.mood.Sad, invert = true } };
            Reqs.requirement You(Reqs.playerType t) => new Reqs.requirement { type = Reqs.reqType.player, _playerReq = new Reqs.playerReq { type = t, perks = { perkList.Bookworm, perkList.Iron_Lungs } } };
            Reqs.requirement Any(Reqs.generalType t) => new Reqs.requirement { type = Reqs.reqType.general, _generalReq = new Reqs.generalReq { type = t } };
            var at = new ArcheType
            {
                _NAME = "Test",
                interests = new List<interestSO> { becky.interests[0] },
                Requirements = new Reqs { validators = { new Reqs.validator { requirements = {
                    Who(Reqs.charType.none), Who(Reqs.charType.Outfit), Who(Reqs.charType.Mood), Who(Reqs.charType.MultiFlag), Who(Reqs.charType.Single),
                    You(Reqs.playerType.none), You(Reqs.playerType.Perk), You(Reqs.playerType.Style), You(Reqs.playerType.Lifestyle),
                    Any(Reqs.generalType.none), Any(Reqs.generalType.Weekday), Any(Reqs.generalType.Weather),
                    new Reqs.requirement { type = Reqs.reqType.topic, _topicReq = new Reqs.topicReq { type = Reqs.topicReqType.OnPerson, tag = shoes.associatedTags[0] } },
                    new Reqs.requirement { type = Reqs.reqType.topic, _topicReq = new Reqs.topicReq { topic = shoes } },
                    new Reqs.requirement { type = Reqs.reqType.location } } } } },
            };
            // The expected 14 rows are the wait timer and interest rows plus one per requirement,
            // in order; of the 15 requirements, the three of type none add no row, so 2 + 15 - 3 =
            // 14.
            Assert.Equal(new[]
            {
                "+Wait timer is over", "+Interest: Reading", "-Becky is wearing Running shoes", "-Becky is Sad", "-Not: Becky - Has boyfriend", "-Becky - Single",
                "+You have the perk Bookworm / Iron Lungs", "-Your style: specific style", "-You: Lifestyle", "-On a certain day of the week", "-Weather",
                "+Carry a Sports topic on you (item bar)", "-Have Running shoes", "-A location condition",
            }, Guide.Evaluate(becky, at).Select(r => (r.Key ? "+" : "-") + r.Value));
        }

        [Fact]
        public void Spoilers_HideUndiscoveredTopicsAndXpUntilShown()
        {
            // After a visit to the Park and a wait past one second, a +6 topic is listed with its
            // name hidden while spoilers are off.
            Do("go Park", "wait 1.1");
            Assert.Contains("+6 ??? (undiscovered)", Tab("Here"));
            Tab("Topics");
            Assert.DoesNotContain("Viral video", Do("type "));
            // Turning ShowSpoilers on takes effect on the next frame, revealing Viral video and
            // the Streaming name without any new setup.
            Plugin.ShowSpoilers.Value = true;
            Assert.Contains("Viral video", Do("frame"));
            Assert.Contains("+6 Streaming", Do("click Here"));
        }

        [Fact]
        public void PerkLinks_TurnToThePageThatHoldsThePerk()
        {
            var perks = gamemanager.getDM().Perk.perks;
            // The 25 extra perks bring the list to 32 results over two pages, and the Bookworm
            // link must open the page where it is shown expanded.
            var extra = Enumerable.Range(0, 25).Select(i => new PerkSO { Perk = perkList.Lucky, PerkName = "Aa " + i }).ToList();
            perks.AddRange(extra);
            try
            {
                Tab("Skills");
                Do("click Study");
                var o = Do("click Bookworm");
                Assert.Contains("Page 2 of 2  ·  32 results", o);
                Assert.Contains("▾ Bookworm", o);
            }
            finally { perks.RemoveAll(extra.Contains); }
        }

        [Fact]
        public void Cache_ReusesAnAnswerUntilItExpiresOrOverflows()
        {
            Assert.Equal(1, Cache.Get("t", 0.3f, () => 1));
            // Within 0.3 s the cached 1 is returned and the new factory never runs; a zero
            // lifetime forces recomputation (3), and after 350 ms the 0.3 s entry has expired (4).
            Assert.Equal(1, Cache.Get("t", 0.3f, () => 2));
            Assert.Equal(3, Cache.Get("t", 0f, () => 3));
            Thread.Sleep(350);
            Assert.Equal(4, Cache.Get("t", 0.3f, () => 4));
            // Adding 401 fresh keys overflows the cache, so "t" is recomputed as 5 despite its 60
            // s lifetime.
            for (int i = 0; i < 401; i++) Cache.Get("fill" + i, 60f, () => i);
            Assert.Equal(5, Cache.Get("t", 60f, () => 5));
        }

        [Fact]
        public void FpsCap_WritesOnlyWhenDueOrForced_AndOffLeavesTheGameAlone()
        {
            FpsCap.Apply(144, true);
            // vSync 0 goes with the forced 144 because Unity ignores targetFrameRate while vSync
            // is on.
            Assert.Equal((144, 0), (Application.targetFrameRate, QualitySettings.vSyncCount));
            Application.targetFrameRate = 10;
            // Unforced, Apply(144) is not due right after the forced write, so the value 10 set
            // outside it survives.
            FpsCap.Apply(144);
            Assert.Equal(10, Application.targetFrameRate);
            // A cap of 0 means off: even forced, it leaves the game's frame rate unchanged.
            FpsCap.Apply(0, true);
            Assert.Equal(10, Application.targetFrameRate);
        }
    }
}
