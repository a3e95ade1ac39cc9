// Stand-in for the product's server (the shop, shop-client, management, IM and news back ends the
// suite calls through SRestRequest). One host answers every base under its own path prefix:
//   /shopclient/, /weishopmanage/, /shopclientmanage/  one store (they share the login cookie)
//   /pelraviomanage/, /im/, /news/                     a store each
// Uploaded files are served back at <any prefix>/files/<name>[/<size>]; a websocket is accepted on
// any path. Start: dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080 [--data DIR]
// The level rules (the suite's purchase check) answer unpaid; only the tests' fixture passes
// --test-levels true, which lets PUT level/key/{key} set them.
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.StaticFiles;
using PelraVio.Server;

// Runs a small HTTP host that keeps JSON documents in a Store, grouped by a namespace chosen from
// the first path segment, and answers REST-style calls on them. In Handle, websocket requests are
// only read until they close, and GET files/<name> is served from the files folder; for any other
// request, query fields, form fields or a JSON body are merged into one input object, and uploaded
// files are saved with their md5. Route then runs under a lock on the Store. It tries the special
// endpoints (logins, registration, levels, fork, sms, reorder, logo, album actions) before the
// generic collection/id handling. A session found by the sid cookie limits which documents a
// logged-in shop sees, and each Reply is sent as a JSON envelope of success, data, total and msg
// with its status code.
var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.WebHost.ConfigureKestrel(k => k.Limits.MaxRequestBodySize = null);
var app = builder.Build();
app.UseWebSockets();
var api = new Api(new Store(builder.Configuration["data"] ?? Path.Combine(Path.GetTempPath(), "pelravio-server-" + Environment.ProcessId)),
    builder.Configuration["test-levels"] == "true");
app.Run(api.Handle);
app.Run();

namespace PelraVio.Server
{
    public record Reply(int Status, JsonNode Data, string Msg = null, int? Total = null);

    public class Api
    {
        static readonly Dictionary<string, string> Bases = new()
        {
            ["shopclient"] = "shop", ["weishopmanage"] = "shop", ["shopclientmanage"] = "shop",
            ["pelraviomanage"] = "pvm", ["im"] = "im", ["news"] = "news",
        };
        static readonly HashSet<string> Singletons = new() { "gift" };
        static readonly string[] Controls = { "offset", "skip", "limit", "q", "query", "sort", "time", "nophoto" };
        static readonly JsonSerializerOptions JsonOut = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        readonly Store S;
        readonly bool TestLevels;
        public Api(Store store, bool testLevels) { S = store; TestLevels = testLevels; }

        public async Task Handle(HttpContext ctx)
        {
            if (ctx.WebSockets.IsWebSocketRequest) { await Socket(ctx); return; }
            var segs = ctx.Request.Path.Value.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToList();
            int f = segs.IndexOf("files");
            if (f is 0 or 1 && f + 1 < segs.Count && ctx.Request.Method == "GET") { await ServeFile(ctx, segs[f + 1]); return; }
            if (segs.Count == 0 || !Bases.TryGetValue(segs[0], out var ns)) { await Send(ctx, new Reply(404, null, "no such base")); return; }
            segs.RemoveAt(0);
            if (segs.Count > 0 && segs[0] == "v1") segs.RemoveAt(0);
            var input = new JsonObject();
            var files = new List<Upload>();
            foreach (var kv in ctx.Request.Query) Store.PutField(input, kv.Key, kv.Value.ToString());
            if (ctx.Request.HasFormContentType)
            {
                var form = await ctx.Request.ReadFormAsync();
                foreach (var kv in form) Store.PutField(input, kv.Key, kv.Value.ToString());
                foreach (var file in form.Files) files.Add(await Save(file));
            }
            else
            {
                var body = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
                try { if (body.TrimStart().StartsWith('{')) foreach (var kv in JsonNode.Parse(body).AsObject().ToList()) input[kv.Key] = kv.Value?.DeepClone(); }
                catch (JsonException) { await Send(ctx, new Reply(400, null, "JSON格式错误")); return; }
            }
            Reply r;
            try { lock (S) r = Route(ctx, ns, segs, input, files); }
            catch (Exception e) { r = new Reply(500, null, e.Message); }
            await Send(ctx, r);
        }

