/*
 * Tests GameUtils helpers and several UI components with xUnit. Most tests begin with Boot.Fresh.
 * Asynchronous tests step frames through EngineHost.RunUntil until a callback fills a captured
 * variable. Serve gives the network tests a loopback HTTP server whose handler runs on a
 * background task, and each test disposes that server with using.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class UtilsTests
{
    // A loopback HTTP server on a free port.
    internal static HttpListener Serve(out string url, Action<HttpListenerContext> handle)
    {
        // Binding to port 0 makes the OS pick a free port. The probe is stopped so that
        // HttpListener can bind the same port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var listener = new HttpListener();
        url = "http://127.0.0.1:" + port + "/";
        listener.Prefixes.Add(url);
        listener.Start();
        // Requests are served one at a time. GetContextAsync throws once the listener is stopped
        // or disposed, and the catch then ends the loop.
        System.Threading.Tasks.Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync(); } catch { return; }
                handle(ctx);
                // Closing the response sends it; the handler must set the status and write the
                // body before this point.
                ctx.Response.Close();
            }
        });
        return listener;
    }

    /// <summary>
    /// A new component on its own GameObject, used as the caller for HttpPost and
    /// OverrideSpriteByURL.
    /// </summary>
    static ZComponentBase Host() => new GameObject("host").AddComponent<ZComponentBase>();

    [Fact]
    public void BadWordMatchingToleratesLookAlikesAndFindsOverlaps()
    {
        // 'L' and 'i' count as the same letter, but '0' and '1' do not.
        Assert.True(GameUtils.SameCharForBadWord('L', 'i'));
        Assert.False(GameUtils.SameCharForBadWord('0', '1'));
        // KMPSearch returns start indices and ignores case and look-alikes, so "sh1t" matches at 0
        // and "SHIT" at 9. Overlapping hits in "ababa" give 0 and 2, and an empty pattern finds
        // nothing.
        Assert.Equal(new[] { 0, 9 }, GameUtils.KMPSearch("sh1t and SHIT", "shit"));
        Assert.Equal(new[] { 4 }, GameUtils.KMPSearch("big F0OL", "fool"));
        Assert.Equal(new[] { 0, 2 }, GameUtils.KMPSearch("ababa", "aba"));
        Assert.Empty(GameUtils.KMPSearch("abc", ""));
    }

    [Fact]
    public void IdListsSplitJoinAndRichTextIsCompleted()
    {
        var ids = new List<int> { 9 };
        // The list is cleared first, so the 9 disappears, and the empty and non-numeric entries
        // are skipped.
        GameUtils.SplitStringToIds(ids, "1,,x,3");
        Assert.Equal(new[] { 1, 3 }, ids);
        GameUtils.SplitStringToIds(ids, "4;5", ';');
        Assert.Equal(new[] { 4, 5 }, ids);
        Assert.Equal("4|5", GameUtils.JoinIdsToString(ids, '|'));
        var groups = new List<List<int>>();
        // Spaces around the groups are tolerated, and "(x)", which holds no valid id, adds no
        // group.
        GameUtils.SplitStringToIdArrays(groups, "(1,2) , (3),(x)");
        Assert.Equal(new[] { "1,2", "3" }, groups.Select(g => GameUtils.JoinIdsToString(g)));

        // A cut-off tag is dropped and the text before it is kept. An open color tag gets its
        // closing tag, a partial "</co" is completed, a lone "<" is removed, and balanced text
        // comes back unchanged.
        Assert.Equal("abc ", GameUtils.CheckRichTextComplete("abc <col"));
        Assert.Equal("<color=#fff>hi</color>", GameUtils.CheckRichTextComplete("<color=#fff>hi"));
        Assert.Equal("<color=#fff>hi</color>", GameUtils.CheckRichTextComplete("<color=#fff>hi</co"));
        Assert.Equal("a<color=red>b</color>", GameUtils.CheckRichTextComplete("a<color=red>b<"));
        Assert.Equal("<color=red>a</color> b", GameUtils.CheckRichTextComplete("<color=red>a</color> b"));
    }

    [Fact]
    public void HashWalksBackwardsAndGroupsIntoSixBuckets()
    {
        // Exact values pin the hash, so any change to its arithmetic fails here.
        Assert.Equal(5381u, GameUtils.HashString(""));
        Assert.Equal(193415941u, GameUtils.HashString("abc"));
        Assert.Equal(3, GameUtils.GroupByString("abc"));
        // 300 keys reach every group from 0 to 5 and none outside that range.
        var groups = Enumerable.Range(0, 300).Select(i => GameUtils.GroupByString("u" + i)).Distinct().OrderBy(g => g);
        Assert.Equal(Enumerable.Range(0, 6), groups);
    }

    [Fact]
    public void TimeIsFormattedPerLanguage()
    {
        Boot.Fresh();
        // Boot.Game runs before ZLocalizationManager.Instance is read.
        Boot.Game();
        var loc = ZLocalizationManager.Instance;
        // 3725 s is 1 h 2 min 5 s. With hours shown, the seconds are dropped and the minutes are
        // padded to two digits.
        Assert.Equal("1h 02m", GameUtils.GetFormattedTime(3725));
        Assert.Equal("01:05:09 pm", GameUtils.GetLocalizedTime(13, 5, 9));
        loc.CurrentLang = "DE";
        Assert.Equal("1 Std. 02 Min.", GameUtils.GetFormattedTime(3725));
        Assert.Equal("10 Min. 00 Sek.", GameUtils.GetFormattedTime(600));
        Assert.Equal("13:05:09", GameUtils.GetLocalizedTime(13, 5, 9));
        // 90000 s is 25 h; the hour count does not wrap at 24.
        Assert.Equal("25:00:00", GameUtils.DurationToHMS(90000));
        // GetTimeStamp is expected to equal epochStart plus the local stable time plus the given
        // offset, within one second.
        var now = ZTimeUtils.epochStart.AddSeconds(ZTimeUtils.GetLocalStableTime());
        Assert.InRange((GameUtils.GetTimeStamp() - now).TotalSeconds, 0, 1);
        Assert.InRange((GameUtils.GetTimeStamp(3600) - now).TotalSeconds, 3600, 3601);
    }

    [Fact]
    public void WeightedRandomAndShuffleFollowTheSeededEngineRandom()
    {
        // Seeding the engine random makes the counts repeatable. A weight of 0 is never drawn, and
        // over 4000 draws the 3:1 weights give a ratio near 3.
        UnityEngine.Random.InitState(7);
        var counts = new int[3];
        for (int i = 0; i < 4000; i++)
            counts[GameUtils.RandomIndexByWeight(new[] { 0, 3, 1 })]++;
        Assert.Equal(0, counts[0]);
        Assert.InRange(counts[1] / (double)counts[2], 2.6, 3.4);

        // Each call reseeds before shuffling, so the same seed must give the same order.
        int[] Shuffled(int seed, int n = 8)
        {
            UnityEngine.Random.InitState(seed);
            var a = Enumerable.Range(0, n).ToArray();
            GameUtils.ArrayShuffle(a);
            return a;
        }
        var s = Shuffled(3);
        Assert.Equal(s, Shuffled(3));
        // Sorting the result must restore 0..7, which proves the shuffle is a permutation.
        Assert.Equal(Enumerable.Range(0, 8), s.OrderBy(x => x));
        // An element may stay in place: two elements come back in either order.
        Assert.Equal(2, Enumerable.Range(0, 30).Select(i => Shuffled(i, 2)[0]).Distinct().Count());

        var r1 = new ZConsistentRandom(42);
        var r2 = new ZConsistentRandom(42);
        // Two instances with the same seed produce the same sequence.
        Assert.Equal(Enumerable.Range(0, 5).Select(_ => r1.Random()), Enumerable.Range(0, 5).Select(_ => r2.Random()));
        // Over 600 rolls, Range(1, 6) yields exactly 1 through 6, so both bounds are inclusive.
        var dice = Enumerable.Range(0, 600).Select(_ => r1.Range(1, 6)).Distinct().OrderBy(x => x);
        Assert.Equal(Enumerable.Range(1, 6), dice);
    }

    [Fact]
    public void TransformsAreFoundByNameAndTypeAndOrderedByHierarchy()
    {
        Boot.Fresh();
        var root = new GameObject("root").transform;
        Transform Child(string name, Transform parent) => new GameObject(name) { transform = { parent = parent } }.transform;
        var a = Child("A", root);
        var a1 = Child("A1", a);
        var a2 = Child("X", a);
        var b = Child("B", root);
        var bx = Child("X", b);
        bx.gameObject.AddComponent<Text>();
        a1.gameObject.AddComponent<Button>();
        var other = new GameObject("other").transform;
        // The first match wins over a later sibling or a later shallow match.
        Child("X", a);
        Child("X", root);

        // The search is depth-first in child order. The X under A is found before the X under B
        // and before the X added directly under root.
        Assert.Same(a2, root.FindChildRecursive("X"));
        // The first X has no Text and is skipped, so the match needs both the name and the
        // component.
        Assert.Same(bx.GetComponent<Text>(), root.FindChildRecursiveNameAndType<Text>("X"));
        Assert.Same(a1.GetComponent<Button>(), root.FindChildTypeRecursive<Button>());
        // FindParentType checks the starting transform itself before its ancestors; no ancestor of
        // bx has a Button.
        Assert.Same(a1.GetComponent<Button>(), a1.FindParentType<Button>());
        Assert.Null(bx.FindParentType<Button>());

        var sorted = new List<Transform> { bx, a1, root, b, a2, a };
        // CompareHierarchy sorts in pre-order: a parent comes before its children, and siblings
        // follow their index.
        sorted.Sort(GameUtils.CompareHierarchy);
        Assert.Equal(new[] { root, a, a1, a2, b, bx }, sorted);
        // Two separate root objects still compare; root sorts before other.
        Assert.True(GameUtils.CompareHierarchy(root, other) < 0);
        Assert.False(new Vector3(-5, 0, 0).NearlyVectorZero());
        // A component of -1e-6 counts as zero, while -5 does not.
        Assert.True(new Vector3(0, -1e-6f, 0).NearlyVectorZero());
    }

    [Fact]
    public void HttpPostSendsJsonAndReportsStatusAndBody()
    {
        Boot.Fresh();
        string seen = null;
        // The handler records the method, content type and path, then replies 201 with the request
        // body echoed back.
        using var server = Serve(out string url, ctx =>
        {
            string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
            seen = ctx.Request.HttpMethod + " " + ctx.Request.ContentType + " " + ctx.Request.Url.AbsolutePath;
            ctx.Response.StatusCode = 201;
            var bytes = Encoding.UTF8.GetBytes("got " + body);
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
        });
        long code = 0;
        string result = null;
        // The callback receives the status code and the response body as text.
        Host().HttpPost(url + "user", "{\"id\":7}", (c, text) => { code = c; result = text; });
        Assert.True(EngineHost.RunUntil(() => result != null, 10, true));
        Assert.Equal(201, code);
        Assert.Equal("got {\"id\":7}", result);
        Assert.Equal("POST application/json /user", seen);
    }

    [Fact]
    public void OverrideSpriteByUrlLoadsResourceThenCacheThenDownload()
    {
        Boot.Fresh();
        int hits = 0;
        using var server = Serve(out string url, ctx =>
        {
            hits++;
            // A 24-byte body starting with the PNG signature. Bytes 19 and 23 carry the 32 by 16
            // size that the rect check below expects.
            var png = new byte[24];
            Encoding.ASCII.GetBytes("\x89PNG").CopyTo(png, 0);
            png[19] = 32;
            png[23] = 16;
            ctx.Response.OutputStream.Write(png, 0, png.Length);
        });
        var host = Host();
        Image NewImage() => new GameObject("img").AddComponent<Image>();
        var img = NewImage();
        // A value that is not a URL loads from Resources after one frame, and the sprite takes the
        // path as its name.
        host.OverrideSpriteByURL(img, "Textures/Items/coin");
        EngineHost.Step();
        Assert.Equal("Textures/Items/coin", img.overrideSprite.name);

        string avatar = url + "avatar.png";
        // A URL is downloaded, and the sprite is named after that URL.
        host.OverrideSpriteByURL(img, avatar);
        Assert.True(EngineHost.RunUntil(() => img.overrideSprite.name == avatar, 10, true));
        Assert.Equal(new Rect(0, 0, 32, 16), img.overrideSprite.rect);
        // A newer request for the image wins over a download still running; the cache serves the next.
        host.OverrideSpriteByURL(img, url + "late.png");
        // late.png is still downloading when avatar is requested again. The cache serves avatar,
        // so only two server hits occur.
        EngineHost.Run(0.1f);
        host.OverrideSpriteByURL(img, avatar);
        Assert.True(EngineHost.RunUntil(() => hits == 2, 10, true));
        // One more second of frames checks that the late download does not overwrite the newer
        // sprite.
        EngineHost.RunUntil(() => false, 1, true);
        Assert.Equal(avatar, img.overrideSprite.name);
        Assert.Equal(2, hits);
    }

    [Fact]
    public void GizmosCircleDrawsClosedCirclesInTheObjectsSpace()
    {
        Boot.Fresh();
        var circle = new GameObject("circle").AddComponent<HeGizmosCircle>();
        circle.transform.position = new Vector3(5, 0, 0);
        circle.transform.localScale = new Vector3(2, 2, 2);
        // With a step of 0.5 the test expects 13 segments. The last segment starts at (7,0,0),
        // which is the unit radius scaled by 2 from the center at x 5.
        circle.m_Theta = 0.5f;
        void Draw(string message)
        {
            Gizmos.lines.Clear();
            // The gizmo messages are non-public and are called by reflection. Clearing
            // Gizmos.lines first makes each count cover a single call.
            typeof(HeGizmosCircle).GetMethod(message, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(circle, null);
        }
        Draw("OnDrawGizmos");
        Assert.Equal(13, Gizmos.lines.Count);
        Assert.Equal(new Vector3(7, 0, 0), Gizmos.lines.Last().from);
        Assert.All(Gizmos.lines, l => Assert.Equal(2f, Vector3.Distance(l.to, new Vector3(5, 0, 0)), 3));
        Assert.All(Gizmos.lines, l => Assert.Equal(Color.green, l.color));
        // Gizmos.color is restored to white after drawing.
        Assert.Equal(Color.white, Gizmos.color);

        circle.type = 1;
        circle.m_inR = 1;
        circle.m_outR = 3;
        Draw("OnDrawGizmosSelected");
        Assert.Equal(26, Gizmos.lines.Count);
        Assert.Equal(6f, Vector3.Distance(Gizmos.lines[20].to, new Vector3(5, 0, 0)), 3);
        Assert.All(Gizmos.lines, l => Assert.Equal(Color.red, l.color));
    }

    [Fact]
    public void LocalTestLabelsItsEighteenButtonsAndLogsTheTappedNumber()
    {
        Boot.Fresh();
        // After instantiating the prefab, one Step lets the view label its buttons.
        var view = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/ZLocalTest")).transform;
        EngineHost.Step();
        var buttons = view.Find("btnList").GetComponentsInChildren<Button>();
        Assert.Equal(Enumerable.Range(1, 18).Select(i => i.ToString()), buttons.Select(b => b.transform.Find("Text").GetComponent<Text>().text));
        var output = new StringWriter();
        var console = Console.Out;
        // The console is redirected to capture the log lines and is restored before the assertions
        // run.
        Console.SetOut(output);
        // Index 6 logs "7" and index 17 logs "18", so each button logs its one-based number.
        buttons[6].Press();
        buttons[17].Press();
        Console.SetOut(console);
        Assert.Equal(new[] { "[Log] 7", "[Log] 18" }, output.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(l => l.Trim()));
    }

    [Fact]
    public void LocalTestRequestAnswersTheServersReplyAndWhetherItSucceeded()
    {
        Boot.Fresh();
        // Boot.Server runs a game server whose records hold the one user that login creates.
        var server = Boot.Server();
        var view = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/ZLocalTest")).GetComponent<ZLocalTest>();
        var answers = new Dictionary<string, string>();
        view.MakeHTTPRequest(server.url + "login", "{\"device_id\":\"d1\"}", (ok, text) => answers["login"] = ok + " " + text);
        // An unknown call path yields a false flag with the text "no such call".
        view.MakeHTTPRequest(server.url + "nope", "{}", (ok, text) => answers["nope"] = ok + " " + text);
        Assert.True(EngineHost.RunUntil(() => answers.Count == 2, 10, true));
        // The server is stopped before its records are read.
        server.Stop();
        Assert.StartsWith("True {\"User\":{\"Uid\":\"" + server.records.Values.Single().Uid + "\",\"DeviceID\":\"d1\"", answers["login"]);
        Assert.Equal("False no such call", answers["nope"]);
    }

    [Fact]
    public void InputFieldRecoversFromACaretPastTheText()
    {
        Boot.Fresh();
        var field = new GameObject("input").AddComponent<ZInputField>();
        field.textComponent = new GameObject("label").AddComponent<Text>();
        string changed = null;
        field.onValueChanged.AddListener(t => changed = t);
        field.text = "abc";
        // The caret is put past the three-character text. Clearing the label and changed lets one
        // Step show that the field restores both without raising exceptions.
        field.caretPosition = 7;
        field.textComponent.text = changed = null;
        EngineHost.Step();
        Assert.Equal("abc", changed);
        Assert.Equal("abc", field.textComponent.text);
        Assert.Empty(EngineHost.exceptions);
    }
}
