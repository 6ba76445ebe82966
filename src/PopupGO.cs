/*
 * Runs the behaviour of one spawned popup, chosen by the kind in its PopupScriptable asset. Start
 * sets up each kind: slider popups listen to their slider, persistent ones need one extra click,
 * and dragIcon ones start a progress bar. Every closing path goes through DestroyGO, which removes
 * the popup and lowers the manager's currentSpawnedPopups so its limit check stays in step. While
 * the bar runs, Update spawns another popup through the manager every three seconds until
 * ChangeToTrashbin marks it solved. bgFire popups can be dragged inside a fixed box, and touching
 * a FireCollider also calls DestroyGO.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class popupGO : MonoBehaviour, IDragHandler, IEndDragHandler, IBeginDragHandler
{
    public PopupScriptable popupType;

    public Sprite newSprite;

    public Slider slider;

    public GameObject bar;

    /// <summary>
    /// Clicks left before DestroyGO removes the popup. Start sets 1 for persistent popups;
    /// takeTrophy keeps the default 0, so it is removed on the first call.
    /// </summary>
    private int clicksRequiredToDestroy;

    private bool startBar = false;
    private int barCounter = 0;
    private float barTimer = 0f;
    /// <summary>
    /// Seconds left in the current three-second bar cycle.
    /// </summary>
    private float elapsedBar = 3f;
    private bool barSolved = false;
    private bool isDragged = false;

    void Start()
    {        
        if (popupType.type == Type.slider)
        {
            // Fires on every slider change, but DestroyGO removes the popup only once the value
            // reaches 0.
            slider.onValueChanged.AddListener(delegate { DestroyGO(); }); 
        }
        else if (popupType.type == Type.persistent)
        {
            clicksRequiredToDestroy = 1;
        }
        else if (popupType.type == Type.dragIcon)
        {
            startBar = true;
        }
    }

    void Update()
    {
        if (startBar)
        {

            elapsedBar -= Time.deltaTime;
            ProgressBar();

            // If the bar runs out unsolved, the player is punished with a new popup and the bar
            // restarts empty. If it was solved, it closes.
            if (elapsedBar <= 0f)
            {
                if (!barSolved)
                {
                    elapsedBar = 3f;
                    _GameManager.Instance.SpawnPopup();
                    for (int i = 0; i < bar.transform.childCount; i++)
                    {
                       bar.transform.GetChild(i).gameObject.SetActive(false);
                    }
                   
                }
                else
                {
                    // Clearing startBar first stops Update from running this block again before
                    // the object is gone.
                    startBar = false;
                    DestroyGO();
                }
            }
        }
    }

    public void DestroyGO()
    {        
        if (popupType.type == Type.persistent || popupType.type == Type.takeTrophy)
        {
            // For a persistent popup, the first call only swaps the first child's image, and the
            // second call destroys it.
            if (clicksRequiredToDestroy > 0)
            {
                clicksRequiredToDestroy--;
                this.transform.GetChild(0).GetComponent<Image>().sprite = newSprite;
            }
            else
            {
                Destroy(this.gameObject);
                // Keeps the manager's count equal to the popups still on screen. SpawnPopup
                // compares it against maxSpawnedPopups.
                _GameManager.Instance.currentSpawnedPopups -= 1;
            }
        }
        else if (popupType.type == Type.slider)
        {
            if (slider.value == 0f)
            {
                Destroy(this.gameObject);
                _GameManager.Instance.currentSpawnedPopups -= 1;
            }
        }
        else if (popupType.type == Type.upload || popupType.type == Type.dragIcon || popupType.type == Type.bgFire)
        {
            Destroy(this.gameObject);
            _GameManager.Instance.currentSpawnedPopups -= 1;
        }
    }

    public void Upload()
    {
        DestroyGO();
    }

    public void ProgressBar()
    {
        // Turns on one more bar child every 0.33 seconds, about nine in a three-second cycle.
        // barCounter wraps after index 8, so the bar needs at least nine children.
        barTimer += Time.deltaTime;        

        if (barTimer >= 0.33f)
        {
            bar.transform.GetChild(barCounter).gameObject.SetActive(true);
            barCounter++;
            if (barCounter > 8)
            {
                barCounter = 0;
            }
            barTimer = 0f;
        }
    }

    public void ChangeToTrashbin()
    {
        // Shows the new sprite on the third child. The next time the bar expires, Update destroys
        // the popup instead of spawning another.
        this.transform.GetChild(2).GetComponent<Image>().sprite = newSprite;
        barSolved = true;
    }

    public void Download()
    {
        // Adds another popup through the manager without closing this one.
        _GameManager.Instance.SpawnPopup();
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("FireCollider"))
        {
            DestroyGO();
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // Only bgFire popups set isDragged, so drags on other kinds do nothing.
        if (popupType.type == Type.bgFire)
        {
            isDragged = true;
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (popupType.type == Type.bgFire)
        {
            if (isDragged)
            {
                // A z of 90 is passed as the distance from the camera, so the popup follows the
                // mouse at the same depth used when popups spawn.
                Vector3 eventPosition = new Vector3(Input.mousePosition.x, Input.mousePosition.y, 90f);
                this.transform.position = Camera.main.ScreenToWorldPoint(eventPosition);
                // Clamps the position to x in [-40, 40] and y in [-15, 15]. For example, a mouse
                // point mapping to x = 52 is held at 40.
                if (this.transform.position.x > 40f)
                {
                    this.transform.position = new Vector3(40f, this.transform.position.y, this.transform.position.z);
                }
                else if (this.transform.position.x < -40f)
                {
                    this.transform.position = new Vector3(-40f, this.transform.position.y, this.transform.position.z);
                }

                if (this.transform.position.y > 15f)
                {
                    this.transform.position = new Vector3(this.transform.position.x, 15f, this.transform.position.z);
                }
                else if (this.transform.position.y < -15f)
                {
                    this.transform.position = new Vector3(this.transform.position.x, -15f, this.transform.position.z);
                }
            }
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (popupType.type == Type.bgFire)
        {
            isDragged = false;
        }        
    }
}
