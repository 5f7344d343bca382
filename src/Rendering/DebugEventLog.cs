/*
 * Keeps the message recorded for each seed, floor and message index, in DEBUG builds only, because
 * the Conditional attribute removes calls to RecordEvent from builds where DEBUG is not defined.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Contracts;
using Effects;

namespace Rendering
{
    class DebugEventLog
    {
        /// <summary>
        /// The outer key is the seed; the inner key combines floor and message index as computed in
        /// RecordEvent.
        /// </summary>
        Dictionary<ulong, Dictionary<ulong, System.Tuple<ulong, ulong, ulong, string, Kind>>> _embeddedMessages = new Dictionary<ulong, Dictionary<ulong, System.Tuple<ulong, ulong, ulong, string, Kind>>>();

        [Conditional("DEBUG")]
        public void RecordEvent(ulong seed, ulong floorIndex, ulong msgIndex, string message, Kind levelType)
        {
            lock (_embeddedMessages)
            {
                // Index 0 is never recorded.
                if (msgIndex == 0)
                    return;
                if (!_embeddedMessages.ContainsKey(seed))
                {
                    lock (this)
                    {
                        if (!_embeddedMessages.ContainsKey(seed))
                            _embeddedMessages[seed] = new Dictionary<ulong, System.Tuple<ulong, ulong, ulong, string, Kind>>();
                    }
                }
                var seedDic = _embeddedMessages[seed];

                // Floor 3 with message 42 gives key 3,000,042; message indices of a million or
                // more can reach the keys of another floor.
                ulong index = floorIndex * 1_000_000 + msgIndex;
                // An entry already present is kept as it is, whatever the new message says.
                if (seedDic.ContainsKey(index))
                {
                    var me = seedDic[index];
                    if (me.Item4 != message && me.Item5 == levelType)
                        return;
                }
                else
                    seedDic[index] = System.Tuple.Create(seed, floorIndex, msgIndex, message, levelType);
            }
        }
    }
}
