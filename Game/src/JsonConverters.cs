using Pathfinding.Serialization.JsonFx;

// Registered by GM with the JSON reader and writer; no data is serialized through them yet.
public class IntKeyDictionaryConverter : JsonConverter
{
}

public class ItemConverter : JsonConverter
{
}

public class ItemListConverter : JsonConverter
{
}

public class OUintConverter : JsonConverter
{
}

public class OIntConverter : JsonConverter
{
}

public class OIntConverterArray : JsonConverter
{
}
