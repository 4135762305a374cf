// Stand-in for the Parse SDK's objects, users and queries, read from and written to ParseClient's store file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using UnityEngine;

namespace Parse
{
    public class ParseObject
    {
        internal readonly Dictionary<string, object> data = new Dictionary<string, object>();
        readonly HashSet<string> dirty = new HashSet<string>();

        public ParseObject(string className) { ClassName = className; }

        public string ClassName { get; }
        public string ObjectId { get; internal set; }

        public object this[string key]
        {
            get { return data[key]; }
            set { data[key] = value; dirty.Add(key); }
        }

        public bool ContainsKey(string key) { return data.ContainsKey(key); }

        public T Get<T>(string key) { return ParseClient.As<T>(data[key]); }

        /// <summary>
        /// The whole new list is stored as a changed field, so a save overwrites the stored list,
        /// whereas the SDK sends an add operation that the server applies to the current list.
        /// </summary>
        public void AddToList(string key, object value)
        {
            var list = data.TryGetValue(key, out var old) && old is IList l ? l.Cast<object>().ToList() : new List<object>();
            list.Add(value);
            this[key] = list;
        }

        public Task SaveAsync()
        {
            return ParseClient.Run(() =>
            {
                var root = ParseClient.Load();
                Save(root);
                ParseClient.Write(root);
                return this;
            });
        }

        // Writes the changed fields into the row (a new object gets its id here).
        internal void Save(JsonObject root)
        {
            var table = ParseClient.Child(ParseClient.Child(root, "classes"), ClassName);
            if (ObjectId == null) ObjectId = ParseClient.NewId();
            var row = ParseClient.Child(table, ObjectId);
            foreach (var key in dirty) row[key] = ParseClient.ToJson(data[key]);
            dirty.Clear();
            Debug.Log("[parse] saved " + ClassName + " " + ObjectId);
        }

        internal ParseObject Fill(JsonObject row)
        {
            data.Clear();
            dirty.Clear();
            foreach (var p in row) data[p.Key] = ParseClient.FromJson(p.Value);
            return this;
        }

        public static ParseQuery<ParseObject> GetQuery(string className) { return new ParseQuery<ParseObject>(className, new List<KeyValuePair<string, JsonNode>>()); }
    }

    public class ParseUser : ParseObject
    {
        internal const string UserClass = "_User";

        static ParseUser() { UnityEngine.EngineLoop.Resetting += () => CurrentUser = null; }

        public ParseUser() : base(UserClass) { }

        /// <summary>
        /// Unlike the SDK, which keeps the current user on disk across launches, this is null at
        /// each start and after a reset until a sign-up or login sets it.
        /// </summary>
        public static ParseUser CurrentUser { get; private set; }

        public string Username
        {
            get { return data.TryGetValue("username", out var v) ? v as string : null; }
            set { this["username"] = value; }
        }

        public string Password { set { this["password"] = value; } }

        public bool IsAuthenticated { get { return CurrentUser == this; } }

        static KeyValuePair<string, JsonObject> Find(JsonObject root, Func<JsonObject, bool> match)
        {
            return ParseClient.Rows(root, UserClass).FirstOrDefault(r => match(r.Value));
        }

        static ParseUser Become(KeyValuePair<string, JsonObject> row)
        {
            CurrentUser = (ParseUser)ParseClient.Materialize(UserClass, row.Key).Fill(row.Value);
            Debug.Log("[parse] logged in as " + CurrentUser.Username);
            return CurrentUser;
        }

        public Task SignUpAsync()
        {
            return ParseClient.Run(() =>
            {
                // Only the username is checked; the SDK also refuses a sign-up that has no
                // password.
                if (string.IsNullOrEmpty(Username)) throw new ParseException(ParseException.ErrorCode.UsernameMissing, "username is missing");
                var root = ParseClient.Load();
                if (Find(root, r => (string)r["username"] == Username).Key != null)
                    throw new ParseException(ParseException.ErrorCode.UsernameTaken, "username " + Username + " already taken");
                Save(root);
                ParseClient.Write(root);
                CurrentUser = this;
                Debug.Log("[parse] signed up " + Username);
                return this;
            });
        }

