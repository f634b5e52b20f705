/*
 * Draws entity type numbers from 1 to count without letting a recent pick come back too soon. A
 * drawn type leaves the candidate list and waits in a jail queue; once the queue holds more than
 * jailSize entries, the oldest entry returns to the candidates. With count 12 and jailSize 6, a
 * type cannot be drawn again in the next six draws.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ObraNex.ENA4.Locations
{
    public class PurgeEventEntityRandomizer
    {
        private readonly System.Random random;
        private readonly int jailSize;
        private readonly Queue<int> jail;
        private readonly List<int> candidates;

        public PurgeEventEntityRandomizer(int seed, int count, int jailSize)
        {
            random = new System.Random(seed);
            
            count = Mathf.Max(1, count);
            // Clamping jailSize to count minus 1 keeps at least one candidate available, so the
            // index drawn always exists; with count 1 the jail size is 0 and type 1 comes back on
            // every draw.
            this.jailSize = Mathf.Min(count - 1, jailSize);
            jail = new Queue<int>(this.jailSize + 1);
            candidates = new List<int>(count);
            
            for (int i = 1; i <= count; i++)
            {
                candidates.Add(i);
            }
        }

        public int GetEntityType()
        {
            int candidatesIndex = random.Next(0, candidates.Count);
            int type = candidates[candidatesIndex];

            candidates.RemoveAt(candidatesIndex);
            
            jail.Enqueue(type);
            ReleaseJailEntities();

            return type;
        }

        private void ReleaseJailEntities()
        {
            while (jail.Count > 0 && jail.Count > jailSize)
            {
                candidates.Add(jail.Dequeue());
            }
        }
    }
}
