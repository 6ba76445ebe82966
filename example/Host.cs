// The engine's host part for the game: builds the scene in code, runs 50 frames a second and turns
// typed commands, one a line, into input. It stands where a Unity scene and player would.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Owns one scene built in code; Main and the tests drive it through Run and read it back through
/// Popup, SpriteOf and Lit.
/// </summary>
public class Host
{
    /// <summary>
    /// Seconds per frame; a wait of n seconds runs n / FrameTime frames, so wait 1.1 runs 55.
    /// </summary>
    public const float FrameTime = 0.02f;
    // How near, in world units on each axis, a dropped popup must lie to the fire's centre to touch it.
    public const float FireReach = 5f;
    public readonly _GameManager manager;
    public readonly Transform container;
    readonly GameObject fire;

    public Host()
    {
        // Kills every object left in the engine's static lists, so a second Host, as each test
        // makes, starts from an empty scene.
        Engine.NewScene();
        var prefabs = new GameObject("prefabs");
        // Inactive, so the prefabs under it are never active in the hierarchy and the frame loop
        // neither starts nor updates their popupGO.
        prefabs.SetActive(false);
        manager = new GameObject("game manager").AddComponent<_GameManager>();
        manager.source = manager.gameObject.AddComponent<AudioSource>();
        manager.maxSpawnedPopups = 10;
        // One prefab per Type value 0 to 5, in order, so popupTypes[(int)t] is the prefab for type
        // t, which the tests rely on.
        manager.popupTypes = Enumerable.Range(0, 6).Select(t => Prefab((Type)t, prefabs)).ToArray();
        manager.popupContainer = new GameObject("popups");
        container = manager.popupContainer.transform;
        manager.mainMenu = new GameObject("menu");
        manager.screenSpaceQuad = new GameObject("screen");
        manager.screenSpaceQuad.AddComponent<MeshCollider>();
        new GameObject("camera") { tag = "MainCamera" }.AddComponent<Camera>();
        fire = new GameObject("fire") { tag = "FireCollider" };
        fire.transform.position = new Vector3(30, -10, 90);
        fire.AddComponent<Collider2D>();
    }

    // Child 0 the window, 1 a slider at 1, 2 the icon, 3 the bar with nine dark segments.
    static GameObject Prefab(Type type, GameObject holder)
    {
        // The Child calls run in the order that fixes the child indices given above, which
        // SpriteOf and Lit read back.
        var prefab = Child(holder, type.ToString());
        var window = Child(prefab, "window").AddComponent<Image>();
        window.sprite = new Sprite { name = type + " window" };
        var popup = prefab.AddComponent<popupGO>();
        popup.popupType = new PopupScriptable(type, window, 0);
        popup.newSprite = new Sprite { name = type + " swapped" };
        popup.slider = Child(prefab, "slider").AddComponent<Slider>();
        popup.slider.value = 1f;
        Child(prefab, "icon").AddComponent<Image>().sprite = new Sprite { name = type + " icon" };
        popup.bar = Child(prefab, "bar");
        for (int i = 0; i < 9; i++) Child(popup.bar, "segment").SetActive(false);
        return prefab;
    }

    static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child;
    }

    public popupGO Popup(int index) => container.GetChild(index).GetComponent<popupGO>();

    // Runs one command and the frames that follow it, then prints the state.
    public void Run(string line)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Each word after the command becomes a number, or NaN if it does not parse in the
        // invariant culture; close x gives [NaN] and is refused by the first arm below.
        var n = words.Skip(1).Select(w => float.TryParse(w, CultureInfo.InvariantCulture, out var f) ? f : float.NaN).ToArray();
        popupGO Target() => Popup((int)n[0]);
        // Matches command and argument count together: slide 0 has one number where two are needed
        // and so falls to null, as does key 3.
        Action input = (words.FirstOrDefault(), n.Length) switch
        {
            _ when n.Any(float.IsNaN) => null,
            ("key", 0) => () => Input.anyKey = Input.anyKeyDown = true,
            ("wait", 1) => () => { },
            ("close", 1) => () => Target().DestroyGO(),
            ("upload", 1) => () => Target().Upload(),
            ("download", 1) => () => Target().Download(),
            ("trash", 1) => () => Target().ChangeToTrashbin(),
            ("slide", 2) => () => Target().slider.value = n[1],
            ("drag", 3) => () => Drag(Target(), n[1], n[2]),
            _ => null,
        };
        if (input == null)
        {
            Console.WriteLine($"can't read: {line}");
            return;
        }
        // Commands that name a popup need a whole index within the container, so with one popup
        // close 1 and close 0.5 are refused; words[1] exists because each such command has a
        // number.
        if (words[0] is not ("key" or "wait") && !(n[0] >= 0 && n[0] < container.childCount && n[0] % 1 == 0))
        {
            Console.WriteLine($"no popup {words[1]}");
            return;
        }
        // wait 2.9 rounds to 145 frames; other commands run one.
        int frames = words[0] == "wait" ? (int)MathF.Round(n[0] / FrameTime) : 1;
        // The input runs only in the first frame, between Start and Update; later frames get null.
        for (int i = 0; i < frames; i++, input = null) Engine.Frame(FrameTime, input);
        // Clears the key flags after all frames, so a press lasts only the frames of its own
        // command.
        Input.anyKey = Input.anyKeyDown = false;
        Print();
    }

    // As the event system and the physics engine would: the drag, then a trigger where it lies on the fire.
    void Drag(popupGO popup, float x, float y)
    {
        var data = new PointerEventData();
        popup.OnBeginDrag(data);
        // Set only after OnBeginDrag, so that handler sees the position left from before and
        // OnDrag sees the new one.
        Input.mousePosition = new Vector3(x, y, 0);
        popup.OnDrag(data);
        popup.OnEndDrag(data);
        Vector3 at = popup.transform.position, centre = fire.transform.position;
        // Only x and y are compared: a popup at (40, 15) is 10 and 25 from the fire's (30, -10)
        // and gets no trigger.
        if (MathF.Abs(at.x - centre.x) <= FireReach && MathF.Abs(at.y - centre.y) <= FireReach)
            popup.gameObject.SendMessage("OnTriggerEnter2D", fire.GetComponent<Collider2D>());
    }

    public static Sprite SpriteOf(popupGO popup, int child) => popup.transform.GetChild(child).GetComponent<Image>().sprite;

    public static int Lit(popupGO popup) => Enumerable.Range(0, 9).Count(i => popup.bar.transform.GetChild(i).gameObject.activeSelf);

    void Print()
    {
        var m = manager;
        Console.WriteLine($"menu {(m.mainMenu.activeSelf ? "shown" : "hidden")}, round {(m.gameStarted ? "on" : "off")}, music {(m.source.isPlaying ? "on" : "off")}, popups {m.currentSpawnedPopups}/{m.maxSpawnedPopups}, level x{m.levelMult}");
        for (int i = 0; i < container.childCount; i++)
        {
            var p = Popup(i);
            var at = p.transform.position;
            // Invariant formatting keeps a dot as the decimal separator whatever the machine's
            // culture; positions show at most one decimal.
            Console.WriteLine(FormattableString.Invariant($"  {i} {p.popupType.type} at ({at.x:0.#}, {at.y:0.#}) window: {SpriteOf(p, 0).name}, icon: {SpriteOf(p, 2).name}, slider {p.slider.value}, bar {Lit(p)}/9"));
        }
    }

    static void Main()
    {
        var host = new Host();
        for (string line; (line = Console.ReadLine()) != null;) host.Run(line);
    }
}
