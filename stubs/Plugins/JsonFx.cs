// Stand-in for the JsonFx serializer bundled in the Pathfinding plug-in: settings holding type converters.
using System.Collections.Generic;

namespace Pathfinding.Serialization.JsonFx
{
    public abstract class JsonConverter
    {
    }

    public class JsonReaderSettings
    {
        public List<JsonConverter> converters = new List<JsonConverter>();

        public void AddTypeConverter(JsonConverter converter)
        {
            converters.Add(converter);
        }
    }

    public class JsonWriterSettings
    {
        public List<JsonConverter> converters = new List<JsonConverter>();

        public void AddTypeConverter(JsonConverter converter)
        {
            converters.Add(converter);
        }
    }
}
