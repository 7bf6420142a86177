// Stand-in for the game server: seasons, chapters and their plans (content.json "chapters"), per-avatar progress.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Server
{
    public partial class GameServer
    {
        void StoryRoutes()
        {
            On("GET", "chapters/groups", c => new
            {
                chapter = ChapterInfo(c, Content["chapters"].First(ch => (int)ch["id"] == c.P.ChapterId)),
                items = Content["groups"].Select(g => new
                {
                    groupId = (string)g["id"],
                    groupName = (string)g["name"],
                    items = Content["chapters"].Where(ch => (int)ch["group"] == (int)g["id"]).Select(ch => ChapterInfo(c, ch))
                }),
                promote = new { type = "game", item = GameItem(c, Content["games"][0]) }
            });
            On("PUT", @"chapters/(\d+)/(start|restart)", c =>
            {
                JToken ch = Chapter(c);
                if (Locked(c.P, ch)) throw new Fail("Finish the previous chapter to unlock this one.");
                if (c.S(2) == "restart")
                {
                    Spend(c.P, (int)ch["prices"]["restart"]);
                    c.P.Plan.Remove(c.Id);
                    c.P.Input.Remove(c.Id);
                }
                if (!c.P.Plan.ContainsKey(c.Id)) c.P.Plan[c.Id] = (string)ch["plans"][0]["id"];
                c.P.ChapterId = c.Id;
                return PlanReply(c, ch, PlanOf(ch, c.P.Plan[c.Id]), null);
            });
            On("GET", @"chapters/(\d+)/plan", c =>
            {
                JToken ch = Chapter(c);
                // The avatar's current chapter (entered from the end of the previous one) begins at its first plan.
                if (c.Id == c.P.ChapterId && !Locked(c.P, ch)) c.P.Plan.TryAdd(c.Id, (string)ch["plans"][0]["id"]);
                return PlanReply(c, ch, PlanOf(ch, Current(c)), null);
            });
            On("GET", @"chapters/(\d+)/assets", c =>
            {
                JToken ch = Chapter(c);
                IEnumerable<int> npcs = ch["plans"].SelectMany(p => p["elements"]).Select(e => (int?)e["npc"] ?? 0).Distinct();
                IEnumerable<int> places = ch["plans"].Select(p => (int)p["place"]).Distinct();
                return new
                {
                    npcs = npcs.Where(id => id > 0).Select(id => ById("npcs", id)).Select(n => new
                    {
                        id = (int)n["id"], name = (string)n["name"], gender = (string)n["gender"], token = (string)n["token"], image = c.Url(n["token"])
                    }),
                    places = places.Select(id => ById("places", id)).Select(p => new
                    {
                        id = (int)p["id"], items = new[] { new { id = (int)p["id"], token = (string)p["token"], image = c.Url(p["token"]) } }
                    })
                };
            });
            On("PUT", @"chapters/(\d+)/(answer|input)", c =>
            {
                JToken ch = Chapter(c);
                string id = Current(c), api = c.Str("api");
                if (api != "" && api != id) throw new Fail("This step was already answered.");
                JToken plan = PlanOf(ch, id), next = plan["next"];
                JToken choice = plan["elements"].FirstOrDefault(e => (string)e["type"] == "choice");
                bool wantsText = plan["elements"].Any(e => (string)e["type"] == "input");
                if (c.S(2) == "input")
                {
                    if (!wantsText) throw new Fail("No text is expected here.");
                    string text = ((string)(c.Body["answers"] as JArray)?.FirstOrDefault() ?? "").Trim();
                    if (text == "") throw new Fail("Please type an answer.");
                    c.P.Input[c.Id] = text;
                }
                else if (wantsText) throw new Fail("Please type an answer.");
                else if (choice != null)
                {
                    JToken answer = choice["answers"].ElementAtOrDefault(((int?)c.Body["value"] ?? 0) - 1)
                        ?? throw new Fail("This answer does not exist.");
                    int cost = (int?)answer["cost"] ?? 0;
                    if (cost > c.P.Daily + c.P.Premium) return PlanReply(c, ch, plan, new { bank = "consumable" });
                    Spend(c.P, cost);
                    next = answer["next"] ?? next;
                }
                plan = PlanOf(ch, (string)next);
                if (plan["last"] == null)
                {
                    c.P.Plan[c.Id] = (string)next;
                    return PlanReply(c, ch, plan, null);
                }
                c.P.Plan.Remove(c.Id);
                c.P.Done.Add(c.Id);
                JToken after = Content["chapters"].SkipWhile(x => x != ch).Skip(1).FirstOrDefault();
                if (after != null) c.P.ChapterId = (int)after["id"];
                return PlanReply(c, ch, plan, new { chapter = new { state = "completed", next = after == null ? null : ChapterInfo(c, after) } });
            });
        }

        JToken Chapter(Call c) => Content["chapters"].FirstOrDefault(ch => (int)ch["id"] == c.Id) ?? throw new Fail("This chapter does not exist.");

        static string Current(Call c) => c.P.Plan.TryGetValue(c.Id, out string id) ? id : throw new Fail("Start this chapter first.");

        static JToken PlanOf(JToken ch, string id) => ch["plans"].First(p => (string)p["id"] == id);

        JToken ById(string list, int id) => Content[list].First(x => (int)x["id"] == id);

        static bool Locked(Player p, JToken ch) => (int?)ch["parent"] is int parent && !p.Done.Contains(parent);

        /// <summary>A chapter as ChaptersGroupResponse.Chapter and ChapterDataResponse.NextChapter read it.</summary>
        object ChapterInfo(Call c, JToken ch)
        {
            int id = (int)ch["id"];
            bool done = c.P.Done.Contains(id), started = c.P.Plan.ContainsKey(id), locked = Locked(c.P, ch);
            return new
            {
                id, chapter_parent_id = (int?)ch["parent"] ?? 0, chapter_group_id = (int)ch["group"],
                title = (string)ch["title"], slug = (string)ch["slug"], description = (string)ch["description"],
                ordering = Content["chapters"].ToList().IndexOf(ch) + 1, state = 1, prices = ch["prices"],
                can_continue = started, can_restart = started || done, completed = done, unlocked = !locked,
                failed = false, show_history = false, show_options = true, locked = new { parent = locked, price = false }
            };
        }

        /// <summary>ChapterDataResponse.Payload: the plan with its elements in the client's shape, its place, events.</summary>
        object PlanReply(Call c, JToken ch, JToken plan, object events)
        {
            string input = c.P.Input.GetValueOrDefault((int)ch["id"], "");
            string Text(JToken t) => ((string)t).Replace("{{ input }}", input);
            JToken place = ById("places", (int)plan["place"]);
            return new
            {
                plan = new
                {
                    id = (string)plan["id"],
                    first = plan == ch["plans"][0],
                    elements = plan["elements"].Select(e =>
                    {
                        string type = (string)e["type"];
                        JToken npc = e["npc"] == null ? null : ById("npcs", (int)e["npc"]);
                        JObject texts = new JObject();
                        if (e["text"] != null) texts["a0"] = new JObject { ["text"] = Text(e["text"]), ["value"] = 0 };
                        int value = 0;
                        foreach (JToken a in e["answers"] ?? new JArray())
                            texts["a" + ++value] = new JObject { ["text"] = Text(a["text"]), ["value"] = value };
                        return new
                        {
                            name = (string)npc?["name"] ?? type, type, speaker = type == "dialog", npc_id = (int?)e["npc"] ?? 0,
                            gender = (string)npc?["gender"], texts,
                            inputs = type == "input" ? new { a1 = new { label = (string)e["label"], placeholder = (string)e["placeholder"], index = 0 } } : null
                        };
                    })
                },
                place = new { id = (int)place["id"], token = (string)place["token"], image = c.Url(place["token"]) },
                events
            };
        }
    }
}
