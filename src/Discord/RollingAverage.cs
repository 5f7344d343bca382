/*
 * Keeps a running sum of the most recent numbers, up to a fixed count (10 by default), to give
 * their integer mean. Every member locks syncRoot, so calls from several threads see a consistent
 * queue and sum.
 */
using System;
using System.Collections.Generic;
namespace Discord
{
	public sealed class RollingAverage
	{
		public RollingAverage()
		    : this(DefaultCapacity)
		{
		}

		public RollingAverage(int maxRememberedNumbers)
		{
			if (maxRememberedNumbers <= 0)
			{
				throw new ArgumentOutOfRangeException("maxRememberedNumbersmust be greater than 0.", "maxRememberedNumbers");
			}
			numbers = new Queue<long>(maxRememberedNumbers);
			maxCount = maxRememberedNumbers;
			sum = 0L;
			syncRoot = new object();
		}

		public void Add(long number)
		{
			lock (syncRoot)
			{
				// A full window removes its oldest value from the sum first. With capacity 3,
				// adding 1, 2, 3, 4 leaves 2, 3, 4 and a sum of 9.
				if (numbers.Count == maxCount)
				{
					sum -= numbers.Dequeue();
				}
				numbers.Enqueue(number);
				sum += number;
			}
		}

		public long Average()
		{
			long result;
			lock (syncRoot)
			{
				var count = numbers.Count;
				if (count == 0)
				{
					result = 0L;
				}
				else
				{
					// Integer division truncates, and an empty window returns 0.
					result = sum / count;
				}
			}
			return result;
		}

		public void Reset()
		{
			lock (syncRoot)
			{
				sum = 0L;
				numbers.Clear();
			}
		}

		private const int DefaultCapacity = 10;

		private readonly Queue<long> numbers;

		private readonly int maxCount;

		private long sum;

		private object syncRoot;
	}
}