        Reply Route(HttpContext ctx, string ns, List<string> segs, JsonObject input, List<Upload> files)
        {
            string m = ctx.Request.Method, p = string.Join("/", segs);
            Session s = ctx.Request.Cookies.TryGetValue("sid", out var sid) && S.Sessions.TryGetValue(sid, out var ss) ? ss : null;
            if (ns == "im")
            {
                if (m == "POST" && p == "login") return ImLogin(ctx, input);
                if (s?.ImUserId == null) return new Reply(401, null, "请先登录");
            }
            if (ns == "pvm" && m == "POST" && p == "login") return PasswordLogin(ctx, S.All(ns, "member").FirstOrDefault(d =>
                Store.Text(d["email"]) == Store.Text(input["email"]) || Store.Text(d["username"]) == Store.Text(input["email"])), input, null);
            if (ns == "shop")
            {
                if (m == "POST" && p == "login") return PasswordLogin(ctx, ShopByEmail(input["email"]), input, null);
                if (m == "POST" && p == "account/login") return AccountLogin(ctx, input);
                if (m == "POST" && p == "shop") return Register(input);
                if (m == "POST" && p == "resetpassword") return ResetPassword(input);
                if (segs.Count == 3 && segs[0] == "level" && segs[1] == "key") return Level(m, segs[2], input);
                if (s == null) return new Reply(401, null, "请先登录");
                if (m == "POST" && p == "password") return ChangePassword(s, input);
                if (m == "GET" && p == "fork") return Fork(s, input);
                if (m == "POST" && p == "sms") return Sms(s, input);
                if (segs.Count == 5 && segs[1] == "from" && segs[3] == "to" && m == "POST") return Reorder(ns, s, segs);
                if (segs.Count == 3 && segs[0] == "shop" && segs[2] is "logo" or "file" && m == "POST") return Logo(s, segs[1], files);
            }
            var pairs = Parse(ns, segs);
            var (kind, id) = pairs[^1];
            var parents = pairs.Take(pairs.Count - 1).Where(x => x.id != null).ToList();
            var album = parents.FirstOrDefault(x => x.name == "album").id;
            if (ns == "shop" && kind == "level" && m != "GET") return new Reply(403, null, "等级不能修改");
            if (ns == "shop" && album != null)
            {
                if (m == "POST" && kind == "application" && id == null) return BuildApp(s, album, parents, input);
                if (m == "POST" && kind == "photo" && id == null && files.Count == 0 && input["photo"] is JsonArray ids) return LinkPhotos(s, album, ids);
                if (m == "GET" && kind == "music" && segs[0] == "application") return AlbumMusic(s, album);
            }
            if (Singletons.Contains(kind) && id == null && parents.Count == 0 && m is "GET" or "PUT")
            {
                var single = S.All(ns, kind).FirstOrDefault(d => Visible(d, s));
                if (m == "GET") return new Reply(200, single == null ? null : Store.Out(single));
                return new Reply(200, Store.Out(single == null ? Create(ns, kind, parents, input, files, s) : Update(single, input, files)));
            }
            if (id != null)
            {
                var doc = S.Get(ns, id);
                if (doc == null || Store.Destroyed(doc) || Store.Text(doc["__kind"]) != kind || !Visible(doc, s)) return new Reply(404, null, "记录不存在");
                if (m == "GET") return new Reply(200, Store.Out(doc));
                if (m == "PUT") return new Reply(200, Store.Out(Update(doc, input, files)));
                if (m == "DELETE") { doc["status"] = "destroy"; doc["updated"] = S.Tick(); return new Reply(200, Store.Out(doc)); }
                return new Reply(405, null, "method not allowed");
            }
            if (m == "POST") return new Reply(200, Store.Out(Create(ns, kind, parents, input, files, s)));
            if (m != "GET") return new Reply(405, null, "method not allowed");
            Func<JsonObject, bool> owner = d => parents.All(x => Store.Text(d[x.name + "_id"]) == x.id);
            var peer = parents.FirstOrDefault(x => x.name == "user").id;
            if (ns == "im" && kind == "message" && peer != null)   // both directions of a conversation
                owner = d => (Store.Text(d["user_id"]) == peer && Store.Text(Store.At(d, "from._id")) == s.ImUserId)
                          || (Store.Text(d["user_id"]) == s.ImUserId && Store.Text(Store.At(d, "from._id")) == peer);
            var q = Store.Text(input["q"]);
            var found = Store.Sort(S.All(ns, kind).Where(d => !Store.Destroyed(d) && Visible(d, s) && owner(d)
                && Store.Match(d, input["query"] as JsonObject)
                && (string.IsNullOrEmpty(q) || d.Any(kv => kv.Value is JsonValue && (Store.Text(kv.Value) ?? "").Contains(q, StringComparison.OrdinalIgnoreCase)))),
                input["sort"] as JsonArray).ToList();
            int skip = (int)Num(input["offset"] ?? input["skip"]), limit = (int)Num(input["limit"]);
            var page = found.Skip(skip).Take(limit > 0 ? limit : int.MaxValue).Select(Store.Out).ToArray();
            return new Reply(200, new JsonArray(page), null, found.Count);
        }

