/*
 * Gives a repeatable sequence from a seed. Each call takes the fractional part of
 * |sin(seed)·10000| and then advances the seed.
 */
using UnityEngine;

public class ZConsistentRandom {

    // Values between 0 and 1

    private int _seed;

    public ZConsistentRandom(int seed)
    {
        _seed = seed;
    }

    public double Random()
    {
        var x = System.Math.Sin(_seed++) * 10000;
        if (x > 0)
        {
            return x - (int)x;
        }
        else
        {
            return (int)x - x;
        }
    }

    public int Range(int min, int max)
    {
        // Inclusive range: with min 1 and max 6 the width is 6, which gives 1 to 6.
        return (int)(Random() * (max + 1 - min)) + min;
    }
}
