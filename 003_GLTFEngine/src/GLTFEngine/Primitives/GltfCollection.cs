using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GLTFEngine.Primitives
{
    /// <summary>
    /// A list of glTF items, referenced elsewhere in the document by their index.
    /// </summary>
    /// <typeparam name="T">The type of the items.</typeparam>
    public class GltfCollection<T> : IEnumerable<T> where T : IGltfSerializable, new()
    {
        /// <summary>
        /// Item positions are the indices other glTF items refer to. Nothing here reorders or
        /// removes single items; only Clear empties the list.
        /// </summary>
        private readonly List<T> _items = new List<T>();
        private readonly bool _shareEqualItems;

        /// <summary>
        /// Initializes a new instance of the <see cref="GltfCollection{T}"/> class.
        /// </summary>
        /// <param name="shareEqualItems">if set to <c>true</c>, an item equal to one already held is not added again.</param>
        public GltfCollection(bool shareEqualItems = false)
        {
            _shareEqualItems = shareEqualItems;
        }

        public int Count => _items.Count;

        public T this[int index] => _items[index];

        /// <summary>
        /// Adds the item, or finds an equal one already held when the collection shares equal items.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>The index of the item in the collection.</returns>
        public int Add(T item)
        {
            if (_shareEqualItems)
            {
                // IndexOf relies on T's Equals, so sharing merges only items that Equals treats as
                // equal. The first match is returned, and each Add scans the whole list.
                int index = _items.IndexOf(item);

                if (index > -1)
                {
                    return index;
                }
            }

            _items.Add(item);

            // Index of the appended item. For example, with 3 items already held, the new one gets
            // index 3.
            return _items.Count - 1;
        }

        public void AddRange(IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                // Goes through Add, so sharing also applies between items of the same range.
                Add(item);
            }
        }

        public void Clear()
        {
            _items.Clear();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Writes the items as the named array; nothing is written when the collection is empty.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="name">The name of the array.</param>
        public void Serialize(JsonTextWriter writer, string name)
        {
            // An empty collection writes no property at all, not even an empty array.
            if (writer == null || _items.Count == 0)
            {
                return;
            }

            writer.WritePropertyName(name);
            writer.WriteStartArray();

            foreach (T item in _items)
            {
                item.Serialize(writer);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Reads the array that follows the current property name, each item through its own Deserialize.
        /// Items are kept as read, so that the indices in the document stay valid.
        /// </summary>
        /// <param name="jsonReader">The reader, on the property name of the array.</param>
        public void Deserialize(JsonTextReader jsonReader)
        {
            // A property name and its array share this depth. Only the matching EndArray stops the
            // loop, not arrays nested inside items.
            int depth = jsonReader.Depth;

            while (jsonReader.Read())
            {
                if (jsonReader.TokenType == JsonToken.StartObject)
                {
                    T item = new T();
                    item.Deserialize(jsonReader);
                    // Read items bypass Add, so equal items stay separate even with sharing on,
                    // and indices match the file.
                    _items.Add(item);
                }
                else if (jsonReader.TokenType == JsonToken.EndArray && jsonReader.Depth == depth)
                {
                    break;
                }
            }
        }
    }
}
