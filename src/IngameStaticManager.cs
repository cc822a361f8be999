using UnityEngine;

public class IngameStaticManager : MonoBehaviour
{
    public GameObject inGameNamePad;
    public GameObject canvas;
    public Camera mainCamera;
    public GameObject bullet;
    /// <summary>
    /// Assigned in Awake, so every other script's Start finds it.
    /// </summary>
    public static IngameStaticManager Instance;

    public LayerMask playerMask;

    private void Awake()
    {
       playerMask = LayerMask.GetMask("Player"); 
        Instance = this;
    }
}
