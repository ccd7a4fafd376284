/// <summary>
/// Sorting layer names used in code.
/// </summary>
public static class ESortingLayeNames
{
    public const string Make = "Make";
    public const string MakeFront = "MakeFront";
    public const string Tool = "Tool";
}
