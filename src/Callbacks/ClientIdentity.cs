/*
 * Holds one client's identity flags and ids, formats them for logs, and checks whether RawId has
 * an accepted form.
 */
using System;

namespace Callbacks
{
    public class ClientIdentity
    {
        public bool IsLocal;
        public string DisplayName;
        public int ClientId;
        public string RawId;
        public bool IsMaster;
        public bool IsConnected;
        public bool IsSpectator;

        public override string ToString()
        {
            return this.DisplayName + " (lcl=" + this.IsLocal.ToString() + ", id=" + this.ClientId.ToString() + ", master=" + this.IsMaster.ToString() + ")";
        }

        public bool IsValidId()
        {
            // RawId must not be null here; any value with a "STEAM_" prefix is accepted without
            // further checks.
            if (this.RawId.StartsWith("STEAM_"))
            {
                return true;
            }
            long num;
            if (long.TryParse(this.RawId, out num))
            {
                // Otherwise RawId must parse as a 64-bit integer with bits 32–51 at most 4, bits
                // 52–55 at most 10 and bits 56–63 at most 5. For example, "0" passes, while "-1"
                // has 255 in the top byte and fails.
                long num2 = num >> 32 & 1048575L;
                long num3 = num >> 52 & 15L;
                long num4 = num >> 56 & 255L;
                if (num2 <= 4L && num3 <= 10L && num4 <= 5L)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
