// Stand-in for the legacy UnityEngine.WWW: a GET through UnityWebRequest, yieldable until done.
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction
    {
        readonly UnityWebRequest request;
        Texture2D tex;

        public WWW(string url)
        {
            this.url = url;
            request = UnityWebRequest.Get(url);
            request.SendWebRequest();
        }

        public string url { get; }
        public bool isDone => request.isDone;
        public override bool keepWaiting => !isDone;
        public string error => isDone ? request.error : null;
        public byte[] bytes => isDone ? request.downloadHandler.data ?? new byte[0] : new byte[0];
        public string text => isDone ? request.downloadHandler.text ?? "" : "";

        /// <summary>A blank placeholder texture; its size is read from PNG data (8x8 otherwise, as Unity's stand-in image).</summary>
        public Texture2D texture
        {
            get
            {
                if (!isDone) return null;
                if (tex == null)
                {
                    var b = bytes;
                    bool png = b.Length >= 24 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G';
                    int w = png ? b[16] << 24 | b[17] << 16 | b[18] << 8 | b[19] : 8;
                    int h = png ? b[20] << 24 | b[21] << 16 | b[22] << 8 | b[23] : 8;
                    tex = new Texture2D(w, h) { name = url };
                }
                return tex;
            }
        }
    }
}