        // Path segments as (collection, id) pairs; a segment is an id when it looks like one or
        // names a stored document, so "gift/invite" is two collections and "customer/x/album" one.
        List<(string name, string id)> Parse(string ns, List<string> segs)
        {
            var pairs = new List<(string, string)>();
            for (int i = 0; i < segs.Count; i++)
                pairs.Add(i + 1 < segs.Count && S.IsId(ns, segs[i + 1]) ? (segs[i], segs[++i]) : (segs[i], null));
            return pairs.Count == 0 ? new() { ("", null) } : pairs;
        }

        // Documents carry their shop; a logged-in shop (or its staff account) sees only its own.
        static bool Visible(JsonObject d, Session s)
        {
            if (s?.ShopId == null) return true;
            if (Store.Text(d["__kind"]) == "shop" && Store.Text(d["__ns"]) == "shop") return Store.Text(d["_id"]) == s.ShopId;
            var shop = Store.Text(d["shop_id"]);
            return shop == null || shop == s.ShopId;
        }

        JsonObject Create(string ns, string kind, List<(string name, string id)> parents, JsonObject input, List<Upload> files, Session s)
        {
            var doc = new JsonObject();
            foreach (var c in Controls) input.Remove(c);
            Store.Merge(doc, input);
            foreach (var (name, pid) in parents)
            {
                doc[name + "_id"] = pid;
                if (doc[name] is not JsonObject) doc[name] = S.Get(ns, pid) is { } pd ? Store.Ref(pd) : new JsonObject { ["_id"] = pid };
            }
            if (s?.ShopId != null && kind != "shop" && ns == "shop")
            {
                doc["shop_id"] = s.ShopId;
                doc["shop"] = Store.Ref(S.Get(ns, s.ShopId));
                if (s.AccountId != null && doc["account"] is not JsonObject) doc["account"] = Store.Ref(S.Get(ns, s.AccountId));
            }
            if (s?.ImUserId != null && ns == "im") doc["from"] = Store.Ref(S.Get(ns, s.ImUserId));
            doc = S.Put(ns, kind, doc);
            Attach(ns, doc, files);
            return doc;
        }

        JsonObject Update(JsonObject doc, JsonObject input, List<Upload> files)
        {
            foreach (var c in Controls) input.Remove(c);
            input.Remove("_id");
            Store.Merge(doc, input);
            Attach(Store.Text(doc["__ns"]), doc, files);
            doc["updated"] = S.Tick();
            return doc;
        }

        // Each uploaded file becomes a "file" record (as GET /file?query={"md5":..} finds it);
        // the owning record gets its path (as path and avatar) and a reference to it.
        string Attach(string ns, JsonObject doc, List<Upload> files)
        {
            string path = null;
            foreach (var u in files)
            {
                S.Put(ns, "file", new JsonObject { ["_id"] = u.Id, ["name"] = u.Name, ["extension"] = u.Ext, ["size"] = u.Size, ["md5"] = u.Md5, ["path"] = u.Path });
                path = u.Path;
                doc["path"] = u.Path;
                doc["avatar"] = u.Path;
                doc["file"] = new JsonObject { ["_id"] = u.Id, ["name"] = u.Name, ["path"] = u.Path };
                doc["extension"] = u.Ext;
                doc["md5"] = u.Md5;
                doc["filename"] = u.Name;
                if (doc["name"] == null) doc["name"] = Path.GetFileNameWithoutExtension(u.Name);
            }
            return path;
        }

        async Task<Upload> Save(IFormFile file)
        {
            var u = new Upload { Field = file.Name, Id = Store.NewId(), Name = file.FileName, Ext = Path.GetExtension(file.FileName).ToLowerInvariant(), Size = file.Length };
            u.Path = "files/" + u.Id + u.Ext;
            await using (var fs = File.Create(Path.Combine(S.FilesDir, u.Id + u.Ext))) await file.CopyToAsync(fs);
            await using (var rs = File.OpenRead(Path.Combine(S.FilesDir, u.Id + u.Ext))) u.Md5 = Convert.ToHexString(await MD5.HashDataAsync(rs)).ToLowerInvariant();
            return u;
        }