        public static Task<ParseUser> LogInAsync(string username, string password)
        {
            return ParseClient.Run(() =>
            {
                var row = Find(ParseClient.Load(), r => (string)r["username"] == username && (string)r["password"] == password);
                if (row.Key == null) throw new ParseException(ParseException.ErrorCode.ObjectNotFound, "invalid login parameters");
                return Become(row);
            });
        }

        public static Task LogOutAsync()
        {
            CurrentUser = null;
            return Task.CompletedTask;
        }

        // Finds the user linked to this Facebook id, or creates one (random username) linked to it.
        internal static ParseUser LogInWithFacebook(string userId, string accessToken, DateTime expiration)
        {
            var root = ParseClient.Load();
            var row = Find(root, r => (string)r["authData"]?["facebook"]?["id"] == userId);
            if (row.Key != null) return Become(row);
            var user = new ParseUser { Username = ParseClient.NewId() };
            user["authData"] = new Dictionary<string, object>
            {
                { "facebook", new Dictionary<string, object> { { "id", userId }, { "access_token", accessToken }, { "expiration_date", expiration } } }
            };
            user.Save(root);
            ParseClient.Write(root);
            CurrentUser = user;
            Debug.Log("[parse] new user " + user.Username + " for facebook id " + userId);
            return user;
        }
    }

    public static class ParseFacebookUtils
    {
        public static Task<ParseUser> LogInAsync(string userId, string accessToken, DateTime expiration)
        {
            return ParseClient.Run(() => ParseUser.LogInWithFacebook(userId, accessToken, expiration));
        }
    }

    public class ParseQuery<T> where T : ParseObject
    {
        readonly string className;
        readonly List<KeyValuePair<string, JsonNode>> equalTo;

        internal ParseQuery(string className, List<KeyValuePair<string, JsonNode>> equalTo)
        {
            this.className = className;
            this.equalTo = equalTo;
        }

        /// <summary>
        /// Rows match only when the stored field deep-equals the value as JSON, so an array field
        /// does not match one of its elements as it would on a Parse server.
        /// </summary>
        public ParseQuery<T> WhereEqualTo(string key, object value)
        {
            var filters = new List<KeyValuePair<string, JsonNode>>(equalTo) { new KeyValuePair<string, JsonNode>(key, ParseClient.ToJson(value)) };
            return new ParseQuery<T>(className, filters);
        }

        public Task<T> FirstOrDefaultAsync()
        {
            return ParseClient.Run(() =>
            {
                var row = ParseClient.Rows(ParseClient.Load(), className)
                    .FirstOrDefault(r => equalTo.All(f => JsonNode.DeepEquals(r.Value[f.Key], f.Value)));
                return row.Key == null ? null : (T)ParseClient.Materialize(className, row.Key).Fill(row.Value);
            });
        }
    }

    public class ParseConfig
    {
        readonly Dictionary<string, object> values;

        ParseConfig(Dictionary<string, object> values) { this.values = values; }

        static ParseConfig() { UnityEngine.EngineLoop.Resetting += () => CurrentConfig = Empty(); }

        static ParseConfig Empty() { return new ParseConfig(new Dictionary<string, object>()); }

        public static ParseConfig CurrentConfig { get; private set; } = Empty();

        // Reads the "config" part of the store.
        public static Task<ParseConfig> GetAsync()
        {
            return ParseClient.Run(() =>
            {
                var config = ParseClient.Load()["config"] as JsonObject;
                return CurrentConfig = config == null ? Empty() : new ParseConfig((Dictionary<string, object>)ParseClient.FromJson(config));
            });
        }

        public bool TryGetValue<T>(string key, out T result)
        {
            result = default(T);
            if (!values.TryGetValue(key, out var v)) return false;
            try { result = ParseClient.As<T>(v); }
            catch (Exception) { return false; }
            return true;
        }
    }
}
