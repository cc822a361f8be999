/*
 * Checks the built scene end to end against an in-process GameServer: the constructor gives each
 * test its own server on a free port, builds a fresh scene, runs one frame so every Start has run,
 * and points the game at that server. Tests drive the game only through Game.Command and 1/60 s
 * frames, and act as a second client through another NetWork object whose calls post its state and
 * return the states the server holds. The scene, Input and Console error are static, which suits
 * xUnit running the tests of one class one at a time.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using DefaultNamespace;
using TMPro;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Runs the scene that Game builds, each test with a game server of its own.
/// </summary>
public class GameTests
{
    /// <summary>
    /// Field initializers run before the constructor body, so the address exists when the server
    /// starts.
    /// </summary>
    private readonly string _url = FreeAddress();
    private readonly StringWriter _log = new StringWriter();
    private readonly IngameNetworkPlayManager _manager;

    public GameTests()
    {
        // Debug writes to standard error, so _log collects every Debug message; one test reads it
        // to find the server's 409.
        Console.SetError(_log);
        new GameServer(_url);
        _manager = Game.BuildScene();
        // One frame runs each Start; BuildScene itself only adds components and sets fields.
        Frames(1);
        Game.Command("url " + _url);
    }

    private static string FreeAddress()
    {
        // Port 0 lets the system pick a free port; the probe is stopped so GameServer can take the
        // same port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var address = $"http://localhost:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        return address;
    }

    private static void Frames(int count)
    {
        for (var i = 0; i < count; i++)
        {
            // Each call adds 1/60 s; with fixed steps of 0.02 s, three frames (0.05 s) hold two
            // FixedUpdate steps.
            Engine.Frame(1f / 60f);
        }
    }

    /// <summary>
    /// Only active copies count, so deactivated or destroyed bullets are left out.
    /// </summary>
    private static Rigidbody2D[] FlyingBullets() => Object.FindObjectsOfType<Rigidbody2D>().Where(b => b.name == "Bullet(Clone)").ToArray();

    /// <summary>
    /// In creation order, which the tests index by: label 0 is the local player's, label 1 the
    /// first remote player's.
    /// </summary>
    private static TextMeshProUGUI[] Labels() => Object.FindObjectsOfType<TextMeshProUGUI>();

    /// <summary>
    /// Joins the local player "me" and a second player.
    /// </summary>
    private static NetWork Join(string otherId)
    {
        Game.Command("id me");
        Game.Command("generate");
        Game.Command("connect");
        // A second client in the same process, untagged, so FindWithTag still finds the scene's
        // own NetWork.
        var other = new GameObject("Other").AddComponent<NetWork>();
        other.myId = otherId;
        other.GeneratePlayer();
        other.ConnectGame();
        return other;
    }

    private static PlayerInformation[] Post(NetWork other, float x, float y, bool shooting = false)
    {
        // damage 7 is what one hit from this player takes off the local 100 hp, as the remote-shot
        // test checks.
        var info = new PlayerInformation { id = other.myId, username = other.myId, position = new Vector2(x, y), damage = 7, shooting = shooting };
        return other.InGamePlay(info).ToArray();
    }

    [Fact]
    public void KeysSetVelocityAndThePoseIsRecorded()
    {
        var player = Player.Instance;
        var info = player.playerInformation;
        Game.Command("keys wd");
        // 31 frames are about 0.517 s, which holds 25 fixed steps of 0.02 s; at 5 units per second
        // on each axis that is 2.5.
        Frames(31);
        Assert.Equal(new Vector2(5, 5), info.velocity);
        Assert.Equal(2.5f, info.position.x, 3);
        Assert.Equal(2.5f, info.position.y, 3);
        Assert.Equal((Vector2)player.transform.position, info.position);
        Assert.Equal(player.transform.rotation, info.rotation);
        Game.Command("keys sa");
        Frames(1);
        Assert.Equal(new Vector2(-5, -5), info.velocity);
        Game.Command("keys");
        Frames(1);
        Assert.Equal(new Vector2(0, 0), info.velocity);
    }

    [Fact]
    public void AimTurnsTheUpAxisTowardTheMouse()
    {
        // With the camera at the origin, screen (960, 432) maps to world (0, -1), since (432 -
        // 540) / 108 = -1: straight below the player.
        Game.Command("aim 960 432");
        Frames(1);
        Assert.Equal(0f, Player.Instance.transform.up.x, 4);
        Assert.Equal(-1f, Player.Instance.transform.up.y, 4);
    }

    [Fact]
    public void LabelsShowNamesAboveThePlayers()
    {
        Game.Command("name Ann");
        Post(Join("bob"), 2, 1);
        Game.Command("once");
        Frames(2);
        Assert.Equal(new[] { "Ann", "bob" }, Labels().Select(l => l.text));
        Assert.Equal(new Vector3(960, 640, 0), Labels()[0].transform.position);
        // Bob at world (2, 1) is at screen (960 + 2 × 108, 540 + 1 × 108), and his label sits 100
        // pixels higher, as Ann's at (960, 640) does over the origin.
        Assert.Equal(new Vector3(960 + 216, 540 + 108 + 100, 0), Labels()[1].transform.position);
    }

    [Fact]
    public void HeldButtonFiresPooledBulletsTowardTheCursor()
    {
        // (1068 - 960) / 108 = 1, so the cursor is one unit right of the player and a bullet moves
        // at bulletSpeed 20 along x.
        Game.Command("aim 1068 540");
        Game.Command("fire");
        Frames(30);
        // Half a second of holding with the 0.2 s cool-down set by BuildScene gives three shots.
        Assert.Equal(3, FlyingBullets().Length);
        Assert.Equal(new Vector2(20, 0), FlyingBullets()[0].velocity);
        Assert.True(Player.Instance.playerInformation.shooting);
        Game.Command("cease");
        // A further second outlasts the 1 s bullet life time.
        Frames(60);
        Assert.Empty(FlyingBullets());
        Assert.False(Player.Instance.playerInformation.shooting);

        // Twenty dispensed bullets match poolSize 20; the next shot's bullet is then expected to
        // be destroyed when its life ends: still active, but gone from the scene.
        for (var i = 0; i < 20; i++)
        {
            PollingObjectDispenser.Instance.Dispense(5);
        }
        Game.Command("fire");
        Frames(1);
        var extra = FlyingBullets().Single();
        Frames(60);
        Assert.True(extra.gameObject.activeSelf);
        Assert.DoesNotContain(extra, Object.FindObjectsOfType<Rigidbody2D>());
    }

    [Fact]
    public void FrozenPlayerIgnoresInputButRecordsItsPose()
    {
        var player = Player.Instance;
        var rotation = player.transform.rotation;
        Game.Command("freeze");
        Game.Command("keys w");
        Game.Command("aim 1068 540");
        Game.Command("fire");
        // Moved by hand while frozen; the recorded position must still follow it.
        player.transform.position = new Vector3(1, 2, 0);
        Frames(10);
        Assert.Equal(new Vector2(0, 0), player.playerInformation.velocity);
        Assert.Equal(rotation, player.transform.rotation);
        Assert.Empty(FlyingBullets());
        Assert.Equal(new Vector2(1, 2), player.playerInformation.position);
        Game.Command("unfreeze");
        Frames(1);
        // Input held during the freeze takes effect on the first frame after it.
        Assert.Equal(new Vector2(0, 5), player.playerInformation.velocity);
        Assert.Single(FlyingBullets());
    }

    [Fact]
    public void SettingsMakeAnAccountAndJoin()
    {
        var taken = Join("taken");
        Game.Command("id taken");
        // Game.Command has no catch of its own, so the request failure reaches the test; the
        // server answers 409 because Join already made this account.
        Assert.ThrowsAny<HttpRequestException>(() => Game.Command("generate"));
        Assert.Contains("409", _log.ToString());
        var output = new StringWriter();
        Console.SetOut(output);
        // Here the 401 is expected on standard output, not in the error log.
        Assert.ThrowsAny<HttpRequestException>(() => Game.Command("connect"));
        Assert.Contains("401", output.ToString());

        Game.Command("id neo");
        Game.Command("name Neo");
        Game.Command("generate");
        Game.Command("connect");
        Game.Command("once");
        // The server answers a post with every stored state, so neo's state, posted by once, is
        // among them.
        Assert.Contains(Post(taken, 0, 0), p => p.id == "neo" && p.username == "Neo");
        Assert.Equal("Neo", Labels()[0].text);
    }

    [Fact]
    public void OncePlacesMovesAndNamesOtherPlayers()
    {
        var bob = Join("bob");
        Post(bob, 2, 1);
        Game.Command("once");
        // once also posted the local state under the id "me".
        Assert.Contains(Post(bob, 2, 1), p => p.id == "me");
        Assert.False(_manager.InGamePlayers.ContainsKey("me"));
        var shown = _manager.InGamePlayers["bob"].transform;
        Assert.Equal(new Vector3(2, 1, 0), shown.position);
        Assert.Equal(new Quaternion(), shown.rotation); // the server's, not the prefab's identity
        Assert.Equal("bob", Labels()[1].text);

        Post(bob, 3, 1);
        Game.Command("once");
        Assert.Equal(new Vector3(3, 1, 0), shown.position);

        Post(bob, 4, 1);
        // Nothing listens at a fresh free address, so this poll gets no answer: no player is added
        // and bob stays at (3, 1).
        Game.Command("url " + FreeAddress());
        Game.Command("once");
        Assert.Single(_manager.InGamePlayers);
        Assert.Equal(new Vector3(3, 1, 0), shown.position);
    }

    [Fact]
    public void PlayPollsUntilStopAndRemoteShotsHit()
    {
        var eve = Join("eve");
        // eve stands 3 units below the player at the origin and is shooting, with damage 7.
        Post(eve, 0, -3, true);
        Game.Command("play");
        var shown = _manager.InGamePlayers["eve"];
        Frames(1);
        // 100 - 7 = 93 after one frame.
        Assert.Equal(93, Player.Instance.hp);
        Assert.Equal(Color.red, Player.Instance.GetComponent<SpriteRenderer>().color);
        Frames(3);
        // No further damage over the next frames, though eve's state still says shooting.
        Assert.Equal(93, Player.Instance.hp);

        Post(eve, 1, -3);
        // Polling survives frames with no server and picks up again once the address is restored.
        Game.Command("url " + FreeAddress());
        Frames(3);
        Game.Command("url " + _url);
        Frames(1);
        Assert.Equal(new Vector3(1, -3, 0), shown.transform.position);

        Game.Command("stop");
        Frames(2);
        Post(eve, 2, -3);
        Frames(2);
        Assert.Equal(new Vector3(1, -3, 0), shown.transform.position);
        Game.Command("play");
        // play again updates at once, before any frame runs.
        Assert.Equal(new Vector3(2, -3, 0), shown.transform.position);

        shown.GetComponent<AnotherPlayer>().Hit(1);
        Assert.Equal(Color.red, shown.GetComponent<SpriteRenderer>().color);
    }

    [Fact]
    public void ServerListensOnPort8080Once()
    {
        Game.Command("server");
        // Expects a listener on port 8080 on all addresses, so port 8080 must be free on the
        // machine when the test runs.
        Assert.Contains(new IPEndPoint(IPAddress.Any, 8080), IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners());
        new TcpClient("localhost", 8080).Dispose();
        // A second server on the same port fails with SocketException.
        Assert.ThrowsAny<SocketException>(() => Game.Command("server"));
    }
}
