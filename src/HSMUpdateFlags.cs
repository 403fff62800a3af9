/// <summary>
/// Update phases a state takes part in
/// </summary>
[System.FlagsAttribute]
public enum HSMUpdateFlags
{
    None = 0,
    Normal = 1,
    Fixed = 2,
    /// <summary>
    /// These are powers of two so phases combine; for example, Normal | Late is 5.
    /// </summary>
    Late = 4
};
