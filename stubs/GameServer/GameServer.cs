// Stand-in for the game server: not the real one, a small HttpListener program that keeps the accounts,
// session keys and each account's latest state in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;

public class GameServer
{
    private readonly HttpListener _listener = new HttpListener();
    private readonly Dictionary<string, Dictionary<string, string>> _accounts = new();
    private readonly Dictionary<string, string> _keys = new();
    private readonly Dictionary<string, string> _states = new();

    /// <summary>
    /// Serves the address in the first argument, by default NetWork.URL's default.
    /// </summary>
    public static void Main(string[] args)
    {
        new GameServer(args.Length > 0 ? args[0] : "http://localhost:8080/");
        Thread.Sleep(Timeout.Infinite);
    }

    public GameServer(string address)
    {
        _listener.Prefixes.Add(address);
        _listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    private void Serve()
    {
        while (true)
        {
            var context = _listener.GetContext();
            var body = new StreamReader(context.Request.InputStream).ReadToEnd();
            int status;
            string answer;
            try
            {
                (status, answer) = Answer(context.Request.Url.AbsolutePath, context.Request.QueryString["key"], body);
            }
            catch (Exception e)
            {
                (status, answer) = (400, e.Message);
            }
            context.Response.StatusCode = status;
            context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(answer));
            context.Response.Close();
        }
    }

    private (int, string) Answer(string path, string key, string body)
    {
        if (path.EndsWith("/play"))
        {
            if (key == null || !_keys.TryGetValue(key, out var player))
            {
                return (401, "unknown key");
            }
            _states[player] = body;
            return (200, "[" + string.Join(",", _states.Values) + "]");
        }
        var fields = JsonSerializer.Deserialize<Dictionary<string, string>>(body);
        var id = fields["id"];
        if (path.EndsWith("/generate"))
        {
            return _accounts.TryAdd(id, fields) ? (200, "") : (409, "id taken");
        }
        if (path.EndsWith("/connect"))
        {
            if (!_accounts.TryGetValue(id, out var account) || account["password"] != fields["password"])
            {
                return (401, "unknown id or wrong password");
            }
            var newKey = Guid.NewGuid().ToString("N");
            _keys[newKey] = id;
            return (200, newKey);
        }
        return (404, "");
    }
}
