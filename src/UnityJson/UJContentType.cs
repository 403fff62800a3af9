namespace UnityJson
{
    /// <summary>
    /// The kind of value a UJEntity holds.
    /// </summary>
    public enum UJContentType
    {
        UJObject,
        UJArray,
        UJString,
        UJInt,
        UJFloat,
        UJBool,
        UJNull
    }
}
