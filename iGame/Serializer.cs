/*
 * Converts objects to and from Base64 text through one shared SOAP formatter, so serialized
 * objects can travel as strings.
 */
using System;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Soap;
using System.IO;

namespace iGame
{
	public class Serializer
	{
		static SoapFormatter sFormat = new SoapFormatter() { FilterLevel = TypeFilterLevel.Low };

		public static string Serialize(object obj)
		{
			MemoryStream ms = new MemoryStream();
			sFormat.Serialize(ms, obj);
			return Convert.ToBase64String(ms.ToArray());
		}

		public static object Deserialize(object ser)
		{
			try
			{
				byte[] rawData = Convert.FromBase64String(Convert.ToString(ser)); 
				MemoryStream ms = new MemoryStream(rawData);
				return sFormat.Deserialize(ms);
			} catch (Exception) {
				// Any failure, such as malformed Base64 or an unreadable SOAP payload, yields null
				// instead of an exception.
				return null;
			}
		}
	}
}
