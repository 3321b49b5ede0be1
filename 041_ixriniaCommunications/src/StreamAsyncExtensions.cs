/*
 * Adds a task-returning ReadAsync to any Stream by wrapping its BeginRead/EndRead pair.
 */
using System;
using System.Threading.Tasks;
using System.IO;
using System.Net.Sockets;

namespace ixrinia.Communications
{

	public static class StreamAsyncExtensions
	{

		public static Task<Int32> ReadAsync(this Stream stream, Byte[] buffer, Int32 offset, Int32 count)
		{
			// The stream is passed as the state object, and the task's result is the byte count
			// from EndRead.
			return Task<Int32>.Factory.FromAsync(stream.BeginRead, stream.EndRead, buffer, offset, count, stream);
		}
			
	}

}
