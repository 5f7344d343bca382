/*
 * Delegate that receives a message string.
 */
using System;
using ms = global::System;

namespace Protocols
{
    public delegate void StatusCallback(ms.String message);
}
