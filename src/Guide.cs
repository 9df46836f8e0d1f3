/*
 * Draws a six-tab in-game reference window with Unity's immediate-mode GUI, built from the game's
 * own skill, perk, topic and archetype data. Draw is the per-frame entry point. It paints the
 * header and tab sidebar, then, once a save is loaded, calls Build to index the game lists one
 * time and hands off to the drawing method for the selected tab. Build's lookups record which
 * skill rank grants each perk or topic and which skill each tag trains. Pages use these to link to
 * each other through GoSkill, GoPerk and GoTopic, which rewrite shared static selection and tab
 * state that later drawing reads. Spoiler hiding combines the ShowSpoilers setting with a set of
 * keys the player has revealed, and the Characters tab checks archetype requirements through the
 * game's own validators.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LoserCheats
{
    // The in-game guide. This is the page for what the game itself does not
    // explain - what each skill rank, perk and topic gives, and what each
    // archetype change actually needs - and it reads straight from the game's
    // own lists.
    internal static class Guide
    {
        /// <summary>
        /// Set to false by the × button in Draw.
        /// </summary>
        public static bool Show;
        /// <summary>
        /// Fade level for the window; Draw passes it through SmoothStep, which clamps to 0..1, and
        /// uses the result as the alpha of everything drawn.
        /// </summary>
        public static float Alpha;
        public static Rect Win;
        /// <summary>
        /// The fixed rects in Draw, such as the close button ending at x 920 and the content area
        /// ending at y 666, are laid out to fit within these sizes.
        /// </summary>
        public const float W = 940f, H = 680f;

        /// <summary>
        /// Rows per page in the perk and topic lists; Pager and the jump-to-perk page math both
        /// divide by it.
        /// </summary>
        const int PageSize = 20;

        /// <summary>
        /// Order matters: an index into these arrays is the tab number used by Draw's switch, by
        /// scroll[] and by the Go helpers, e.g. 2 is Skills and 4 is Topics.
        /// </summary>
        static readonly string[] tabNames = { "Next goals", "Here", "Skills", "Perks", "Topics", "Characters" };
        static readonly string[] tabHints =
        {
            "What you're closest to unlocking",
            "Actions at your current location and the XP they give",
            "What each skill rank gives, and how to train it",
            "What each perk does and how to earn it",
            "What each topic is and where it comes from",
            "What each archetype change needs",
        };
        /// <summary>
        /// One scroll position per tab, so switching tabs keeps each page's place; the Go helpers
        /// reset the target tab's entry to the top.
        /// </summary>
        static readonly Vector2[] scroll = new Vector2[6];
        static int tab;
        static xpSO selSkill;
        /// <summary>
        /// _UNKNOWN_PERK_ means no perk is expanded, just as selTopic's -1 means no topic is
        /// expanded.
        /// </summary>
        static perkList selPerk = perkList._UNKNOWN_PERK_;
        static int perkPage, topicPage;
        static int charIdx, charView;
        static int selTopic = -1;
        static string perkSearch = "", topicSearch = "";
        /// <summary>
        /// Keys unlocked with Reveal, prefixed skill:, perk: or topic:. They live as long as the
        /// static class, and Spoil checks them.
        /// </summary>
        static readonly HashSet<string> revealed = new HashSet<string>();

        /// <summary>
        /// Indexes filled once by Build and reused on every later frame.
        /// </summary>
        static bool built;
        static List<xpSO> skills;
        /// <summary>
        /// Maps each perk to the skill and the rank index 0-3 whose LevelGains grant it;
        /// topicSource does the same keyed by topic ID.
        /// </summary>
        static Dictionary<perkList, KeyValuePair<xpSO, int>> perkSource;
        static Dictionary<int, KeyValuePair<xpSO, int>> topicSource;
        static Dictionary<tags, xpSO> tagSkill;
        static List<topics> allTopics;
        /// <summary>
        /// Set by GoPerk and consumed once by DrawPerks to turn to the page holding the selected
        /// perk.
        /// </summary>
        static bool jumpToPerk;
        /// <summary>
        /// Null means no tag filter. DrawSkills sets it to a skill's tags, and GoTopic or the Clear
        /// button drop it.
        /// </summary>
        static List<tags> topicTagFilter;

        static void Build()
        {
            // Runs its body only once; if it throws before the end, built stays false and the next
            // Draw retries. Skills are sorted by display name, and that order decides ties: when
            // two skills claim the same tag, perk or topic, the first in name order is kept, and
            // within that skill the lowest rank wins.
            if (built) return;
            skills = gamemanager.getDM().XP.getList.Values.Where(x => x != null).OrderBy(x => x.DisplayName).ToList();

            perkSource = new Dictionary<perkList, KeyValuePair<xpSO, int>>();
            topicSource = new Dictionary<int, KeyValuePair<xpSO, int>>();
            tagSkill = new Dictionary<tags, xpSO>();
            foreach (var x in skills)
            {
                if (x.associatedTags != null)
                    foreach (var tg in x.associatedTags)
                        if (tg != null && !tagSkill.ContainsKey(tg)) tagSkill[tg] = x;
                // Gains returns ranks 0-3 in order, so the loop index r doubles as the rank stored
                // in perkSource and topicSource.
                var gains = Gains(x);
                for (int r = 0; r < 4; r++)
                {
                    if (gains[r] == null) continue;
                    if (gains[r].perks != null)
                        foreach (var p in gains[r].perks)
                            if (p != perkList._UNKNOWN_PERK_ && !perkSource.ContainsKey(p))
                                perkSource[p] = new KeyValuePair<xpSO, int>(x, r);
                    if (gains[r].topicGains != null)
                        foreach (var t in gains[r].topicGains)
                            if (t != null && !topicSource.ContainsKey(t.ID))
                                topicSource[t.ID] = new KeyValuePair<xpSO, int>(x, r);
                }
            }
            // Only topics with a non-negative ID, sorted by name; this list feeds both the Topics
            // tab and the per-skill tag counts.
            allTopics = Inventory.ins.Master_TopicList.Where(t => t != null && t.ID >= 0).OrderBy(t => t.Name).ToList();
            built = true;
        }

        /// <summary>
        /// Index r in both arrays is rank r, matching the indexing of Thresholds.
        /// </summary>
        static LevelGains[] Gains(xpSO x) => new[] { x._Rank0, x._Rank1, x._Rank2, x._Rank3 };
        static string[] RankText(xpSO x) => new[] { x.Rank0, x.Rank1, x.Rank2, x.Rank3 };

        // XP needed to reach each rank.
        static int[] Thresholds(xpSO x)
        {
            // Index r is the XP at which rank r is reached, e.g. a medium skill reaches rank 3 at
            // 400 XP, and any difficulty other than easy or medium reaches it at 600.
            switch (x.difficulty)
            {
                case gamemanager.skill_difficulty.easy: return new[] { 50, 100, 200, 300 };
                case gamemanager.skill_difficulty.medium: return new[] { 50, 100, 200, 400 };
                default: return new[] { 50, 100, 300, 600 };
            }
        }

        /// <summary>
        /// Any exception from the game's lookup becomes null, and callers read null as no player
        /// record for that skill.
        /// </summary>
        static Skill PSkill(xpSO x) { try { return player.ins.playerSkills.getSkill(x); } catch { return null; } }

        // A skill not yet seen in play is hidden by default, since its rewards
        // are spoilers.
        static bool Discovered(xpSO x) { var s = PSkill(x); return s == null || s.discovered; }
        /// <summary>
        /// True when spoilers are on globally or this exact key was revealed; RevealBox is the only
        /// place that adds keys.
        /// </summary>
        static bool Spoil(string key) => Plugin.ShowSpoilers.Value || revealed.Contains(key);

        // The game writes reward text as a pipe-separated list; a real newline
        // is more readable inline.
        static string Lines(string s)
        {
            // Example: "a | b ||c" becomes the three lines a, b and c, because empty pieces from
            // doubled pipes are dropped; null or empty input gives an empty string.
            if (string.IsNullOrEmpty(s)) return "";
            return string.Join("\n", s.Split('|').Select(p => p.Trim()).Where(p => p.Length > 0).ToArray());
        }

        // ---------------------------------------------------------------
        // Window shell
        // ---------------------------------------------------------------

        public static void Draw(int id)
        {
            // Later GUI calls draw with this tint, so the whole window fades with Alpha.
            GUI.color = new Color(1f, 1f, 1f, Mathf.SmoothStep(0f, 1f, Alpha));

            GUI.Label(new Rect(24, 16, 300, 30), "Guide", Theme.H1);
            GUI.Label(new Rect(98, 22, 200, 24), "Loser v0.13", Theme.Small);

            GUI.Label(new Rect(710, 22, 160, 24), Plugin.GuideHotkey.Value + " to hide",
                new GUIStyle(Theme.Small) { alignment = TextAnchor.UpperRight });
            // The close button sits right of the 870-pixel drag strip set at the end of Draw, so
            // clicking it does not start a drag.
            if (GUI.Button(new Rect(886, 14, 34, 34), "×", Theme.Close)) Show = false;

            GUILayout.BeginArea(new Rect(14, 62, 196, 604), Theme.Sidebar);
            // Clicking only changes tab; the heading and content below read it later in this same
            // call, so the new page appears at once.
            for (int i = 0; i < tabNames.Length; i++)
                if (GUILayout.Button(tabNames[i], i == tab ? Theme.TabActive : Theme.Tab)) tab = i;
            GUILayout.FlexibleSpace();
            // The switch writes straight back into the plugin's setting, which every spoiler check
            // reads.
            Plugin.ShowSpoilers.Value = Theme.Switch(Plugin.ShowSpoilers.Value, "Show spoilers");
            GUILayout.Label("Off: things tied to undiscovered skills stay hidden until you click Reveal.", Theme.Small);
            GUILayout.EndArea();

            GUILayout.BeginArea(new Rect(226, 62, 694, 604));
            GUILayout.Label(tabNames[tab], Theme.H1);
            GUILayout.Label(tabHints[tab], Theme.Muted);
            GUILayout.Space(10);

            // Without a loaded player, player skills or inventory, no tab can read game state, so
            // only a notice is drawn and Build is not attempted.
            if (player.ins == null || player.ins.playerSkills == null || Inventory.ins == null)
            {
                Theme.BeginCard();
                GUILayout.Label("Load a save or start a new game first.", Theme.Label);
                Theme.EndCard();
            }
            else
            {
                // The horizontal scrollbar and background are suppressed with GUIStyle.none,
                // leaving only a vertical bar.
                scroll[tab] = GUILayout.BeginScrollView(scroll[tab], false, false, GUIStyle.none, GUI.skin.verticalScrollbar, GUIStyle.none);
                try
                {
                    // Build runs inside the try, so a failure while indexing game data shows as an
                    // error line instead of breaking the window.
                    Build();
                    switch (tab)
                    {
                        case 0: DrawGoals(); break;
                        case 1: DrawHere(); break;
                        case 2: DrawSkills(); break;
                        case 3: DrawPerks(); break;
                        case 4: DrawTopics(); break;
                        case 5: DrawCharacters(); break;
                    }
                }
                catch (Exception e)
                {
                    // Unity raises ExitGUIException to leave a GUI pass on purpose, so it is
                    // rethrown. Any other exception is shown and logged, and drawing continues to
                    // the closing layout calls.
                    if (e is ExitGUIException) throw;
                    GUILayout.Label("Error: " + e.Message, Theme.Muted);
                    Plugin.Log(e);
                }
                GUILayout.Space(10);
                GUILayout.EndScrollView();
            }
            GUILayout.EndArea();
            // Only the header strip, left of the close button, drags the window.
            GUI.DragWindow(new Rect(0, 0, 870, 56));
        }

        /// <summary>
        /// A button styled as accent-coloured text that does not stretch, used for every cross-page
        /// link; it returns true on the frame it is clicked.
        /// </summary>
        static bool Link(string text)
        {
            var s = new GUIStyle(Theme.Label) { normal = { textColor = C.Accent }, hover = { textColor = C.AccentHover }, wordWrap = false };
            return GUILayout.Button(text, s, GUILayout.ExpandWidth(false));
        }

        /// <summary>
        /// Returns true when the content may be shown. Otherwise it draws the Hidden row and
        /// returns false, even on the click that reveals, so the content first appears on the next
        /// frame. Callers must still close any layout group they opened before bailing out.
        /// </summary>
        static bool RevealBox(string key, string what)
        {
            if (Spoil(key)) return true;
            GUILayout.BeginHorizontal();
            GUILayout.Label("Hidden: " + what, Theme.Muted);
            GUILayout.FlexibleSpace();
            if (GUILayout.Button("Reveal", Theme.Button, GUILayout.Width(90))) revealed.Add(key);
            GUILayout.EndHorizontal();
            return false;
        }

        /// <summary>
        /// One requirement row: a mark and the text, with the text dimmed when unmet.
        /// </summary>
        static void Check(bool ok, string text)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(ok ? "<color=#3DD6C4>✓</color>" : "<color=#E5675F>✗</color>", Theme.Label, GUILayout.Width(22));
            GUILayout.Label(text, ok ? Theme.Label : Theme.Muted);
            GUILayout.EndHorizontal();
        }

        // ---------------------------------------------------------------
        // Navigation between linked things
        // ---------------------------------------------------------------

        static void GoSkill(xpSO x) { selSkill = x; tab = 2; scroll[2] = Vector2.zero; }
        /// <summary>
        /// Clears the perk search so the target cannot be filtered out, and raises jumpToPerk so
        /// DrawPerks moves to the page that holds it.
        /// </summary>
        static void GoPerk(perkList p) { selPerk = p; perkSearch = ""; jumpToPerk = true; tab = 3; scroll[3] = Vector2.zero; }
        // Topic lists only search, so coming from a skill puts the topic's name
        // in the search box, and drops a tag filter that could hide it.
        static void GoTopic(topics t) { selTopic = t.ID; topicSearch = t.Name; topicTagFilter = null; topicPage = 0; tab = 4; scroll[4] = Vector2.zero; }

        /// <summary>
        /// Draws one rank's reward text and links; r indexes both Gains and RankText. The text line
        /// is drawn even when that rank has no LevelGains. _UNKNOWN_PERK_ and null topic entries
        /// are skipped both in the Any checks and in the loops, so an all-empty list draws no row.
        /// </summary>
        static void Rewards(xpSO x, int r)
        {
            var g = Gains(x)[r];
            var txt = Lines(RankText(x)[r]);
            if (txt.Length > 0) GUILayout.Label(txt, Theme.Label);
            if (g == null) return;

            if (g.perks != null && g.perks.Any(p => p != perkList._UNKNOWN_PERK_))
            {
                GUILayout.BeginHorizontal();
                GUILayout.Label("Perks:", Theme.Muted, GUILayout.Width(60));
                foreach (var p in g.perks.Where(p => p != perkList._UNKNOWN_PERK_))
                    if (Link(PerkName(p))) GoPerk(p);
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
            }
            if (g.topicGains != null && g.topicGains.Any(t => t != null))
            {
                GUILayout.BeginHorizontal();
                GUILayout.Label("Topics:", Theme.Muted, GUILayout.Width(60));
                foreach (var t in g.topicGains.Where(t => t != null))
                    if (Link(t.Name)) GoTopic(t);
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
            }
        }

        /// <summary>
        /// Falls back to the enum's own name when the game has no PerkSO, its name is empty, or the
        /// lookup throws.
        /// </summary>
        static string PerkName(perkList p)
        {
            try { var so = gamemanager.getDM().Perk.getPerkSO(p); if (so != null && !string.IsNullOrEmpty(so.PerkName)) return so.PerkName; }
            catch { }
            return p.ToString();
        }

        // ---------------------------------------------------------------
        // Next goals
        // ---------------------------------------------------------------

        static void DrawGoals()
        {
            // The nearest skill rank-ups and archetype changes, one screen away.
            var near = Cache.Get("goals", 0.5f, () => skills.Select(x => new KeyValuePair<xpSO, Skill>(x, PSkill(x)))
                .Where(o => o.Value != null && o.Value.discovered && o.Value.NotCapped())
                .OrderBy(o => Thresholds(o.Key)[Math.Min(3, o.Value.rank + 1)] - o.Value.XP)
                .Take(6).ToList());
            // Candidates are discovered, uncapped skills sorted by XP still needed, at most six.
            // For an easy skill at rank 1 with 140 XP, the next threshold is th[2] = 200, so it
            // sorts by 60 and reads 60 XP to go. Math.Min keeps the index at 3 at most.
            var goals = near.Select(n => new { x = n.Key, s = n.Value, next = Thresholds(n.Key)[Math.Min(3, n.Value.rank + 1)] }).ToList();
            Theme.BeginCard("Closest skill rank-ups");
            if (goals.Count == 0) GUILayout.Label("No discovered skills left to rank up.", Theme.Muted);
            bool first = true;
            foreach (var g in goals)
            {
                if (!first) Theme.Divider(); first = false;
                // r is the rank being worked toward, and Rewards shows what that rank grants.
                int r = g.s.rank + 1;
                GUILayout.BeginHorizontal();
                if (Link(g.x.DisplayName)) GoSkill(g.x);
                GUILayout.Label("  rank " + r + "  ·  " + (g.next - g.s.XP) + " XP to go", Theme.Muted);
                GUILayout.FlexibleSpace();
                GUILayout.Label(g.s.XP + " / " + g.next, Theme.Value, GUILayout.Width(90));
                GUILayout.EndHorizontal();
                // The bar fills by XP over the next threshold, e.g. 140 / 200 gives 0.7.
                Theme.ProgressBar((float)g.s.XP / g.next, C.Accent, 6);
                GUILayout.Space(4);
                Rewards(g.x, r);
            }
            Theme.EndCard();

            Theme.BeginCard("Archetype changes");
            int shown = 0;
            // Each roster character with a loaded archetype adds one row per archetype listed by
            // NextATs.
            foreach (var cl in Plugin.Roster)
            {
                var ch = characters.ins != null ? characters.ins.GetCharacter(cl) : null;
                if (ch == null || ch.Archtype == null) continue;
                foreach (var at in NextATs(ch))
                {
                    var checks = Evaluate(ch, at);
                    // met counts satisfied rows from Evaluate; Ready appears only when every row
                    // is met.
                    int met = checks.Count(c => c.Key), total = checks.Count;
                    GUILayout.BeginHorizontal();
                    // Opens the Characters tab at this character's index in CharList; if it is not
                    // found, IndexOf gives -1, which DrawCharacters clamps to 0.
                    if (Link(cl + " → " + at.Visiblename)) { tab = 5; charIdx = Array.IndexOf(CharList(), cl); }
                    GUILayout.FlexibleSpace();
                    GUILayout.Label(met == total ? "<color=#3DD6C4>Ready</color>" : met + " of " + total + " met", Theme.Value, GUILayout.Width(110));
                    GUILayout.EndHorizontal();
                    shown++;
                }
            }
            if (shown == 0) GUILayout.Label("No archetype changes available right now.", Theme.Muted);
            Theme.EndCard();
        }

        // ---------------------------------------------------------------
        // Here
        // ---------------------------------------------------------------

        static void DrawHere()
        {
            Theme.BeginCard();
            GUILayout.BeginHorizontal();
            // A placeholder title is shown when ActionDB has no name for the current location.
            GUILayout.Label(string.IsNullOrEmpty(ActionDB.HereName) ? "Unknown location" : ActionDB.HereName, new GUIStyle(Theme.H1) { fontSize = 24 });
            GUILayout.FlexibleSpace();
            if (GUILayout.Button("Rescan", Theme.Button, GUILayout.Width(100))) ActionDB.ScanNow();
            GUILayout.EndHorizontal();
            GUILayout.Label("XP shown is the base amount. Your Physique, Charm or Smarts add a bonus on top.", Theme.Muted);
            Theme.EndCard();

            // Actions are split by whether their Xp map has entries; those without XP are only
            // listed by label in a later card.
            var withXp = ActionDB.Here.Where(a => a.Xp.Count > 0).ToList();
            var withoutXp = ActionDB.Here.Where(a => a.Xp.Count == 0).ToList();

            Theme.BeginCard("Actions that give skill XP");
            if (withXp.Count == 0) GUILayout.Label("No skill XP actions found here.", Theme.Muted);
            bool first = true;
            foreach (var a in withXp)
            {
                if (!first) Theme.Divider(); first = false;
                GUILayout.Label(a.Label, Theme.Label);
                GUILayout.BeginHorizontal();
                // Xp entries are keyed by skill Moniker and shown largest amount first.
                foreach (var kv in a.Xp.OrderByDescending(k => k.Value))
                {
                    // A key with no matching skill is shown under the raw key, and its link does
                    // nothing.
                    var sk = skills.FirstOrDefault(z => z.Moniker == kv.Key);
                    var name = sk != null ? sk.DisplayName : kv.Key;
                    // For an undiscovered skill with spoilers off, the amount is kept but the
                    // skill's name is withheld and no link is drawn.
                    if (sk != null && !Discovered(sk) && !Plugin.ShowSpoilers.Value)
                        GUILayout.Label("+" + kv.Value + " ??? (undiscovered)  ", Theme.Muted, GUILayout.ExpandWidth(false));
                    else
                    {
                        if (Link("+" + kv.Value + " " + name) && sk != null) GoSkill(sk);
                        GUILayout.Space(10);
                    }
                }
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
            }
            Theme.EndCard();

            if (withoutXp.Count > 0)
            {
                Theme.BeginCard("Other actions here");
                GUILayout.Label(string.Join("  ·  ", withoutXp.Select(a => a.Label).ToArray()), Theme.Muted);
                Theme.EndCard();
            }

            // Every Location_list value above None, with underscores turned into spaces so it can
            // match the names in ActionDB.Locations; one named location is left out of both
            // counts.
            var all = Enum.GetValues(typeof(Location_list)).Cast<Location_list>().Where(l => l > Location_list.None)
                .Select(l => l.ToString().Replace('_', ' ')).Where(l => l != "Beckys Bedroom").ToList();
            var missing = all.Where(l => !ActionDB.Locations.Contains(l)).ToList();
            Theme.BeginCard("Recorded locations");
            GUILayout.Label(all.Count(l => ActionDB.Locations.Contains(l)) + " of " + all.Count + " locations recorded  ·  " + ActionDB.All.Count + " XP actions known", Theme.Label);
            if (missing.Count > 0)
                GUILayout.Label("Not visited yet: " + string.Join(", ", missing.ToArray()), Theme.Muted);
            GUILayout.Label("Some places only show certain actions at certain times or once unlocked, so revisiting can add more.", Theme.Small);
            Theme.EndCard();
        }

        // ---------------------------------------------------------------
        // Skills
        // ---------------------------------------------------------------

        static void DrawSkills()
        {
            // A skill opened by a link stays visible, its rewards behind Reveal while undiscovered.
            var visible = skills.Where(sk => Discovered(sk) || Plugin.ShowSpoilers.Value || sk == selSkill).ToList();
            // Counts skills left out of the chips; it is always zero with spoilers on.
            int hidden = skills.Count - visible.Count;
            // With no selection it falls back to the first visible skill. If no skill is visible
            // it becomes null.
            if (selSkill == null || !visible.Contains(selSkill))
                selSkill = visible.FirstOrDefault();

            Theme.BeginCard();
            // The returned index is range-checked before use, so an out-of-range value leaves the
            // selection unchanged.
            int pick = Theme.Chips(visible.IndexOf(selSkill), visible.Select(sk => sk.DisplayName).ToArray(), 6);
            if (pick >= 0 && pick < visible.Count) selSkill = visible[pick];
            if (hidden > 0)
                GUILayout.Label(hidden + " undiscovered skills hidden. Turn on Show spoilers to see them.", Theme.Small);
            Theme.EndCard();

            // Reached only when no skill is visible at all.
            if (selSkill == null) return;
            var x = selSkill;
            var ps = PSkill(x);
            var th = Thresholds(x);

            Theme.BeginCard();
            GUILayout.Label(x.DisplayName, new GUIStyle(Theme.H1) { fontSize = 24 });
            // A skill can be any mix of physical, social and mental; the words are joined and the
            // trailing space trimmed.
            var kind = (x.physical ? "Physical " : "") + (x.social ? "Social " : "") + (x.mental ? "Mental " : "");
            GUILayout.Label(x.difficulty + " skill" + (kind.Length > 0 ? "  ·  " + kind.Trim() : "") + "  ·  ranks at " + th[1] + " / " + th[2] + " / " + th[3] + " XP", Theme.Muted);
            if (ps != null)
            {
                GUILayout.Space(6);
                GUILayout.BeginHorizontal();
                GUILayout.Label("You: rank " + ps.rank + (ps.discovered ? "" : " (undiscovered)"), Theme.Label, GUILayout.Width(220));
                GUILayout.BeginVertical();
                GUILayout.Space(12);
                // Progress here is toward the final rank: XP over th[3], with the label capped at
                // that value, e.g. 250 XP on a medium skill reads 250 / 400.
                Theme.ProgressBar((float)ps.XP / th[3], C.Accent, 8);
                GUILayout.EndVertical();
                GUILayout.Label(Math.Min(ps.XP, th[3]) + " / " + th[3], Theme.Value, GUILayout.Width(90));
                GUILayout.EndHorizontal();
            }
            Theme.EndCard();

            Theme.BeginCard("How to train it");
            // A null tag array becomes empty, so the sentence may list no tags at all.
            var tagList = (x.associatedTags ?? new tags[0]).Where(tg => tg != null).ToList();
            GUILayout.Label("Use topics tagged <b>" + string.Join(", ", tagList.Select(tg => tg.name).ToArray()) + "</b> in conversations."
                + (x.physical ? " Physique adds bonus XP." : "") + (x.social ? " Charm adds bonus XP." : "") + (x.mental ? " Smarts adds bonus XP." : ""), Theme.Label);
            // Topics sharing any of this skill's tags, fetched under a key holding the skill's
            // Moniker; the owned count uses its own key and checks each of those topics against
            // the inventory.
            var tagged = Cache.Get("tagged|" + x.Moniker, 30f, () =>
                allTopics.Where(tp => tp.associatedTags != null && tp.associatedTags.Any(tagList.Contains)).ToList());
            int owned = Cache.Get("owned|" + x.Moniker, 1f, () => tagged.Count(tp => Inventory.ins.hasTopicFullsearch(tp.ID)));
            GUILayout.Label(tagged.Count + " topics carry these tags. You have " + owned + ".", Theme.Muted);

            GUILayout.Space(8);
            // Every recorded action with an XP entry for this skill, highest first; only the top
            // 15 are listed and the rest are counted.
            var acts = ActionDB.All.Values.Where(a => a.Xp.ContainsKey(x.Moniker)).OrderByDescending(a => a.Xp[x.Moniker]).ToList();
            GUILayout.Label("Actions that give " + x.DisplayName + " XP:", Theme.Label);
            if (acts.Count == 0) GUILayout.Label("None recorded yet. The guide learns actions as you visit locations (see the Here tab).", Theme.Muted);
            foreach (var a in acts.Take(15))
            {
                GUILayout.BeginHorizontal();
                GUILayout.Label(a.Location + "  →  " + a.Label, Theme.Label);
                GUILayout.FlexibleSpace();
                GUILayout.Label("+" + a.Xp[x.Moniker] + " XP", Theme.Value, GUILayout.Width(80));
                GUILayout.EndHorizontal();
            }
            if (acts.Count > 15) GUILayout.Label("+" + (acts.Count - 15) + " more", Theme.Small);
            // Opens Topics filtered to this skill's tags with the search cleared, so the list
            // holds the tagged topics that pass the spoiler filter.
            if (tagged.Count > 0 && Link("See them in Topics →")) { tab = 4; topicSearch = ""; topicPage = 0; topicTagFilter = tagList; }
            Theme.EndCard();

            Theme.BeginCard("Rank rewards");
            // With the skill undiscovered and not revealed, the card is closed before returning so
            // the layout groups stay balanced.
            if (!Discovered(x) && !RevealBox("skill:" + x.Moniker, "rewards for an undiscovered skill")) { Theme.EndCard(); return; }
            // Ranks 1-3 only; a rank gets a tick when the player's rank is at least r.
            for (int r = 1; r <= 3; r++)
            {
                if (r > 1) Theme.Divider();
                bool hit = ps != null && ps.rank >= r;
                GUILayout.Label((hit ? "<color=#3DD6C4>✓ </color>" : "") + "Rank " + r + "  ·  " + th[r] + " XP", Theme.H2);
                Rewards(x, r);
            }
            Theme.EndCard();
        }

        // ---------------------------------------------------------------
        // Perks
        // ---------------------------------------------------------------

        static void DrawPerks()
        {
            var pm = gamemanager.getDM().Perk;
            Theme.BeginCard();
            var q = GUILayout.TextField(perkSearch, Theme.Field);
            // A changed search resets to the first page.
            if (q != perkSearch) { perkSearch = q; perkPage = 0; }
            GUILayout.Label("Search perks by name. Click one to see how to get it.", Theme.Small);
            Theme.EndCard();

            // Null entries and _UNKNOWN_PERK_ are left out; the search matches the perk's name, or
            // its enum name when the name is null, ignoring case.
            var list = pm.perks.Where(p => p != null && p.Perk != perkList._UNKNOWN_PERK_)
                .Where(p => perkSearch.Length == 0 || (p.PerkName ?? p.Perk.ToString()).IndexOf(perkSearch, StringComparison.OrdinalIgnoreCase) >= 0)
                .OrderBy(p => p.PerkName).ToList();

            // Runs once after GoPerk. Index 47 in the filtered list gives page 47 / 20 = 2. If the
            // perk is not in the list, the page stays put; the flag is cleared either way.
            if (jumpToPerk && selPerk != perkList._UNKNOWN_PERK_)
            {
                int at = list.FindIndex(p => p.Perk == selPerk);
                if (at >= 0) perkPage = at / PageSize;
                jumpToPerk = false;
            }

            Theme.BeginCard();
            // Pager also clamps the page when the list has shrunk.
            Pager(ref perkPage, list.Count);
            bool first = true;
            foreach (var p in list.Skip(perkPage * PageSize).Take(PageSize))
            {
                if (!first) Theme.Divider(); first = false;
                // Clicking the open perk collapses it and clicking another opens that one instead,
                // so at most one perk is expanded.
                bool owned = player.ins.hasPerk(p.Perk), open = selPerk == p.Perk;
                GUILayout.BeginHorizontal();
                var label = (open ? "▾ " : "▸ ") + (string.IsNullOrEmpty(p.PerkName) ? p.Perk.ToString() : p.PerkName);
                // Owned perks use the plain label style; others use a copy whose text colour is
                // set to C.Text.
                var st = owned ? Theme.Label : new GUIStyle(Theme.Label) { normal = { textColor = C.Text } };
                if (GUILayout.Button(label, st)) selPerk = open ? perkList._UNKNOWN_PERK_ : p.Perk;
                GUILayout.FlexibleSpace();
                if (owned) GUILayout.Label("<color=#3DD6C4>Owned</color>", Theme.Small);
                GUILayout.EndHorizontal();
                if (open) PerkDetail(p);
            }
            Theme.EndCard();
        }

        static void PerkDetail(PerkSO p)
        {
            // The padding indents the detail under its row.
            GUILayout.BeginVertical(new GUIStyle { padding = new RectOffset(22, 4, 2, 6) });
            KeyValuePair<xpSO, int> src;
            // perkSource from Build is tried first. Only when it fails does the assignment inside
            // the condition run, taking the PerkSO's own xpso and rank. src.Value then indexes
            // Thresholds, e.g. rank 2 of an easy skill reads 200 XP.
            bool fromGain = perkSource.TryGetValue(p.Perk, out src) || (p.xpso != null && (src = new KeyValuePair<xpSO, int>(p.xpso, p.rank)).Key != null);
            // Perks from an undiscovered skill sit behind a Reveal keyed by the perk; the vertical
            // group is closed before the early return.
            if (fromGain && !Discovered(src.Key) && !RevealBox("perk:" + p.Perk, "comes from an undiscovered skill")) { GUILayout.EndVertical(); return; }

            // The four text fields are joined, skipping empty ones and those that begin with the
            // word Perk and a space.
            var text = new[] { p.Text1, p.Text2, p.Text3, p.Text4 }.Where(t => !string.IsNullOrEmpty(t) && !t.StartsWith("Perk ")).ToArray();
            if (text.Length > 0) GUILayout.Label(string.Join("\n", text), Theme.Label);
            if (fromGain)
            {
                var ps = PSkill(src.Key);
                int th = Thresholds(src.Key)[src.Value];
                GUILayout.BeginHorizontal();
                GUILayout.Label("How to get it: reach", Theme.Muted, GUILayout.ExpandWidth(false));
                if (Link(src.Key.DisplayName + " rank " + src.Value)) GoSkill(src.Key);
                GUILayout.Label("(" + th + " XP)" + (ps != null ? "  ·  you have " + ps.XP : ""), Theme.Muted);
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
            }
            else
            {
                // Without a skill source, the perk's Addition text is used if present; otherwise a
                // line is chosen from its type.
                string how = !string.IsNullOrEmpty(p.Addition) ? p.Addition : HowByType(p);
                GUILayout.Label("How to get it: " + how, Theme.Muted);
            }
            GUILayout.EndVertical();
        }

        /// <summary>
        /// Matches substrings of the type's enum name in this order, so the first match wins; an
        /// unmatched type is named in the fallback text.
        /// </summary>
        static string HowByType(PerkSO p)
        {
            var type = p.type.ToString();
            if (type.Contains("GameStart")) return "chosen at the start of a new game.";
            if (type.Contains("Lifestyle")) return "from embracing a lifestyle.";
            if (type.Contains("Passive")) return "earned passively over time.";
            if (type.Contains("Stat")) return "a stat boost from skills or your starting choice.";
            return "through story events (" + type + ").";
        }

        /// <summary>
        /// pages is count divided by PageSize rounded up, never below 1: 45 results give 3 pages
        /// and 0 results give 1. The page is clamped into range before drawing, and the arrows
        /// appear only with more than one page.
        /// </summary>
        static void Pager(ref int page, int count)
        {
            int pages = Math.Max(1, (count + PageSize - 1) / PageSize);
            page = Mathf.Clamp(page, 0, pages - 1);
            GUILayout.BeginHorizontal();
            if (pages > 1 && GUILayout.Button("‹", Theme.Button, GUILayout.Width(40))) page = Math.Max(0, page - 1);
            GUILayout.Label((pages > 1 ? "Page " + (page + 1) + " of " + pages + "  ·  " : "") + count + " results", new GUIStyle(Theme.Muted) { alignment = TextAnchor.MiddleCenter }, GUILayout.Height(34));
            if (pages > 1 && GUILayout.Button("›", Theme.Button, GUILayout.Width(40))) page = Math.Min(pages - 1, page + 1);
            GUILayout.EndHorizontal();
        }

        // ---------------------------------------------------------------
        // Topics
        // ---------------------------------------------------------------

        // A topic whose tags belong to a skill you have not reached is not
        // shown, since its name gives away something you have not unlocked.
        static bool TopicDiscovered(topics t)
        {
            // No tags means nothing to hide. Tags mapped to no skill are ignored, and a single tag
            // whose skill is undiscovered hides the topic.
            if (t.associatedTags == null) return true;
            foreach (var tg in t.associatedTags)
            {
                xpSO x;
                if (tg != null && tagSkill.TryGetValue(tg, out x) && !Discovered(x)) return false;
            }
            return true;
        }

        static void DrawTopics()
        {
            Theme.BeginCard();
            var q = GUILayout.TextField(topicSearch, Theme.Field);
            // Editing the search also collapses any open topic.
            if (q != topicSearch) { topicSearch = q; topicPage = 0; selTopic = -1; }
            if (topicTagFilter != null)
            {
                GUILayout.BeginHorizontal();
                GUILayout.Label("Filtered to tags: " + string.Join(", ", topicTagFilter.Select(t => t.name).ToArray()), Theme.Small);
                if (GUILayout.Button("Clear", Theme.Chip)) topicTagFilter = null;
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
            }
            Theme.EndCard();

            // The cache key changes with the search text and the filter's tag names. The spoiler
            // filter is applied after this, so a Reveal click changes the shown list without
            // changing the key.
            var list = Cache.Get("topics|" + topicSearch + "|" + (topicTagFilter == null ? "" : string.Join(",", topicTagFilter.Select(t => t.name).ToArray())), 1f, () =>
                allTopics.Where(t => topicSearch.Length == 0 || (t.Name ?? "").IndexOf(topicSearch, StringComparison.OrdinalIgnoreCase) >= 0)
                    .Where(t => topicTagFilter == null || (t.associatedTags != null && t.associatedTags.Any(topicTagFilter.Contains)))
                    .ToList());
            // found keeps the list before spoiler filtering, so the hidden topics can each be
            // offered a Reveal below.
            var found = list;
            int hidden = 0;
            if (!Plugin.ShowSpoilers.Value)
            {
                int before = list.Count;
                // A topic passes when none of its tags point at an undiscovered skill or when its
                // ID has been revealed.
                list = list.Where(t => TopicDiscovered(t) || revealed.Contains("topic:" + t.ID)).ToList();
                hidden = before - list.Count;
            }

            Theme.BeginCard();
            Pager(ref topicPage, list.Count);
            if (hidden > 0) GUILayout.Label(hidden + " topics for undiscovered skills hidden.", Theme.Small);
            // Each hidden topic gets a Reveal of its own, its name kept back until it is clicked.
            foreach (var t in found.Except(list)) RevealBox("topic:" + t.ID, "a topic for an undiscovered skill");
            bool first = true;
            // Paging applies only to the visible list; the Reveal rows above are not paged.
            foreach (var t in list.Skip(topicPage * PageSize).Take(PageSize))
            {
                if (!first) Theme.Divider(); first = false;
                bool open = selTopic == t.ID;
                bool owned = Inventory.ins.hasTopicFullsearch(t.ID);
                GUILayout.BeginHorizontal();
                // Same toggle as for perks: one open topic at a time, and -1 for none.
                if (GUILayout.Button((open ? "▾ " : "▸ ") + t.Name, Theme.Label)) selTopic = open ? -1 : t.ID;
                GUILayout.FlexibleSpace();
                GUILayout.Label(TypeName(t) + (owned ? "  ·  <color=#3DD6C4>owned</color>" : ""), Theme.Small);
                GUILayout.EndHorizontal();
                if (open) TopicDetail(t);
            }
            Theme.EndCard();
        }

        static string TypeName(topics t)
        {
            // Maps the type's enum name to a display word; any other name is shown as is.
            switch (t.type.ToString())
            {
                case "temp": return "Transient";
                case "perm": return "Permanent";
                case "item": return "Item";
                case "clothing": return "Clothing";
                case "gear": return "Gear";
                case "outfit": return "Outfit";
                default: return t.type.ToString();
            }
        }

        static void TopicDetail(topics t)
        {
            GUILayout.BeginVertical(new GUIStyle { padding = new RectOffset(22, 4, 2, 6) });
            topics.TopicTT tt = null;
            // Any exception from GetTopicTT leaves tt null and skips the tooltip lines.
            try { tt = t.GetTopicTT(); } catch { }
            if (tt != null)
            {
                if (!string.IsNullOrEmpty(tt.Description)) GUILayout.Label(Lines(tt.Description), Theme.Label);
                if (!string.IsNullOrEmpty(tt.AdditionalInfo)) GUILayout.Label(Lines(tt.AdditionalInfo), Theme.Muted);
                if (!string.IsNullOrEmpty(tt.Reqs)) GUILayout.Label("Requires: " + Lines(tt.Reqs), Theme.Muted);
            }
            if (t.associatedTags != null && t.associatedTags.Length > 0)
            {
                GUILayout.BeginHorizontal();
                GUILayout.Label("Trains:", Theme.Muted, GUILayout.Width(60));
                // Several tags can map to one skill; Distinct gives one link per skill, and tags
                // mapped to no skill add nothing.
                foreach (var x in t.associatedTags.Where(g => g != null && tagSkill.ContainsKey(g)).Select(g => tagSkill[g]).Distinct())
                    if (Link(x.DisplayName)) GoSkill(x);
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
            }
            KeyValuePair<xpSO, int> src;
            // Sources are tried in order: a skill rank from Build's index, then the topic's own
            // skillUp and rank, then a lifestyle name, and otherwise a generic line.
            if (topicSource.TryGetValue(t.ID, out src))
            {
                GUILayout.BeginHorizontal();
                GUILayout.Label("How to get it: reach", Theme.Muted, GUILayout.ExpandWidth(false));
                if (Link(src.Key.DisplayName + " rank " + src.Value)) GoSkill(src.Key);
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
            }
            else if (t.skillUp != null) GUILayout.Label("How to get it: linked to " + t.skillUp.DisplayName + " rank " + t.rank, Theme.Muted);
            else if (!string.IsNullOrEmpty(t.lifestyle)) GUILayout.Label("How to get it: from the " + t.lifestyle + " lifestyle", Theme.Muted);
            else GUILayout.Label("How to get it: found through actions, conversations or shops in the game.", Theme.Muted);
            GUILayout.EndVertical();
        }

        // ---------------------------------------------------------------
        // Characters
        // ---------------------------------------------------------------

        static CharacterList[] CharList()
        {
            // Roster members with a loaded character and archetype, sorted by enum name. The
            // character chips and the link from Next goals both index this same ordering.
            return Plugin.Roster
                .Where(c => characters.ins != null && characters.ins.GetCharacter(c) != null && characters.ins.GetCharacter(c).Archtype != null)
                .OrderBy(c => c.ToString()).ToArray();
        }

        // The archetype changes the character works toward - each archetype's
        // own possibleATs list.
        internal static List<ArcheType> NextATs(character_Script ch)
        {
            var list = new List<ArcheType>();
            // No archetype, no possibleATs list or no archetypes instance gives an empty list.
            if (ch.Archtype == null || ch.Archtype.possibleATs == null || archetypes.ins == null) return list;
            // Names are resolved against ATList by _NAME. Empty and "none" entries are skipped,
            // unknown names dropped, and each archetype kept once in first-seen order.
            foreach (var n in ch.Archtype.possibleATs)
            {
                if (string.IsNullOrEmpty(n) || n == "none") continue;
                var at = archetypes.ins.ATList.FirstOrDefault(a => a != null && a._NAME == n);
                if (at != null && !list.Contains(at)) list.Add(at);
            }
            return list;
        }

        internal static int WaitWeeks(character_Script ch)
        {
            // An absent stat or any failure reads as 0, which the callers here treat as the wait
            // being over.
            try { return ch.CharacterStats["AT_ChangeDelay"].Value; }
            catch { return 0; }
        }

        // The interests an archetype is after that this character does not have.
        internal static List<interestSO> MissingInterests(character_Script ch, ArcheType at)
        {
            var have = ch.GetInterests();
            // Null interest entries are skipped, and a null interests list gives an empty result.
            return (at.interests ?? new List<interestSO>()).Where(i => i != null && !have.Contains(i)).ToList();
        }

        // The skills (up to two) an interest's tags train.
        internal static List<xpSO> InterestSkills(interestSO i)
        {
            var l = new List<xpSO>();
            if (i.associatedtags == null) return l;
            // Only the first two tags are read, and each tag's associatedXP is added once, so the
            // list holds zero to two skills.
            foreach (var tg in i.associatedtags.Take(2))
                if (tg != null && tg.associatedXP != null && !l.Contains(tg.associatedXP)) l.Add(tg.associatedXP);
            return l;
        }

        internal static int Pref(character_Script ch, xpSO x)
        {
            int v;
            // Preferences are keyed by skill Moniker; no dictionary or no entry reads as 0.
            return ch.preferences != null && ch.preferences.TryGetValue(x.Moniker, out v) ? v : 0;
        }

        // Encourage needs every skill the interest trains at 100.
        internal static bool CanEncourage(character_Script ch, interestSO i)
        {
            // An interest limited to other characters can never be encouraged. Otherwise All over
            // the trained skills decides, and that is also true when the interest trains no skill.
            if (i.limited && i.limitedTo != null && !i.limitedTo.Contains(ch.Assigned)) return false;
            return InterestSkills(i).All(x => Pref(ch, x) >= 100);
        }

        static string EncourageHint(character_Script ch, interestSO i)
        {
            if (i.limited && i.limitedTo != null && !i.limitedTo.Contains(ch.Assigned))
                return "can't be encouraged for " + ch.Assigned;
            // Shown values are capped at 100, e.g. a preference of 140 reads 100/100.
            var prefs = InterestSkills(i).Select(x => x.DisplayName + " " + Math.Min(Pref(ch, x), 100) + "/100").ToArray();
            if (CanEncourage(ch, i)) return "ready: choose Encourage in a conversation with " + ch.Assigned;
            return "raise " + ch.Assigned + "'s preference: " + string.Join(", ", prefs) + ", then Encourage in a conversation";
        }

        // Every requirement for reaching an archetype, checked against the
        // character. `true` means met. This is cached since EvaluateRaw runs
        // the whole set of game requirement checks for a character.
        internal static List<KeyValuePair<bool, string>> Evaluate(character_Script ch, ArcheType at)
        {
            // The key joins the character's Assigned value and the archetype's _NAME.
            return Cache.Get("eval|" + ch.Assigned + "|" + at._NAME, 0.5f, () => EvaluateRaw(ch, at));
        }
        static List<KeyValuePair<bool, string>> EvaluateRaw(character_Script ch, ArcheType at)
        {
            var row = new List<KeyValuePair<bool, string>>();

            int wait = WaitWeeks(ch);
            // Rows come in a fixed order: the wait timer first, then one per interest, then one
            // per game requirement.
            row.Add(new KeyValuePair<bool, string>(wait == 0, wait == 0 ? "Wait timer is over" : "Wait " + wait + " more week" + (wait == 1 ? "" : "s")));

            var had = ch.GetInterests();
            foreach (var i in at.interests ?? new List<interestSO>())
            {
                if (i == null) continue;
                var nm = string.IsNullOrEmpty(i.DisplayName) ? i.name : i.DisplayName;
                // The name falls back to the asset name when DisplayName is empty; unmet interests
                // carry the hint from EncourageHint.
                if (had.Contains(i)) row.Add(new KeyValuePair<bool, string>(true, "Interest: " + nm));
                else row.Add(new KeyValuePair<bool, string>(false, "Interest: " + nm + "  -  " + EncourageHint(ch, i)));
            }

            // A failure while walking the validators is logged, and the rows gathered so far are
            // still returned.
            try
            {
                if (at.Requirements != null && at.Requirements.validators != null)
                    foreach (var v in at.Requirements.validators)
                        if (v != null && v.requirements != null)
                            foreach (var r in v.requirements)
                            {
                                if (r == null) continue;
                                bool met;
                                // Each requirement is checked with the game's own isMet against
                                // the archetype's Requirements, and a throw counts as unmet.
                                try { met = r.isMet(at.Requirements); } catch { met = false; }
                                var desc = Describe(r);
                                // Requirements that Describe returns null for, such as the none
                                // types, add no row, so they count toward neither met nor total.
                                if (desc != null) row.Add(new KeyValuePair<bool, string>(met, desc));
                            }
            }
            catch (Exception e) { Plugin.Log(e); }
            return row;
        }

        /// <summary>
        /// Builds a sentence from the requirement's type name and the matching sub-record; null
        /// means the requirement is not listed. Stat types also fetch the current value, which
        /// stays 0 if the lookup throws.
        /// </summary>
        static string Describe(Reqs.requirement r)
        {
            var t = r.type.ToString();
            if (t == "character")
            {
                var c = r._characterReq;
                var who = c._Person.ToString();
                var ct = c.type.ToString();
                if (ct == "none") return null;
                var what = StatName(c);
                if (ct == "Stat")
                {
                    int now = 0; try { now = extensions1.getCharacter(c._Person).getStat(StatKey(c)); } catch { }
                    return who + "'s " + what + " " + c.Amount1 + "+  (now " + now + ")";
                }
                if (ct == "statRange") return who + "'s " + what + " between " + c.Amount1 + " and " + c.Amount2;
                // Several allowed archetypes are joined with or, and null entries are skipped.
                if (ct == "Archetype") return who + " is " + (c.archeTypes != null && c.archeTypes.Count > 0 ? string.Join(" or ", c.archeTypes.Where(a => a != null).Select(a => a.Visiblename).ToArray()) : "a specific archetype");
                if (ct == "Outfit") return who + " is wearing " + (c.Outfit != null ? c.Outfit.Name : "a specific outfit");
                if (ct == "Mood") return who + " is " + c.Mood;
                if (ct == "MultiFlag") return (c.invert ? "Not: " : "") + who + " - " + Plugin.Nice(c.Multi.ToString());
                return who + " - " + Plugin.Nice(ct);
            }
            if (t == "player")
            {
                var pr = r._playerReq;
                var pt = pr.type.ToString();
                if (pt == "none") return null;
                if (pt == "Stat")
                {
                    int now = 0; try { now = player.ins.GetStat(pr.stats); } catch { }
                    return "Your " + pr.stats + " " + pr.Amount + "+  (now " + now + ")";
                }
                // A single perk is named directly; otherwise the perks list is joined with
                // slashes, skipping _UNKNOWN_PERK_.
                if (pt == "Perk") return "You have the perk " + (pr.perk != perkList._UNKNOWN_PERK_ ? PerkName(pr.perk) : string.Join(" / ", pr.perks.Where(x => x != perkList._UNKNOWN_PERK_).Select(PerkName).ToArray()));
                if (pt == "Style") return "Your style: " + (pr.style != null ? pr.style.name : "specific style");
                return "You: " + Plugin.Nice(pt);
            }
            if (t == "general")
            {
                var gt = r._generalReq.type.ToString();
                if (gt == "none") return null;
                if (gt == "Time") return "At a certain time of day";
                if (gt == "Weekday") return "On a certain day of the week";
                return Plugin.Nice(gt);
            }
            if (t == "topic")
            {
                var tr = r._topicReq;
                var tt = tr.type.ToString();
                // The subject prefers the exact topic, then a tag, then a placeholder.
                string subj = tr.topic != null ? tr.topic.Name : tr.tag != null ? "a " + tr.tag.name + " topic" : "a specific topic";
                if (tt == "OnPerson") return "Carry " + subj + " on you (item bar)";
                return "Have " + subj;
            }
            if (t == "location") return "A location condition";
            return null;
        }

        static string StatName(Reqs.characterReq c)
        {
            // Reads whichever stat enum matches statType_; a manual stat named Custom shows the
            // requirement's own Custom text.
            switch (c.statType_)
            {
                case StatType_.Hourly: return Plugin.Nice(c._HourlyStats.ToString());
                case StatType_.Daily: return Plugin.Nice(c._DailyStats.ToString());
                case StatType_.Weekly: return Plugin.Nice(c._WeeklyStats.ToString());
                default: return c._ManualStats.ToString() == "Custom" ? c.Custom : Plugin.Nice(c._ManualStats.ToString());
            }
        }

        // The game's own stat key, falling back to the raw stat name of the requirement's stat type.
        static string StatKey(Reqs.characterReq c)
        {
            var stat = c.statType_ == StatType_.Hourly ? c._HourlyStats.ToString() : c.statType_ == StatType_.Daily ? c._DailyStats.ToString()
                : c.statType_ == StatType_.Weekly ? c._WeeklyStats.ToString() : c._ManualStats.ToString();
            try { return extensions1.getCharacter(c._Person).getStatKey(c.statType_, stat); }
            catch { return stat; }
        }

        static void DrawCharacters()
        {
            var chars = CharList();
            // Nothing to show without a loaded character.
            if (chars.Length == 0) { GUILayout.Label("No characters loaded.", Theme.Muted); return; }
            // Clamped every frame because the roster can shrink and because the link from Next
            // goals can set -1.
            charIdx = Mathf.Clamp(charIdx, 0, chars.Length - 1);
            Theme.BeginCard();
            charIdx = Theme.Chips(charIdx, chars.Select(c => c.ToString()).ToArray(), 7);
            Theme.EndCard();

            var cl = chars[charIdx];
            var ch = characters.ins.GetCharacter(cl);

            Theme.BeginCard();
            GUILayout.Label(cl + " - " + ch.Archtype.Visiblename, new GUIStyle(Theme.H1) { fontSize = 24 });
            if (!string.IsNullOrEmpty(ch.Archtype.description)) GUILayout.Label(Lines(ch.Archtype.description), Theme.Muted);
            int wait = WaitWeeks(ch);
            if (wait > 0) GUILayout.Label("Can't change archetype for " + wait + " more week" + (wait == 1 ? "" : "s") + ".", Theme.Muted);
            Theme.EndCard();

            // View 0 is the requirement list; view 1 hands the rest of the area to PathMap.Draw.
            charView = Theme.Chips(charView, new[] { "Next steps", "Path map" }, 2);
            GUILayout.Space(4);

            if (charView == 1) { PathMap.Draw(cl, ch); return; }

            {
                var next = NextATs(ch);
                if (next.Count == 0)
                {
                    Theme.BeginCard();
                    GUILayout.Label("No further archetype changes from here in this version.", Theme.Muted);
                    Theme.EndCard();
                }
                foreach (var at in next)
                {
                    Theme.BeginCard("Next: " + at.Visiblename);
                    if (!string.IsNullOrEmpty(at.description)) GUILayout.Label(Lines(at.description), Theme.Muted);
                    // Hint pieces separated by double pipes are shown inline with a dot between
                    // them.
                    var hint = at.requirements != null ? at.requirements.Hint1 : null;
                    if (!string.IsNullOrEmpty(hint)) GUILayout.Label("Game hint: " + hint.Replace("||", "·"), Theme.Small);
                    GUILayout.Space(6);
                    var checks = Evaluate(ch, at);
                    foreach (var c in checks) Check(c.Key, c.Value);
                    GUILayout.Space(4);
                    // Ready only when every row from Evaluate is met, including the wait timer;
                    // otherwise the met count is shown, e.g. 3 of 5.
                    bool ready = checks.All(c => c.Key);
                    GUILayout.Label(ready ? "<color=#3DD6C4>Ready. Look for the Transform button at their location. The change happens after the next sleep.</color>"
                        : checks.Count(c => c.Key) + " of " + checks.Count + " requirements met. Cheats (F8 → Characters) can fix missing pieces.", Theme.Muted);
                    Theme.EndCard();
                }
            }
        }
    }
}
