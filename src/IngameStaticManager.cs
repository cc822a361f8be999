using UnityEngine;

public class IngameStaticManager : MonoBehaviour
{
    public GameObject inGameNamePad;
    public GameObject canvas;
    public Camera mainCamera;
    public GameObject bullet;
    /// <summary>
    /// Assigned in Start, not Awake, so other scripts must not read Instance from their own Awake.
    /// </summary>
    public static IngameStaticManager Instance;

    public LayerMask playerMask;

    private void Awake()
    {
       playerMask = LayerMask.GetMask("Player"); 
    }

    private void Start()
    {
        Instance = this;
    }
}
