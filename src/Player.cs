/*
 * The locally controlled player. Update aims the body at the mouse, sets velocity from WASD and
 * fires while the left button is held. It then copies position, rotation, velocity and the
 * shooting flag into playerInformation, which IngameNetworkPlayManager sends to the server. Start
 * publishes the Player.Instance singleton that AnotherPlayer uses to apply hits, and it creates a
 * name label that Update keeps 100 pixels above the body. Shot draws a bullet from
 * PollingObjectDispenser, and a coroutine blocks further shots for bulletCoolDownTime.
 */
using System.Collections;
using DefaultNamespace;
using TMPro;
using UnityEngine;

public class Player : DefaultPlayer
{
    public static Player Instance;
    public PlayerInformation playerInformation;
    public bool canShot = true;

    /// <summary>
    /// While this is true, Update skips aiming, movement input and shooting, so input no longer
    /// resets the velocity. The state copy still runs.
    /// </summary>
    private bool _isStop;
    private Camera _camera;
    private Vector2 _mouse;
    private float _angle;
    private GameObject _namePad;

    [Header("테스트 시리얼필드")] [SerializeField]
    private float bulletCoolDownTime;
    [SerializeField] private float bulletSpeed;
    [SerializeField] private float bulletLifeTime;

    /// <summary>
    /// Instance is set here in Start, not in Awake, so Player.Instance stays null until this
    /// object's Start has run.
    /// </summary>
    public void Start()
    {
        Instance = this;
        _camera = IngameStaticManager.Instance.mainCamera;
        _rigidbody2D = this.GetComponent<Rigidbody2D>();
        playerName = playerInformation.username;
        
        _namePad = Instantiate(IngameStaticManager.Instance.inGameNamePad, IngameStaticManager.Instance.canvas.transform);
        

        InitInfo();
    }

    public void Stop()
    {
        _isStop = true;
    }

    public void DisStop()
    {
        _isStop = false;
    }

    public void InitInfo()
    {
        playerName = playerInformation.username;
        _namePad.GetComponent<TextMeshProUGUI>().text = playerInformation.username;
    }

    private void Update()
    {
        var p = IngameStaticManager.Instance.mainCamera.WorldToScreenPoint(transform.position);
        _namePad.transform.position = new Vector2(p.x, p.y + 100);
        
        if (!_isStop)
        {
            _mouse = _camera.ScreenToWorldPoint(Input.mousePosition);
            // In degrees; for example, a cursor straight above gives 90°.
            _angle = Mathf.Atan2(_mouse.y - transform.position.y, _mouse.x - transform.position.x) * Mathf.Rad2Deg;
            // The 90-degree offset points transform.up at the cursor. A cursor straight above
            // gives an angle of 90 and a rotation of 0, leaving up pointing up. AnotherPlayer
            // fires along transform.up, so remote shots follow the same aim.
            transform.rotation = Quaternion.AngleAxis(_angle - 90f, Vector3.forward);
            // Each axis is set on its own and keeps the other component. Holding W and D gives
            // (speed, speed), about speed times 1.41 diagonally. W wins over S, and A wins over D.
            if (Input.GetKey(KeyCode.W))
            {
                _rigidbody2D.velocity = new Vector2(_rigidbody2D.velocity.x, speed);
            }
            else if (Input.GetKey(KeyCode.S))
            {
                _rigidbody2D.velocity = new Vector2(_rigidbody2D.velocity.x, -speed);
            }
            else
            {
                _rigidbody2D.velocity = new Vector2(_rigidbody2D.velocity.x, 0);
            }

            if (Input.GetKey(KeyCode.A))
            {
                _rigidbody2D.velocity = new Vector2(-speed, _rigidbody2D.velocity.y);
            }
            else if (Input.GetKey(KeyCode.D))
            {
                _rigidbody2D.velocity = new Vector2(speed, _rigidbody2D.velocity.y);
            }
            else
            {
                _rigidbody2D.velocity = new Vector2(0, _rigidbody2D.velocity.y);
            }

            // GetMouseButton is also true on the frame of the press, so shooting stays true on
            // every held frame, even when the cooldown rejects Shot.
            if (Input.GetMouseButtonDown(0))
            {
                Shot();
                playerInformation.shooting = true;
            }
            else if (Input.GetMouseButton(0))
            {
                Shot();
                playerInformation.shooting = true;
            }
            else
            {
                playerInformation.shooting = false;
            }
            
            Debug.Log(playerInformation.shooting);
        }

        
        // This copy runs even while input is stopped, so the state the manager sends stays
        // current.
        playerInformation.position = transform.position;
        playerInformation.rotation = transform.rotation;
        playerInformation.velocity = _rigidbody2D.velocity;

    }

    public override void Hit(float damage)
    {
        hp -= damage;
        Debug.LogError("ふきんぐ！！！-AYA!!!!!!!!!!!!!!!");
        GetComponent<SpriteRenderer>().color = Color.red;
        // The comparison is strict: hp landing exactly on 0 does not call Death.
        if (hp < 0)
        {
            Death();
        }
    }

    public override void Shot()
    {
        if (canShot)
        {
            StartCoroutine(ShotCooldown());
            var o = PollingObjectDispenser.Instance.Dispense(bulletLifeTime);
            o.transform.position = transform.position;
            o.SetActive(true);
            // The direction uses _mouse from the last unstopped Update. Normalizing makes the
            // speed equal bulletSpeed at any distance, and a cursor exactly on the player gives a
            // zero velocity.
            o.GetComponent<Rigidbody2D>().velocity = (_mouse - (Vector2)transform.position).normalized * bulletSpeed;
        }
        
    }

    IEnumerator ShotCooldown()
    {
        canShot = false;
        yield return new WaitForSeconds(bulletCoolDownTime);
        canShot = true;
    }
}
