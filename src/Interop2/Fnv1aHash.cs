/*
 * Hashes a string with 32-bit FNV-1a over its UTF-16 chars; null gives 0 and empty gives the
 * offset basis.
 */
namespace Interop2
{
    internal sealed class Fnv1aHash
    {
        internal static uint Hash(string s)
        {
            uint hash = default(uint);
            if (s != null)
            {
                hash = 2166136261u;
                for (int i = 0; i < s.Length; i++)
                {
                    hash = (s[i] ^ hash) * 16777619u;
                }
            }
            return hash;
        }
    }
}
