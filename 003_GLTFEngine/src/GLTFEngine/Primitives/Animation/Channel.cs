/*
 * Links an animation sampler, by index, to the target it drives, with JSON reading and writing,
 * value equality and copying. The public constructor rejects negative indices. A sampler missing
 * from JSON is stored as -1 and left out on writing.
 */
using System;
using GLTFEngine.Enums;
using Newtonsoft.Json;

namespace GLTFEngine.Primitives.Animation
{
    public class Channel : IGltfSerializable
    {
        public Channel(ChannelTarget target, int sampler)
        {
            if (sampler < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(sampler), sampler,
                    "Expected value to be greater than or equal to 0");
            }

            Target = target;
            Sampler = sampler;
        }

        /// <summary>
        /// Leaves Sampler at 0 and Target null. Serialize and GetHashCode need Target to be set
        /// first.
        /// </summary>
        public Channel()
        {
        }

        public int Sampler { get; private set; }

        public ChannelTarget Target { get; private set; }

        public bool Equals(Channel other)
        {
            return other != null && other.Sampler == Sampler && other.Target.Equals(Target);
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Channel channel))
            {
                return false;
            }

            return Equals(channel);
        }

        public override int GetHashCode()
        {
            // 149 * 23 is 3427, so sampler 2 gives 3429 * 23 = 78867 before the target's hash is
            // added.
            return (149 * 23 + Sampler) * 23 + Target.GetHashCode();
        }

        public void Deserialize(JsonTextReader jsonReader)
        {
            // Stops at the EndObject at the starting depth, whether entered on the object's
            // StartObject or on the property name before it.
            var rootDepth = jsonReader.Depth;

            while (jsonReader.Read())
            {
                if (jsonReader.TokenType == JsonToken.PropertyName)
                {
                    var valueStr = jsonReader.Value?.ToString();
                    
                    if (valueStr == "sampler")
                    {
                        Sampler = jsonReader.ReadAsInt32() ?? -1;
                    }
                    else if (valueStr == "target")
                    {
                        // A fresh target starts with Node -1, so a target without a node keeps
                        // meaning no node.
                        Target = new ChannelTarget();
                        Target.Deserialize(jsonReader);
                    }
                }

                else if (jsonReader.TokenType == JsonToken.EndObject && rootDepth == jsonReader.Depth)
                {
                    break;
                }
            }
        }

        public void Serialize(JsonTextWriter writer)
        {
            if (writer == null)
            {
                return;
            }

            writer.WriteStartObject();

            if (Sampler > -1)
            {
                writer.WritePropertyName("sampler");
                writer.WriteValue(Sampler);
            }

            writer.WritePropertyName("target");
            Target.Serialize(writer);

            writer.WriteEndObject();
        }

        /// <summary>
        /// Copies the sampler index directly, so a -1 read from JSON survives the copy without the
        /// constructor's check.
        /// </summary>
        public Channel Clone()
        {
            var newChannel = new Channel();

            if (Target != null)
            {
                newChannel.Target = Target.Clone();
            }

            newChannel.Sampler = Sampler;

            return newChannel;
        }
    }
}
