// Stand-in for Firebase Realtime Database: one in-memory JSON tree on this machine, with references, snapshots and
// ValueChanged listeners (told on the next tick, and at once on subscribing, as the SDK does on the main thread).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Firebase.Database
{
    /// <summary>
    /// Keeps the whole database as one static JSON tree in memory. References are only paths into
    /// it, and writes change the tree and then, through Loom, queue ValueChanged events for the
    /// listeners whose data changed. Every task comes back already complete, and unlike the SDK
    /// nothing is synced with a server or persisted.
    /// </summary>
    public sealed class FirebaseDatabase
    {
        static FirebaseDatabase defaultInstance;

        public static FirebaseDatabase DefaultInstance { get { return defaultInstance ?? (defaultInstance = new FirebaseDatabase()); } }

        public DatabaseReference RootReference { get { return new DatabaseReference(""); } }
    }

    public class Query
    {
        internal readonly string path;

        internal Query(string path) { this.path = path; }

        /// <summary>
        /// Reads the local tree and returns a completed task. The SDK would fetch from the server.
        /// </summary>
        public Task<DataSnapshot> GetValueAsync() { return Tasks.Done(Tree.Snapshot(path)); }

        public event EventHandler<ValueChangedEventArgs> ValueChanged
        {
            add { Tree.Listen(path, value); }
            remove { Tree.Unlisten(path, value); }
        }
    }

    public class DatabaseReference : Query
    {
        internal DatabaseReference(string path) : base(path) { }

        public string Key { get { return path.Length == 0 ? null : path.Substring(path.LastIndexOf('/') + 1); } }

        public DatabaseReference Child(string pathString) { return new DatabaseReference(Tree.Join(path, pathString)); }

        public Task SetValueAsync(object value) { Tree.Write(path, Tree.ToToken(value)); return Tasks.Done(); }

        public Task SetRawJsonValueAsync(string jsonValue) { Tree.Write(path, Tree.ToToken(JToken.Parse(jsonValue))); return Tasks.Done(); }

        public Task RemoveValueAsync() { Tree.Write(path, null); return Tasks.Done(); }

        /// Writes each entry (its key may be a deeper path) below this reference, leaving the other children as they are.
        public Task UpdateChildrenAsync(IDictionary<string, object> update)
        {
            // Each entry is written and compared on its own, so a listener covering two changed
            // entries gets one event per entry. The SDK applies an update at once and raises one
            // event.
            foreach (var pair in update) Tree.Write(Tree.Join(path, pair.Key), Tree.ToToken(pair.Value));
            return Tasks.Done();
        }

        public override string ToString() { return (FirebaseApp.DefaultInstance.DatabaseUrl ?? "").TrimEnd('/') + "/" + path; }
    }

    public class DataSnapshot
    {
        readonly JToken value;

        internal DataSnapshot(string key, JToken value)
        {
            Key = key;
            this.value = value;
        }

        public string Key { get; private set; }
        public bool Exists { get { return value != null; } }

        /// The value as the SDK gives it: string, bool, long, double, or Dictionary<string, object> for a node.
        public object Value { get { return Tree.ToPlain(value); } }

        /// <summary>
        /// The export-format flag is ignored here. The SDK would include priority data with the
        /// value.
        /// </summary>
        public object GetValue(bool useExportFormat) { return Value; }

        public string GetRawJsonValue() { return value == null ? null : value.ToString(Formatting.None); }

        /// The children in Firebase's key order: integer keys first by value, then the others in string order.
        public IEnumerable<DataSnapshot> Children
        {
            get
            {
                var node = value as JObject;
                if (node == null) return new DataSnapshot[0];
                return node.Properties().OrderBy(p => p.Name, Tree.KeyOrder).Select(p => new DataSnapshot(p.Name, p.Value)).ToList();
            }
        }
    }

    public sealed class ValueChangedEventArgs : EventArgs
    {
        internal ValueChangedEventArgs(DataSnapshot snapshot) { Snapshot = snapshot; }

        public DataSnapshot Snapshot { get; private set; }
        /// Set when the listener was cancelled by the server; never here.
        public DatabaseError DatabaseError { get { return null; } }
    }

    public sealed class DatabaseError
    {
        public int Code { get; internal set; }
        public string Message { get; internal set; }
    }

    /// The database contents and the listeners.
    static class Tree
    {
        static JToken data;
        static readonly Dictionary<string, List<EventHandler<ValueChangedEventArgs>>> listeners = new Dictionary<string, List<EventHandler<ValueChangedEventArgs>>>();

        internal static readonly Comparer<string> KeyOrder = Comparer<string>.Create((a, b) =>
        {
            bool ai = int.TryParse(a, out int x), bi = int.TryParse(b, out int y);
            if (ai && bi) return x.CompareTo(y);
            if (ai != bi) return ai ? -1 : 1;
            return string.CompareOrdinal(a, b);
        });

        internal static string[] Split(string path) { return (path ?? "").Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries); }

        internal static string Join(string path, string child) { return string.Join("/", Split(path).Concat(Split(child))); }

        static JToken Get(string path)
        {
            JToken node = data;
            foreach (string segment in Split(path)) node = (node as JObject)?[segment];
            return node;
        }

        internal static DataSnapshot Snapshot(string path)
        {
            JToken node = Get(path);
            return new DataSnapshot(Split(path).LastOrDefault(), node?.DeepClone());
        }

        /// Stores the value (null removes it) and tells the listeners whose data changed.
        internal static void Write(string path, JToken value)
        {
            var before = listeners.Keys.ToDictionary(p => p, p => Get(p)?.DeepClone());
            string[] segments = Split(path);
            if (segments.Length == 0) data = value;
            else
            {
                if (!(data is JObject)) data = new JObject();
                var node = (JObject)data;
                for (int i = 0; i < segments.Length - 1; i++)
                {
                    var next = node[segments[i]] as JObject;
                    if (next == null) node[segments[i]] = next = new JObject();
                    node = next;
                }
                if (value == null) node.Remove(segments[segments.Length - 1]);
                else node[segments[segments.Length - 1]] = value;
            }
            data = Prune(data);
            foreach (var pair in before)
                if (!JToken.DeepEquals(pair.Value, Get(pair.Key))) Notify(pair.Key, null);
        }

        /// Plain values as JSON, with arrays turned into index-keyed nodes and empty nodes dropped, as Firebase stores them.
        internal static JToken ToToken(object value)
        {
            if (value == null) return null;
            return Prune(value is JToken token ? token.DeepClone() : JToken.FromObject(value));
        }

        static JToken Prune(JToken token)
        {
            if (token is JArray array)
            {
                var node = new JObject();
                for (int i = 0; i < array.Count; i++) node[i.ToString()] = array[i];
                token = node;
            }
            if (token is JObject obj)
            {
                foreach (JProperty p in obj.Properties().ToList())
                {
                    JToken child = Prune(p.Value);
                    if (child == null) p.Remove();
                    else if (!ReferenceEquals(child, p.Value)) p.Value = child;
                }
                return obj.Count == 0 ? null : obj;
            }
            return token == null || token.Type == JTokenType.Null ? null : token;
        }

        internal static object ToPlain(JToken token)
        {
            if (token == null) return null;
            // Every node comes back as a dictionary, even one with keys 0, 1, 2. The SDK can give
            // List<object> for such array-like data.
            if (token is JObject obj) return obj.Properties().ToDictionary(p => p.Name, p => ToPlain(p.Value));
            if (token.Type == JTokenType.Integer) return token.Value<long>();
            if (token.Type == JTokenType.Float) return token.Value<double>();
            return ((JValue)token).Value;
        }

        internal static void Listen(string path, EventHandler<ValueChangedEventArgs> handler)
        {
            if (handler == null) return;
            if (!listeners.TryGetValue(path, out var list)) listeners[path] = list = new List<EventHandler<ValueChangedEventArgs>>();
            list.Add(handler);
            Notify(path, handler);
        }

        internal static void Unlisten(string path, EventHandler<ValueChangedEventArgs> handler)
        {
            if (!listeners.TryGetValue(path, out var list)) return;
            list.Remove(handler);
            if (list.Count == 0) listeners.Remove(path);
        }

        /// Queues the event (for one handler, or all on the path) with the data as it is now; a handler removed meanwhile is skipped.
        static void Notify(string path, EventHandler<ValueChangedEventArgs> only)
        {
            var args = new ValueChangedEventArgs(Snapshot(path));
            var targets = only != null ? new List<EventHandler<ValueChangedEventArgs>> { only } : listeners[path].ToList();
            Loom.QueueOnMainThread(() =>
            {
                foreach (var handler in targets)
                    if (listeners.TryGetValue(path, out var list) && list.Contains(handler)) handler(null, args);
            });
        }
    }
}
