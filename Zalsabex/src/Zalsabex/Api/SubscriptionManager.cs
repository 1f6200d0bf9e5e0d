/*
 * Keeps one open request context per subscription key and pushes "Changed" messages to every
 * stored context under a single lock. Subscribe replaces any earlier context for the same key. A
 * disconnect removes the entry, and Unsubscribe sends "Unsubscribed" and drops it.
 */
using System.Collections.Generic;
using Zalsabex.Moo;

namespace Zalsabex.Api
{
	public class SubscriptionManager
	{
		readonly object _lock = new object();
		readonly Dictionary<string, MooRequestContext> _subs = new Dictionary<string, MooRequestContext>();

		public void Subscribe(MooRequestContext rcx, string subscription_key)
		{
			lock (_lock)
			{
				_subs[subscription_key] = rcx;

				// Removes on disconnect only while the key still holds this context, so a newer
				// subscription under the same key stays.
				rcx.Disconnected += a =>
				{
					lock (_lock)
					{
						MooRequestContext current;
						if (_subs.TryGetValue(subscription_key, out current) && current == rcx)
							_subs.Remove(subscription_key);
					}
				};
			}
		}

		public bool Unsubscribe(string subscription_key)
		{
			lock (_lock)
			{
				if (_subs.TryGetValue(subscription_key, out var rcx))
				{
					_subs.Remove(subscription_key);
					Utils.Continue(rcx, "Unsubscribed");
					return true;
				}
				else
				{
					return false;
				}
			}
		}

		public void NotifyChanged(JDictionary data)
		{
			lock (_lock)
			{
				// Utils.Continue runs while the lock is held, so Subscribe and Unsubscribe wait
				// until every subscriber has been sent the data.
				foreach (var rcx in _subs.Values)
				{
					Utils.Continue(rcx, "Changed", data);
				}
			}
		}
	}
}
