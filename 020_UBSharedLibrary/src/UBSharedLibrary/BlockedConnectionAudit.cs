using System;
using System.Collections.Generic;

namespace UBSharedLibrary
{
	/// <summary>
	/// Remembers which connection of a device has been audited as blocked, so a device that stays
	/// blocked is audited once per connection and not on every pass.
	/// </summary>
	public static class BlockedConnectionAudit
	{
		static readonly Dictionary<int, DateTime> audited = new Dictionary<int, DateTime>();

		/// <summary>
		/// True the first time it is asked about this connection (device instance and connecting
		/// time); false when asked again.
		/// </summary>
		public static bool TryMarkAudited(DateTime connectingTime, int devInst)
		{
			lock (audited)
			{
				DateTime known;
				if (audited.TryGetValue(devInst, out known) && known == connectingTime)
					return false;
				audited[devInst] = connectingTime;
				return true;
			}
		}
	}
}
