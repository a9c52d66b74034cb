// Stand-in for the legacy UnityEngine.WWW: a GET through UnityWebRequest, yieldable until done.
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction
    {
        readonly UnityWebRequest request;
        readonly string url;
        Texture2D tex;

        public WWW(string url)
        {
            this.url = url;
            request = UnityWebRequest.Get(url);
            request.Send();
        }

        public override bool keepWaiting => !request.isDone;

        /// <summary>A blank placeholder texture; its size is read from PNG data (8x8 otherwise, as Unity's stand-in image).</summary>
        public Texture2D texture
        {
            get
            {
                if (!request.isDone) return null;
                if (tex == null)
                {
                    var b = request.downloadHandler.data ?? new byte[0];
                    bool png = b.Length >= 24 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G';
                    tex = new Texture2D(png ? b[16] << 24 | b[17] << 16 | b[18] << 8 | b[19] : 8, png ? b[20] << 24 | b[21] << 16 | b[22] << 8 | b[23] : 8) { name = url };
                }
                return tex;
            }
        }
    }
}
