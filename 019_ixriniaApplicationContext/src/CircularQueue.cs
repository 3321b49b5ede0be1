/*
 * Bounded first-in first-out list. Once it holds Capacity items, each Enqueue drops the oldest
 * item, so only the most recent entries are kept. Enumeration runs from oldest to newest.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ixrinia.ApplicationContext
{
	public class CircularQueue<TAnyType> : IEnumerable<TAnyType>
	{
		private readonly List<TAnyType> m_EventQueue;

		public CircularQueue(int capacity)
		{
			// Zero or negative capacity is rejected because Enqueue compares Count against it;
			// with zero, RemoveAt(0) would run on an empty list.
			if (capacity <= 0)
			   throw new System.ArgumentException("capacity");

			m_EventQueue = new List<TAnyType>();
			Capacity = capacity;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public virtual IEnumerator<TAnyType> GetEnumerator()
		{
			return m_EventQueue.GetEnumerator();
		}

		public void Enqueue(TAnyType item)
		{
			// Example with capacity 3 holding A, B and C: enqueuing D removes A, leaving B, C and
			// D.
			if (m_EventQueue.Count == Capacity)
			{
				m_EventQueue.RemoveAt(0);
			}
			m_EventQueue.Add(item);
		}

		public TAnyType Dequeue()
		{
			// An empty queue returns default(TAnyType) instead of throwing,
			// e.g. 0 for int.
			if(Count == 0)
			   return default(TAnyType);
			
			TAnyType temp = Peek();
			m_EventQueue.RemoveAt(0);
			return temp;
		}

		public TAnyType Peek()
		{
			if(Count == 0)
			   return default(TAnyType);
			
			return m_EventQueue.FirstOrDefault();
		}

		public void Clear()
		{
			m_EventQueue.Clear();
		}

		/// <summary>
		/// Capacity is stored as the backing List's capacity, which Enqueue keeps Count within.
		/// Setting it below Count throws, as List does.
		/// </summary>
		public int Capacity
		{
			get
			{
				return m_EventQueue.Capacity;
			}
			set
			{
				m_EventQueue.Capacity = value;
			}
		}

		public int Count
		{
			get
			{
				return m_EventQueue.Count;
			}
		}

		private TAnyType this[int index]
		{
			get
			{
				return m_EventQueue[index];
			}
		}
	}
}
