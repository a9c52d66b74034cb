// Game code missing from the first commit: what a mail says and gives.
using System;

namespace ZJson
{
	/// <summary>
	/// Kind ("system", "friend", "friend_energy"), title text id and its parameters, message,
	/// sender and data (rewards); stored under the field names.
	/// </summary>
	[Serializable]
	public class MailContent
	{
		public string type;

		public string title_id;

		public JSONObject title_params;

		public string message;

		public MailFromData from;

		public MailData data;

		public MailContent ()
		{
		}

		public void ReadJson (JSONObject json)
		{
			// Like MailData and MailFromData, reading always leaves a sender and data, empty when
			// the input has none.
			this.type = string.Empty;
			this.title_id = string.Empty;
			this.message = string.Empty;
			this.title_params = null;
			this.from = new MailFromData ();
			this.data = new MailData ();

			if (json == null || false == json.IsObject) {
				this.from.ReadJson (null);
				this.data.ReadJson (null);
				return;
			}

			json.GetField (out this.type, "type", string.Empty);
			json.GetField (out this.title_id, "title_id", string.Empty);
			json.GetField (out this.message, "message", string.Empty);
			JSONObject titleParams = json.GetField ("title_params");
			if (titleParams != null && titleParams.IsObject) {
				this.title_params = titleParams;
			}
			this.from.ReadJson (json.GetField ("from"));
			this.data.ReadJson (json.GetField ("data"));
		}

		public JSONObject WriteJson ()
		{
			JSONObject jsonRet = new JSONObject (JSONObject.Type.OBJECT);

			jsonRet.SetField ("type", this.type ?? string.Empty);
			jsonRet.SetField ("title_id", this.title_id ?? string.Empty);
			jsonRet.SetField ("message", this.message ?? string.Empty);
			if (this.title_params != null) {
				jsonRet.SetField ("title_params", this.title_params);
			}
			if (this.from != null) {
				jsonRet.SetField ("from", this.from.WriteJson ());
			}
			if (this.data != null) {
				jsonRet.SetField ("data", this.data.WriteJson ());
			}

			return jsonRet;
		}
	}
}
