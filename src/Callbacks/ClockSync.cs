/*
 * Keeps a millisecond clock that one side of a connection runs freely, while the other side steers
 * its own copy toward it by exchanging timestamp packets. A background thread started by the
 * constructor, and Update when it is called, feed elapsed milliseconds into Advance and broadcast
 * a timestamp every interval seconds. HandleMessage answers timestamp requests with a 16-byte echo
 * and turns echoes into per-channel round-trip and skew samples. On the side where GetIsConnected
 * is true it also sends back the averaged skew, which the other side stores in pendingCorrection.
 * localTime, pendingCorrection and lastOffset are shared across threads and written under
 * lock(this), while the sample collections are mostly guarded by lock(sampleQueues).
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Microsoft.Xna.Framework;
using Protocols;
using Statistics;

namespace Callbacks
{
    public class ClockSync
    {
        /// <summary>
        /// One measurement from a timestamp echo. Gap is the round trip in milliseconds, and Skew
        /// is how far the midpoint of that round trip lies from the time the peer reported;
        /// HandleMessage has a worked example.
        /// </summary>
        public class Sample
        {
            public double Gap;
            public double Skew;
        }

        /// <summary>
        /// Decides where AddSample puts each new sample in the per-channel list, whose front
        /// entries the averages read.
        /// </summary>
        public enum InsertMode
        {
            Append,
            SortedInsert
        }

        /// <summary>
        /// Seconds between periodic timestamp broadcasts; the Interval setter also derives the
        /// sample window size from it.
        /// </summary>
        private double interval;
        private double lastSendTime;
        /// <summary>
        /// Samples kept per channel, computed as 20 / interval. At one sample per broadcast this
        /// covers about 20 seconds; the default interval of 5 gives 4.
        /// </summary>
        private int maxSamples;
        /// <summary>
        /// Milliseconds still to be added to localTime. HandleMessage sets it from the peer's
        /// offset and Advance drains it gradually.
        /// </summary>
        private double pendingCorrection;
        /// <summary>
        /// The last offset received. It is only used to log how much of it was still unapplied when
        /// the next one arrives.
        /// </summary>
        private double lastOffset;
        /// <summary>
        /// Stopwatch ticks at the previous thread pass, so each pass advances the clock by the
        /// difference.
        /// </summary>
        private long lastTicks;
        private Thread thread;
        /// <summary>
        /// Stays false until the first offset arrives after handshaking starts. While it is false,
        /// a received offset is applied as an immediate jump instead of being slewed.
        /// </summary>
        private bool hasInitialOffset;
        private bool synced;
        /// <summary>
        /// The synchronised clock in milliseconds. The connected side adds only elapsed time to it;
        /// the other side also adds corrections.
        /// </summary>
        private double localTime;
        /// <summary>
        /// Raw accumulated milliseconds, never corrected. The side where GetIsConnected is false
        /// sends and measures with this value instead of localTime.
        /// </summary>
        private double elapsedTime;
        private bool running;

        /// <summary>
        /// Fraction of the remaining correction applied per elapsed millisecond in Advance. For
        /// example, with 500 ms pending, 0.01 gives a rate of 5 ms per ms.
        /// </summary>
        public float CorrectionGain = 0.01f; //correction speed percentage;
        /// <summary>
        /// Lower bound on the magnitude of that rate whenever any correction is pending, so small
        /// offsets still converge. At 1, a pending correction shifts the clock by at least one
        /// extra millisecond per elapsed millisecond, within the limits Advance applies.
        /// </summary>
        public float MinCorrection = 1f;
        private Stopwatch stopwatch = new Stopwatch();
        private TimeSpan timeOffset = TimeSpan.Zero;

        /// <summary>
        /// Per-channel samples in arrival order, used to find the oldest sample to evict.
        /// sampleLists holds the same Sample objects in the order the averages read them.
        /// </summary>
        private Dictionary<int, Queue<Sample>> sampleQueues = new Dictionary<int, Queue<Sample>>();
        private Dictionary<int, List<Sample>> sampleLists = new Dictionary<int, List<Sample>>();
        public Dictionary<int, int> ClientCounts = new Dictionary<int, int>();

        /// <summary>
        /// Looked up from GameApp on every access, so sends go through whichever screen is active
        /// at that moment.
        /// </summary>
        private IController Connection
        {
            get { return GameApp.GetActiveScreen(); }
        }

        public bool Synced
        {
            get { return this.synced; }
            set { this.synced = value; }
        }

        /// <summary>
        /// Read under the same lock that Advance, Reset and HandleMessage use when writing
        /// localTime, so a reader does not see elapsed time without its matching correction.
        /// </summary>
        public double LocalTime
        {
            get
            {
                double time;
                lock (this)
                {
                    time = this.localTime;
                }
                return time;
            }
        }

        /// <summary>
        /// Setting this also recomputes maxSamples; a smaller interval keeps more samples, e.g. 0.5
        /// seconds gives 40.
        /// </summary>
        public double Interval
        {
            get { return this.interval; }
            set
            {
                this.interval = value;
                this.maxSamples = (int)(20.0 / this.interval);
            }
        }

        public InsertMode Mode = InsertMode.SortedInsert;

        /// <summary>
        /// The monotonic send time (milliseconds) the network replicator last ran the session on.
        /// </summary>
        public double ReplicationTime { get; set; }

        /// <summary>
        /// Starts the background thread at once, so timestamps are sent as soon as the instance
        /// exists. Stop ends that loop.
        /// </summary>
        public ClockSync()
        {
            this.Interval = 5;
            this.localTime = 0.0;
            this.lastSendTime = 0.0;
            this.elapsedTime = 0.0;
            this.Synced = false;
            this.StartThread();
        }

        /// <summary>
        /// Zeroes the clock and discards all samples by replacing both dictionaries. elapsedTime,
        /// hasInitialOffset and Synced are left unchanged.
        /// </summary>
        public void Reset()
        {
            lock (this)
            {
                this.localTime = 0.0;
                this.pendingCorrection = 0.0;
                this.lastOffset = 0.0;
                this.sampleQueues = new Dictionary<int, Queue<Sample>>();
                this.sampleLists = new Dictionary<int, List<Sample>>();
            }
        }

        /// <summary>
        /// Marked as a background thread so it does not keep the process alive.
        /// </summary>
        private void StartThread()
        {
            this.running = true;
            this.thread = new Thread(this.ThreadLoop);
            this.thread.IsBackground = true;
            this.thread.Start();

            GameApp.FileStorage.SetPriority(this.thread, ThreadPriority.Highest);
            this.stopwatch.Start();
        }

        /// <summary>
        /// Clearing running lets ThreadLoop exit after its current pass. The thread is not joined.
        /// </summary>
        private void StopThread()
        {
            this.running = false;
            this.stopwatch.Stop();
        }

        public void Stop()
        {
            if (this.running)
            {
                this.StopThread();
            }
        }

        /// <summary>
        /// Runs roughly every 5 ms. Each pass refreshes the sync state, advances the clock by the
        /// stopwatch time since the previous pass, and broadcasts a timestamp on the first pass and
        /// then every interval seconds.
        /// </summary>
        private void ThreadLoop()
        {
            while (this.running)
            {
                Thread.Sleep(5);
                bool isHost = GameApp.GetActiveHost().GetIsConnected();
                // Outside handshaking the clock is marked unsynced, and the next offset received
                // counts as the first. The connected side is marked synced as soon as handshaking
                // is reported, since its Advance never applies corrections.
                if (!GameApp.GetActiveHost().GetIsHandshaking())
                {
                    this.hasInitialOffset = false;
                    this.Synced = false;
                }
                else if (isHost)
                {
                    this.Synced = true;
                }
                long ticks = this.stopwatch.Elapsed.Ticks;
                TimeSpan timeSpan = TimeSpan.FromTicks(ticks - this.lastTicks);
                this.Advance(isHost, timeSpan.TotalMilliseconds);
                this.lastTicks = ticks;
                // A lastSendTime of 0 means nothing has been sent yet, which forces the first
                // broadcast.
                if (this.lastSendTime == 0.0 || this.stopwatch.Elapsed.TotalSeconds - this.lastSendTime >= this.interval)
                {
                    this.SendTime();
                    this.lastSendTime = this.stopwatch.Elapsed.TotalSeconds;
                }
            }
        }

        /// <summary>
        /// Does the same per-frame work as ThreadLoop using the game's elapsed time. It writes the
        /// same elapsedTime and lastSendTime fields as the thread.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            bool isHost = GameApp.GetActiveHost().GetIsConnected();
            if (!GameApp.GetActiveHost().GetIsHandshaking())
            {
                this.hasInitialOffset = false;
                this.Synced = false;
            }
            else if (isHost)
            {
                this.Synced = true;
            }
            this.Advance(isHost, gameTime.ElapsedGameTime.TotalMilliseconds);
            if (this.lastSendTime == 0.0 || gameTime.TotalGameTime.TotalSeconds - this.lastSendTime >= this.interval)
            {
                this.SendTime();
                this.lastSendTime = gameTime.TotalGameTime.TotalSeconds;
            }
        }

        private void Advance(bool isHost, double milliseconds)
        {
            this.elapsedTime += milliseconds;
            if (isHost)
            {
                this.localTime += milliseconds;
                return;
            }
            // Worked example with the defaults and a 5 ms step. pendingCorrection 500 gives rate 5
            // and correction 25, so localTime moves 30 ms. pendingCorrection -500 gives -25, which
            // the Min with -500 and the Max with -5 turn into -5, so the clock stands still
            // instead of going back.
            double correction = this.pendingCorrection;
            double rate = correction * this.CorrectionGain;
            // Keeps the sign but raises the magnitude to at least MinCorrection. A pending
            // correction of zero stays zero because Math.Sign returns 0.
            rate = Math.Sign(rate) * Math.Max(this.MinCorrection, Math.Abs(rate));
            // The positive side is capped at the remaining pendingCorrection so a forward
            // correction does not overshoot. The negative side is capped at -milliseconds so
            // localTime does not decrease over a step.
            correction = Math.Max(Math.Min(rate * milliseconds, this.pendingCorrection), -milliseconds);
            if (correction != 0.0)
            {
                Log.Write("correction " + correction.ToString(), Log.LogLevel.Info);
            }
            lock (this)
            {
                this.localTime += milliseconds;
                this.localTime += correction;
                this.pendingCorrection -= correction;
                // With no elapsed time, the bit pattern is stepped to the next larger
                // representable double: incremented for positive values and +0, decremented for
                // negative ones. This way a call still moves the clock forward by the smallest
                // possible amount.
                if (milliseconds == 0.0)
                {
                    long bits = BitConverter.DoubleToInt64Bits(this.localTime);
                    if (this.localTime >= 0.0)
                    {
                        this.localTime = BitConverter.Int64BitsToDouble(bits + 1);
                        return;
                    }
                    if (this.localTime < 0.0)
                    {
                        this.localTime = BitConverter.Int64BitsToDouble(bits - 1);
                    }
                }
            }
        }

        /// <summary>
        /// Broadcasts an 8-byte timestamp as message type 100. The connected side sends localTime
        /// and the other side sends its uncorrected elapsedTime, matching what HandleMessage uses
        /// as 'now' when the echo comes back. Nothing is sent while GetTimeoutSeconds is negative.
        /// </summary>
        public void SendTime()
        {
            if (GameApp.GetActiveHost().GetTimeoutSeconds() >= 0)
            {
                byte[] bytes = BitConverter.GetBytes(GameApp.GetActiveHost().GetIsConnected() ? this.LocalTime : this.elapsedTime);
                this.Connection.WriteChunk(100, bytes, 0, bytes.Length, false);
            }
        }

        /// <summary>
        /// Same as SendTime, but addressed to a single channel.
        /// </summary>
        public void SendTimeTo(int channel)
        {
            if (GameApp.GetActiveHost().GetTimeoutSeconds() >= 0)
            {
                byte[] bytes = BitConverter.GetBytes(GameApp.GetActiveHost().GetIsConnected() ? this.LocalTime : this.elapsedTime);
                this.Connection.WriteChunkIndexed(100, bytes, 0, bytes.Length, false, channel);
            }
        }

        /// <summary>
        /// Option0 is a timestamp request to echo. Option1 is a 16-byte reply whose first double is
        /// treated as this side's send time. Option2 carries an offset for this side to adopt. now
        /// is captured before any branch so that the echo reports the time of receipt.
        /// </summary>
        public unsafe void HandleMessage(PooledPacket packet)
        {
            double now = this.LocalTime;
            if (packet.MessageType == ChannelKind.Option0)
            {
                // A valid request carries exactly one double. The reply keeps those 8 bytes at
                // offset 0 and adds this side's time at offset 8, which is the 16-byte layout the
                // Option1 branch parses.
                if (packet.PayloadLength == 8)
                {
                    // The buffer may be shorter than the 16 bytes written back, so it is grown
                    // first; Array.Resize keeps the original 8 bytes.
                    if (packet.Payload.Length < 16)
                    {
                        Array.Resize(ref packet.Payload, 32);
                    }
                    // Reinterprets the double's bits as a long, the same as
                    // BitConverter.DoubleToInt64Bits. The bits are stored in native byte order, as
                    // BitConverter.GetBytes does on the sending side.
                    ulong nowBits = (ulong)(*(long*)(&now));
                    fixed (byte* ptr = &packet.Payload[8])
                    {
                        *(long*)ptr = (long)nowBits;
                    }
                    this.Connection.WriteChunkIndexed(101, packet.Payload, 0, 16, false, packet.Channel);
                }
                else
                {
                    Log.Write("Invalid Synr request received", Log.LogLevel.Info);
                }
            }
            // Any message other than an Option1 reply ends here, after the Option2 offset is
            // handled where it applies.
            if (packet.MessageType != ChannelKind.Option1)
            {
                if (packet.MessageType == ChannelKind.Option2)
                {
                    // Only the side where GetIsConnected is false adopts an offset, and only from
                    // a channel that CanAccept allows.
                    if (!GameApp.GetActiveHost().GetIsConnected() && this.Connection.CanAccept(packet.Channel))
                    {
                        // Logs how much of the previous offset Advance had applied so far:
                        // lastOffset minus the part still pending.
                        Log.Write("last error = " + (this.lastOffset - this.pendingCorrection).ToString(), Log.LogLevel.Info);
                        lock (this)
                        {
                            this.lastOffset = BitConverter.ToDouble(packet.Payload, 0);
                            this.pendingCorrection = this.lastOffset;
                            // The first offset after handshaking starts moves localTime at once.
                            // Later offsets stay in pendingCorrection for Advance to slew in.
                            if (!this.hasInitialOffset)
                            {
                                this.localTime += this.pendingCorrection;
                                this.pendingCorrection = 0.0;
                            }
                        }
                        this.Synced = true;
                        this.hasInitialOffset = true;
                    }
                }
                return;
            }
            // Both the declared length and the buffer itself must hold two doubles.
            if (packet.PayloadLength < 16 || packet.Payload == null || packet.Payload.Length < 16)
            {
                Log.Write("Invalid Synr response received", Log.LogLevel.Info);
                return;
            }
            // Matches SendTime: the side that sent elapsedTime must compare the echo against
            // elapsedTime too.
            if (!GameApp.GetActiveHost().GetIsConnected())
            {
                now = this.elapsedTime;
            }
            double sentTime;
            double remoteTime;
            fixed (byte* ptr2 = &packet.Payload[0])
            {
                sentTime = *(double*)ptr2;
                remoteTime = *(double*)(ptr2 + 8);
            }
            // Worked example: sent at 1000, echo received at 1040, peer reported 5000. Gap is 40,
            // the midpoint is 1020 and Skew is -3980, so the peer read 3980 ms ahead at the
            // estimated moment of its reply.
            double midpoint = (sentTime + now) / 2.0;
            Sample sample = new Sample();
            sample.Gap = now - sentTime;
            sample.Skew = midpoint - remoteTime;
            this.AddSample(packet.Channel, sample);
            // The connected side returns its averaged skew for this channel as message type 102.
            // It is an 8-byte double of the same form the Option2 branch reads as an offset.
            if (GameApp.GetActiveHost().GetIsConnected())
            {
                byte[] bytes = BitConverter.GetBytes(this.AverageError(packet.Channel));
                this.Connection.WriteChunkIndexed(102, bytes, 0, bytes.Length, false, packet.Channel);
            }
        }

        /// <summary>
        /// Drops a channel's sample history and does nothing if the channel has none. ForgetSamples
        /// does exactly the same.
        /// </summary>
        public void RemoveSamples(int channel)
        {
            lock (this.sampleQueues)
            {
                if (this.sampleQueues.ContainsKey(channel))
                {
                    this.sampleQueues.Remove(channel);
                }
                if (this.sampleLists.ContainsKey(channel))
                {
                    this.sampleLists.Remove(channel);
                }
            }
        }

        public void ForgetSamples(int channel)
        {
            lock (this.sampleQueues)
            {
                if (this.sampleQueues.ContainsKey(channel))
                {
                    this.sampleQueues.Remove(channel);
                }
                if (this.sampleLists.ContainsKey(channel))
                {
                    this.sampleLists.Remove(channel);
                }
            }
        }

        /// <summary>
        /// Creates the channel's collections on first use and records the sample in both. It then
        /// evicts the oldest samples, by arrival order, until at most maxSamples remain.
        /// </summary>
        private void AddSample(int channel, Sample sample)
        {
            int i = 0;
            lock (this.sampleQueues)
            {
                if (!this.sampleLists.ContainsKey(channel))
                {
                    this.sampleLists[channel] = new List<Sample>();
                    this.sampleQueues[channel] = new Queue<Sample>();
                }
                Queue<Sample> queue = this.sampleQueues[channel];
                List<Sample> list = this.sampleLists[channel];
                queue.Enqueue(sample);
                // Only SortedInsert mode keeps the list sorted by Gap ascending; Append places
                // every new sample at the front.
                if (this.Mode == InsertMode.SortedInsert)
                {
                    // The new sample goes before the first one with an equal or larger Gap. The
                    // list stays ascending, and among equal Gaps the newest comes first.
                    for (i = 0; i < list.Count; i++)
                    {
                        if (list[i].Gap >= sample.Gap)
                        {
                            break;
                        }
                    }
                }
                list.Insert(i, sample);
                // List.Remove matches by reference because Sample does not override Equals, so
                // exactly the evicted object is removed. With maxSamples 4, a fifth sample evicts
                // the first.
                while (queue.Count > this.maxSamples)
                {
                    list.Remove(queue.Dequeue());
                }
            }
        }

        /// <summary>
        /// Averages Gap over the front of the list, which in SortedInsert mode holds the shortest
        /// round trips. Returns -1 for an unknown channel.
        /// </summary>
        public double AverageDelta(int channel)
        {
            lock (this.sampleQueues)
            {
                if (!this.sampleLists.ContainsKey(channel))
                {
                    return -1.0;
                }
                List<Sample> list = this.sampleLists[channel];
                // With 8 samples or fewer, only the first is used. Above that, it uses half the
                // list rounded up, but no more than half of maxSamples: maxSamples 40 and 15
                // samples give Min(20, 8) = 8. With the default maxSamples of 4 the list never
                // exceeds 8, so one sample is used.
                int count = 1;
                if (list.Count > 8)
                {
                    count = Math.Min(this.maxSamples / 2, (list.Count + 1) / 2);
                }
                double sum = 0.0;
                for (int i = 0; i < count; i++)
                {
                    sum += list[i].Gap;
                }
                return sum / count;
            }
        }

        /// <summary>
        /// Same averaging over Skew, but with no unknown-channel check. The channel must already
        /// have samples, or the dictionary indexer throws KeyNotFoundException. HandleMessage calls
        /// it right after AddSample.
        /// </summary>
        public double AverageError(int channel)
        {
            List<Sample> list = this.sampleLists[channel];
            int count = 1;
            if (list.Count > 8)
            {
                count = Math.Min(this.maxSamples / 2, (list.Count + 1) / 2);
            }
            double sum = 0.0;
            for (int i = 0; i < count; i++)
            {
                sum += list[i].Skew;
            }
            return sum / count;
        }
    }
}
