// Stand-in for the product's favourites and wishlist servers (part of StandInServer, see Server.cs): the user's
// favourites lists, wishlists and wishes under /3.0/{session}/favorites/... and /wishlist/..., kept in memory,
// the clients of the user's sessions, and the change events the clients listen for (favourites::FavListResource,
// wishlist::wishlists, wishlist::wishes and the auto music wishlist's), each at the revision of the list it changes.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace ServerStandIn
{
    public partial class StandInServer
    {
        private readonly Dictionary<string, JObject> wishlists = new Dictionary<string, JObject>();
        private readonly Dictionary<string, JObject> favlists = new Dictionary<string, JObject>();
        private int favRevision, wishlistsRevision;
        /// <summary>The wishlist whose wishes a session's resource (wishes, automusic_wishes) shows.</summary>
        private readonly Dictionary<string, string> shownWishes = new Dictionary<string, string>();

        private void ListRoutes()
        {
            // favourites lists
            On("GET", "favorites/favlists", r => new JObject { ["$type"] = "jData.favorites.FavlistResultSet", ["resource"] = r["resource"], ["revision"] = favRevision, ["data"] = new JArray(favlists.Values.Select(Favlist)) });
            On("GET", "favorites/([^/]+)/favorites", r => new JObject { ["$type"] = "jData.favorites.FavoritesResultSet", ["resource"] = r["resource"], ["revision"] = favRevision,
                ["artists"] = new JArray(Items("artists", null).Where(a => FavlistOfPath(r)["items"].Any(u => (string)u == (string)a["artistUID"]))),
                ["streams"] = new JArray(Items("stations", null).Where(s => FavlistOfPath(r)["items"].Any(u => (string)u == (string)s["stream"]["streamUID"])).Select(s => { s["$type"] = "jData.broadcast.radio.StreamListItemNonNav"; return s; })) });
            On("POST", "favorites/new", r => { var uid = "f" + ++nextId; favlists[uid] = new JObject { ["favlistUID"] = uid, ["name"] = r["name"], ["colorIndex"] = r.Body["colorIndex"], ["isActive"] = favlists.Count == 0, ["items"] = new JArray() }; FavChanged(r); return Favlist(favlists[uid]); });
            On("POST", "favorites/([^/]+)/(activate|delete|rename|color|add|remove)", r =>
            {
                var f = FavlistOfPath(r);
                var items = (JArray)f["items"];
                var given = (r.Body["items"] ?? new JArray()).Values<string>().ToList();
                switch (r.M.Groups[2].Value)
                {
                    case "activate": foreach (var o in favlists.Values) o["isActive"] = o == f; break;
                    case "delete": favlists.Remove((string)f["favlistUID"]); break;
                    case "rename": f["name"] = r["name"]; break;
                    case "color": f["colorIndex"] = r.Body["colorIndex"]; break;
                    case "add": given.Where(u => !items.Any(t => (string)t == u)).ToList().ForEach(u => items.Add(u)); break;
                    default:
                        // target: specified | allOthersButNotSpecified | specifiedAndAllOthers
                        items.Where(t => r["target"] == "specifiedAndAllOthers" || given.Contains((string)t) == (r["target"] != "allOthersButNotSpecified")).ToList().ForEach(t => t.Remove());
                        break;
                }
                FavChanged(r);
                return Favlist(f);
            });
            // wishlists
            On("GET", "wishlist/wishlists", r => new JObject { ["$type"] = "jData.wishlist.WishlistResultSet", ["resource"] = r["resource"], ["revision"] = wishlistsRevision, ["data"] = new JArray(wishlists.Values.Select(w => Wishlist(w, r.Session))) });
            // one client per machine of the user's sessions
            On("GET", "wishlist/clients", r => ResultSet("jData.wishlist.ClientResultSet", new JArray(sessions.Where(s => User(s.Key) == User(r.Session) && !string.IsNullOrEmpty((string)s.Value["machine_uuid"]))
                .GroupBy(s => (string)s.Value["machine_uuid"]).Select(g => new JObject { ["$type"] = "jData.wishlist.ClientForDisplay", ["clientUID"] = g.Key, ["self"] = g.Any(s => s.Key == r.Session) }))));
            On("POST", "wishlist/(new|import)", r => NewWishlist(r, r["name"], (string)r.Body["renameAsNeeded"] == "true" || (string)r.Body["renameAsNeeded"] == "True", (r["content"] ?? "").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries)));
            On("GET", "wishlist/([^/]+)/clientWishlist", r =>
            {
                var w = wishlists.Values.FirstOrDefault(x => (string)x["client"] == r.M.Groups[1].Value) ?? (JObject)NewWishlist(r, "AutoMusic " + r.M.Groups[1].Value, true, new string[0])["wishlist"];
                w["client"] = r.M.Groups[1].Value;
                return ResultSet("jData.wishlist.WishlistResultSet", new JArray(Wishlist(w, r.Session)));
            });
            On("POST", "wishlist/([^/]+)/clone", r => NewWishlist(r, (string)WishlistOfPath(r)["name"], true, WishlistOfPath(r)["wishes"].Values<string>()));
            On("POST", "wishlist/([^/]+)/wishes/generate", r =>
            {
                // the favourites list's artists, with a spread above 0 also the artists similar to them; they replace the wishes
                var favourites = ArtistsOf(r["favlistUID"] ?? "").Select(Uid).ToList();
                var artists = ((double?)r.Body["spread"] > 0 ? favourites.Concat(favourites.SelectMany(a => Similar(a, false).Select(Uid))) : favourites).Distinct().Take(Math.Max(1, (int?)r.Body["limit"] ?? 1)).ToList();
                var w = WishlistOfPath(r);
                var wishes = w["wishes"].Values<string>().ToList();
                ChangeWishes(r, w, artists.Except(wishes).ToList(), wishes.Except(artists).ToList());
                return new JObject { ["maxTracksPerArtist"] = Math.Max(1, ((int?)r.Body["limit"] ?? 1) / Math.Max(1, artists.Count)).ToString(), ["strategyArtistWishes"] = (double?)r.Body["importance"] > 0.5 ? "tophits" : "all" };
            });
            On("POST", "wishlist/([^/]+)/([^/]+)/(start|stop|resetFulfillmentState)", r =>
            {
                var w = WishlistOfPath(r);
                bool running = (string)w["fulfilling"] == r.M.Groups[2].Value;
                if (r.M.Groups[3].Value == "start" && running) throw new Fail(409, 8, "the wishlist is already being fulfilled");
                if (r.M.Groups[3].Value == "stop" && !running) throw new Fail(409, 9, "the wishlist is not being fulfilled");
                if (r.M.Groups[3].Value == "resetFulfillmentState" && running) throw new Fail(409, 8, "not allowed while fulfilling");
                w["fulfilling"] = r.M.Groups[3].Value == "start" ? r.M.Groups[2].Value : null;
                w["job"] = r.Body["fulfillmentJob"];
                WishlistChanged(r, "jData.events.List.ReplaceItems", w);
                return Wishlist(w, r.Session);
            });
            On("POST", "wishlist/([^/]+)/(wishes/removeFulfilled|refreshResultingTracks)", r => Mark("wishlist/" + WishlistOfPath(r)["wishlistUID"] + "/" + r.M.Groups[2].Value, false, r["target"] ?? ""));
            On("POST", "wishlist/([^/]+)/rename", r => { WishlistOfPath(r)["name"] = r["name"]; WishlistChanged(r, "jData.events.List.ReplaceItems", WishlistOfPath(r)); return Wishlist(WishlistOfPath(r), r.Session); });
            On("POST", "wishlist/([^/]+)/delete", r => { var w = WishlistOfPath(r); wishlists.Remove((string)w["wishlistUID"]); WishlistChanged(r, "jData.events.List.DeleteItems", w); return new JObject { ["status"] = "ok" }; });
            On("POST", "wishlist/([^/]+)/wishes/(add|remove)", r =>
            {
                var w = WishlistOfPath(r);
                var given = r.Body["wishUID"].Values<string>().Distinct().ToList();
                if (r.M.Groups[2].Value == "add")
                {
                    var unknown = given.FirstOrDefault(u => Wish(u) == null);
                    if (unknown != null) throw new Fail(400, 3, "wish id not found: " + unknown);
                    ChangeWishes(r, w, given.Where(u => !w["wishes"].Any(t => (string)t == u)).ToList(), new List<string>());
                }
                else
                    ChangeWishes(r, w, new List<string>(), given.Where(u => w["wishes"].Any(t => (string)t == u)).ToList());
                return Wishlist(w, r.Session);
            });
            On("GET", "wishlist/([^/]+)/wishes", r =>
            {
                shownWishes[r.Session + "/" + r["resource"]] = (string)WishlistOfPath(r)["wishlistUID"];
                return new JObject { ["$type"] = "jData.wishlist.WishesResultSet", ["resource"] = r["resource"], ["revision"] = (int?)WishlistOfPath(r)["revision"] ?? 0, ["groups"] = new JArray(),
                    ["data"] = new JArray(WishlistOfPath(r)["wishes"].Select(u => Wish((string)u)).Where(t => t != null)
                        .OrderBy(t => r["order"] == "alphabetical" ? (string)(t["title"] ?? t["artist"] ?? t["name"] ?? t["compilation"]) : "")) };
            });
            On("POST", "wishlist/([^/]+)/export", r => new JObject { ["name"] = WishlistOfPath(r)["name"], ["content"] = string.Join("\n", WishlistOfPath(r)["wishes"].Values<string>()) });
        }

        private JObject FavlistOfPath(Req r)
        {
            JObject f;
            if (!favlists.TryGetValue(r.M.Groups[1].Value, out f)) throw new Fail(404, 2, "favourites list not found");
            return f;
        }

        /// <summary>A change event carries the revision it applies to; the lists then move on to the next one.</summary>
        private void FavChanged(Req r)
        {
            Push(r.Session, "jData.events.List.RefreshList", new JObject { ["functionality"] = "favorites", ["resource"] = "FavListResource", ["revision"] = favRevision++ });
        }

        private static JObject Favlist(JObject f)
        {
            return new JObject { ["$type"] = "jData.favorites.Favlist", ["favlistUID"] = f["favlistUID"], ["name"] = f["name"], ["colorIndex"] = f["colorIndex"], ["isActive"] = f["isActive"], ["countFavorites"] = ((JArray)f["items"]).Count };
        }

        private JObject NewWishlist(Req r, string name, bool renameAsNeeded, IEnumerable<string> wishes)
        {
            for (int i = 2; wishlists.Values.Any(w => (string)w["name"] == name); i++)
            {
                if (!renameAsNeeded) throw new Fail(400, 1, "a wishlist with this name exists");
                name = name.TrimEnd(' ', '(', ')', '0', '1', '2', '3', '4', '5', '6', '7', '8', '9') + " (" + i + ")";
            }
            var uid = "w" + ++nextId;
            wishlists[uid] = new JObject { ["wishlistUID"] = uid, ["itemID"] = nextId, ["name"] = name, ["wishes"] = new JArray(wishes.Select(t => t.Trim())) };
            WishlistChanged(r, "jData.events.List.InsertItems", wishlists[uid]);
            return new JObject { ["wishlistUID"] = uid, ["wishlist"] = wishlists[uid] };
        }

        private JObject WishlistOfPath(Req r)
        {
            JObject w;
            if (!wishlists.TryGetValue(r.M.Groups[1].Value, out w)) throw new Fail(404, 2, "wishlist not found");
            return w;
        }

        /// <summary>The wishlist as the session's client sees it: its client fulfilling it, if any.</summary>
        private JObject Wishlist(JObject w, string sid)
        {
            var list = new JObject { ["$type"] = "jData.wishlist.Wishlist", ["itemID"] = w["itemID"], ["wishlistUID"] = w["wishlistUID"], ["name"] = w["name"], ["numWishes"] = ((JArray)w["wishes"]).Count };
            string client = (string)w["fulfilling"];
            if (client != null)
                list["fulfillingClients"] = new JArray(new JObject { ["$type"] = "jData.wishlist.ClientForDisplay", ["clientUID"] = client, ["self"] = client == (string)sessions[sid]["machine_uuid"],
                    ["fulfillmentState"] = new JObject { ["state"] = "waitingForClient", ["numToBefulfilledInJob"] = "unlimited" } });
            return list;
        }

        /// <summary>The wish item of a track, artist, album or compilation with exactly that uid, or null.</summary>
        private JObject Wish(string uid)
        {
            var item = new[] { "tracks", "artists", "albums", "compilations" }.Select(k => Find(k, uid)).FirstOrDefault(i => i != null);
            if (item != null) item["$type"] = ((string)item["$type"]).Replace("jData.media.", "jData.wishlist.");
            return item;
        }

        /// <summary>Tells the user's clients that a wishlist was inserted, replaced or deleted (and a client's auto music wishlist that it changed).</summary>
        private void WishlistChanged(Req r, string type, JObject w)
        {
            int revision = wishlistsRevision++;
            foreach (var sid in SessionsOfUser(r.Session))
            {
                var ev = new JObject { ["functionality"] = "wishlist", ["resource"] = "wishlists", ["revision"] = revision };
                if (type.EndsWith("DeleteItems")) ev["itemIds"] = new JArray(w["itemID"]);
                else ev["data"] = new JArray(Wishlist(w, sid));
                Push(sid, type, ev);
                if (w["client"] != null && !type.EndsWith("DeleteItems"))
                    Push(sid, "jData.events.List.ReplaceItems", new JObject { ["functionality"] = "wishlist", ["resource"] = "automusic_wishlist", ["revision"] = revision, ["data"] = new JArray(Wishlist(w, sid)) });
            }
        }

        /// <summary>Adds and removes wishes; the clients showing the wishlist's wishes get the inserted and deleted items, all its users' clients the new count.</summary>
        private void ChangeWishes(Req r, JObject w, List<string> added, List<string> removed)
        {
            if (added.Count == 0 && removed.Count == 0) return;
            var wishes = (JArray)w["wishes"];
            var removedIds = new JArray(removed.Select(Wish).Where(i => i != null).Select(i => i["itemID"]));
            wishes.Where(t => removed.Contains((string)t)).ToList().ForEach(t => t.Remove());
            added.ForEach(u => wishes.Add(u));
            // the wishes of a wishlist have a revision of their own
            int revision = (int?)w["revision"] ?? 0;
            w["revision"] = revision + 1;
            string user = User(r.Session);
            foreach (var shown in shownWishes.Where(s => s.Value == (string)w["wishlistUID"] && User(s.Key.Substring(0, s.Key.IndexOf('/'))) == user).ToList())
            {
                string sid = shown.Key.Substring(0, shown.Key.IndexOf('/')), resource = shown.Key.Substring(sid.Length + 1);
                if (added.Count > 0)
                    Push(sid, "jData.events.List.InsertItems", new JObject { ["functionality"] = "wishlist", ["resource"] = resource, ["revision"] = revision, ["data"] = new JArray(added.Select(Wish)) });
                if (removedIds.Count > 0)
                    Push(sid, "jData.events.List.DeleteItems", new JObject { ["functionality"] = "wishlist", ["resource"] = resource, ["revision"] = revision, ["itemIds"] = removedIds });
            }
            WishlistChanged(r, "jData.events.List.ReplaceItems", w);
        }
    }
}
