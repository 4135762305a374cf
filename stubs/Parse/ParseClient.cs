// Stand-in for the Parse backend SDK: users, objects and config kept in one local JSON file
// (ParseClient.StorePath, setting PARSE_STORE), so every device pointing at that file shares them.
// Every call works at once and returns a completed task (faulted with a ParseException on failure).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using UnityEngine;

namespace Parse
{
    /// <summary>
    /// Unlike the Parse SDK, which talks to a server set up through ParseClient.Initialize, this
    /// class has no Initialize and keeps all data in the file at StorePath.
    /// </summary>
    public static class ParseClient
    {
        static string storePath;

        // Store layout: { "config": { key: value }, "classes": { className: { objectId: { field: value } } } }.
        public static string StorePath
        {
            get
            {
                if (!string.IsNullOrEmpty(storePath)) return storePath;
                var env = Environment.GetEnvironmentVariable("PARSE_STORE");
                return string.IsNullOrEmpty(env) ? Path.Combine(Application.persistentDataPath, "..", "parse-store.json") : env;
            }
            set { storePath = value; }
        }

        internal static JsonObject Load()
        {
            var path = StorePath;
            return File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)) as JsonObject ?? new JsonObject() : new JsonObject();
        }

        internal static void Write(JsonObject root)
        {
            var path = Path.GetFullPath(StorePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, root.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        }

        internal static JsonObject Child(JsonObject parent, string key)
        {
            var child = parent[key] as JsonObject;
            if (child == null) parent[key] = child = new JsonObject();
            return child;
        }

        internal static List<KeyValuePair<string, JsonObject>> Rows(JsonObject root, string className)
        {
            return Child(Child(root, "classes"), className).Select(p => new KeyValuePair<string, JsonObject>(p.Key, (JsonObject)p.Value)).ToList();
        }

        internal static string NewId() { return Guid.NewGuid().ToString("N").Substring(0, 10); }

        static int session;

        static ParseClient() { EngineLoop.Resetting += () => session++; }

        // Like a network call, the work is done and the task completes at the end of the next frame
        // of the same application run.
        internal static Task<T> Run<T>(Func<T> work)
        {
            var done = new TaskCompletionSource<T>();
            int started = session;
            Action<float> tick = null;
            tick = dt =>
            {
                EngineLoop.LateTick -= tick;
                // A task begun before an engine reset never completes, with neither a result nor a
                // fault, while the SDK's tasks finish regardless of the game's frames.
                if (started != session) return;
                try { done.SetResult(work()); }
                catch (Exception e) { done.SetException(e as ParseException ?? new ParseException(ParseException.ErrorCode.OtherCause, e.Message)); }
            };
            EngineLoop.LateTick += tick;
            return done.Task;
        }

        internal static T As<T>(object value)
        {
            return value is T t ? t : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        internal static ParseObject Materialize(string className, string objectId)
        {
            var obj = className == ParseUser.UserClass ? new ParseUser() : new ParseObject(className);
            obj.ObjectId = objectId;
            return obj;
        }

        internal static JsonNode ToJson(object v)
        {
            switch (v)
            {
                case null: return null;
                case string s: return JsonValue.Create(s);
                case bool b: return JsonValue.Create(b);
                case DateTime d: return new JsonObject { ["__type"] = "Date", ["iso"] = d.ToUniversalTime().ToString("o") };
                case ParseObject o: return new JsonObject { ["__type"] = "Pointer", ["className"] = o.ClassName, ["objectId"] = o.ObjectId };
                case IDictionary dict:
                    var obj = new JsonObject();
                    foreach (DictionaryEntry e in dict) obj[e.Key.ToString()] = ToJson(e.Value);
                    return obj;
                case IEnumerable list: return new JsonArray(list.Cast<object>().Select(ToJson).ToArray());
                case float f: return JsonValue.Create((double)(decimal)f);
                case double _:
                case decimal _: return JsonValue.Create(Convert.ToDouble(v, CultureInfo.InvariantCulture));
                default: return JsonValue.Create(Convert.ToInt64(v, CultureInfo.InvariantCulture));
            }
        }

        // Numbers come back as long or double, lists as List<object>, objects as Dictionary<string, object>.
        internal static object FromJson(JsonNode n)
        {
            switch (n)
            {
                case null: return null;
                case JsonArray a: return a.Select(FromJson).ToList();
                case JsonObject o:
                    var type = o["__type"]?.ToString();
                    if (type == "Date") return DateTime.Parse(o["iso"].ToString(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind).ToLocalTime();
                    if (type == "Pointer") return Materialize(o["className"].ToString(), o["objectId"].ToString());
                    return o.ToDictionary(p => p.Key, p => FromJson(p.Value));
            }
            switch (n.GetValueKind())
            {
                case JsonValueKind.String: return n.GetValue<string>();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
            }
            var raw = n.ToJsonString();
            return long.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out var l) ? l : (object)double.Parse(raw, CultureInfo.InvariantCulture);
        }
    }

    public class ParseException : Exception
    {
        public enum ErrorCode { OtherCause = -1, ObjectNotFound = 101, UsernameMissing = 200, UsernameTaken = 202 }

        public ParseException(ErrorCode code, string message) : base(message) { Code = code; }

        public ErrorCode Code { get; }
    }

    public static class ParseAnalytics
    {
        public static Task TrackAppOpenedAsync()
        {
            // Only writes to the log and returns a finished task; the SDK would send an app-opened
            // event to the server.
            Debug.Log("[parse] app opened");
            return Task.CompletedTask;
        }
    }
}
