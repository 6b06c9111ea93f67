/*
 * Points ConfigUtils at the config file named first, then sets each following name/value pair,
 * stripping double quotes from values.
 */
using System;
using System.Linq;
using FenteRia;

namespace PropertySetter
{
	class PropertySetter
	{
		static void Main(string[] args)
		{
			try
			{
				if (args[0].Contains("help") || args[0].Contains("?"))
				{
					Console.WriteLine("Usage: arg1 - config file location, followed by space-delimited <setting_name>/<setting_value> pairs");
					return;
				}

				ConfigUtils.ConfigFilePath = args[0];
				// Stopping before Length - 1 ignores a trailing name lacking a value.
				for (var i = 1; i < args.Length - 1; i += 2)
				{
					if (args[i + 1].Contains('"'))
					{
						args[i + 1] = args[i + 1].Replace("\"", "");
					}

					ConfigUtils.Set(args[i], args[i + 1]);
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine($"{e.Message}\n{e.StackTrace}");
			}
		}
	}
}
