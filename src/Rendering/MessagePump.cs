/*
 * Runs level generation on a dedicated background thread, so that producing levels does not block
 * the consumer. Callers queue Generator objects with Enqueue. The worker turns each one into a
 * LevelBase, passing in the previous level and LastFrame, and puts it on a ready queue. Consumers
 * take levels back with TryDequeue or DequeueFrame. The worker blocks once five levels are
 * waiting, and each dequeue releases it. PendingBytes adds a generator's Size when it is queued
 * and subtracts the level's GetColumns() when it is taken.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using Protocols;
using Screens;

namespace Rendering
{
	public class MessagePump
	{
		/// <summary>
		/// Signalled by consumers after a dequeue; the worker waits on it when the ready queue is
		/// full.
		/// </summary>
		private readonly AutoResetEvent readySlotFreed;

		public TileMap LastFrame
		{
			get;
			set;
		}

		/// <summary>
		/// Wakes the worker when a generator is queued or Stop is called.
		/// </summary>
		private readonly AutoResetEvent workAvailable;

		public int PendingBytes;

		/// <summary>
		/// Finished levels waiting for a consumer; Reset replaces this whole queue.
		/// </summary>
		private ConcurrentQueue<LevelBase> readyLevels = new ConcurrentQueue<LevelBase>();

		public static object GlobalLock = new object();

		/// <summary>
		/// The previously generated level, passed to the next generator so that consecutive levels
		/// can follow on from each other.
		/// </summary>
		private LevelBase lastLevel;

		public static bool Paused = false;

		private bool stopRequested;

		private object syncRoot = new object();

		private Thread workerThread;

		private ConcurrentQueue<Generator> pendingGenerators = new ConcurrentQueue<Generator>();

		private GameContext context;

		public MessagePump()
		{
			workAvailable = new AutoResetEvent(true);
			readySlotFreed = new AutoResetEvent(true);
			context = GameContext.GetCurrent();
			// The second argument gives the worker a 4 MiB stack.
			workerThread = new Thread(RunWorker, 4194304);
			workerThread.Start();
		}

		public void Enqueue(Generator generator)
		{
			pendingGenerators.Enqueue(generator);
			PendingBytes += generator.Size;
			workAvailable.Set();
		}

		public bool TryDequeue(out LevelBase level)
		{
			if (readyLevels.TryDequeue(out level))
			{
				PendingBytes -= level.GetColumns();
				if (readyLevels.Count < MaxReadyLevels)
				{
					readySlotFreed.Set();
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Each new TileMap is placed directly after the previous one: an OffsetX of 100 and width
		/// 40 give a new offset of 140, and a null previous starts at 0. The optional transform
		/// runs before the columns are subtracted, so the transformed level's column count is what
		/// gets deducted.
		/// </summary>
		public TileMap DequeueFrame(TileMap previous, Func<LevelBase, LevelBase> transform = null)
		{
			if (!readyLevels.TryDequeue(out var result))
			{
				return null;
			}
			if (transform != null)
			{
				result = transform(result);
			}
			PendingBytes -= result.GetColumns();
			if (readyLevels.Count < MaxReadyLevels)
			{
				readySlotFreed.Set();
			}
			int num = 0;
			if (previous != null)
			{
				num = previous.OffsetX + previous.GetWidth();
			}
			return new TileMap(num, result, previous, result.GetSpawnRadius());
		}

		/// <summary>
		/// Capacity of the ready queue; Generate blocks at this count and dequeues signal below it.
		/// </summary>
		private int MaxReadyLevels
		{
			get
			{
				return 5;
			}
		}

		public bool HasIncoming
		{
			get
			{
				return !pendingGenerators.IsEmpty;
			}
		}

		public void Stop()
		{
			stopRequested = true;
			workAvailable.Set();
		}

		public bool HasPending()
		{
			return !readyLevels.IsEmpty;
		}

		/// <summary>
		/// Releases a worker that is blocked on a full queue, then takes syncRoot so that pending
		/// generators are discarded while no generation is running.
		/// </summary>
		public void Reset()
		{
			readyLevels = new ConcurrentQueue<LevelBase>();
			readySlotFreed.Set();
			lock (syncRoot)
			{
				workAvailable.Reset();
				pendingGenerators = new ConcurrentQueue<Generator>();
				if (!readyLevels.IsEmpty)
				{
					readyLevels.TryDequeue(out var _);
				}
			}
		}

		private void RunWorker()
		{
			Thread.BeginThreadAffinity();
			// As a background thread, the worker does not keep the process alive on exit.
			Thread.CurrentThread.IsBackground = true;
			Thread.CurrentThread.Priority = ThreadPriority.Normal;
			// Makes the captured game context current on this thread, for use by generators.
			context.MakeCurrent();
			while (!stopRequested)
			{
				if (!pendingGenerators.IsEmpty)
				{
					// Holding syncRoot during generation makes Reset wait until the current
					// generator has finished, except while the worker waits on Paused.
					lock (syncRoot)
					{
						if (pendingGenerators.TryDequeue(out var result))
						{
							Generate(result);
						}
					}
				}
				else
				{
					workAvailable.WaitOne();
				}
			}
			Thread.EndThreadAffinity();
		}

		/// <summary>
		/// Blocks while the ready queue is full, then polls every 100 ms while Paused is set. The
		/// last generated level is recorded before the new one is published.
		/// </summary>
		private void Generate(Generator generator)
		{
			if (readyLevels.Count >= MaxReadyLevels)
			{
				readySlotFreed.WaitOne();
			}
			while (Paused)
			{
				Monitor.Wait(syncRoot, 100);
			}
			LevelBase level = generator.Generate(lastLevel, LastFrame);
			lastLevel = level;
			readyLevels.Enqueue(level);
		}
	}
}
