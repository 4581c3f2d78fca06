/*
 * Newtonsoft.Json converter that writes an enum as its name and reads it back with Enum.Parse,
 * which is case-sensitive and throws on an unknown name.
 */
using System;
using Newtonsoft.Json;

namespace XwaInstallerLibCore
{
    public sealed class EnumJsonConverter<T> : JsonConverter<T>
        where T : Enum
    {
        public override T ReadJson(JsonReader reader, Type objectType, T existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            return (T)Enum.Parse(objectType, reader.Value.ToString());
        }

        public override void WriteJson(JsonWriter writer, T value, JsonSerializer serializer)
        {
            var tokenVal = value.ToString();
            writer.WriteValue(tokenVal);
        }
    }
}
