using System;

namespace DorneLio.Core.Entity
{
	public struct Zalleren10PendingRequest
	{
		public Zalleren10ServiceState SeviceState { get; set; }
		public DateTimeOffset EnqueueTime { get; set; }
	}
}
