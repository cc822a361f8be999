using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using DefaultNamespace;
using Newtonsoft.Json;
using UnityEngine;

public class NetWork : MonoBehaviour
{
   private System.Net.Sockets.Socket socket;
   /// <summary>
   /// Static, so ChangeURL changes the address for every NetWork instance.
   /// </summary>
   public static string URL = "http://localhost:8080/";
   private static readonly HttpClient Client = new HttpClient();
   public string _key;

   public string myId;
   public string myName;
   public string myPassword;

   private void Awake()
   {
      // Keeps the connection object alive across scene loads.
      DontDestroyOnLoad(gameObject);
      Debug.Log("hello");
   }

   public void GeneratePlayer()
   {
      Post("generate", new { id = myId, username = myName, password = myPassword });
   }

   public void ConnectGame()
   {
      _key = Post("connect", new { id = myId, password = myPassword });
   }

   public List<PlayerInformation> InGamePlay(PlayerInformation info)
   {
      return JsonConvert.DeserializeObject<List<PlayerInformation>>(Post("play?key=" + _key, info));
   }

   /// <summary>
   /// Posts body as JSON to URL + path and returns the answer; a refusal or a failed connection throws.
   /// Vector2.normalized refers back to a Vector2, so reference loops are skipped.
   /// </summary>
   private string Post(string path, object body)
   {
      var json = JsonConvert.SerializeObject(body, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });
      var request = new HttpRequestMessage(HttpMethod.Post, URL + path) { Content = new StringContent(json, Encoding.UTF8, "application/json") };
      var response = Client.Send(request);
      response.EnsureSuccessStatusCode();
      return new StreamReader(response.Content.ReadAsStream()).ReadToEnd();
   }
}
