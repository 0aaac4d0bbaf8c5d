/*
 * Play starts a key only when nothing is playing and queues it otherwise. Stop clears the current
 * key without taking the next one from Pending, and ClearLocutions empties the queue but leaves
 * the current key.
 */
using System.Collections.Generic;

namespace TellaDor.Services.Locutions
{
    public interface IGlobalLocutionService
    {
        void Play(string locutionKey);
        void ClearLocutions();
        void Stop();
    }

    // The spoken messages waiting to be played and the one playing.
    public class GlobalLocutionService : IGlobalLocutionService
    {
        public Queue<string> Pending { get; } = new Queue<string>();
        public string Playing { get; private set; }

        public void Play(string locutionKey) { if (Playing == null) Playing = locutionKey; else Pending.Enqueue(locutionKey); }
        public void ClearLocutions() => Pending.Clear();
        public void Stop() => Playing = null;
    }
}