        // Sized variants (/60, /100, /400, /cover) are served as the stored original.
        async Task ServeFile(HttpContext ctx, string name)
        {
            var full = Path.Combine(S.FilesDir, Path.GetFileName(name));
            if (!File.Exists(full)) { ctx.Response.StatusCode = 404; return; }
            ctx.Response.ContentType = new FileExtensionContentTypeProvider().TryGetContentType(full, out var ct) ? ct : "application/octet-stream";
            await ctx.Response.SendFileAsync(full);
        }

        JsonObject ShopByEmail(JsonNode email) =>
            S.All("shop", "shop").FirstOrDefault(d => string.Equals(Store.Text(d["email"]), Store.Text(email), StringComparison.OrdinalIgnoreCase));

        Reply PasswordLogin(HttpContext ctx, JsonObject user, JsonObject input, JsonObject account)
        {
            var who = account ?? user;
            if (who == null || Store.Text(who["password"]) != Store.Hash(Store.Text(input["password"]) ?? ""))
                return new Reply(401, null, "用户名或密码错误");
            var s = new Session { ShopId = Store.Text(user["_id"]), AccountId = Store.Text(account?["_id"]) };
            if (Store.Text(user["__ns"]) != "shop") s.ShopId = null;
            var token = Store.NewId() + Store.NewId();
            S.Sessions[token] = s;
            ctx.Response.Cookies.Append("sid", token, new CookieOptions { Path = "/", HttpOnly = true });
            if (account == null) return new Reply(200, Store.Out(user));
            var data = (JsonObject)Store.Out(account);
            data["shop"] = Store.Out(user);
            return new Reply(200, data);
        }

        // A staff account logs in with its shop's e-mail and its own name (or mobile) and password.
        Reply AccountLogin(HttpContext ctx, JsonObject input)
        {
            var shop = ShopByEmail(input["email"]);
            var name = Store.Text(input["name"]);
            var account = shop == null ? null : S.All("shop", "account").FirstOrDefault(d => !Store.Destroyed(d)
                && Store.Text(d["shop_id"]) == Store.Text(shop["_id"]) && (Store.Text(d["name"]) == name || Store.Text(d["mobile"]) == name));
            return account == null ? new Reply(401, null, "用户名或密码错误") : PasswordLogin(ctx, shop, input, account);
        }

        Reply Register(JsonObject input)
        {
            if (string.IsNullOrEmpty(Store.Text(input["email"])) || string.IsNullOrEmpty(Store.Text(input["password"])) || string.IsNullOrEmpty(Store.Text(input["name"])))
                return new Reply(400, null, "邮箱、密码和店名不能为空");
            if (ShopByEmail(input["email"]) != null) return new Reply(400, null, "该邮箱已注册");
            input.Remove("_id");
            return new Reply(200, Store.Out(Create("shop", "shop", new(), input, new(), null)));
        }

        // Recorded (kind "resetpassword"), no mail is sent.
        Reply ResetPassword(JsonObject input)
        {
            if (ShopByEmail(input["email"]) == null) return new Reply(404, null, "该邮箱未注册");
            S.Put("shop", "resetpassword", new JsonObject { ["email"] = Store.Text(input["email"]) });
            return new Reply(200, null, "重置密码的邮件已发送");
        }

        Reply ChangePassword(Session s, JsonObject input)
        {
            var who = S.Get("shop", s.AccountId ?? s.ShopId);
            if (Store.Text(who["password"]) != Store.Hash(Store.Text(input["password_old"]) ?? "")) return new Reply(400, null, "原密码错误");
            if (string.IsNullOrEmpty(Store.Text(input["password"]))) return new Reply(400, null, "新密码不能为空");
            Store.Merge(who, new JsonObject { ["password"] = Store.Text(input["password"]) });
            who["updated"] = S.Tick();
            return new Reply(200, true);
        }

