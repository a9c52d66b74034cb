/*
 * Reads and writes a mail sender's id, name and image as JSON. The name and img fields go through
 * the unescape and escape helpers; id is copied as is.
 */
using System;

namespace ZJson
{
	[Serializable]
	public class MailFromData
	{
		public string id;

		public string name;

		public string img;

		public MailFromData ()
		{
		}

		public void ReadJson(JSONObject json)
		{
			// Fields are reset first, so a null or non-object input yields empty strings rather
			// than stale values.
			this.id = string.Empty;
			this.name = string.Empty;
			this.img = string.Empty;

			if (json == null || false == json.IsObject) {
				return;
			}

			json.GetField (out this.id, "id", string.Empty);
			json.GetFieldUnescape (ref this.name, "name", string.Empty);
			json.GetFieldUnescape (ref this.img, "img", string.Empty);
		}

		public JSONObject WriteJson ()
		{
			JSONObject jsonRet = new JSONObject (JSONObject.Type.OBJECT);

			jsonRet.SetField ("id", this.id);
			jsonRet.SetFieldEscape ("name", this.name);
			jsonRet.SetFieldEscape ("img", this.img);

			return jsonRet;
		}
	}
}
