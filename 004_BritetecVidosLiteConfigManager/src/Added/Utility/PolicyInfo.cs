/*
 * Written for this build (the first commit uses it and lacks it): makes passwords that satisfy the
 * password policy of the devices: the given length (at least 8), at least one lower-case letter,
 * one upper-case letter and one digit, and with specialChars at least one special character, from
 * a cryptographic random source.
 */
using System;
using System.Security.Cryptography;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public static class PolicyInfo
    {
        private const string Lower = "abcdefghijkmnopqrstuvwxyz";
        private const string Upper = "ABCDEFGHJKLMNPQRSTUVWXYZ";
        private const string Digits = "23456789";
        private const string Special = "!#$%&()*+,-.:;<=>?@[]_{}";

        public static string GeneratePassword(int length, bool specialChars)
        {
            length = Math.Max(length, 8);
            string[] sets = specialChars ? new[] { Lower, Upper, Digits, Special } : new[] { Lower, Upper, Digits };
            string all = string.Concat(sets);
            char[] pw = new char[length];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                for (int i = 0; i < length; i++)
                {
                    string set = i < sets.Length ? sets[i] : all;
                    pw[i] = set[Next(rng, set.Length)];
                }
                for (int i = length - 1; i > 0; i--)
                {
                    int j = Next(rng, i + 1);
                    char t = pw[i]; pw[i] = pw[j]; pw[j] = t;
                }
            }
            return new string(pw);
        }

        private static int Next(RandomNumberGenerator rng, int max)
        {
            byte[] b = new byte[4];
            uint limit = uint.MaxValue - uint.MaxValue % (uint)max;
            uint v;
            do
            {
                rng.GetBytes(b);
                v = BitConverter.ToUInt32(b, 0);
            } while (v >= limit);
            return (int)(v % (uint)max);
        }
    }
}
