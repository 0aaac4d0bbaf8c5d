/*
 * Picks a random element of an array, using one generator shared by all calls.
 */
using System;

namespace TellaDor.Services
{
    public static class CollectionUtils
    {
        static readonly Random random = new Random();
        public static T RandomPick<T>(T[] items) => items[random.Next(items.Length)];
    }
}
