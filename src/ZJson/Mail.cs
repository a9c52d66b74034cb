// Game code missing from the first commit: one mail of the inbox, as kept in the mail cache file.
using System;

namespace ZJson
{
	/// <summary>
	/// A mail: its id, content and creation time stamp (seconds), stored as "id", "content" and
	/// "createdTime".
	/// </summary>
	[Serializable]
	public class Mail
	{
		public string id;

		public MailContent content;

		public long createdTime;

		public Mail ()
		{
		}

		public void ReadJson (JSONObject json)
		{
			this.id = string.Empty;
			this.createdTime = 0;
			this.content = new MailContent ();

			if (json == null || false == json.IsObject) {
				this.content.ReadJson (null);
				return;
			}

			json.GetField (out this.id, "id", string.Empty);
			json.GetField (ref this.createdTime, "createdTime");
			this.content.ReadJson (json.GetField ("content"));
		}

		public JSONObject WriteJson ()
		{
			JSONObject jsonRet = new JSONObject (JSONObject.Type.OBJECT);

			jsonRet.SetField ("id", this.id);
			jsonRet.SetField ("createdTime", this.createdTime);
			if (this.content != null) {
				jsonRet.SetField ("content", this.content.WriteJson ());
			}

			return jsonRet;
		}
	}
}
