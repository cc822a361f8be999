using Newtonsoft.Json;
using UnityEngine;

public class NetWork : MonoBehaviour
{
   private System.Net.Sockets.Socket socket;
   /// <summary>
   /// Static, so ChangeURL changes the address for every NetWork instance.
   /// </summary>
   public static string URL = "http://localhost:8080/";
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
}
