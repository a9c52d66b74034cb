/*
 * Holds one mail reward's item id and count for MailData.
 */
using System;

namespace ZJson
{
	[Serializable]
	public class MailDataReward
	{
		public int itemId;

		public int itemCount;

		public MailDataReward ()
		{
		}
	}
}
