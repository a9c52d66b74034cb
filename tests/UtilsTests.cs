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
    static (HttpListener, string) Serve(Action<HttpListenerContext> handle)
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var listener = new HttpListener();
        string url = "http://127.0.0.1:" + port + "/";
        listener.Prefixes.Add(url);
        listener.Start();
        System.Threading.Tasks.Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync(); } catch { return; }
                handle(ctx);
                ctx.Response.Close();
            }
        });
        return (listener, url);
    }

    static ZComponentBase Host() => new GameObject("host").AddComponent<ZComponentBase>();

    [Fact]
    public void BadWordMatchingToleratesLookAlikesAndFindsOverlaps()
    {
        Assert.True(GameUtils.SameCharForBadWord('O', '0'));
        Assert.True(GameUtils.SameCharForBadWord('1', 'I'));
        Assert.True(GameUtils.SameCharForBadWord('L', 'i'));
        Assert.True(GameUtils.SameCharForBadWord('A', 'a'));
        Assert.False(GameUtils.SameCharForBadWord('0', '1'));
        Assert.Equal(new[] { 0, 9 }, GameUtils.KMPSearch("sh1t and SHIT", "shit"));
        Assert.Equal(new[] { 4 }, GameUtils.KMPSearch("big F0OL", "fool"));
        Assert.Equal(new[] { 0, 1, 2 }, GameUtils.KMPSearch("aaaa", "aa"));
        Assert.Equal(new[] { 0, 2 }, GameUtils.KMPSearch("ababa", "aba"));
        Assert.Empty(GameUtils.KMPSearch("abc", ""));
        Assert.Equal(new[] { 0 }, GameUtils.KMPSearch("", ""));
        Assert.Empty(GameUtils.KMPSearch("ab", "abc"));
    }

    [Fact]
    public void IdListsSplitJoinAndRichTextIsCompleted()
    {
        var ids = new List<int> { 9 };
        GameUtils.SplitStringToIds(ids, "1,,x,3");
        Assert.Equal(new[] { 1, 3 }, ids);
        GameUtils.SplitStringToIds(ids, "4;5", ';');
        Assert.Equal(new[] { 4, 5 }, ids);
        Assert.Equal("4|5", GameUtils.JoinIdsToString(ids, '|'));
        var groups = new List<List<int>>();
        GameUtils.SplitStringToIdArrays(groups, "(1,2),(3),(x)");
        Assert.Equal(new[] { "1,2", "3" }, groups.Select(g => GameUtils.JoinIdsToString(g)));

        Assert.Equal("abc ", GameUtils.CheckRichTextComplete("abc <col"));
        Assert.Equal("<color=#fff>hi</color>", GameUtils.CheckRichTextComplete("<color=#fff>hi"));
        Assert.Equal("<color=#fff>hi</color>", GameUtils.CheckRichTextComplete("<color=#fff>hi</co"));
        Assert.Equal("a<color=red>b</color>", GameUtils.CheckRichTextComplete("a<color=red>b<"));
        Assert.Equal("<color=red>a</color> b", GameUtils.CheckRichTextComplete("<color=red>a</color> b"));
    }

    [Fact]
    public void HashWalksBackwardsAndGroupsIntoSixBuckets()
    {
        Assert.Equal(5381u, GameUtils.HashString(""));
        Assert.Equal(177604u, GameUtils.HashString("a"));
        Assert.Equal(193415941u, GameUtils.HashString("abc"));
        Assert.Equal(5, GameUtils.GroupByString(""));
        Assert.Equal(3, GameUtils.GroupByString("abc"));
        Assert.Equal(2, GameUtils.GroupByString("user_1001"));
        var groups = Enumerable.Range(0, 300).Select(i => GameUtils.GroupByString("u" + i)).ToList();
        Assert.Equal(Enumerable.Range(0, 6), groups.Distinct().OrderBy(g => g));
        Assert.All(Enumerable.Range(0, 50), i => Assert.InRange(GameUtils.GroupByString("u" + i, 2), 0, 1));
    }

    [Fact]
    public void TimeIsFormattedPerLanguage()
    {
        Boot.Fresh();
        Boot.Game();
        var loc = ZLocalizationManager.Instance;
        Assert.Equal("1h 02m", GameUtils.GetFormattedTime(3725));
        Assert.Equal("02:05", GameUtils.GetFormattedTime(125));
        Assert.Equal("01:05:09 pm", GameUtils.GetLocalizedTime(13, 5, 9));
        Assert.Equal("12:00:00 pm", GameUtils.GetLocalizedTime(12, 0, 0));
        Assert.Equal("00:30:00 am", GameUtils.GetLocalizedTime(0, 30, 0));
        loc.CurrentLang = "DE";
        Assert.Equal("1 Std. 02 Min.", GameUtils.GetFormattedTime(3725));
        Assert.Equal("10 Min. 00 Sek.", GameUtils.GetFormattedTime(600));
        Assert.Equal("13:05:09", GameUtils.GetLocalizedTime(13, 5, 9));
        Assert.Equal("25:00:00", GameUtils.DurationToHMS(90000));
        Assert.Equal("02:05", GameUtils.DurationToHMS(125));
        var now = ZTimeUtils.epochStart.AddSeconds(ZTimeUtils.GetLocalStableTime());
        Assert.InRange((GameUtils.GetTimeStamp() - now).TotalSeconds, 0, 1);
        Assert.InRange((GameUtils.GetTimeStamp(3600) - now).TotalSeconds, 3600, 3601);
    }

    [Fact]
    public void WeightedRandomAndShuffleFollowTheSeededEngineRandom()
    {
        UnityEngine.Random.InitState(7);
        var counts = new int[3];
        for (int i = 0; i < 4000; i++)
            counts[GameUtils.RandomIndexByWeight(new[] { 0, 3, 1 })]++;
        Assert.Equal(0, counts[0]);
        Assert.InRange(counts[1] / (double)counts[2], 2.6, 3.4);
        Assert.Equal("b", GameUtils.RandomElementByWeight(new[] { "a", "b" }, new[] { 0, 5 }));

        int[] Shuffled(int seed)
        {
            UnityEngine.Random.InitState(seed);
            var a = Enumerable.Range(0, 8).ToArray();
            GameUtils.ArrayShuffle(a);
            return a;
        }
        var s = Shuffled(3);
        Assert.Equal(s, Shuffled(3));
        Assert.Equal(Enumerable.Range(0, 8), s.OrderBy(x => x));
        Assert.All(Enumerable.Range(0, 8), i => Assert.NotEqual(i, s[i]));

        var r1 = new ZConsistentRandom(42);
        var r2 = new ZConsistentRandom(42);
        var seq = Enumerable.Range(0, 5).Select(_ => r1.Random()).ToList();
        Assert.Equal(seq, Enumerable.Range(0, 5).Select(_ => r2.Random()));
        Assert.All(seq, v => Assert.InRange(v, 0, 1));
        var dice = Enumerable.Range(0, 600).Select(_ => r1.Range(1, 6)).Distinct().OrderBy(x => x);
        Assert.Equal(Enumerable.Range(1, 6), dice);
    }

    [Fact]
    public void TransformsAreFoundByNameAndTypeAndOrderedByHierarchy()
    {
        Boot.Fresh();
        var root = new GameObject("root").transform;
        Transform Child(string name, Transform parent)
        {
            var t = new GameObject(name).transform;
            t.SetParent(parent, false);
            return t;
        }
        var a = Child("A", root);
        var a1 = Child("A1", a);
        var a2 = Child("X", a);
        var b = Child("B", root);
        var bx = Child("X", b);
        bx.gameObject.AddComponent<Text>();
        a1.gameObject.AddComponent<Button>();
        var other = new GameObject("other").transform;

        Assert.Same(a2, root.FindChildRecursive("X"));
        Assert.Same(bx.GetComponent<Text>(), root.FindChildRecursiveNameAndType<Text>("X"));
        Assert.Same(a1.GetComponent<Button>(), root.FindChildTypeRecursive<Button>());
        Assert.Same(a1.GetComponent<Button>(), a1.FindParentType<Button>());
        Assert.Null(bx.FindParentType<Button>());

        Assert.Equal(0, GameUtils.CompareHierarchy(a1, a1));
        Assert.True(GameUtils.CompareHierarchy(a1, a2) < 0);
        Assert.True(GameUtils.CompareHierarchy(a2, a1) > 0);
        Assert.True(GameUtils.CompareHierarchy(a1, bx) < 0);
        Assert.True(GameUtils.CompareHierarchy(bx, a2) > 0);
        Assert.True(GameUtils.CompareHierarchy(a, a1) < 0);
        Assert.True(GameUtils.CompareHierarchy(root, other) < 0);
    }

    [Fact]
    public void HttpPostSendsJsonAndReportsStatusAndBody()
    {
        Boot.Fresh();
        string seen = null;
        var (listener, url) = Serve(ctx =>
        {
            string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
            seen = ctx.Request.HttpMethod + " " + ctx.Request.ContentType + " " + ctx.Request.Url.AbsolutePath;
            ctx.Response.StatusCode = 201;
            var bytes = Encoding.UTF8.GetBytes("got " + body);
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
        });
        try
        {
            long code = 0;
            string result = null;
            Host().HttpPost(url + "user", "{\"id\":7}", (c, text) => { code = c; result = text; });
            Assert.True(EngineHost.RunUntil(() => result != null, 10, true));
            Assert.Equal(201, code);
            Assert.Equal("got {\"id\":7}", result);
            Assert.Equal("POST application/json /user", seen);
        }
        finally
        {
            listener.Stop();
        }
    }

    [Fact]
    public void OverrideSpriteByUrlLoadsResourceThenCacheThenDownload()
    {
        Boot.Fresh();
        int hits = 0;
        var (listener, url) = Serve(ctx =>
        {
            hits++;
            var png = new byte[24];
            Encoding.ASCII.GetBytes("\x89PNG").CopyTo(png, 0);
            png[19] = 32;
            png[23] = 16;
            ctx.Response.OutputStream.Write(png, 0, png.Length);
        });
        try
        {
            var host = Host();
            Image NewImage() => new GameObject("img").AddComponent<Image>();
            var img = NewImage();
            host.OverrideSpriteByURL(img, "Textures/Items/coin");
            EngineHost.Step();
            Assert.Equal("Textures/Items/coin", img.overrideSprite.name);

            string avatar = url + "avatar.png";
            host.OverrideSpriteByURL(img, avatar);
            Assert.True(EngineHost.RunUntil(() => img.overrideSprite.name == avatar, 10, true));
            Assert.Equal(new Rect(0, 0, 32, 16), img.overrideSprite.rect);
            var cached = NewImage();
            host.OverrideSpriteByURL(cached, avatar);
            EngineHost.Step();
            Assert.Same(img.overrideSprite, cached.overrideSprite);
            Assert.Equal(1, hits);

            // A newer request for the same image wins over a download still running.
            var late = NewImage();
            host.OverrideSpriteByURL(late, url + "late.png");
            EngineHost.Run(0.1f);
            host.OverrideSpriteByURL(late, "Textures/Items/gem");
            Assert.True(EngineHost.RunUntil(() => hits == 2, 10, true));
            EngineHost.RunUntil(() => false, 2, true);
            Assert.Equal("Textures/Items/gem", late.overrideSprite.name);
        }
        finally
        {
            listener.Stop();
        }
    }

    [Fact]
    public void GizmosCircleDrawsClosedCirclesInTheObjectsSpace()
    {
        Boot.Fresh();
        var circle = new GameObject("circle").AddComponent<HeGizmosCircle>();
        circle.transform.position = new Vector3(5, 0, 0);
        circle.transform.localScale = new Vector3(2, 2, 2);
        circle.m_Theta = 0.5f;
        void Draw(string message)
        {
            Gizmos.lines.Clear();
            typeof(HeGizmosCircle).GetMethod(message, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(circle, null);
        }
        Draw("OnDrawGizmos");
        Assert.Equal(13, Gizmos.lines.Count);
        Assert.Equal(new Vector3(7, 0, 0), Gizmos.lines.Last().from);
        Assert.All(Gizmos.lines, l => Assert.Equal(2f, Vector3.Distance(l.to, new Vector3(5, 0, 0)), 3));
        Assert.All(Gizmos.lines, l => Assert.Equal(Color.green, l.color));
        Assert.Equal(Color.white, Gizmos.color);
        Assert.Equal(Matrix4x4.identity, Gizmos.matrix);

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
        var view = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/ZLocalTest")).transform;
        EngineHost.Step();
        var buttons = view.Find("btnList").GetComponentsInChildren<Button>();
        Assert.Equal(18, buttons.Length);
        Assert.Equal(Enumerable.Range(1, 18).Select(i => i.ToString()), buttons.Select(b => b.transform.Find("Text").GetComponent<Text>().text));
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        buttons[6].Press();
        buttons[17].Press();
        Console.SetOut(console);
        Assert.Equal(new[] { "[Log] 7", "[Log] 18" }, output.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(l => l.Trim()));
    }
}
