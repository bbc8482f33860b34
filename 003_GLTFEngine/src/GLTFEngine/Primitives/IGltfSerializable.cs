/*
 * Declares a contract for objects that write themselves to, and read themselves from,
 * Newtonsoft.Json streaming text writers and readers.
 */
using Newtonsoft.Json;

namespace GLTFEngine.Primitives
{
    public interface IGltfSerializable
    {
        void Serialize(JsonTextWriter writer);
        void Deserialize(JsonTextReader jsonReader);
    }
}
