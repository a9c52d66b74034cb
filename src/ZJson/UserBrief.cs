/*
 * Pairs a user id with an arbitrary JSON data object.
 */
using System;

namespace ZJson
{
	[Serializable]
	public class UserBrief
	{
		public string Uid;

		public JSONObject Data;
	}
}
