/*
 * Converts enum values to and from JSON as their names.
 */
using System;
using Newtonsoft.Json;

namespace XwaInstallerLibCore
{
    /// <summary>
    /// Serializes enums names properly.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public sealed class EnumJsonConverter<T> : JsonConverter<T> where T : Enum
    {
        public override T ReadJson(JsonReader reader, Type objectType, T existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // Enum.Parse is case-sensitive here and also accepts comma-separated flag names or a
            // numeric string.
            return (T)Enum.Parse(objectType, reader.Value.ToString());
        }

        public override void WriteJson(JsonWriter writer, T value, JsonSerializer serializer)
        {
            writer.WriteValue(value.ToString());
        }
    }
}
