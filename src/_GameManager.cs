/*
 * Runs rounds as a singleton. On the menu it waits for a key, then spawns popups on an interval
 * that shortens each level. A round ends when the number of popups on screen exceeds
 * maxSpawnedPopups. Popups call back into SpawnPopup and decrease currentSpawnedPopups themselves.
 */
using UnityEngine;
using UnityEngine.UI;

enum Modifiers { changePosition, invertControls, moveAwayFromMouse, sensitivityChange}

public class _GameManager : MonoBehaviour
{
    #region SINGLETON
    public static _GameManager Instance { get; private set; }

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            // A duplicate manager removes only its own component, so the first Instance keeps
            // running.
            Destroy(this);

            return;
        }

        Instance = this;
    }

    #endregion

    [Header("Settings")]
    public GameObject screenSpaceQuad;
    public GameObject[] popupTypes;
    public GameObject popupContainer;
    public bool spawned = false;
    public bool startTimer = false;
    public int lives = 3;
    public int maxSpawnedPopups;
    public int currentSpawnedPopups;
    public float levelMult = 1f;
    public int levelTime = 15;
    public int baseStartTime = 1;
    public GameObject mainMenu;
    public AudioSource source;

    [Header("Internal")]
    public GameObject nextPopup;
    public GameObject currentPopup;

    public float currentStartTime;
    public float elapsedTime;
    public float totalElapsedTime;

    private MeshCollider screenSpace;

    public bool gameStarted;

    private Modifiers modifiers;
    void Start()
    {
        gameStarted = false;
    }

    // Update is called once per frame
    void Update()
    {
        if(gameStarted)
        {
            if (startTimer)
            {
                elapsedTime -= Time.deltaTime;
                totalElapsedTime -= Time.deltaTime;

                // Every levelTime seconds levelMult rises by 0.5 and the spawn interval becomes
                // baseStartTime / levelMult. With a base of 1, the interval goes 1, then about
                // 0.67, then 0.5 seconds.
                if (totalElapsedTime <= 0f)
                {
                    totalElapsedTime = 0f;

                    levelMult += 0.5f;

                    totalElapsedTime = levelTime;
                    currentStartTime = baseStartTime / levelMult;

                }

                if (elapsedTime <= 0f)
                {
                    elapsedTime = 0f;

                    SpawnPopup();

                    elapsedTime = currentStartTime;
                }
            }
        }
        else
        {
            // Pressing any key on the menu, including after a loss, starts a new round.
            if(Input.anyKeyDown)
            {
                mainMenu.SetActive(false);
                StartGame();
            }
        }

        
    }

    private void StartGame()
    {
        spawned = false;

        // Resetting levelMult makes each new round start at the base interval.
        levelMult = 1f;

        // The integer Range excludes its maximum, so only indices 0 to 5 are picked. popupTypes
        // needs at least six entries.
        currentPopup = popupTypes[UnityEngine.Random.Range(0, 6)];
        nextPopup = popupTypes[UnityEngine.Random.Range(0, 6)];

        screenSpace = screenSpaceQuad.GetComponent<MeshCollider>();

        SpawnPopup();


        currentStartTime = baseStartTime;
        elapsedTime = currentStartTime;
        totalElapsedTime = levelTime;

        startTimer = true;

        gameStarted = true;
        source.Play();
    }

    private void ChangePosition()
    {

    }

    private void InvertControls()
    {

    }

    private void MoveAwayFromMouse()
    {

    }

    private void SensitivityChange()
    {

    }

    public void SpawnPopup()
    {
        // The integer overload picks whole positions, x in -45..47 and y in -8..39. The popup
        // spawns at depth 90 under popupContainer.
        float x = Random.Range(-45, 48);

        float y = Random.Range(-8, 40);

        Vector3 newPosition = new Vector3(x, y, 90f);
        Instantiate(nextPopup, newPosition, Quaternion.identity, popupContainer.transform);
        // Spawns the prefab chosen on the previous call, then picks the next one.
        currentPopup = nextPopup;
        nextPopup = popupTypes[UnityEngine.Random.Range(0, 6)];
        spawned = true;
        currentSpawnedPopups++;
        // The round is lost when the count exceeds the limit. With maxSpawnedPopups 10, the
        // eleventh live popup ends it, clears the container and reopens the menu.
        if (currentSpawnedPopups > maxSpawnedPopups)
        {
            startTimer = false;
            Debug.Log("Hai perso coglione");
            gameStarted = false;
            source.Stop();
            for (int i = 0; i < popupContainer.transform.childCount; i++)
            {
                // Destroy takes effect at the end of the frame, so indexing by childCount still
                // visits every child.
                Destroy(popupContainer.transform.GetChild(i).gameObject);                
            }
            currentSpawnedPopups = 0;
            mainMenu.SetActive(true);
        }
    }

    private void LoseLive()
    {
        // Lowers lives by one, never below zero.
        if(lives > 0)
        {
            lives -= 1;
        }
        else
        {
            lives = 0;
        }
    }

    private void OnDrawGizmos()
    {
    }
}
