/*
 * Links setter methods to the NetWork component and mirrors remote players in the scene.
 * ChangeName and ChangeId edit the local Player's PlayerInformation. Generate copies the id and
 * name into NetWork before registering, and Connect stores the key that later play requests carry.
 * PlayGame posts the local state and returns every player's state, or null on any failure.
 * playGameOnce and the PlayForTick loop skip the local id, update players they already know and
 * spawn the prefab for new ids, tracking them in InGamePlayers.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DefaultNamespace;
using UnityEngine;

public class IngameNetworkPlayManager : MonoBehaviour
{
    /// <summary>
    /// Maps a server id to the spawned remote GameObject; entries are only ever added.
    /// </summary>
    public Dictionary<string, GameObject> InGamePlayers;
    [SerializeField] private NetWork netWork;
    [SerializeField] private GameObject player;
    [SerializeField] private GameObject anotherPlayerPrefab;
    private Player _playerScript;
    public bool stop;

    void Start()
    {
        InGamePlayers = new Dictionary<string, GameObject>();
        _playerScript = player.GetComponent<Player>();

        // Replaces the serialized reference with the object tagged "NetWork", whose
        // DontDestroyOnLoad keeps it across scenes.
        netWork = GameObject.FindWithTag("NetWork").GetComponent<NetWork>();
    }

    public void ChangeURL(string url)
    {
        Debug.Log(url);
        NetWork.URL = url;
    }

    public void ChangeName(string newname)
    {
        _playerScript.playerInformation.username = newname;
        // InitInfo writes to the name label that Player.Start creates, so this needs Start to have
        // run first.
        _playerScript.InitInfo();
    }

    public void ChangeId(string id)
    {
        _playerScript.playerInformation.id = id;
    }

    public void Generate()
    {
        netWork.myId = _playerScript.playerInformation.id;
        netWork.myName = _playerScript.playerInformation.username;
        netWork.myPassword = "YOUR_PASSWORD_HERE";
        try
        {
            netWork.GeneratePlayer();
        }
        catch (System.Exception e)
        {
            Debug.LogError(e);
            // The error is logged and then rethrown, so the caller still sees the failure.
            throw;
        }
    }

    public void Connect()
    {
        try
        {
            netWork.ConnectGame();
        }
        catch (System.Exception e)
        {
            System.Console.WriteLine(e);
            throw;
        }
    }

    public List<PlayerInformation> PlayGame()
    {
        try
        {
            return netWork.InGamePlay(_playerScript.playerInformation);
        }
        catch (System.Exception e)
        {
            Debug.Log(e);
            // Any exception (network, non-success status or JSON) becomes null, so callers can
            // skip this poll instead of ending.
            return null;
        }
    }

    public void playGameOnce()
    {
        var res = PlayGame();
        if (res == null)
        {
            return;
        }
        
        // The entry matching netWork.myId is the local player echoed back by the server.
        foreach (var another in res.Where(i => i.id != netWork.myId))
        {
            if (InGamePlayers.ContainsKey(another.id))
            {
                InGamePlayers[another.id].GetComponent<AnotherPlayer>().ChangePos(another.position, another.rotation,
                    another.velocity);
            }
            else
            {
                // Unlike PlayForTick, this path never calls ChangePos, so the server's velocity is
                // applied only at the next update for this id.
                var p = Instantiate(anotherPlayerPrefab, another.position, another.rotation);
                var a = p.GetComponent<AnotherPlayer>();
                a.Init(another.id, another.username);
                a.playerInformation.damage = another.damage;
                // The key is the id Init just set from another.id, so later lookups match. A
                // response that lists the same new id twice makes Add throw on the second.
                InGamePlayers.Add(a.playerInformation.id, p);
            }
            
            
        }
    }

    public void PlayGameForTick()
    {
        StartCoroutine(PlayForTick());
    }

    /// <summary>
    /// Each iteration makes one PlayGame request, which runs to completion inside the coroutine
    /// step, and then waits about 1/60 s. Setting stop ends the loop after the current pass, and
    /// the flag is reset so PlayGameForTick can start again.
    /// </summary>
    IEnumerator PlayForTick()
    {
        while (!stop)
        {
            foreach (var another in PlayGame() ?? new List<PlayerInformation>())
            {
                if (another.id == netWork.myId)
                {
                    continue;
                }

                if (InGamePlayers.ContainsKey(another.id))
                {
                    var anotherPlayer = InGamePlayers[another.id].GetComponent<AnotherPlayer>();
                    anotherPlayer.ChangePos(another.position, another.rotation, another.velocity);

                    // Shot's 0.1-second cooldown limits how often a remote player held in the
                    // shooting state actually fires.
                    if (another.shooting)
                    {
                        anotherPlayer.Shot();
                    }
                }
                else
                {
                    var p = Instantiate(anotherPlayerPrefab, another.position, another.rotation);
                    var a = p.GetComponent<AnotherPlayer>();
                    a.Init(another.id, another.username);
                    a.playerInformation.damage = another.damage;
                    // Instantiate already sets position and rotation; ChangePos is what applies
                    // the velocity.
                    a.ChangePos(another.position, another.rotation, another.velocity);
                    InGamePlayers.Add(a.playerInformation.id, p);
                }
            }


            yield return new WaitForSeconds(1f / 60f);
        }

        stop = false;
    }
}
