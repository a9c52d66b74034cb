// Game code missing from the first commit: the game's shared random numbers.
public static class ZRandom
{
    private static readonly System.Random s_random = new System.Random();

    public static double NextDouble()
    {
        return s_random.NextDouble();
    }
}
