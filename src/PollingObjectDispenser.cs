/*
 * Object pool. Start pre-creates poolSize inactive copies, and Dispense hands one out and
 * schedules its return after lifeTime seconds. Callers must position and activate the object
 * themselves.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PollingObjectDispenser : MonoBehaviour
{
    public static PollingObjectDispenser Instance;
   [SerializeField] private GameObject poolingObject;
   [SerializeField] private int poolSize;

   private Queue<GameObject> _pool;
   private void Start()
   {
      Instance = this;
      _pool = new Queue<GameObject>();
      for(int i = 0; i < poolSize; i++)
      {
         var obj = Instantiate(poolingObject);
         obj.SetActive(false);
         _pool.Enqueue(obj);
      }
   }

   public GameObject Dispense(float lifeTime)
   {
      if (_pool.Count > 0)
      {
         var obj = _pool.Dequeue();
         StartCoroutine(LifeTime_IE(obj, lifeTime));
         return obj;
      }else
      {
         var obj = Instantiate(poolingObject);
         // When the queue is empty, a fresh copy is made and destroyed after lifeTime rather than
         // returned to the pool.
         Destroy(obj, lifeTime);
         return obj;
      }
   }

   IEnumerator LifeTime_IE(GameObject o, float lifeTime)
   {
      yield return new WaitForSeconds(lifeTime);
      o.SetActive(false);
      _pool.Enqueue(o);
   }
   

}
