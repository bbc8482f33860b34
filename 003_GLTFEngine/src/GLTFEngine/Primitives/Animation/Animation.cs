/*
 * Models one animation as ordered collections of channels and samplers plus an optional name. It
 * reads from and writes to JSON token by token, and Clone makes a deep copy. Equality and hashing
 * cover channels and samplers in order and ignore the name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GLTFEngine.Extension;
using Newtonsoft.Json;

namespace GLTFEngine.Primitives.Animation
{
    public class Animation : IGltfSerializable
    {
        public Animation()
        {
            Samplers = new GltfCollection<Sampler>();
            Channels = new GltfCollection<Channel>();
        }

        /// <summary>
        /// Items from both lists are added to the collections the parameterless constructor
        /// creates.
        /// </summary>
        public Animation(List<Channel> channels, List<Sampler> samplers):this()
        {
            Samplers.AddRange(samplers);
            Channels.AddRange(channels);
        }

        public GltfCollection<Channel> Channels { get; private set; }

        public GltfCollection<Sampler> Samplers { get; private set; }

        public string Name { get; set; }

        /// <summary>
        /// Compares items pairwise in order, so the same items in a different order are unequal.
        /// Name is not compared.
        /// </summary>
        public bool Equals(Animation other)
        {
            return other != null
                   && other.Channels.SequenceEqual(Channels)
                   && other.Samplers.SequenceEqual(Samplers);
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Animation animation))
            {
                return false;
            }

            return Equals(animation);
        }

        /// <summary>
        /// Seeds with 149 and folds in each sampler, then each channel, times 23. Like Equals, it
        /// leaves Name out.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = 149;
            
            foreach (var sampler in Samplers)
            {
                hashCode = hashCode * 23 + sampler.GetHashCode();
            }
            
            foreach (var channel in Channels)
            {
                hashCode = hashCode * 23 + channel.GetHashCode();
            }

            return hashCode;
        }

        public void Deserialize(JsonTextReader jsonReader)
        {
            // Nothing is read when the reader is null or already on an EndObject.
            if (jsonReader == null || jsonReader.TokenType == JsonToken.EndObject)
            {
                return;
            }

            // The loop stops at the first EndObject at this starting depth. Nested objects read by
            // child readers, and values of unknown properties, are stepped over without ending the
            // animation early.
            var rootDepth = jsonReader.Depth;

            while (jsonReader.Read())
            {
                if (jsonReader.TokenType == JsonToken.PropertyName)
                {
                    var valueStr = jsonReader.Value?.ToString();
                    
                    if (valueStr == "samplers")
                    {
                        Samplers.Deserialize(jsonReader);
                    }
                    else if (valueStr == "channels")
                    {
                        Channels.Deserialize(jsonReader);
                    }
                    else if (valueStr == "name")
                    {
                        Name = jsonReader.ReadAsString();
                    }
                }

                else if (jsonReader.TokenType == JsonToken.EndObject && rootDepth == jsonReader.Depth)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Writes channels before samplers, and writes the name only when it is non-empty. A null
        /// writer writes nothing.
        /// </summary>
        public void Serialize(JsonTextWriter writer)
        {
            if (writer == null)
            {
                return;
            }

            writer.WriteStartObject();

            Channels.Serialize(writer, "channels");
            Samplers.Serialize(writer, "samplers");

            if (!string.IsNullOrEmpty(Name))
            {
                writer.WritePropertyName("name");
                writer.WriteValue(Name);
            }

            writer.WriteEndObject();
        }

        /// <summary>
        /// Copies every sampler and channel through its own Clone, so changes to the copy do not
        /// reach this animation's items.
        /// </summary>
        public Animation Clone()
        {
            var newAnimation = new Animation();
            
            if (!string.IsNullOrEmpty(Name))
            {
                newAnimation.Name = string.Copy(Name);
            }

            if (Samplers != null && Samplers.Count != 0)
            {
                newAnimation.Samplers.AddRange(Samplers.Select(sampler => sampler.Clone()).ToList());
            }

            if (Channels != null && Channels.Count != 0)
            {
                newAnimation.Channels.AddRange(Channels.Select(channel => channel.Clone()).ToList());
            }

            return newAnimation;
        }
    }
}
