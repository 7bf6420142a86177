// Stand-in for the game server: free PA rewards, bank, support, memories, our games and promo, dress-up.
// A purchase is credited only for a receipt the billing stand-in marked (an HMAC of "product|transaction" with the key both hold).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Server
{
    public partial class GameServer
    {
        readonly HashSet<string> credited = new();
        int messages;
        /// <summary>Tests: a text the random chest timer answers once instead of its JSON (a reply the game can't read).</summary>
        public string NextChestReply;

        void ShopRoutes()
        {
            On("GET", "rewards/daily", c => new { timer = Left(c.P.DailyAt) });
            On("GET", "rewards/calendar", c =>
            {
                int today = c.P.Claims % Content["calendar"].Count();
                var days = Content["calendar"].Select((d, i) => new
                {
                    days = i + 1, name = (string)d["name"], reward = (int)d["reward"], bonus = (int)d["bonus"], completed = i < today
                }).ToList();
                return new { current = days[today], calendar = days, rewardVideo = days[today].bonus, timer = Left(c.P.DailyAt) };
            });
            On("GET", "rewards/daily/open", c =>
            {
                if (c.Str("avatar") != c.P.Id.ToString()) throw new Fail("This avatar is not yours.");
                if (Left(c.P.DailyAt) > 0) throw new Fail("The daily chest is not open yet.");
                JToken day = Content["calendar"][c.P.Claims % Content["calendar"].Count()];
                int energy = (int)day["reward"] + (c.Str("video") == "1" ? (int)day["bonus"] : 0);
                c.P.Daily += energy;
                c.P.Claims++;
                c.P.DailyAt = DateTime.UtcNow.AddHours((double)Rules["dailyHours"]);
                return new { opened = "daily", energy };
            });
            On("GET", "rewards/chest", c => Interlocked.Exchange(ref NextChestReply, null) ?? (object)new { timer = Left(c.P.ChestAt) });
            On("GET", "rewards/chest/open", c =>
            {
                if (Left(c.P.ChestAt) > 0) throw new Fail("The chest is not open yet.");
                JToken range = Plugins["gatcha"]["rewards"]["energy"]["amount"];
                int energy = random.Next((int)range["min"], (int)range["max"] + 1);
                c.P.Daily += energy;
                c.P.ChestAt = DateTime.UtcNow.AddHours((double)Rules["chestHours"]);
                return new { opened = "chest", energy, items = new[] { new { type = "energy", energyType = "daily", value = energy, asset = c.Url(Rules["icon"]) } } };
            });
            On("GET", "rewards/video", c =>
            {
                int reward = (int)Plugins["rewards"]["gameplay"]["chapter"];
                c.P.Daily += reward;
                return new { reward };
            });

            On("GET", "bank", c =>
            {
                List<JToken> items = Content["bank"].ToList();
                return new
                {
                    items = items.Select((b, i) => new
                    {
                        id = (string)b["id"], title = (string)b["title"], description = (string)b["description"], image = c.Url(b["image"]),
                        price = (double)b["price"], type = "consumable", reward = (int)b["reward"], reward_default = (int)b["reward"],
                        bonus = (int)b["bonus"], displayOrder = i + 1
                    }),
                    bestProductIndex = items.IndexOf(items.MaxBy(b => ((int)b["reward"] + (int)b["bonus"]) / (double)b["price"]))
                };
            }, false);
            On("POST", "bank/purchase", c =>
            {
                JToken b = Content["bank"].FirstOrDefault(x => (string)x["id"] == c.Str("productId")) ?? throw new Fail("This product does not exist.");
                string tx = c.Str("transactionId");
                if (tx == "" || c.Str("purchaseToken") == "") throw new Fail("The purchase receipt is missing.");
                if (c.Str("purchaseToken") != "receipt-" + Convert.ToHexStringLower(HMACSHA256.HashData(Encoding.UTF8.GetBytes("program-standin-billing"),
                    Encoding.UTF8.GetBytes(c.Str("productId") + "|" + tx)))) throw new Fail("The store did not issue this receipt.");
                bool duplicate = !credited.Add(tx);
                int reward = (int)b["reward"] + (int)b["bonus"];
                if (!duplicate)
                {
                    c.P.Premium += reward;
                    c.P.Paid = true;
                }
                return new
                {
                    message = duplicate ? "This purchase was already credited." : "Thank you for your purchase.", duplicate,
                    purchase = new { id = tx, name = (string)b["title"], sku = (string)b["id"], category = "consumable", price = (double)b["price"], currency = "USD", reward, quantity = 1 }
                };
            });

            On("GET", "support/faq", c => new
            {
                items = Content["faq"].Select((f, i) => new { id = i + 1, name = (string)f["name"], description = (string)f["description"], show_button = (bool)f["button"] })
            }, false);
            On("POST", "support/(contact|report)", c =>
            {
                if (c.Str("message").Trim() == "") throw new Fail("Please write a message.");
                return new { message = (c.S(1) == "contact" ? "Thank you, we will answer you soon" : "Thank you for the report") + " (#" + ++messages + ")." };
            }, false);

            On("GET", "pictures", c => new
            {
                items = Content["pictures"].Select((x, i) => new { id = i + 1, name = (string)x["name"], media = c.Url(x["image"]), unlocked = c.P.Done.Contains((int)x["chapter"]) })
            });
            On("GET", "games", c => new { type = "games", items = Content["games"].Select(g => GameItem(c, g)) }, false);
            On("GET", "games/promo", c =>
            {
                JToken g = Content["games"][0], store = g["store"];
                return new
                {
                    game = new
                    {
                        id = 1, icon = c.Url(g["logo"]), name = (string)g["name"], excerpt = (string)g["excerpt"],
                        url = new { android = (string)store["android"], ios = (string)store["ios"], tracking = "program-promo" }
                    }
                };
            }, false);

            JToken dress = Content["dressup"];
            On("GET", "dressup/categories", c =>
            {
                object List(string key) => dress[key].Select(x => new { id = (int)x["id"], key = (string)x["key"], name = (string)x["name"], icon = c.Url(x["icon"]) });
                return new { bodies = List("bodies"), clothes = List("clothes") };
            }, false);
            On("GET", "dressup/items", c => new
            {
                items = dress["items"].Select(x => new
                {
                    id = (int)x["id"], item_category_id = (int)x["cat"], name = (string)x["name"], price = (int)x["price"],
                    media = new { icon = c.Url("icons/" + x["token"]), image = c.Url(x["token"]) }
                })
            }, false);
            On("GET", "dressup/owned", c => new { dressing = c.P.Owned.Select(id => new { id }) });
            On("GET", "dressup/avatar", c => new
            {
                bodies = c.P.Bodies.Select(id => new { id }), dressup = c.P.Dress.Select(id => new { id }), ratio = (float)Rules["ratio"]
            });
            On("PUT", "dressup/avatar", c =>
            {
                List<int> Owned(string key) => (c.Body[key] as JArray ?? new JArray()).Values<int>().Where(c.P.Owned.Contains).ToList();
                c.P.Bodies = Owned("bodies");
                c.P.Dress = Owned("dressup");
                return new { bodies = c.P.Bodies, dressup = c.P.Dress };
            });
            On("POST", @"dressup/items/(\d+)/buy", c =>
            {
                JToken item = dress["items"].FirstOrDefault(x => (int)x["id"] == c.Id) ?? throw new Fail("This item does not exist.");
                if (c.P.Owned.Contains(c.Id)) throw new Fail("You already own this item.");
                int price = (int)item["price"] / (c.Str("video") == "1" ? 2 : 1);
                Spend(c.P, price);
                c.P.Owned.Add(c.Id);
                return new { item_id = c.Id, price };
            });
        }

        /// <summary>One of our games as OurGamesResponse.Items and ChaptersGroupResponse.Promote.item read it.</summary>
        static object GameItem(Call c, JToken g) => new
        {
            name = (string)g["name"], logo = c.Url(g["logo"]), button = (string)g["button"], url = (string)g["store"]["android"],
            asset = new { src = c.Url(g["art"]), type = "image" }, store = g["store"]
        };
    }
}
