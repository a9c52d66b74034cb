/*
 * Static helpers for a Unity game that mostly extend Transform, GameObject, Image, vectors and
 * collections. They cover recursive searches and edits of the scene hierarchy, small vector math,
 * weighted random picks, time and number formatting through ZLocalizationManager, and integer id
 * lists parsed from text. A group of static fields holds reused buffers and the state for sprite
 * downloads: _imageMap and spriteId let only the newest download for an Image apply, and
 * _wwwSpriteMap caches downloaded sprites by URL. A look-alike-character KMP search supports
 * bad-word filtering, and a final helper closes unfinished color tags in rich text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Text;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public static class GameUtils {

    #region Unity utils...

    #region Transform utils...

    /// <summary>
    /// Both constants are in seconds and are used by GetFormattedTime to split a second count.
    /// </summary>
    public const int ONE_MINUTE = 60;
    public const int ONE_HOUR = 60 * 60;

    // 根据名字查找子节点，递归
    public static Transform FindChildRecursive(this Transform parent, String childName) {
        // The first match, depth first, wins.
        Transform retTransform = null;
        // The parent itself is never tested, only its descendants, and null is returned when
        // nothing matches.
        foreach (Transform ct in parent) {
            if (ct.name == childName) {
                retTransform = ct;
            }
            if (retTransform == null) {
                retTransform = FindChildRecursive(ct, childName);
            }
            if (retTransform != null) {
                break;
            }
        }
        return retTransform;
    }

    // 根据名字和类型查找子节点，递归
    public static T FindChildRecursiveNameAndType<T>(this Transform parent, String childName) where T : Component {
        // A child whose name matches but lacks a T component is passed over, and the search still
        // goes into its subtree.
        T retComp = null;
        foreach (Transform ct in parent) {
            if (ct.name == childName) {
                T comp = ct.GetComponent<T>();
                if (comp != null) {
                    retComp = comp;
                    break;
                }
            }
            if (retComp == null) {
                retComp = FindChildRecursiveNameAndType<T>(ct, childName);
            }
        }
        return retComp;
    }

    // 根据类型查找子节点，返回第一个，递归
    public static T FindChildTypeRecursive<T>(this Transform parent) where T : Component {
        // Pre-order depth first: each child is tested before its own subtree and before the next
        // sibling, and the parent itself is skipped.
        foreach (Transform ct in parent) {
            T comp = ct.GetComponent<T>();
            if (comp != null) return comp;
            comp = FindChildTypeRecursive<T>(ct);
            if (comp != null) return comp;
        }
        return null;
    }

    // 根据类型列出子节点，递归
    public static IList<T> FindChildTypeRecursive<T>(this Transform parent, IList<T> list) where T : Component {
        // Results are appended in pre-order and the list is not cleared first, so one list can
        // gather results from several roots.
        foreach (Transform ct in parent) {
            T comp = ct.GetComponent<T>();
            if (comp != null) list.Add(comp);
            FindChildTypeRecursive(ct, list);
        }
        return list;
    }

    /// <summary>
    /// The search starts at self, so a T on self wins over any ancestor, and it climbs until it
    /// passes the root.
    /// </summary>
    public static T FindParentType<T>(this Transform self) where T : Component {
        while (self != null) {
            T comp = self.GetComponent<T>();
            if (comp != null) return comp;
            self = self.parent;
        }
        return null;
    }

    public static void RemoveAllChildren(this Transform parent) {
        if (parent.childCount > 0) {
            // Children are copied out first so the destroy loop doesn't enumerate the transform
            // being changed; Destroy is deferred, so childCount stays the same until the end of
            // the frame.
            var list = new List<GameObject>();
            foreach (Transform t in parent) {
                list.Add(t.gameObject);
            }
            foreach (var item in list) {
                UnityEngine.Object.Destroy(item);
            }
        }
    }

    public static Vector3 GetMeshCenter(this Transform self) {
        var mr = self.GetComponent<MeshRenderer>();
        if (mr) {
            var b = mr.bounds;
            // (min + max) * 0.5 is the world-space center of the renderer bounds; without a
            // MeshRenderer the transform position is used.
            return Vector3.Scale(b.min + b.max, new Vector3(0.5f, 0.5f, 0.5f));
        } else {
            return self.position;
        }
    }

    public static Vector3 GetMeshTop(this Transform self) {
        var mr = self.GetComponent<MeshRenderer>();
        if (mr) {
            var bound = mr.bounds;
            Vector3 min = bound.min;
            Vector3 max = bound.max;
            // Takes the bounds center on x and z and the top face on y, which gives a point on top
            // of the mesh.
            return new Vector3((min.x + max.x) * 0.5f, max.y, (min.z + max.z) * 0.5f);
        } else {
            return self.position;
        }
    }

    #endregion

    #region conversion utils...

    public static Vector3 ConvertToV3(this Vector4 v) {
        return new Vector3(v.x, v.y, v.z);
    }

    public static Vector2 ConvertToV2(this Vector3 v) {
        return new Vector2(v.x, v.y);
    }

    public static Vector2 ConvertToXZ(this Vector3 v) {
        return new Vector2(v.x, v.z);
    }

    public static Vector2 JitterDir(this Vector2 dir, float range) {
        // The offset is a random point inside a circle of radius range; after adding it the sum is
        // normalized, so the result has unit length and the jitter only bends the direction.
        Vector2 randomDir = UnityEngine.Random.insideUnitCircle * range;
        return (dir + randomDir).normalized;
    }

    public static float DistSqVector2(Vector3 v1, Vector3 v2) {
        // Only x and y are compared, so points that differ only in z give 0.
        float dx = v1.x - v2.x;
        float dy = v1.y - v2.y;
        return (dx * dx + dy * dy);
    }

    public static Quaternion DirToQuat(float x, float y) {
        // Rotates about Z so that local +X points along (x, y); Atan2 covers all quadrants, for
        // example (0, 1) gives 90 degrees and (-1, 0) gives 180.
        return Quaternion.Euler(0, 0, Mathf.Rad2Deg * Mathf.Atan2(y, x));
    }

    public static Quaternion DirToQuat(float x, float y, float addAngle) {
        return Quaternion.Euler(0, 0, Mathf.Rad2Deg * Mathf.Atan2(y, x) + addAngle);
    }

    #endregion

    #region List Utils

    public static T RandomElement<T>(List<T> list) {
        // Int Random.Range excludes its maximum, so the index runs from 0 to Count - 1; an empty
        // list throws.
        var index = UnityEngine.Random.Range(0, list.Count);
        return list[index];
    }

    public static T RandomElement<T>(T[] list) {
        var index = UnityEngine.Random.Range(0, list.Length);
        return list[index];
    }

    public static int RandomIndexByWeight(int[] weight) {
        int len = 0;
        // Example with weights {1, 3}: len is 4 and ran is drawn in [0, 4]; ran 2.5 is not below
        // 1, drops to 1.5, is below 3, and index 1 is returned.
        for (var i = 0; i < weight.Length; i++) { len += weight[i]; }
        var ran = UnityEngine.Random.Range(0f, len);
        for (var i = 0; i < weight.Length; i++) {
            if (ran < weight[i]) { return i; }
            ran -= weight[i];
        }
        // Float Random.Range can return its maximum, which passes every bucket; this line sends
        // that case to the last index.
        return weight.Length - 1;
    }

    public static T RandomElementByWeight<T>(T[] list, int[] weight) {
        var index = RandomIndexByWeight(weight);
        return list[index];
    }

    public static void ArrayShuffle<T>(T[] list) {
        int n = list.Length;
        while (n > 0) {
            // n-- passes the old n as the exclusive maximum and then decrements, so k lies in [0,
            // n] and the element at n is swapped with one at or before it, which is a Fisher–Yates
            // shuffle from the back.
            var k = UnityEngine.Random.Range(0, n--);
            var temp = list[n];
            list[n] = list[k];
            list[k] = temp;
        }
    }

    #endregion

    #region UI Utils...

    // http://answers.unity3d.com/questions/1001291/detect-if-mouse-is-over-ui-element-and-prevent-oth.html

    private static PointerEventData _eventDataCurrentPosition = null;
    /// <summary>
    /// The pointer event data and result list are reused across calls to avoid allocating each
    /// frame; the event data is bound to EventSystem.current when first created.
    /// </summary>
    private static List<RaycastResult> _raycastResults = new List<RaycastResult>();

    public static bool IsPointerOverUIObject(GraphicRaycaster uiRaycaster) {
        if (uiRaycaster == null) { return false; }
        if (_eventDataCurrentPosition == null) {
            _eventDataCurrentPosition = new PointerEventData(EventSystem.current);
        }
        _raycastResults.Clear();
        // Any raycast hit from the given raycaster at the mouse position counts as over the UI.
        _eventDataCurrentPosition.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
        uiRaycaster.Raycast(_eventDataCurrentPosition, _raycastResults);
        return _raycastResults.Count > 0;
    }

    #endregion

    #region Vector2 extension

    public static Vector2 Rotate(this Vector2 v, float angle) {
        // The angle is in radians because Mathf.Sin and Mathf.Cos take radians; rotating (1, 0) by
        // PI/2 gives about (0, 1).
        float sin = Mathf.Sin(angle);
        float cos = Mathf.Cos(angle);

        float tx = v.x;
        float ty = v.y;
        v.x = (cos * tx) - (sin * ty);
        v.y = (sin * tx) + (cos * ty);
        return v;
    }

    #endregion

    #region Shield Utility
    /// <summary>
    /// 格式化时间
    /// </summary>
    /// <returns></returns>
    public static string GetFormattedTime(int time) {
        // Example 3725 seconds: h = 1, left = 125, m = 2, s = 5; since h is at least 1 the hour
        // format is used with 1 and "02", and the seconds are dropped.
        int h = time / GameUtils.ONE_HOUR;
        int left = (time - h * GameUtils.ONE_HOUR);
        int m = left / GameUtils.ONE_MINUTE;
        int s = time - h * GameUtils.ONE_HOUR - m * GameUtils.ONE_MINUTE;
        string formatted;
        if (h >= 1) {
            string timeFormat = Singleton<ZLocalizationManager>.Instance.Translate("TID_CODE_HOUR_MIN");
            // Values under 10 get a leading zero by hand, so each slot in the translated format
            // receives a two-digit string.
            formatted = string.Format(timeFormat, h, m < 10 ? "0" + m : string.Empty + m);
        } else {
            string timeFormat = Singleton<ZLocalizationManager>.Instance.Translate("TID_CODE_MIN_SECOND");
            formatted = string.Format(timeFormat, m < 10 ? "0" + m : string.Empty + m, s < 10 ? "0" + s : string.Empty + s);
        }
        return formatted;
    }

    public static int GetUnixTimeStamp() {
        // Whole seconds since the Unix epoch in UTC, truncated by the int cast.
        var ts = DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1));
        return (int)ts.TotalSeconds;
    }

    //按照当前地区按照不同规则显示时间
    public static string GetLocalizedTime(int hour, int min, int sec) {
        if (Singleton<ZLocalizationManager>.Instance.CurrentLang.ToLower() == "en") {
            // 12-hour clock for English: 12 stays 12 pm, 13 becomes 01 pm, and hour 0 prints as 12
            // am.
            if (hour >= 12) {
                if (hour > 12) {
                    hour -= 12;
                }
                return string.Format("{0}:{1}:{2} pm", hour.ToString("D2"), min.ToString("D2"), sec.ToString("D2"));
            } else {
                if (hour == 0) {
                    hour = 12;
                }
                return string.Format("{0}:{1}:{2} am", hour.ToString("D2"), min.ToString("D2"), sec.ToString("D2"));
            }
        } else {
            // Languages other than English get a 24-hour clock with every part padded to two
            // digits.
            return string.Format("{0}:{1}:{2}", hour.ToString("D2"), min.ToString("D2"), sec.ToString("D2"));
        }
    }


    #endregion


    public static Vector3 CalculateCubicBezierPoint(float t, Vector3 startPos, Vector3 controlPos, Vector3 endPos) {
        // Evaluates (1-t)²·start + 2(1-t)t·control + t²·end; t = 0 gives startPos, t = 1 gives
        // endPos, t = 0.5 gives 0.25·start + 0.5·control + 0.25·end.
        float u = 1 - t;
        float tt = t * t;
        float uu = u * u;
        Vector3 p = uu * startPos;
        p += 2 * u * t * controlPos;
        p += tt * endPos;
        return p;
    }

    #region 浮点数判等扩展
    public const float kFloatEpsilon = 1e-6f;
    public const float kFloatApproximateEpsilon = 0.01f;
    public const double kDoubleEpsilon = 1e-8f;

    // 浮点数判等，精度1e-6f
    public static bool FloatEqual(float left, float right) {
        float diff = left - right;
        // The tolerance bounds are inclusive, so a difference of exactly kFloatEpsilon still
        // counts as equal.
        if (diff <= kFloatEpsilon && diff >= -kFloatEpsilon) { return true; }
        return false;
    }

    public static bool FloatApproximateEqual(float left, float right) {
        float diff = left - right;
        if (diff <= kFloatApproximateEpsilon && diff >= -kFloatApproximateEpsilon) { return true; }
        return false;
    }

    public static bool DoubleEqual(double left, double right) {
        double diff = left - right;
        if (diff <= kDoubleEpsilon && diff >= -kDoubleEpsilon) { return true; }
        return false;
    }

    public static bool VectorEqual(Vector3 left, Vector3 right) {
        return FloatEqual(left.x, right.x) && FloatEqual(left.y, right.y) && FloatEqual(left.z, right.z);
    }

    public static bool VectorApproximateEqual(Vector3 left, Vector3 right) {
        return FloatApproximateEqual(left.x, right.x) && FloatApproximateEqual(left.y, right.y) && FloatApproximateEqual(left.z, right.z);
    }


    #endregion


    #region 时间转换扩展

    public static DateTime GetTimeStamp() {
        // Adds the seconds from ZTimeUtils.GetLocalStableTime to ZTimeUtils.epochStart.
        return ZTimeUtils.epochStart.AddSeconds(ZTimeUtils.GetLocalStableTime());
    }

    public static DateTime GetTimeStamp(int seconds) {
        return GetTimeStamp().AddSeconds(seconds);
    }

    public static string DurationToHMS(int duration) {
        var span = new TimeSpan(0, 0, duration);
        // Days are folded into hours, so 90061 seconds (1 day 1:01:01) prints as 25:01:01; below
        // one hour only MM:SS is printed.
        int hours = span.Days * 24 + span.Hours;
        if (hours > 0) {
            return string.Format("{0:D2}:{1:D2}:{2:D2}", hours, span.Minutes, span.Seconds);
        }
        return string.Format("{0:D2}:{1:D2}", span.Minutes, span.Seconds);
    }

    #endregion


    #region 调试工具

    /// <summary>
    /// get call stack , for Error debug
    /// </summary>
    public static string StackTrace() {
        // Starts as null; string concatenation treats null as empty, so the first frame gives a
        // string beginning with a line break.
        string retTrace = null;
        StackTrace st = new StackTrace(true);
        StackFrame[] sf = st.GetFrames();

        for (int i = 0; i < sf.Length; i++) {
            retTrace += ("\r\n FileName: " + sf[i].GetFileName()
                + " FullName: " + sf[i].GetMethod().DeclaringType.FullName
                + " Function: " + sf[i].GetMethod().Name
                + " Line: " + sf[i].GetFileLineNumber());

        }
        return retTrace;
    }



    #endregion


    /// <summary>
    /// 按照层次结构排序
    /// </summary>
    public static int CompareHierarchy(Transform A, Transform B) {
        if (A == B) { return 0; }
        // Each list holds its transform first and then every ancestor up to the root, so index i
        // is the ancestor i levels up.
        var parentA = new List<Transform>();
        var parentB = new List<Transform>();
        parentA.Add(A);
        parentB.Add(B);
        GetParents(A, parentA);
        GetParents(B, parentB);
        int ai = -1, ib = -1;
        // The outer scan finds the nearest common ancestor; A != B here, so any match has ai or ib
        // above 0 and the test below stops the loop.
        for (int i = 0; i < parentA.Count; i++) {
            for (int j = 0; j < parentB.Count; j++) {
                if (parentA[i] == parentB[j]) {
                    ai = i;
                    ib = j;
                    break;
                }
            }
            if (ai > 0 || ib > 0)
                break;
        }

        if (ai < 0 && ib < 0) {
            // No common ancestor: the two roots are ordered by sibling index.
            return parentA[parentA.Count - 1].GetSiblingIndex() - parentB[parentB.Count - 1].GetSiblingIndex();
        } else if (ai > 0 && ib > 0) {
            // Both sit below the common ancestor: the children of that ancestor on each chain are
            // ordered by sibling index, so earlier siblings and their subtrees sort first.
            return parentA[ai - 1].GetSiblingIndex() - parentB[ib - 1].GetSiblingIndex();
        } else {
            // One is an ancestor of the other: the ancestor has index 0, so for example A as
            // parent of B gives 0 - 1 = -1 and the ancestor sorts first.
            return ai - ib;
        }
    }

    static void GetParents(Transform A, List<Transform> parents) {
        if (A.parent != null) {
            parents.Add(A.parent);
            GetParents(A.parent, parents);
        }
    }

    #region Network

    public static void ParseHost(this string host, out string addr, out int port) {
        // Expects text of the form name:port; without a colon ss[1] is out of range, and a port
        // that isn't numeric makes Convert.ToInt32 throw.
        var ss = host.Split(':');
        addr = ss[0];
        port = Convert.ToInt32(ss[1]);
    }

    #endregion

    public static void DisableRaycastTargetRecursive(this Transform root) {
        // Graphics on objects without a Button stop receiving raycasts, while Button objects keep
        // theirs, so only buttons stay clickable in the subtree.
        var img = root.GetComponent<Graphic>();
        var btn = root.GetComponent<Button>();
        if (img != null && btn == null) {
            img.raycastTarget = false;
        }

        for (int i = 0; i < root.childCount; i++) {
            DisableRaycastTargetRecursive(root.GetChild(i));
        }
    }

    private static char[] _seps = new char[] { ',' };
    private static char[] doubleSeps = new char[] { ',', '(' };
    public static void SplitStringToIds(List<int> result, string str, char sep = ',') {
        // The separator is written into the shared static _seps array on each call instead of
        // allocating a new array.
        _seps[0] = sep;
        var ss = str.Split(_seps);
        result.Clear();
        for (var i = 0; i < ss.Length; i++) {
            int id;
            // Entries that are not integers are skipped, so "1,a,,3" gives [1, 3]; result is
            // cleared first.
            if (Int32.TryParse(ss[i], out id)) {
                result.Add(id);
            }
        }
    }

    public static string JoinIdsToString(List<int> ids, char sep = ',') {
        var sb = new StringBuilder();
        // The separator goes only between entries: [1, 2, 3] gives "1,2,3" and an empty list gives
        // "".
        for (int i = 0; i < ids.Count; i++) {
            if (i > 0) {
                sb.Append(sep);
            }
            sb.Append(ids[i]);
        }
        return sb.ToString();
    }

    public static void SplitStringToIdArrays(List<List<int>> results, string str, char sepBase = ',', char sepLeft = '(', char sepRight = ')') {
        results.Clear();
        // Example "(1, 2),(3)": spaces are removed, splitting on '(' gives "", "1,2),", "3)",
        // trimming ')' and ',' from each end leaves "", "1,2", "3", and the result is [[1, 2],
        // [3]].
        str = str.Replace(" ", string.Empty);
        doubleSeps[0] = sepRight;
        doubleSeps[1] = sepBase;
        var sss = str.Split(sepLeft);
        for (int i = 0; i < sss.Length; i++) {
            String ss = sss[i].Trim();
            ss = ss.TrimEnd(doubleSeps);
            // Empty pieces and groups with no valid integers add no entry.
            if (!String.IsNullOrEmpty(ss)) {
                List<int> result = new List<int>();
                SplitStringToIds(result, ss, sepBase);
                if (result.Count > 0) {
                    results.Add(result);
                }
            }
        }
    }

    private static int spriteId = 0;
    private static Dictionary<Component, int> _imageMap = new Dictionary<Component, int>();

    private static IEnumerator _setAvatar(Component comp, String url, bool withCache, System.Action<string, Sprite> callback = null) {
        // Each download gets a new id stored for its component; when it finishes it applies only
        // if the map still holds that id, so if two requests for one Image get ids 5 and 6, the
        // result for 5 is dropped.
        spriteId++;
        _imageMap[comp] = spriteId;
        int beforeSpriteId = spriteId;
        WWW www = new WWW(url);
        yield return www;
        int afterSpriteId;
        if (_imageMap.TryGetValue(comp, out afterSpriteId) && afterSpriteId == beforeSpriteId) {
            // The entry is removed once the newest download completes, so the map keeps only
            // pending requests.
            _imageMap.Remove(comp);
            if (comp != null) {
                Image img = comp.GetComponent<Image>();
                // Each read of www.texture makes a new texture, so it is read once.
                Texture2D tex = www.texture;
                if (img != null && tex != null) {
                    var sp = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                    if (withCache) {
                        // The cache is keyed by URL and is read by OverrideSpriteByURL only after
                        // the resource manager returns no sprite.
                        _wwwSpriteMap[url] = sp;
                    }
                    img.overrideSprite = sp;
                }
            }
        }
    }

    private static Dictionary<string, Sprite> _wwwSpriteMap = new Dictionary<string, Sprite>();

    /// <summary>
    /// 设置渲染顺序
    /// </summary>
    public static void SetRenderLayerAndOrder(this GameObject go, string layer, int order) {
        // GetComponentsInChildren includes the object itself but, by default, not inactive
        // children.
        var rs = go.GetComponentsInChildren<Renderer>();
        if (rs != null) {
            for (int i = 0; i < rs.Length; i++) {
                rs[i].sortingLayerName = layer;
                rs[i].sortingOrder = order;
            }
        }
    }

    /// <summary>
    /// delay clear _imageMap
    /// </summary>
    public static void ClearImageMap(Component comp) {
        // Removing the entry makes any pending download for this component discard its result.
        _imageMap.Remove(comp);
    }

    public static void OverrideSpriteByURL(this MonoBehaviour owner, Image img, String url, bool withCache = true) {
        // Clearing the entry first cancels the result of an earlier download for this Image even
        // when the new URL is empty.
        _imageMap.Remove(img);
        if (String.IsNullOrEmpty(url)) { return; }
        if (img == null) { return; }
        // Lookup order: the resource manager first, then the URL sprite cache when withCache is
        // set, then a download coroutine run on owner; with a null owner nothing is loaded.
        Singleton<ZResourceManager>.Instance.CreateAsync<Sprite>(url, false, (sprite) => {
            if (sprite != null) {
                img.overrideSprite = sprite;
            } else {
                if (withCache && _wwwSpriteMap.TryGetValue(url, out sprite)) {
                    img.overrideSprite = sprite;
                } else if (owner != null) {
                    owner.StartCoroutine(_setAvatar(img, url, withCache));
                }
            }
        });
    }

    public static void SetResourceByPath(this Image img, String path, bool setNativeSize = true) {
        if (String.IsNullOrEmpty(path)) { return; }
        if (img == null) { return; }
        // Resources.Load paths are relative to a Resources folder; a missing sprite leaves the
        // Image as it was.
        Sprite sprite = Resources.Load<Sprite>(path);
        if (sprite == null) { return; }
        img.overrideSprite = sprite;
        if (setNativeSize) { img.SetNativeSize(); }
    }

    public static GameObject ReplaceChildByPrefab(Transform rootNode, String name) {
        // Destroy is deferred, so the old children still exist for the rest of this frame next to
        // the new instance.
        RemoveAllChildren(rootNode);
        GameObject prefab = Resources.Load<GameObject>(name);
        if (prefab != null) {
            return UnityEngine.Object.Instantiate(prefab, rootNode);
        }
        return null;
    }

    public static int Bool2Int(bool b) {
        return b ? 1 : 0;
    }

    public static bool Int2Bool(int i) {
        return (i) != 0 ? true : false;
    }

    /// <summary>
    /// print each pair
    /// </summary>
    public static String ToPrettyString<TKey, TValue>(this IDictionary<TKey, TValue> dict) {
        StringBuilder sb = new StringBuilder();
        sb.Append("{");
        foreach (var kv in dict) {
            // Each pair is padded with spaces, so {a:1, b:2} prints as "{ a=1  b=2 }".
            sb.Append(String.Format(" {0}={1} ", kv.Key, kv.Value));
        }
        sb.Append("}");
        return sb.ToString();
    }

    /// <summary>
    /// 字符串拼数字标记
    /// 暂时提供 "x 1" 这么一种用法
    /// </summary>
    public static string AddX(this string number) {
        return "x " + number;
    }

    public static string ToLocalizedString(this int num, string specifier = "F0") {
        // Formats with ZLocalizationManager's CurrentCulture; the default "F0" prints no decimal
        // places.
        return num.ToString(specifier, Singleton<ZLocalizationManager>.Instance.CurrentCulture);
    }

    public static string ToLocalizedString(this float num, string specifier = "F0") {
        return num.ToString(specifier, Singleton<ZLocalizationManager>.Instance.CurrentCulture);
    }

    public static string ToLocalizedString(this double num, string specifier = "F0") {
        return num.ToString(specifier, Singleton<ZLocalizationManager>.Instance.CurrentCulture);
    }

    public static string ToLocalizedString(this long num, string specifier = "F0") {
        return num.ToString(specifier, Singleton<ZLocalizationManager>.Instance.CurrentCulture);
    }

    public static int FastDistance(float xDiff, float zDiff) {
        // Each difference is cut to an integer before its absolute value, so fractions are lost.
        int xd = Mathf.Abs((int)xDiff);
        int zd = Mathf.Abs((int)zDiff);

        int shorter = Mathf.Min(xd, zd);
        // Octagonal estimate: sum of both axes minus shorter/2 and shorter/4 plus shorter/16,
        // using shifts; for 10 and 10 it gives 20 - 5 - 2 + 0 = 13 against a true 14.14.
        return xd + zd - (shorter >> 1) - (shorter >> 2) + (shorter >> 4);
    }

    public static int FastDistance(Vector3 src, Vector3 dst) {
        var dx = dst.x - src.x;
        // Only x and z are used, so height differences are ignored.
        var dz = dst.z - src.z;
        return FastDistance(dx, dz);
    }

    public static int CheckDistance(Vector3 src, Vector3 dst, int distanceMin, int distanceMax) {
        // Returns -1 when closer than distanceMin, 1 when farther than distanceMax, and 0 inside;
        // both bounds are inclusive.
        int dis = Math.Max(0, FastDistance(src, dst));
        if (dis < distanceMin) {
            return -1;
        } else if (dis > distanceMax) {
            return 1;
        }
        return 0;
    }

    public static int CheckDistance(Vector3 src, Vector3 dst, float radiusDst, float distanceMin, float distanceMax) {
        float dis = Math.Max(0, Vector3.Distance(src, dst));
        // The target is treated as a disc of radius radiusDst: at centre distance 10 with radius 2
        // it is only too near when 12 < distanceMin, and only too far when 8 > distanceMax.
        if (dis + radiusDst < distanceMin) {
            return -1;
        } else if (dis - radiusDst > distanceMax) {
            return 1;
        }
        return 0;
    }

    public static int CheckDistance(Vector3 org, Vector3 left, Vector3 right) {
        // Squared distances keep the same order as real ones and skip the square root; -1 means
        // left is closer, 1 means right is closer, and 0 means they are equal within FloatEqual
        // tolerance.
        var leftDis = (org - left).sqrMagnitude;
        var rightDis = (org - right).sqrMagnitude;
        if (FloatEqual(leftDis, rightDis)) {
            return 0;
        } else if (leftDis < rightDis) {
            return -1;
        } else {
            return 1;
        }
    }

    // http://codeandweb.com/manuals/spritepackerexporter/writing-data-parser-for-json/c-sharp-sample-exporter
    private static void CopyToDst(this Stream source, Stream destination, int bufferLength) {
        var buffer = new byte[bufferLength];
        int bytes;

        // Copies in blocks of bufferLength until Read returns 0, which marks the end of the source
        // stream.
        while ((bytes = source.Read(buffer, 0, bufferLength)) > 0) {
            destination.Write(buffer, 0, bytes);
        }
    }

    static readonly byte[] lastArray = new byte[] { 0 };

    public static float CircBoth(float a, float b, float t, float factor = 0.9f) {
        // An ease in and out from a to b: t = 0 gives a, t = 0.5 gives the midpoint from either
        // branch, and t = 1 gives b; factor is the exponent shaping both halves.
        t = Mathf.Clamp01(t);
        if (t < 0.5f) {
            return a + (b - a) * 0.5f * (1 - Mathf.Pow(1 - 4 * t * t, factor));
        } else {
            // Maps t in [0.5, 1] onto [-1, 0], so 1 - t*t rises from 0 to 1 and the second half
            // mirrors the first.
            t = t * 2 - 2;
            return a + (b - a) * 0.5f * (Mathf.Pow(1 - t * t, factor) + 1);
        }
    }

    #region MonoBehaviour  Extension
    public static void SetVisible(this MonoBehaviour mono, GameObject go, bool isVisible) {
        // SetActive is only called when the state really changes.
        if (isVisible && !go.activeSelf) {
            go.SetActive(isVisible);
        } else if (!isVisible && go.activeSelf) {
            go.SetActive(isVisible);
        }
    }
    #endregion

    public static void PlayParticalSystem(GameObject go) {
        var partical = go.GetComponent<ParticleSystem>();
        if (partical != null) {
            // Existing particles in this system and its children are cleared so each play starts
            // fresh, with emission turned on again.
            partical.Emit(0);
            partical.Clear(true);
            partical.enableEmission = true;
            partical.Play(true);

        }
    }

    public static void PauseParticalSystem(GameObject go) {
        var partical = go.GetComponent<ParticleSystem>();
        if (partical != null) {
            partical.Pause();
        }
    }

    public static void StopParticalSystem(GameObject go) {
        var partical = go.GetComponent<ParticleSystem>();
        if (partical != null) {
            // Emission is turned off and live particles cleared before stopping, so the effect
            // vanishes at once.
            partical.enableEmission = false;
            partical.Emit(0);
            partical.Clear(true);
            partical.Stop(true);
        }
    }

    public static float ParticleSystemLength(GameObject go) {
        // Includes the object itself and active children; systems with emission off are ignored.
        ParticleSystem[] psList = go.transform.GetComponentsInChildren<ParticleSystem>();

        float retDuration = 0;

        foreach (ParticleSystem ps in psList) {
            if (ps.enableEmission) {
                // Any emitting looping system makes the total length -1, meaning it never ends on
                // its own.
                if (ps.loop)
                    return -1;

                float duration;
                if (ps.emissionRate > 0) {
                    // With a positive emission rate the system may emit for its whole duration, so
                    // the longer of duration and lifetime is taken; the result is the largest over
                    // all systems, or 0 if none emit.
                    duration = ps.startDelay + Mathf.Max(ps.duration, ps.startLifetime);

                } else {
                    duration = ps.startDelay + ps.startLifetime;

                }
                if (duration > retDuration) {
                    retDuration = duration;
                }
            }
        }

        return retDuration;
    }

    public static T GetOrAddComponent<T>(this GameObject go) where T : Component {
        var ret = go.GetComponent<T>();
        if (ret == null) {
            ret = go.AddComponent<T>();
        }
        return ret;
    }

    public static T GetOrAddComponent<T>(this Transform trans) where T : Component {
        var ret = trans.GetComponent<T>();
        if (ret == null) {
            ret = trans.gameObject.AddComponent<T>();
        }
        return ret;
    }

    public static T GetComponentInSelfOrChild<T>(this Transform trans) where T : Component {
        var ret = trans.GetComponent<T>();
        if (ret == null) {
            ret = trans.GetComponentInChildren<T>();
        }
        return ret;
    }

    /// <summary>
    /// 因为枚举的constraint在c#中为class，但实现了IConvertible
    /// 禁止再直接添加Convert.ChangeType
    /// </summary>
    public static T ParseEnum<T>(string k, bool ignoreCase = false) {
        // Enum.Parse throws when k names no member of T.
        return (T)System.Enum.Parse(typeof(T), k, ignoreCase);
    }

    public static String ColorTextTranslate(String id, Color c) {
        var text = Singleton<ZLocalizationManager>.Instance.Translate(id);
        return ColorText(text, c);
    }

    public static String ColorText(String text, Color c) {
        // ToHtmlStringRGB gives six hex digits without alpha, so Color.red wraps text as
        // <color=#FF0000>text</color>.
        var htmlInfo = ColorUtility.ToHtmlStringRGB(c);
        return String.Format("<color=#{0}>{1}</color>", htmlInfo, text);
    }

    public static String ColorSizeTranslate(String id, int size) {
        var text = Singleton<ZLocalizationManager>.Instance.Translate(id);
        return ColorSize(text, size);
    }

    public static String ColorSize(String text, int size) {
        return String.Format("<size={0}>{1}</size>", size, text);
    }

    /// <summary>
    /// Unity 5.5以后设置SetNativeSize保持sprite原始大小，返回1,1,1
    /// 直接保持之前4.5.5代码，取result.width，result.height设置
    /// </summary>
    public static void SetNativeSizeWithoutUnitScale(this Image img) {
        if (img == null) { return; }
        Sprite s = img.sprite;
        // The base sprite is preferred; overrideSprite is used only when no base sprite is set.
        if (s == null) { s = img.overrideSprite; }
        if (s == null) { return; }
        Rect rect = s.rect;
        // sizeDelta takes the sprite rect's pixel width and height directly.
        img.GetComponent<RectTransform>().sizeDelta = new Vector2(rect.width, rect.height);
    }

    public static HashSet<T> AddRange<T>(this HashSet<T> set, ICollection<T> block) {
        // Items already in the set are skipped by HashSet.Add; the same set is returned for
        // chaining.
        if (block.Count == 0) { return set; }
        foreach (var item in block) {
            set.Add(item);
        }
        return set;
    }


    public static T[] CollectionToArray<T>(this ICollection<T> col) {
        var ary = new T[col.Count];
        col.CopyTo(ary, 0);
        return ary;
    }

    // http://answers.unity3d.com/answers/1008735/view.html
    public static void SetLayerRecursive(this Transform parent, int layer) {
        // Sets the layer on the root and every descendant, inactive ones included, since Transform
        // enumeration lists all children.
        parent.gameObject.layer = layer;
        foreach (Transform ct in parent) {
            SetLayerRecursive(ct, layer);
        }
    }


    static Vector3[] _corners = new Vector3[4];

    public static Rect GetRelativeBoundRect(Transform parentTrans, RectTransform trans) {
        // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so corners 0 and 2
        // are opposite; taking min and max of them keeps the rect valid under flips, and z is set
        // to 0.
        trans.GetWorldCorners(_corners);
        Vector3 worldPointMin = new Vector3(Mathf.Min(_corners[0].x, _corners[2].x), Mathf.Min(_corners[0].y, _corners[2].y), 0);
        Vector3 worldPointMax = new Vector3(Mathf.Max(_corners[0].x, _corners[2].x), Mathf.Max(_corners[0].y, _corners[2].y), 0);
        Vector3 min = parentTrans.InverseTransformPoint(worldPointMin);
        Vector3 max = parentTrans.InverseTransformPoint(worldPointMax);
        // The rect is given in parentTrans local space, taken from the two converted opposite
        // corners.
        return new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
    }

    public static String LocalizationForStory(this string tid) {
        // The "{_player_name}" placeholder in the translated text is replaced with the user name
        // from ZGameRuntime.
        return Singleton<ZLocalizationManager>.Instance.Translate(tid).Replace("{_player_name}", Singleton<ZGameRuntime>.Instance.userData.GetUserName());
    }

    public static String Localization(this string tid) {
        return Singleton<ZLocalizationManager>.Instance.Translate(tid);
    }
    #endregion

    /*
     * 屏蔽词匹配逻辑
     * iI  
     * 用中文字典枚举字母大小写，屏蔽词做一层枚举
     * 用户输入的和字典做匹配
     * 屏蔽词程序生成
    */
    #region filter bad 

    public static bool SameCharForBadWord(char a, char b) {
        // Both characters are lower-cased, then 'o' matches '0' and 'l', 'i', '1' all match each
        // other, besides plain equality.
        a = a.ToString().ToLower()[0];
        b = b.ToString().ToLower()[0];
        return (a == 'o' && b == '0') || (a == '0' && b == 'o')
            || (a == 'l' && b == 'i') || (a == 'i' && b == 'l')
            || (a == 'l' && b == '1') || (a == '1' && b == 'l')
            || (a == 'i' && b == '1') || (a == '1' && b == 'i')
            || a == b;
    }


    public static List<int> KMPSearch(string text, string pattern) {
        int N = text.Length;
        int M = pattern.Length;
        if (N < M) return new List<int>();
        // An exact match of equal length returns [0] without building the prefix table, and an
        // empty pattern returns no matches.
        if (N == M && text == pattern) {
            var list = new List<int>();
            list.Add(0);
            return list;
        }
        if (M == 0) return new List<int>();
        var lpsArray = new int[M];
        var occuranceIndex = new List<int>();
        LongestPrefixSuffix(pattern, ref lpsArray);
        int n = 0, m = 0;
        while (n < N) {
            // Matching, like the prefix table, uses SameCharForBadWord (case and look-alike tolerant).
            if (SameCharForBadWord(text[n], pattern[m])) {
                n++;
                m++;
            }
            // After a full match the start index is recorded and m falls back through the table,
            // so overlapping matches are also found; for example "HELL0" with pattern "hello"
            // gives [0].
            if (m == M) {
                occuranceIndex.Add(n - m);
                m = lpsArray[m - 1];
            } else if (n < N && (!SameCharForBadWord(text[n], pattern[m]))) {
                if (m != 0)
                    m = lpsArray[m - 1];
                else
                    n = n + 1;
            }
        }
        return occuranceIndex;
    }

    /// <summary>
    /// lpsArray must have at least pattern.Length slots and the pattern must not be empty; each
    /// slot ends with the length of the longest proper prefix that is also a suffix of
    /// pattern[0..i] under look-alike matching, so "abab" gives [0, 0, 1, 2].
    /// </summary>
    public static void LongestPrefixSuffix(string pattern, ref int[] lpsArray) {
        int M = pattern.Length;
        int len = 0;
        lpsArray[0] = 0;
        int i = 1;
        while (i < M) {
            if (SameCharForBadWord(pattern[i], pattern[len])) {
                len++;
                lpsArray[i] = len;
                i++;
            } else {
                if (len == 0) {
                    lpsArray[i] = 0;
                    i++;
                } else {
                    // On a mismatch the candidate length falls back to the next shorter border
                    // without advancing i.
                    len = lpsArray[len - 1];
                }
            }
        }
    }

    #endregion

    public static string CarveEndNum(string str) {
        int end = str.Length - 1;
        // Walks back while characters are numeric, so "item12" gives "item" and "123" gives "".
        for (int i = str.Length - 1; i >= 0; i--) {
            char c = str[i];
            if (!Char.IsNumber(c)) {
                break;
            }
            end = i - 1;
        }
        return str.Substring(0, end + 1);
    }

    #region HashString
    public static uint HashString(string str) {
        int hash = 5381;
        int i = str.Length;
        while (i > 0) {
            // A djb2-style hash from the last character to the first, using xor; int overflow
            // wraps because the code is unchecked by default, and the cast to uint keeps the bits.
            hash = (hash * 33) ^ Convert.ToInt32(str[--i]);
        }

        return (uint)hash;
    }

    public static int GroupByString(string str, int groupCount = 6) {
        // The hash is reduced into groupCount * 25 buckets and divided by 25, so the default of 6
        // gives groups 0 to 5.
        int hash = (int)(HashString(str) % (ulong)(groupCount * 25));
        return hash / 25;
    }
    #endregion

    public static bool IsConfigStringNull(string str) {
        // Null, blank or whitespace-only text, and "_null" after trimming, all count as empty
        // config values.
        return (str == null || str.Trim() == string.Empty || str.Trim() == "_null");
    }

    #region 信息提示接口
    static public void Prompt(string text) {
        // Text starting with "TID_" is treated as a translation id; other text is shown unchanged
        // through a PromptShowTip event.
        if (text.StartsWith("TID_")) {
            text = Singleton<ZLocalizationManager>.Instance.Translate(text);
        }
        Singleton<ZEventManager>.Instance.Send(GameEvents.PromptShowTip.Create(text));
    }
    #endregion

    public static bool NearlyVectorZero(this Vector3 vec) {
        float dist = kFloatApproximateEpsilon;
        // Each component must be strictly below kFloatApproximateEpsilon in absolute value.
        return (Mathf.Abs(vec.x) < dist && Mathf.Abs(vec.y) < dist && Mathf.Abs(vec.z) < dist);
    }

    public static string CheckRichTextComplete(string originInput) {
        string start = "<color";
        // When '<' outnumbers '>' and its count is odd, a tag was cut mid-way, so the text is
        // trimmed at the last '<': "ab<col" becomes "ab".
        if (originInput.Count(x => x == '<') > originInput.Count(x => x == '>') && originInput.Count(x => x == '<') % 2 == 1) {
            var last = originInput.LastIndexOf('<');
            return originInput.Substring(0, last);
        }
        var end = "</color>";
        var theEnd = end.Length -1;
        var outPut = originInput;
        var findStart = originInput.IndexOf(start);
        // Each "<color" is paired with a later "</color>"; only the first opening left without a
        // closing tag is changed.
        while (findStart >= 0) {
            var findEnd = originInput.IndexOf(end,findStart);
            if (findEnd >= 0) {
                findStart = originInput.IndexOf(start, findEnd);
                continue;
            } else {
                if (originInput.Length < theEnd) {
                    outPut += end;
                    break;
                }
                // The last seven characters are checked for a cut closing tag: "...hi</co" has
                // "</" there, so that tail is removed and a full "</color>" is appended, while a
                // plain ending just gets "</color>" added.
                var lastSlice = originInput.Substring(originInput.Length - theEnd, theEnd);
                if (lastSlice.EndsWith("<")) {
                    outPut = originInput.Substring(0, originInput.Length - 1) + end;
                    break;
                }
                var found = lastSlice.IndexOf("</");
                if (found < 0) {
                    outPut += end;
                    break;
                }
                var length = theEnd - found;
                outPut = originInput.Substring(0, originInput.Length - length) + end;
                break;
            }
        }
        return outPut;
    }
}
