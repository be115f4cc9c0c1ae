/*
 * Exposes one shared System.Random through static methods, so every caller draws from the same
 * generator; InitRandom swaps in a new generator, and the seeded overload makes the draws that
 * follow repeatable.
 */
using System;
using System.Security.Cryptography;

namespace Dalnevia
{
    public class RandomStatic
    {
        private static Random m_random = new Random();

        public static void InitRandom()
        {
            m_random = new Random();
        }
        public static void InitRandom(int Seed)
        {
            m_random = new Random(Seed);
        }

        public static int Next()
        {
            return m_random.Next();
        }
        public static int Next(int maxValue)
        {
            return m_random.Next(maxValue);
        }
        /// <summary>
        /// maxValue is exclusive, so Next(0, 9) returns 0 through 8, always a single digit.
        /// </summary>
        public static int Next(int minValue, int maxValue)
        {
            return m_random.Next(minValue, maxValue);
        }
        public static void NextBytes(byte[] buffer)
        {
            m_random.NextBytes(buffer);
        }
        public static double NextDouble()
        {
            return m_random.NextDouble();
        }
    }
}
