/// <summary>
/// Unity-style ranges on a seeded System.Random, so part generation repeats from its seed.
/// </summary>
public static class RandomNumberExtensions
{
    /// <summary>
    /// Uniform float from min up to max.
    /// </summary>
    public static float Range(this System.Random random, float min, float max)
    {
        return min + (max - min) * (float)random.NextDouble();
    }

    /// <summary>
    /// Uniform int from min up to max, max excluded; min when max is not above min.
    /// </summary>
    public static int Range(this System.Random random, int min, int max)
    {
        if (max <= min)
        {
            return min;
        }
        return random.Next(min, max);
    }

    /// <summary>
    /// Uniform float in [0, 1).
    /// </summary>
    public static float Value(this System.Random random)
    {
        return (float)random.NextDouble();
    }
}
