// Stand-in for the Adjust analytics SDK (headless): keeps the events it is given in a static list.
using System.Collections.Generic;

namespace com.adjust.sdk
{
	public class Adjust
	{
		public static readonly List<AdjustEvent> trackedEvents = new List<AdjustEvent>();

		public static void trackEvent(AdjustEvent adjustEvent) { trackedEvents.Add(adjustEvent); }
	}

	public class AdjustEvent
	{
		public readonly string eventToken;
		public double? revenue;
		public string currency;
		public string transactionId;

		public AdjustEvent(string eventToken) { this.eventToken = eventToken; }

		public void setRevenue(double amount, string currency) { revenue = amount; this.currency = currency; }

		public void setTransactionId(string transactionId) { this.transactionId = transactionId; }
	}
}
