// Part of the binder web service stand-in: the in-memory data, seeded from seed.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;

namespace BinderService
{
    /// <summary>
    /// Named collections of JSON objects, each object keyed by its "id" (24 hex characters), plus
    /// stored file bytes. A collection that seed.json lacks starts empty on first use.
    /// Routes run one at a time under a lock on this store.
    /// </summary>
    public class Store
    {
        private readonly Dictionary<string, List<JObject>> collections = new Dictionary<string, List<JObject>>();

        /// <summary>File contents by a key of the route's choosing (e.g. document id + version).</summary>
        public Dictionary<string, byte[]> Blobs { get; } = new Dictionary<string, byte[]>();

        public Store(string seedPath)
        {
            if (seedPath != null && File.Exists(seedPath))
            {
                var seed = JObject.Parse(File.ReadAllText(seedPath));
                foreach (var p in seed.Properties())
                {
                    this[p.Name].AddRange(((JArray)p.Value).Cast<JObject>());
                }
            }
        }

        /// <summary>The collection of that name (created empty when missing).</summary>
        public List<JObject> this[string collection]
        {
            get
            {
                if (!collections.TryGetValue(collection, out var list))
                {
                    collections[collection] = list = new List<JObject>();
                }
                return list;
            }
        }

        /// <summary>The object with that id, or null.</summary>
        public JObject Find(string collection, string id)
        {
            return this[collection].FirstOrDefault(x => string.Equals((string)x["id"], id, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The object with that id; throws 404 when there is none.</summary>
        public JObject Get(string collection, string id)
        {
            return Find(collection, id) ?? throw new HttpError(404, "No " + collection.TrimEnd('s') + " with id " + id);
        }

        /// <summary>Adds the object, giving it a new id when it has none; returns it.</summary>
        public JObject Add(string collection, JObject item)
        {
            if (item["id"] == null) item["id"] = NewId();
            this[collection].Add(item);
            return item;
        }

        /// <summary>Removes the object with that id; false when there was none.</summary>
        public bool Remove(string collection, string id)
        {
            var item = Find(collection, id);
            return item != null && this[collection].Remove(item);
        }

        /// <summary>The user with that e-mail (case-insensitive), or null.</summary>
        public JObject UserByEmail(string email)
        {
            return this["users"].FirstOrDefault(u => string.Equals((string)u["email"], email, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>A new random id of 24 lower-case hex characters.</summary>
        public static string NewId()
        {
            var bytes = new byte[12];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(bytes);
            return BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant();
        }

        /// <summary>True when the text is a 24-character hex id.</summary>
        public static bool IsId(string text)
        {
            return text != null && text.Length == 24 && text.All(Uri.IsHexDigit);
        }
    }
}
