/*
 * Stores a document's free-form extras as a flat map of string names to string values, read from
 * and written back to a single JSON object. The merger copies one document's map into another
 * through AddProperty, so the same overwrite and blank-value rules apply there.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GLTFEngine.Primitives
{
    /// <summary>
    ///     Класс, описывающий глобальные свойства glb модели
    /// </summary>
    public class Extras : IGltfSerializable
    {
        public Extras() => Properties = new Dictionary<string, string>();

        /// <summary>
        /// Internal so the merger can enumerate the pairs; outside callers go through AddProperty
        /// and GetPropertyByName.
        /// </summary>
        internal Dictionary<string, string> Properties { get; private set; }

        #region Custom methods

        /// <summary>
        ///     Добавление свойства в коллекцию свойств
        /// </summary>
        /// <param name="name">Название свойства</param>
        /// <param name="value">Значение свойства</param>
        public void AddProperty(string name, string value)
        {
            // A null, empty or whitespace name or value is dropped silently, and an existing name
            // is overwritten, so the last value added wins.
            if (string.IsNullOrWhiteSpace(name) ||
                string.IsNullOrWhiteSpace(value)) return;

            if (!Properties.ContainsKey(name)) Properties.Add(name, value);
            else Properties[name] = value;
        }

        /// <summary>
        ///     Получить свойство по названию свойства
        /// </summary>
        /// <param name="name">Название свойства</param>
        /// <returns>Значение свойства</returns>
        public string GetPropertyByName(string name)
        {
            // Returns null for a name not in the map.
            if (Properties.ContainsKey(name)) return Properties[name];
            return null;
        }

        #endregion

        public Extras Clone()
        {
            var extras = new Extras();
            // The copy gets its own dictionary, so later changes to either object do not reach the
            // other; an empty source keeps the fresh empty map.
            if (Properties.Count > 0) extras.Properties = new Dictionary<string, string>(Properties);
            return extras;
        }

        public void Serialize(JsonTextWriter writer)
        {
            writer.WriteStartObject();
            foreach (var property in Properties)
            {
                writer.WritePropertyName(property.Key);
                writer.WriteValue(property.Value);
            }

            // WriteEnd closes the object opened above.
            writer.WriteEnd();
        }

        /// <summary>
        ///     The method deserialise extras section
        /// </summary>
        /// <param name="jsonReader">The Object which read the line of gltf file</param>
        public void Deserialize(JsonTextReader jsonReader)
        {
            // Reads name and value pairs until the EndObject at the starting depth. Each value is
            // read as a string, and values AddProperty rejects as blank never enter the map.
            int getDepth = jsonReader.Depth;
            while (jsonReader.Read())
            {
                if (jsonReader.TokenType == JsonToken.PropertyName)
                {
                    if (!string.IsNullOrEmpty(jsonReader.Value?.ToString()))
                    {
                        string propName = jsonReader.Value.ToString();
                        string propValue = jsonReader.ReadAsString();
                        AddProperty(propName, propValue);
                    }
                }
                else if (jsonReader.TokenType == JsonToken.EndObject && jsonReader.Depth == getDepth)
                    break;
            }
        }
    }
}
