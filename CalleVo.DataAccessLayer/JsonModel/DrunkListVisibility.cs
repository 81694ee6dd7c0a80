using System;
using Newtonsoft.Json;

namespace CalleVo.DataAccessLayer.JsonModel
{
    /// <summary>
    /// Who can see the user's drunk list. The pages use it as the index of their option list
    /// ("Nobody", "People You Follow", "Everybody"), so it converts to and from int, and travels as an int.
    /// </summary>
    [JsonConverter(typeof(DrunkListVisibilityConverter))]
    public struct DrunkListVisibility : IEquatable<DrunkListVisibility>
    {
        /// <summary>
        /// default(DrunkListVisibility) holds 0, so an unset value equals Nobody.
        /// </summary>
        public static readonly DrunkListVisibility Nobody = 0;
        public static readonly DrunkListVisibility Following = 1;
        public static readonly DrunkListVisibility Everybody = 2;

        readonly int _value;

        DrunkListVisibility(int value)
        {
            _value = value;
        }

        public static implicit operator int(DrunkListVisibility visibility) => visibility._value;
        /// <summary>
        /// Any int converts, including values outside 0 to 2. The value is not checked.
        /// </summary>
        public static implicit operator DrunkListVisibility(int value) => new DrunkListVisibility(value);

        public bool Equals(DrunkListVisibility other) => _value == other._value;
        public override bool Equals(object obj) => obj is DrunkListVisibility other && Equals(other);
        /// <summary>
        /// Equal values give equal hashes, which keeps the struct consistent as a dictionary key.
        /// </summary>
        public override int GetHashCode() => _value;
        public override string ToString() => _value.ToString();

        internal class DrunkListVisibilityConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => objectType == typeof(DrunkListVisibility);

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                // A JSON null reads as 0, which is Nobody. Convert.ToInt32 also accepts a numeric
                // string such as "1".
                return (DrunkListVisibility)Convert.ToInt32(reader.Value ?? 0);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteValue((int)(DrunkListVisibility)value);
            }
        }
    }
}
