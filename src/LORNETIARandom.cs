/// <summary>
/// Random numbers for gameplay, drawn from the engine's generator.
/// </summary>
public static class LORNETIARandom
{
    /// <summary>
    /// An index in [0, count).
    /// </summary>
    public static int GetRandomIndex(int count)
    {
        return UnityEngine.Random.Range(0, count);
    }

    /// <summary>
    /// A value in [min, max], both ends included.
    /// </summary>
    public static float GetValue(float min, float max)
    {
        return UnityEngine.Random.Range(min, max);
    }

    /// <summary>
    /// A whole number in [min, max), max excluded.
    /// </summary>
    public static int GetValue(int min, int max)
    {
        return UnityEngine.Random.Range(min, max);
    }
}
