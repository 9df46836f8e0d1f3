// Stand-in for the game's own classes, in the global namespace as the plug-in names them: only the
// fields and methods it reads. What the plug-in asks of it is worked out from this state, never stored.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class gamemanager : MonoBehaviour
{
    public static gamemanager ins;
    public enum skill_difficulty { easy, medium, hard }
    public DataManager dm = new DataManager();
    public CoroutineQueue queue;
    public List<LocationData> locations = new List<LocationData>();
    public static DataManager getDM() => ins.dm;
    // Not inlined, so a Harmony postfix is seen by its callers.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool HotkeysEnabled() => true;
}

public class DataManager
{
    public XPManager XP = new XPManager();
    public PerkManager Perk = new PerkManager();
}

public class XPManager { public Dictionary<string, xpSO> getList = new Dictionary<string, xpSO>(); }

public class PerkManager
{
    public List<PerkSO> perks = new List<PerkSO>();
    public PerkSO getPerkSO(perkList p) => perks.FirstOrDefault(x => x.Perk == p);
}

public class xpSO : ScriptableObject
{
    public string DisplayName, Moniker;
    public tags[] associatedTags;
    public LevelGains _Rank0, _Rank1, _Rank2, _Rank3;
    public string Rank0, Rank1, Rank2, Rank3;
    public gamemanager.skill_difficulty difficulty;
    public bool physical, social, mental;
}

public class LevelGains
{
    public List<perkList> perks;
    public List<topics> topicGains;
}

public enum perkList { _UNKNOWN_PERK_, Fast_Learner, Iron_Lungs, Smooth_Talker, Bookworm, Night_Owl, Early_Riser, Lucky }
public enum perkType { Skill, GameStart, Lifestyle, Passive, Stat, Story }

public class PerkSO : ScriptableObject
{
    public perkList Perk;
    public string PerkName, Text1, Text2, Text3, Text4, Addition;
    public xpSO xpso;
    public int rank;
    public perkType type;
}

public class tags : ScriptableObject { public xpSO associatedXP; }

public enum topicType { temp, perm, item, clothing, gear, outfit }

public class topics
{
    public int ID, rank;
    public string Name, description, reqs, lifestyle;
    public tags[] associatedTags;
    public topicType type;
    public xpSO skillUp;

    public class TopicTT { public string Description, AdditionalInfo, Reqs; }
    public TopicTT GetTopicTT() => new TopicTT
    {
        Description = description,
        AdditionalInfo = associatedTags == null ? null : "Tags: " + string.Join(" | ", associatedTags.Select(t => t.name)),
        Reqs = reqs,
    };
}

public enum playerStats { Physique, Charm, Smarts, Money }

public class player : MonoBehaviour
{
    public static player ins;
    public PlayerSkills playerSkills;
    public List<perkList> perks = new List<perkList>();
    public Dictionary<playerStats, int> stats = new Dictionary<playerStats, int>();
    public Location_list currentLocation;
    public bool hasPerk(perkList p) => perks.Contains(p);
    public int GetStat(playerStats s) => stats.TryGetValue(s, out var v) ? v : 0;
}

public class PlayerSkills
{
    public List<Skill> skills = new List<Skill>();
    public Skill getSkill(xpSO x) => skills.FirstOrDefault(s => s.xp == x);
}

public class Skill
{
    public xpSO xp;
    public bool discovered;
    public int rank, XP;
    // Rank 3 is the last.
    public bool NotCapped() => rank < 3;
}

public class Inventory : MonoBehaviour
{
    public static Inventory ins;
    public List<topics> Master_TopicList = new List<topics>();
    // Topic IDs the player owns, and those carried on the item bar.
    public List<int> owned = new List<int>(), itemBar = new List<int>();
    public bool hasTopicFullsearch(int id) => owned.Contains(id) || itemBar.Contains(id);
}

public enum CharacterList { Becky, Mia }

public class statValue { public int Value; }

public class character_Script : MonoBehaviour
{
    public CharacterList Assigned;
    public ArcheType Archtype;
    public interestSO interest1, interest2;
    public List<interestSO> interests = new List<interestSO>();
    public Dictionary<string, statValue> CharacterStats = new Dictionary<string, statValue>();
    public Dictionary<string, int> preferences = new Dictionary<string, int>();

    // Their own interests and the two encouraged ones.
    public List<interestSO> GetInterests() => interests.Concat(new[] { interest1, interest2 }).Where(i => i != null).Distinct().ToList();
    public int getStat(string key) => CharacterStats.TryGetValue(key, out var s) ? s.Value : 0;
    public string getStatKey(StatType_ t, string stat) => t == StatType_.Manual ? stat : t + "_" + stat;
}

public class characters : MonoBehaviour
{
    public static characters ins;
    public List<character_Script> list = new List<character_Script>();
    public character_Script GetCharacter(CharacterList c) => list.FirstOrDefault(x => x.Assigned == c);
}

public static class extensions1
{
    public static character_Script getCharacter(CharacterList c) => characters.ins.GetCharacter(c);
}

public class archetypes : MonoBehaviour
{
    public static archetypes ins;
    public List<ArcheType> ATList = new List<ArcheType>();
}

// The game's hint texts for reaching an archetype.
public class ATHints { public string Hint1, Hint2; }

