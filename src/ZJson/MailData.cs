/*
 * Converts a mail's reward list and free-form extra object to and from JSONObject. ReadJson fills
 * both fields from a parsed object, and WriteJson builds a new object from them.
 */
using System;
using System.Collections.Generic;

namespace ZJson
{
	[Serializable]
	public class MailData
	{
		public List<MailDataReward> rewards;

		public JSONObject extra;

		public MailData ()
		{
		}

		public void ReadJson(JSONObject json)
		{
			// Both fields are reset before any check. A null or non-object input therefore leaves
			// an empty list and an empty object, not the values from an earlier read.
			this.rewards = new List<MailDataReward> ();
			this.extra = JSONObject.Create (JSONObject.Type.OBJECT);

			if (json == null || false == json.IsObject) {
				return;
			}

			JSONObject rewards = json.GetField ("rewards");
			if (rewards != null && rewards.IsArray) {
				for (int i = 0; i < rewards.Count; i++) {
					JSONObject item = rewards [i];
					MailDataReward mailDataReward = new MailDataReward ();
                    // A missing id or count reads as 0.
                    item.GetField(out mailDataReward.itemId, "id", 0);
                    item.GetField(out mailDataReward.itemCount, "count", 0);
					this.rewards.Add (mailDataReward);
				}
			}

			// A mail without "extra" keeps the empty default.
			if (json.GetField ("extra") != null) {
				this.extra = json.GetField ("extra");
			}
		}

		public JSONObject WriteJson ()
		{
			JSONObject jsonRet = new JSONObject (JSONObject.Type.OBJECT);

			// A null or empty list writes no rewards key, and ReadJson reads that back as an empty
			// list.
			if(this.rewards != null && this.rewards.Count > 0)
			{
				JSONObject jsonRewards = new JSONObject (JSONObject.Type.ARRAY);

				for (int i = 0; i < this.rewards.Count; i++) {
					MailDataReward reward = this.rewards [i];
					JSONObject item = new JSONObject (JSONObject.Type.OBJECT);

					item.SetField ("id", (long)reward.itemId);
					item.SetField ("count", (long)reward.itemCount);

					jsonRewards.Add (item);
				}

				jsonRet.SetField ("rewards", jsonRewards);
			}

			jsonRet.SetField ("extra", this.extra);

			return jsonRet;
		}
	}
}