        // GET answers the rules stored for the key (none: the unpaid level). PUT exists only when
        // the tests started the stand-in: it sets the rules, e.g. rules=["pc_gift","pc_coupon"].
        Reply Level(string m, string key, JsonObject input)
        {
            var level = S.All("shop", "level").FirstOrDefault(d => Store.Text(d["key"]) == key);
            if (m == "PUT" && TestLevels)
            {
                var rules = input["rules"] as JsonArray ?? new JsonArray();
                level ??= S.Put("shop", "level", new JsonObject { ["key"] = key });
                level["rules"] = rules.DeepClone();
                level["updated"] = S.Tick();
            }
            else if (m != "GET") return new Reply(403, null, "等级不能修改");
            return new Reply(200, level == null ? new JsonObject { ["key"] = key, ["rules"] = new JsonArray() } : Store.Out(level));
        }

        // Changes since ?time= (ms): customers, customer albums, photos (unless nophoto=true),
        // applications and addresses, deletions as status "destroy"; updated = the server's now.
        Reply Fork(Session s, JsonObject input)
        {
            long since = Num(input["time"]);
            JsonArray Changed(string kind, bool ofCustomer) => new(S.All("shop", kind)
                .Where(d => Visible(d, s) && Num(d["updated"]) > since && (!ofCustomer || d["customer_id"] != null))
                .OrderBy(d => Num(d["updated"])).Select(Store.Out).ToArray());
            return new Reply(200, new JsonObject
            {
                ["updated"] = S.Tick(),
                ["customers"] = Changed("customer", false),
                ["albums"] = Changed("album", true),
                ["photos"] = Store.Text(input["nophoto"]) == "true" ? new JsonArray() : Changed("photo", true),
                ["applications"] = Changed("application", false),
                ["addresses"] = Changed("address", true),
            });
        }

        // Recorded as kind "sms" (GET /sms lists them); nothing is sent.
        Reply Sms(Session s, JsonObject input)
        {
            if (input["mobile"] is not JsonArray) input["mobile"] = input["mobile"] == null ? new JsonArray() : new JsonArray(input["mobile"].DeepClone());
            var mobiles = (JsonArray)input["mobile"];
            if (mobiles.Count == 0 || mobiles.Any(x => string.IsNullOrEmpty(Store.Text(x))) || string.IsNullOrEmpty(Store.Text(input["message"])))
                return new Reply(400, null, "手机号码和短信内容不能为空");
            input["status"] = "recorded";
            return new Reply(200, Store.Out(Create("shop", "sms", new(), input, new(), s)));
        }

        // POST /{kind}/from/{i}/to/{n}: the record at index i moves to n, those between shift by one.
        Reply Reorder(string ns, Session s, List<string> segs)
        {
            long from = Num(JsonValue.Create(segs[2])), to = Num(JsonValue.Create(segs[4]));
            var docs = S.All(ns, segs[0]).Where(d => !Store.Destroyed(d) && Visible(d, s)).ToList();
            var moved = docs.FirstOrDefault(d => Num(d["index"]) == from);
            if (moved == null) return new Reply(404, null, "记录不存在");
            foreach (var d in docs.Where(d => d != moved))
            {
                long i = Num(d["index"]);
                if (from < to && i > from && i <= to) d["index"] = i - 1;
                else if (from > to && i >= to && i < from) d["index"] = i + 1;
                else continue;
                d["updated"] = S.Tick();
            }
            moved["index"] = to;
            moved["updated"] = S.Tick();
            return new Reply(200, Store.Out(moved));
        }

        Reply Logo(Session s, string shopId, List<Upload> files)
        {
            var shop = S.Get("shop", shopId);
            if (shop == null || shopId != s.ShopId) return new Reply(404, null, "记录不存在");
            if (files.Count == 0) return new Reply(400, null, "没有上传文件");
            shop["logo"] = Attach("shop", new JsonObject(), files);
            shop["updated"] = S.Tick();
            return new Reply(200, Store.Out(shop));
        }

        // POST .../album/{id}/photo with photo=[ids]: the album lists the photos, each photo the album.
        Reply LinkPhotos(Session s, string albumId, JsonArray ids)
        {
            var album = S.Get("shop", albumId);
            if (album == null || Store.Destroyed(album) || !Visible(album, s)) return new Reply(404, null, "相册不存在");
            var list = album["photos"] as JsonArray ?? new JsonArray();
            foreach (var id in ids.Select(Store.Text).Where(id => !list.Any(x => Store.Text(x) == id)).ToList())
            {
                list.Add(id);
                if (S.Get("shop", id) is { } photo)
                {
                    var albums = photo["album"] as JsonArray ?? new JsonArray();
                    if (!albums.Any(x => Store.Text(x) == albumId)) albums.Add(albumId);
                    photo["album"] = albums;
                    photo["updated"] = S.Tick();
                }
            }
            album["photos"] = list;
            album["total"] = list.Count;
            album["updated"] = S.Tick();
            return new Reply(200, Store.Out(album));
        }