public class ArcheType : ScriptableObject
{
    public CharacterList associatedCharacter;
    public string _NAME, Visiblename, description;
    public int index, starCount, maxInterest, maxFollowers, changeDelay;
    public List<string> possibleATs, Dates;
    public List<interestSO> interests;
    public List<banSO> bans;
    public bool unlockLiveStreaming, unlockSMPics, unlockPMPics, unlockOSPics;
    public ATHints requirements;
    public Reqs Requirements;
}

public class interestSO : ScriptableObject
{
    public string DisplayName;
    public tags[] associatedtags;
    public bool limited;
    public List<CharacterList> limitedTo;
}

public class banSO : ScriptableObject { public string DisplayName; }

public enum StatType_ { Manual, Hourly, Daily, Weekly }

public class Reqs
{
    public enum reqType { character, player, general, topic, location }
    public enum charType { none, Stat, statRange, Archetype, Outfit, Mood, MultiFlag, Single }
    public enum playerType { none, Stat, Perk, Style, Lifestyle }
    public enum generalType { none, Time, Weekday, Weather }
    public enum topicReqType { Has, OnPerson }
    public enum hourly { Energy }
    public enum daily { Talked_Today }
    public enum weekly { Dates_This_Week }
    public enum manual { Happiness, Confidence, Custom }
    public enum mood { Happy, Sad }
    public enum multi { Has_Boyfriend, Met_Player }

    public List<validator> validators = new List<validator>();

    public class validator { public List<requirement> requirements = new List<requirement>(); }

    public class requirement
    {
        public reqType type;
        public characterReq _characterReq;
        public playerReq _playerReq;
        public generalReq _generalReq;
        public topicReq _topicReq;

        // General and location conditions are not modelled, so they are never met.
        public bool isMet(Reqs parent)
        {
            switch (type)
            {
                case reqType.character: return _characterReq.isMet();
                case reqType.player: return _playerReq.isMet();
                case reqType.topic: return _topicReq.isMet();
                default: return false;
            }
        }
    }

    public class characterReq
    {
        public CharacterList _Person;
        public charType type;
        public int Amount1, Amount2;
        public List<ArcheType> archeTypes;
        public topics Outfit;
        public mood Mood;
        public bool invert;
        public multi Multi;
        public StatType_ statType_;
        public hourly _HourlyStats;
        public daily _DailyStats;
        public weekly _WeeklyStats;
        public manual _ManualStats;
        public string Custom;

        public bool isMet()
        {
            var ch = extensions1.getCharacter(_Person);
            string stat = statType_ == StatType_.Hourly ? _HourlyStats.ToString() : statType_ == StatType_.Daily ? _DailyStats.ToString()
                : statType_ == StatType_.Weekly ? _WeeklyStats.ToString() : _ManualStats == manual.Custom ? Custom : _ManualStats.ToString();
            int v = ch.getStat(ch.getStatKey(statType_, stat));
            switch (type)
            {
                case charType.Stat: return v >= Amount1;
                case charType.statRange: return v >= Amount1 && v <= Amount2;
                case charType.Archetype: return archeTypes != null && archeTypes.Contains(ch.Archtype);
                default: return false;
            }
        }
    }

    public class playerReq
    {
        public playerType type;
        public playerStats stats;
        public int Amount;
        public perkList perk;
        public List<perkList> perks = new List<perkList>();
        public ScriptableObject style;

        public bool isMet()
        {
            if (type == playerType.Stat) return player.ins.GetStat(stats) >= Amount;
            if (type == playerType.Perk) return perk != perkList._UNKNOWN_PERK_ ? player.ins.hasPerk(perk) : perks.Any(player.ins.hasPerk);
            return false;
        }
    }

    public class generalReq { public generalType type; }

    public class topicReq
    {
        public topicReqType type;
        public topics topic;
        public tags tag;

        // Owned anywhere, or carried on the item bar for OnPerson.
        public bool isMet()
        {
            var inv = Inventory.ins;
            var ids = type == topicReqType.OnPerson ? inv.itemBar : inv.owned.Concat(inv.itemBar).ToList();
            if (topic != null) return ids.Contains(topic.ID);
            return tag != null && inv.Master_TopicList.Any(t => ids.Contains(t.ID) && t.associatedTags != null && t.associatedTags.Contains(tag));
        }
    }
}

public enum Location_list { None, Beckys_Bedroom, Living_Room, Kitchen, School, Park, Gym, Mall }

// A location and the actions the game offers there, each with its base XP by skill.
public class LocationData
{
    public Location_list ID;
    public List<LocationAction> actions = new List<LocationAction>();
}

public class LocationAction
{
    public string Name;
    public List<XPGain> XP = new List<XPGain>();
}

public class XPGain
{
    public xpSO skill;
    public int amount;
}

// The game's save/load screen: its buttons are the slot files it finds.
public class SaveNLoad : MonoBehaviour
{
    public List<string> buttons = new List<string>();
    public void resetLoadButtons()
        => buttons = Enumerable.Range(0, 10).Select(i => "file" + i + ".save").Where(f => File.Exists(Path.Combine(Application.persistentDataPath, f))).ToList();
}

// The game's message queue: popups wait in actions and the loop works them off, one a frame.
public class CoroutineQueue : MonoBehaviour
{
    private Queue<string> actions = new Queue<string>();
    bool looping = true;
    public int Waiting => actions.Count;
    public void Add(string popup) => actions.Enqueue(popup);
    public void StartLoop() => looping = true;
    public void StopLoop() => looping = false;
    void Update() { if (looping && actions.Count > 0) actions.Dequeue(); }
}
