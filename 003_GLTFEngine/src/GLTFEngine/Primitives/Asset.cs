using Newtonsoft.Json;

namespace GLTFEngine.Primitives
{
    /// <summary>
    ///     Метаданные об этом glTF-активе.
    /// </summary>
    public class Asset : IGltfSerializable
    {
        /// <summary>
        /// A new asset starts with version and minVersion "2.0" and a fixed generator string;
        /// Deserialize overwrites any of them found in the JSON.
        /// </summary>
        public Asset()
        {
            Generator = "LanreVex Common Library https://lanrevex.example";
            Version = "2.0";
            MinVersion = "2.0";
        }

        public string Copyright { get; private set; }

        public string Generator { get; private set; }

        public string MinVersion { get; private set; }

        public string Version { get; private set; }

        /// <summary>
        /// Compares the four strings with ordinal string equality; two nulls match, and a null
        /// against a non-null does not.
        /// </summary>
        public bool Equals(Asset other) => other != null &&
                                           (Copyright?.Equals(other.Copyright) ?? other.Copyright == null) &&
                                           (Generator?.Equals(other.Generator) ?? other.Generator == null) &&
                                           (MinVersion?.Equals(other.MinVersion) ?? other.MinVersion == null) &&
                                           (Version?.Equals(other.Version) ?? other.Version == null);

        public override bool Equals(object obj) => Equals(obj as Asset);

        /// <summary>
        /// Each step yields a nullable int that is null when the string is null; the ?? then
        /// restarts the chain from 17. For example, a null Generator makes the first step null, so
        /// the next step begins from 17 rather than 391.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 17 * 23 + Generator?.GetHashCode();
                hash = (hash ?? 17) * 23 + Version?.GetHashCode();
                hash = (hash ?? 17) * 23 + MinVersion?.GetHashCode();
                hash = (hash ?? 17) * 23 + Copyright?.GetHashCode();
                return hash ?? 17;
            }
        }

        public Asset Clone()
        {
            var asset = new Asset { Generator = Generator, Version = Version, MinVersion = MinVersion };

            if (!string.IsNullOrEmpty(Copyright)) asset.Copyright = string.Copy(Copyright);
            return asset;
        }

        /// <summary>
        /// Reads tokens until the EndObject at the depth where reading began, so only this object's
        /// closing brace stops it. Each known name reads the next token as a string, and unknown
        /// names are passed over.
        /// </summary>
        public void Deserialize(JsonTextReader jsonReader)
        {
            var getDepth = jsonReader.Depth;
            while (jsonReader.Read())
            {
                if (jsonReader.TokenType == JsonToken.PropertyName)
                {
                    if (jsonReader.Value?.ToString() == "copyright") Copyright = jsonReader.ReadAsString();
                    else if (jsonReader.Value?.ToString() == "generator") Generator = jsonReader.ReadAsString();
                    else if (jsonReader.Value?.ToString() == "version") Version = jsonReader.ReadAsString();
                    else if (jsonReader.Value?.ToString() == "minVersion") MinVersion = jsonReader.ReadAsString();
                }
                else if (jsonReader.TokenType == JsonToken.EndObject && getDepth == jsonReader.Depth)
                {
                    break;
                }
            }
        }

        public void Serialize(JsonTextWriter writer)
        {
            writer.WriteStartObject();
            writer.WritePropertyName("generator");
            writer.WriteValue(Generator);
            writer.WritePropertyName("version");
            writer.WriteValue(Version);
            if (!string.IsNullOrEmpty(Copyright))
            {
                writer.WritePropertyName("copyright");
                writer.WriteValue(Copyright);
            }

            if (!string.IsNullOrEmpty(MinVersion))
            {
                writer.WritePropertyName("minVersion");
                writer.WriteValue(MinVersion);
            }

            writer.WriteEndObject();
        }
    }
}
