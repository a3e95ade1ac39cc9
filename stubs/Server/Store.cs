// Stand-in for the product's server: the in-memory document store under the REST routes, with the
// form-value conversion, the Mongo-like query filter, sorting and paging the client's calls use.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace PelraVio.Server;

public class Session { public string ShopId, AccountId, ImUserId; }

public class Upload { public string Field, Id, Name, Ext, Md5, Path; public long Size; }

public class Store
{
    // Every document of every namespace, keyed "ns:_id". A document keeps its namespace and kind
    // (the last collection name of the path it was posted to) in "__ns" and "__kind".
    public readonly Dictionary<string, JsonObject> Docs = new();
    public readonly Dictionary<string, Session> Sessions = new();
    public readonly string FilesDir;
    long _lastTick;

    public Store(string dataDir)
    {
        FilesDir = Path.Combine(dataDir, "files");
        Directory.CreateDirectory(FilesDir);
    }

    // Milliseconds since 1970, strictly increasing, so "changed since" is never ambiguous.
    public long Tick()
    {
        long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        _lastTick = now > _lastTick ? now : _lastTick + 1;
        return _lastTick;
    }

    public static string NewId() =>
        ((uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds()).ToString("x8") + Convert.ToHexString(RandomNumberGenerator.GetBytes(8)).ToLowerInvariant();

    public static string Hash(string password) =>
        Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes("pelravio:" + password))).ToLowerInvariant();

    public bool IsId(string ns, string seg) => Regex.IsMatch(seg, "^[0-9a-f]{24}$") || Docs.ContainsKey(ns + ":" + seg);

    public JsonObject Get(string ns, string id) =>
        id != null && Docs.TryGetValue(ns + ":" + id, out var d) ? d : null;

    public IEnumerable<JsonObject> All(string ns, string kind) =>
        Docs.Values.Where(d => Text(d["__ns"]) == ns && Text(d["__kind"]) == kind);

    public static bool Destroyed(JsonObject d) => Text(d["status"]) == "destroy";

    // Stores a new document (or updates the one already holding the posted _id).
    public JsonObject Put(string ns, string kind, JsonObject doc)
    {
        var id = Text(doc["_id"]) ?? NewId();
        var old = Get(ns, id);
        if (old != null && !Destroyed(old))
        {
            foreach (var kv in doc.ToList()) old[kv.Key] = kv.Value?.DeepClone();
            old["updated"] = Tick();
            return old;
        }
        doc["_id"] = id;
        doc["__ns"] = ns;
        doc["__kind"] = kind;
        doc["created"] = Tick();
        doc["updated"] = doc["created"].GetValue<long>();
        Docs[ns + ":" + id] = doc;
        return doc;
    }

    // Deep merge: objects are merged key by key (so "friend.remark" keeps friend._id), anything
    // else replaces. A password is stored only as its hash.
    public static void Merge(JsonObject target, JsonObject src)
    {
        foreach (var kv in src.ToList())
        {
            if (kv.Key == "password" && kv.Value != null) { target["password"] = Hash(Text(kv.Value)); continue; }
            if (kv.Value is JsonObject o && target[kv.Key] is JsonObject t) Merge(t, o);
            else target[kv.Key] = kv.Value?.DeepClone();
        }
    }

    // A document as the client sees it: no internal "__" keys and no password hash.
    public static JsonNode Out(JsonNode n)
    {
        if (n is JsonObject o)
        {
            var r = new JsonObject();
            foreach (var kv in o) if (!kv.Key.StartsWith("__") && kv.Key != "password") r[kv.Key] = Out(kv.Value);
            return r;
        }
        if (n is JsonArray a) return new JsonArray(a.Select(Out).ToArray());
        return n?.DeepClone();
    }

    public static JsonObject Ref(JsonObject d) =>
        new() { ["_id"] = Text(d["_id"]), ["name"] = d["name"]?.DeepClone() };

    public static string Text(JsonNode n) => n switch
    {
        null => null,
        JsonValue v when v.TryGetValue(out string s) => s,
        JsonValue v when v.TryGetValue(out bool b) => b ? "true" : "false",
        _ => n.ToJsonString(),
    };

    // A form or query value as the server stores it: JSON objects and arrays parsed, booleans and
    // plain numbers typed, anything else (e.g. "0012") kept as text. Dotted names nest.
    public static void PutField(JsonObject o, string name, string raw)
    {
        var parts = name.Split('.');
        for (int i = 0; i < parts.Length - 1; i++)
        {
            if (o[parts[i]] is not JsonObject c) o[parts[i]] = c = new JsonObject();
            o = c;
        }
        o[parts[^1]] = Typed(raw);
    }

    static JsonNode Typed(string s)
    {
        var t = s.Trim();
        if (t == "null") return null;
        if (t.Equals("true", StringComparison.OrdinalIgnoreCase)) return JsonValue.Create(true);
        if (t.Equals("false", StringComparison.OrdinalIgnoreCase)) return JsonValue.Create(false);
        if ((t.StartsWith('{') && t.EndsWith('}')) || (t.StartsWith('[') && t.EndsWith(']')))
            try { return JsonNode.Parse(t); } catch { }
        if (t.Length <= 15 && Regex.IsMatch(t, @"^-?(0|[1-9]\d*)(\.\d+)?$"))
            return t.Contains('.') ? JsonValue.Create(decimal.Parse(t, System.Globalization.CultureInfo.InvariantCulture)) : JsonValue.Create(long.Parse(t));
        return JsonValue.Create(s);
    }

    public static JsonNode At(JsonObject d, string dotted)
    {
        JsonNode n = d;
        foreach (var p in dotted.Split('.')) n = n is JsonObject o ? o[p] : null;
        return n;
    }

    // Mongo-like filter: equality (an array field matches any element), $ne, $in, $nin, $regex
    // (with $options), $exists, $gt, $gte, $lt, $lte.
    public static bool Match(JsonObject d, JsonObject query)
    {
        if (query == null) return true;
        foreach (var kv in query)
        {
            var v = At(d, kv.Key);
            if (kv.Value is JsonObject ops && ops.Any(o => o.Key.StartsWith('$')))
            {
                foreach (var op in ops)
                {
                    bool ok = op.Key switch
                    {
                        "$ne" => !Eq(v, op.Value),
                        "$in" => op.Value is JsonArray a && a.Any(x => Eq(v, x)),
                        "$nin" => !(op.Value is JsonArray b && b.Any(x => Eq(v, x))),
                        "$regex" => Regex.IsMatch(Text(v) ?? "", Text(op.Value),
                            (Text(ops["$options"]) ?? "").Contains('i') ? RegexOptions.IgnoreCase : RegexOptions.None),
                        "$options" => true,
                        "$exists" => (v != null) == (Text(op.Value) == "true"),
                        "$gt" => v != null && Compare(v, op.Value) > 0,
                        "$gte" => v != null && Compare(v, op.Value) >= 0,
                        "$lt" => v != null && Compare(v, op.Value) < 0,
                        "$lte" => v != null && Compare(v, op.Value) <= 0,
                        _ => false,
                    };
                    if (!ok) return false;
                }
            }
            else if (!Eq(v, kv.Value)) return false;
        }
        return true;
    }

    static bool Eq(JsonNode field, JsonNode value)
    {
        if (field is JsonArray a && value is not JsonArray) return a.Any(x => Eq(x, value));
        return Text(field) == Text(value);
    }

    public static int Compare(JsonNode a, JsonNode b)
    {
        string x = Text(a), y = Text(b);
        if (double.TryParse(x, out var dx) && double.TryParse(y, out var dy)) return dx.CompareTo(dy);
        return string.CompareOrdinal(x, y);
    }

    static readonly JsonNode Zero = JsonValue.Create(0);

    // sort = [{"property": "created", "direction": "DESC"}]; without it: index, then newest first.
    public static IEnumerable<JsonObject> Sort(IEnumerable<JsonObject> docs, JsonArray sort)
    {
        var keys = sort?.OfType<JsonObject>().Select(s => (Text(s["property"]), Text(s["direction"])?.ToUpperInvariant() == "DESC")).ToList();
        if (keys == null || keys.Count == 0) keys = new() { ("index", true), ("created", true) };
        var list = docs.ToList();
        list.Sort((p, q) =>
        {
            foreach (var (prop, desc) in keys)
            {
                int c = Compare(At(p, prop) ?? Zero, At(q, prop) ?? Zero);
                if (c != 0) return desc ? -c : c;
            }
            return 0;
        });
        return list;
    }
}
