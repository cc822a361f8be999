/*
 * Represents a remote player whose state comes from the server. IngameNetworkPlayManager
 * instantiates it, calls Init with an id and name, and then pushes position, rotation and velocity
 * through ChangePos on each poll. Awake creates a name label on the shared canvas, and FixedUpdate
 * keeps that label 100 pixels above the body. Shot fires a pooled bullet and casts a 300-unit ray
 * on the Player layer; a hit on a Player-tagged object applies this player's damage to the local
 * Player singleton.
 */
using System.Collections;
using DefaultNamespace;
using UnityEngine;

public class AnotherPlayer : DefaultPlayer
{
   public PlayerInformation playerInformation;
   
   private Rigidbody2D _rigid;
   private GameObject _namePad;
   private TMPro.TextMeshProUGUI _nameText;
   
   /// <summary>
   /// ShotCooldown clears this for 0.1 seconds after each shot, so shooting flags that arrive
   /// within that window fire nothing.
   /// </summary>
   private bool canShot;

   private void Awake()
   {
      canShot = true;
      // The label is parented to the canvas rather than to this object, so FixedUpdate has to move
      // it in screen space.
      _namePad = Instantiate(IngameStaticManager.Instance.inGameNamePad, IngameStaticManager.Instance.canvas.transform);
      _nameText = _namePad.GetComponent<TMPro.TextMeshProUGUI>();
      
      _nameText.text = "";
      _rigid = GetComponent<Rigidbody2D>();
      // Created here so Init and the manager can fill it right after Instantiate.
      playerInformation = new PlayerInformation();
   }

   /// <summary>
   /// Instantiate runs Awake synchronously, so playerInformation and the label already exist when
   /// the manager calls this right after spawning. Damage is not set here; the manager writes it
   /// afterward.
   /// </summary>
   public void Init(string id, string newName)
   {
      playerInformation.id = id;
      playerInformation.username = newName;
      playerName = playerInformation.username;
      
      _nameText.text = playerInformation.username;
   }

   /// <summary>
   /// Transform and velocity are overwritten outright with no interpolation; between polls the
   /// Rigidbody2D keeps moving at the given velocity.
   /// </summary>
   public void ChangePos(Vector2 pos, Quaternion rotation, Vector2 velocity)
   {
      transform.position = pos;
      transform.rotation = rotation;
      _rigid.velocity = velocity;
   }

   private void FixedUpdate()
   {
      var p = IngameStaticManager.Instance.mainCamera.WorldToScreenPoint(transform.position);
      // The offset is in screen pixels, because p comes from WorldToScreenPoint; a body at screen
      // (400, 300) puts the label at (400, 400).
      _namePad.transform.position = new Vector2(p.x, p.y + 100);
   }

   public override void Hit(float damage)
   {
      GetComponent<SpriteRenderer>().color = Color.red;
   }

   public override void Shot()
   {
      if (canShot)
      {
         Debug.LogWarning("적군이 빵");
         StartCoroutine(ShotCooldown());
         // With a 0.1-second lifetime at speed 300, the bullet travels about 30 units before the
         // pool takes it back.
         var o = PollingObjectDispenser.Instance.Dispense(0.1f);
         o.transform.position = transform.position;
         o.SetActive(true);
         o.GetComponent<Rigidbody2D>().velocity = transform.up * 300;
         // The hit is decided by this ray, not by the bullet: only colliders on the Player layer
         // within 300 units along transform.up count.
         var hit = Physics2D.Raycast(transform.position, transform.up, 300f, LayerMask.GetMask("Player"));
         Debug.DrawRay(transform.position, transform.up, Color.red, 300f);
         if (hit.collider != null)
         {
            Debug.LogError(hit.transform.name);
            if (hit.transform.CompareTag("Player"))
            {
               // Damage always goes to Player.Instance, whichever Player-tagged object the ray
               // struck.
               Player.Instance.Hit(this.playerInformation.damage);
            }
         }
         
      }
   }

   IEnumerator ShotCooldown()
   {
      canShot = false;
      yield return new WaitForSeconds(0.1f);
      canShot = true;
   }
}
