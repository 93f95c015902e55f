// Stand-in for GTA V's name hashing (client and server builds): Jenkins one-at-a-time over the lower-cased name.
namespace CitizenFX.Core.StandIn
{
    internal static class Joaat
    {
        public static uint Hash(string text)
        {
            uint hash = 0;
            foreach (var c in (text ?? "").ToLowerInvariant())
            {
                hash += c;
                hash += hash << 10;
                hash ^= hash >> 6;
            }

            hash += hash << 3;
            hash ^= hash >> 11;
            hash += hash << 15;
            return hash;
        }
    }
}
