/*
 * Stores the most recent instance to run Awake in a static field.
 */
using UnityEngine;

public class AnotherPlayersManager : MonoBehaviour
{
   public static AnotherPlayersManager instance;

   private void Awake()
   {
      instance = this;
   }
}
