namespace UnityJson
{
    /// <summary>
    /// The JSON tokens read and written by UJReader and UJWriter.
    /// </summary>
    public enum UJToken
    {
        None,
        StartObject,
        StartArray,
        PropertyName,
        String,
        Integer,
        Float,
        Boolean,
        Null,
        EndObject,
        EndArray
    }
}