        // Builds the app (or movie) of an album with linked photos: an "application" record whose
        // key the album keeps as application.private/public.
        Reply BuildApp(Session s, string albumId, List<(string name, string id)> parents, JsonObject input)
        {
            var album = S.Get("shop", albumId);
            if (album == null || Store.Destroyed(album) || !Visible(album, s)) return new Reply(404, null, "相册不存在");
            if (album["photos"] is not JsonArray { Count: > 0 } photos) return new Reply(400, null, "相册中没有照片");
            var music = parents.FirstOrDefault(x => x.name == "music").id;
            if (music != null) album["music_id"] = music;
            var key = Store.NewId();
            album["application"] = new JsonObject { ["private"] = key, ["public"] = Store.NewId() };
            album["is_builded"] = true;
            album["status"] = "builded";
            album["updated"] = S.Tick();
            input["name"] ??= album["name"]?.DeepClone();
            input["application"] = key;
            input["status"] = "builded";
            input["photos"] = photos.DeepClone();
            input["album"] = Store.Out(album);
            input["album_id"] = albumId;
            if (album["customer_id"] != null && parents.All(x => x.name != "customer"))
                parents = parents.Append(("customer", Store.Text(album["customer_id"]))).ToList();
            return new Reply(200, Store.Out(Create("shop", "application", parents.Where(x => x.name != "album").ToList(), input, new(), s)));
        }

        // GET /application/album/{id}/music: the music the album's app was built with.
        Reply AlbumMusic(Session s, string albumId)
        {
            var album = S.Get("shop", albumId);
            if (album == null || !Visible(album, s)) return new Reply(404, null, "相册不存在");
            var music = S.Get("shop", Store.Text(album["music_id"]));
            return music == null ? new Reply(404, null, "没有音乐") : new Reply(200, Store.Out(music));
        }

        // IM sign-in with the shop's e-mail and password, or with a staff account's name and password.
        Reply ImLogin(HttpContext ctx, JsonObject input)
        {
            var shop = ShopByEmail(Store.At(input, "source.data.email"));
            var name = Store.Text(Store.At(input, "source.data.name"));
            var who = name == null ? shop : S.All("shop", "account").FirstOrDefault(d => shop != null && !Store.Destroyed(d)
                && Store.Text(d["shop_id"]) == Store.Text(shop["_id"]) && (Store.Text(d["name"]) == name || Store.Text(d["mobile"]) == name));
            if (who == null || Store.Text(who["password"]) != Store.Hash(Store.Text(Store.At(input, "source.data.password")) ?? ""))
                return new Reply(401, null, "用户名或密码错误");
            var source = Store.Text(who["_id"]);
            var user = S.All("im", "user").FirstOrDefault(d => Store.Text(d["source_id"]) == source)
                ?? S.Put("im", "user", new JsonObject { ["source_id"] = source, ["type"] = Store.Text(Store.At(input, "source.type")), ["name"] = who["name"]?.DeepClone(), ["nickname"] = who["name"]?.DeepClone() });
            var token = Store.NewId() + Store.NewId();
            S.Sessions[token] = new Session { ImUserId = Store.Text(user["_id"]) };
            ctx.Response.Cookies.Append("sid", token, new CookieOptions { Path = "/", HttpOnly = true });
            return new Reply(200, Store.Out(user));
        }

        static long Num(JsonNode n) => long.TryParse(Store.Text(n), out var v) ? v : 0;

        async Task Socket(HttpContext ctx)
        {
            using var ws = await ctx.WebSockets.AcceptWebSocketAsync();
            var buf = new byte[4096];
            try
            {
                while (ws.State == WebSocketState.Open)
                    if ((await ws.ReceiveAsync(buf, ctx.RequestAborted)).MessageType == WebSocketMessageType.Close)
                        await ws.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
            }
            catch (Exception) { }
        }

        static async Task Send(HttpContext ctx, Reply r)
        {
            var env = new JsonObject { ["success"] = r.Status == 200, ["data"] = r.Data, ["total"] = r.Total ?? (r.Data is JsonArray a ? a.Count : 0), ["msg"] = r.Msg };
            ctx.Response.StatusCode = r.Status;
            ctx.Response.ContentType = "application/json; charset=utf-8";
            await ctx.Response.WriteAsync(env.ToJsonString(JsonOut));
        }
    }
}
