namespace FenteRia
{
	using System;
	using System.Collections.Generic;

	public static class UniqueObjectServicer<TInterface>
	{
		/// <summary>
		/// Invokes the delegate function specified by 'tService', which accepts an argument of type TInterface, once for each item
		/// in 'devices' that matches TInterface.
		/// </summary>
		public static void ServiceAll(IEnumerable<object> devices, Service tService)
		{
			var serviced = new List<object>();
			foreach (var dev in devices)
			{
				if (NeedsService(dev) && !AlreadyServiced(dev, serviced))
				{
					// Each object is serviced at most once, matched by Equals through
					// List.Contains; that check is linear, so the whole pass is quadratic.
					tService((TInterface)dev);
					serviced.Add(dev);
				}
			}
		}

		private static bool NeedsService(object dev) { return dev is TInterface; }
		private static bool AlreadyServiced(object dev, List<object> serviceList) { return serviceList.Contains(dev); }

		/// <summary>
		/// Represents a function, on the given type T, that performs its inherit setup function.
		/// </summary>
		public delegate void Service(TInterface t);
	}
}
