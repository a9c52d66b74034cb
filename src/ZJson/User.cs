/*
 * A plain serializable record of a user's ids, three long time values and a string-to-long version
 * map.
 */
using System;
using System.Collections.Generic;

namespace ZJson
{
	[Serializable]
	public class User
	{
		public string Uid;

		public string SocialID;

		public string DeviceID;

		public long CreateTime;

		public long UpdateTime;

		public long ServerTime;

		public Dictionary <string, long> VerMap;
	};
}
