/*
 * Pairs a requested Zalleren10 service state with the time it was enqueued.
 */
using System;

namespace DorneLio.Core.Entity
{
	public struct Zalleren10PendingRequest
	{
		public Zalleren10ServiceState ServiceState { get; set; }
		public DateTimeOffset EnqueueTime { get; set; }
	}
}
