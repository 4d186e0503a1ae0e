using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Weingartner.Json.Migration;

namespace BeamEC2.Core.Serialization.Converters
{
    /// <summary>
    /// Migration converter that tolerates null JSON values for the target type,
    /// returning null without invoking base behavior.
    /// </summary>
    public class NullTolerantMigrationConverter : MigrationConverter
    {
        public NullTolerantMigrationConverter(IMigrateData<JToken> dataMigrator) : base(dataMigrator)
        {
        }

        /// <summary>
        /// A null token returns null before the base converter runs its migration on it.
        /// </summary>
        public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            return base.ReadJson(reader, objectType, existingValue, serializer);
        }
    }
}
