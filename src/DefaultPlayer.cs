/*
 * Base for the local and remote players; Hit, Shot and Death do nothing unless a subclass
 * overrides them.
 */
using UnityEngine;

public abstract class DefaultPlayer : MonoBehaviour
{
  public Rigidbody2D _rigidbody2D;
  public string playerName;
  public SpriteRenderer skin;
  public float speed;
  public float hp;

  public virtual void Hit(float damage)
  {
    
  }
  public virtual void Shot()
  {
    
  }

  public virtual void Death()
  {
    
  }

 
}
