// Stand-in for Plugin.Firebase's Firestore (the service cannot be reached here): a document store
// kept in firestore.json in the data folder, keyed by document path ("users/u1"), with queries,
// batches, FieldValue and live snapshot listeners; objects map to and from stored maps through
// their [FirestoreProperty] names.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Plugin.Firebase.Common;

namespace Plugin.Firebase.Firestore
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class FirestorePropertyAttribute : Attribute
    {
        public FirestorePropertyAttribute(string propertyName) => PropertyName = propertyName;

        public string PropertyName { get; }
    }

    public enum Source
    {
        Default,
        Server,
        Cache
    }

    public sealed class FieldValue
    {
        FieldValue(object[] elements) => Elements = elements;

        internal object[] Elements { get; }

        /// <summary>
        /// Adds each element that the stored array does not hold yet.
        /// </summary>
        public static FieldValue ArrayUnion(params object[] elements) => new FieldValue(elements);
    }

    public interface IDocumentSnapshot<T>
    {
        T Data { get; }
        IDocumentReference Reference { get; }
    }

    public interface IQuerySnapshot<T>
    {
        IEnumerable<IDocumentSnapshot<T>> Documents { get; }
    }

    public interface IQuery
    {
        IQuery WhereEqualsTo(string field, object value);
        Task<IQuerySnapshot<T>> GetDocumentsAsync<T>(Source source = Source.Default);
        IDisposable AddSnapshotListener<T>(Action<IQuerySnapshot<T>> onChanged, Action<Exception> onError = null);
    }

    public interface ICollectionReference : IQuery
    {
        IDocumentReference GetDocument(string documentPath);
    }

    public interface IDocumentReference
    {
        string Id { get; }
        Task UpdateDataAsync(Dictionary<object, object> data);
        Task DeleteDocumentAsync();
        IDisposable AddSnapshotListener<T>(Action<IDocumentSnapshot<T>> onChanged, Action<Exception> onError = null);
    }

    public interface IWriteBatch
    {
        IWriteBatch UpdateData(IDocumentReference document, params (string, object)[] data);
        IWriteBatch DeleteDocument(IDocumentReference document);
        Task CommitAsync();
    }

    public interface IFirebaseFirestore
    {
        ICollectionReference GetCollection(string collectionPath);
        IDocumentReference GetDocument(string documentPath);
        IWriteBatch CreateBatch();
    }

    public static class CrossFirebaseFirestore
    {
        public static IFirebaseFirestore Current { get; } = new FirebaseFirestoreImplementation();
    }

    public sealed class FirebaseFirestoreImplementation : IFirebaseFirestore
    {
        public ICollectionReference GetCollection(string collectionPath) => new Query(collectionPath, new (string, JToken)[0]);

        public IDocumentReference GetDocument(string documentPath) => new DocumentReference(documentPath);

        public IWriteBatch CreateBatch() => new WriteBatch();
    }

    /// <summary>
    /// The store itself: every write goes through Change, which then sends each listener its
    /// snapshot again.
    /// </summary>
    static class Store
    {
        const string FileName = "firestore.json";
        static readonly List<(string folder, Action listener)> _listeners = new List<(string, Action)>();

        public static JObject Read() => DataFolder.ReadJson(FileName);

        public static JObject Get(string path) => Read()[path] as JObject;

        public static void Change(Action<JObject> change)
        {
            DataFolder.Change(FileName, x =>
            {
                change(x);
                return 0;
            });
            Action[] listeners;
            lock (_listeners)
            {
                listeners = _listeners.Where(x => x.folder == DataFolder.Path).Select(x => x.listener).ToArray();
            }
            // Every listener of the install gets a fresh snapshot after any write, even one that
            // touches none of its documents; Firestore calls a listener only when what it watches
            // changes.
            foreach (var listener in listeners)
            {
                listener();
            }
        }

        /// <summary>
        /// The listener hears the changes of the install (data folder) it was added in.
        /// </summary>
        public static IDisposable Listen(Action listener)
        {
            var entry = (DataFolder.Path, listener);
            lock (_listeners)
            {
                _listeners.Add(entry);
            }
            // The first snapshot is delivered before Listen returns, on the caller's thread;
            // Firestore delivers it later through its callback.
            listener();
            return new Subscription(() =>
            {
                lock (_listeners)
                {
                    _listeners.Remove(entry);
                }
            });
        }

        public static string Parent(string path) => path.Contains('/') ? path.Substring(0, path.LastIndexOf('/')) : "";

        public static string Id(string path) => path.Substring(path.LastIndexOf('/') + 1);

        sealed class Subscription : IDisposable
        {
            Action _dispose;

            public Subscription(Action dispose) => _dispose = dispose;

            public void Dispose()
            {
                _dispose?.Invoke();
                _dispose = null;
            }
        }
    }

    sealed class Query : ICollectionReference
    {
        readonly string _path;
        readonly (string field, JToken value)[] _filters;

        public Query(string path, (string, JToken)[] filters)
        {
            _path = path;
            _filters = filters;
        }

        public IDocumentReference GetDocument(string documentPath) => new DocumentReference($"{_path}/{documentPath}");

        public IQuery WhereEqualsTo(string field, object value) =>
            new Query(_path, _filters.Append((field, Mapper.ToToken(value))).ToArray());

        /// <summary>
        /// The source is ignored here: every read comes from the file, where Firestore would read
        /// from the server or the cache as the argument asks.
        /// </summary>
        public Task<IQuerySnapshot<T>> GetDocumentsAsync<T>(Source source = Source.Default) =>
            Task.Run(() => Snapshot<T>());

        public IDisposable AddSnapshotListener<T>(Action<IQuerySnapshot<T>> onChanged, Action<Exception> onError = null) =>
            Store.Listen(() =>
            {
                IQuerySnapshot<T> snapshot;
                try
                {
                    snapshot = Snapshot<T>();
                }
                catch (Exception e)
                {
                    onError?.Invoke(e);
                    return;
                }
                onChanged(snapshot);
            });

        /// <summary>
        /// Documents come in the order they sit in the file, whereas Firestore returns a query's
        /// documents ordered by document id unless told otherwise.
        /// </summary>
        IQuerySnapshot<T> Snapshot<T>() =>
            new QuerySnapshot<T>(Store.Read()
                                      .Properties()
                                      .Where(x => Store.Parent(x.Name) == _path && x.Value is JObject)
                                      .Where(x => _filters.All(f => JToken.DeepEquals(x.Value[f.field], f.value)))
                                      .Select(x => (IDocumentSnapshot<T>)new DocumentSnapshot<T>(x.Name, (JObject)x.Value))
                                      .ToList());
    }

    sealed class DocumentReference : IDocumentReference
    {
        public DocumentReference(string path) => Path = path;

        public string Path { get; }

        public string Id => Store.Id(Path);

        public Task UpdateDataAsync(Dictionary<object, object> data) =>
            Task.Run(() => Store.Change(x => Update(x, Path, data.Select(y => ((string)y.Key, y.Value)))));

        public Task DeleteDocumentAsync() => Task.Run(() => Store.Change(x => x.Remove(Path)));

        public IDisposable AddSnapshotListener<T>(Action<IDocumentSnapshot<T>> onChanged, Action<Exception> onError = null) =>
            Store.Listen(() =>
            {
                IDocumentSnapshot<T> snapshot;
                try
                {
                    snapshot = new DocumentSnapshot<T>(Path, Store.Get(Path));
                }
                catch (Exception e)
                {
                    onError?.Invoke(e);
                    return;
                }
                onChanged(snapshot);
            });

        /// <summary>
        /// An update of a missing document fails, as it does on the server.
        /// </summary>
        internal static void Update(JObject store, string path, IEnumerable<(string field, object value)> data)
        {
            if (!(store[path] is JObject document))
            {
                throw new FirebaseException($"No document to update: {path}");
            }
            // A field name that holds dots is set here as one literal key of the document, while
            // Firestore's update reads the dots as a path into nested maps.
            foreach (var (field, value) in data)
            {
                if (value is FieldValue fieldValue)
                {
                    var array = document[field] as JArray ?? new JArray();
                    foreach (var element in fieldValue.Elements.Select(Mapper.ToToken))
                    {
                        if (!array.Any(x => JToken.DeepEquals(x, element)))
                        {
                            array.Add(element);
                        }
                    }
                    document[field] = array;
                }
                else
                {
                    document[field] = Mapper.ToToken(value);
                }
            }
        }
    }

    sealed class WriteBatch : IWriteBatch
    {
        readonly List<Action<JObject>> _writes = new List<Action<JObject>>();

        public IWriteBatch UpdateData(IDocumentReference document, params (string, object)[] data)
        {
            var path = ((DocumentReference)document).Path;
            _writes.Add(x => DocumentReference.Update(x, path, data));
            return this;
        }

        public IWriteBatch DeleteDocument(IDocumentReference document)
        {
            var path = ((DocumentReference)document).Path;
            _writes.Add(x => x.Remove(path));
            return this;
        }

        /// <summary>
        /// All writes or none: they run on a copy that replaces the store only when every one
        /// succeeded.
        /// </summary>
        public Task CommitAsync() =>
            Task.Run(() => Store.Change(store =>
            {
                var copy = (JObject)store.DeepClone();
                _writes.ForEach(x => x(copy));
                store.RemoveAll();
                foreach (var property in copy.Properties().ToList())
                {
                    store.Add(property.Name, property.Value);
                }
            }));
    }

    sealed class DocumentSnapshot<T> : IDocumentSnapshot<T>
    {
        public DocumentSnapshot(string path, JObject data)
        {
            Reference = new DocumentReference(path);
            Data = data == null ? default : (T)Mapper.ToObject(data, typeof(T));
        }

        public T Data { get; }

        public IDocumentReference Reference { get; }
    }

    sealed class QuerySnapshot<T> : IQuerySnapshot<T>
    {
        public QuerySnapshot(IEnumerable<IDocumentSnapshot<T>> documents) => Documents = documents;

        public IEnumerable<IDocumentSnapshot<T>> Documents { get; }
    }

    /// <summary>
    /// Stored maps to objects by the [FirestoreProperty] names, nested objects and lists included,
    /// and values of any kind to stored JSON.
    /// </summary>
    static class Mapper
    {
        public static object ToObject(JToken token, Type type)
        {
            if (token == null || token.Type == JTokenType.Null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (type != typeof(string) && typeof(IEnumerable).IsAssignableFrom(type))
            {
                var elementType = type.IsArray ? type.GetElementType() : type.GetGenericArguments().Single();
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
                foreach (var item in token)
                {
                    list.Add(ToObject(item, elementType));
                }
                return list;
            }
            var properties = MappedProperties(type).ToList();
            if (properties.Count == 0)
            {
                return token.ToObject(type);
            }
            var result = Activator.CreateInstance(type, nonPublic: true);
            foreach (var (property, name) in properties)
            {
                if (token[name] != null)
                {
                    property.SetValue(result, ToObject(token[name], property.PropertyType));
                }
            }
            return result;
        }

        public static JToken ToToken(object value)
        {
            switch (value)
            {
                case null:
                    return JValue.CreateNull();
                case JToken token:
                    return token;
                case string _:
                // A DateTimeOffset is stored here as JSON text and read back from it, where
                // Firestore stores such a value as a timestamp.
                case DateTimeOffset _:
                    return JToken.FromObject(value);
                case IDictionary dictionary:
                    var map = new JObject();
                    foreach (DictionaryEntry entry in dictionary)
                    {
                        map[entry.Key.ToString()] = ToToken(entry.Value);
                    }
                    return map;
                case IEnumerable items:
                    return new JArray(items.Cast<object>().Select(ToToken));
            }
            var properties = MappedProperties(value.GetType()).ToList();
            if (properties.Count == 0)
            {
                return JToken.FromObject(value);
            }
            var result = new JObject();
            foreach (var (property, name) in properties)
            {
                result[name] = ToToken(property.GetValue(value));
            }
            return result;
        }

        static IEnumerable<(PropertyInfo property, string name)> MappedProperties(Type type) =>
            type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Select(x => (x, x.GetCustomAttribute<FirestorePropertyAttribute>()?.PropertyName))
                .Where(x => x.PropertyName != null);
    }
}
