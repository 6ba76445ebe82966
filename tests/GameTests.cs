/*
 * Checks the game's rules through Host: each test types commands with Run, which runs frames and
 * prints the state, or calls manager members directly, as Spawn does to add a popup of a chosen
 * type. Assertions then read the popup container and the manager's fields. Popups are addressed by
 * their index among the container's children, so closing one moves every later popup down by one.
 */
using UnityEngine;
using Xunit;

// The engine's state is static.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    /// <summary>
    /// xUnit builds a new GameTests for each test, so every test gets a fresh Host and so a fresh
    /// scene.
    /// </summary>
    readonly Host host = new();
    _GameManager Manager => host.manager;

    /// <summary>
    /// Places a popup of the given type through the manager without waiting for its timer, and
    /// returns the container's last child as that popup.
    /// </summary>
    popupGO Spawn(Type type)
    {
        Manager.nextPopup = Manager.popupTypes[(int)type];
        Manager.SpawnPopup();
        return host.Popup(host.container.childCount - 1);
    }

    [Fact]
    public void KeyStartsRound()
    {
        host.Run("wait 1");
        Assert.Equal(0, host.container.childCount);
        host.Run("key");
        Assert.False(Manager.mainMenu.activeSelf);
        Assert.Equal(1, host.container.childCount);
        Assert.True(Manager.source.isPlaying);
        Assert.Equal(1, Manager.currentSpawnedPopups);
    }

    [Fact]
    public void SpawnsFasterEachLevel()
    {
        Manager.maxSpawnedPopups = 100;
        host.Run("key");
        // 55 frames after the key: the first popup plus one more.
        host.Run("wait 1.1");
        Assert.Equal(2, host.container.childCount);
        host.Run("wait 14");
        Assert.Equal(1.5f, Manager.levelMult);
        Assert.Equal(1 / 1.5f, Manager.currentStartTime);
    }

    [Fact]
    public void OnePopupTooManyLosesTheRound()
    {
        host.Run("key");
        Manager.startTimer = false;
        while (Manager.gameStarted) Spawn(Type.persistent);
        Input.anyKey = true; // a mouse button still held, as in a drag, is no new press
        host.Run("wait 0.02");
        Assert.True(Manager.mainMenu.activeSelf);
        Assert.Equal(0, host.container.childCount);
        Assert.Equal(0, Manager.currentSpawnedPopups);
        Assert.False(Manager.source.isPlaying);
        host.Run("key");
        Assert.True(Manager.gameStarted);
        Assert.Equal(1, host.container.childCount);
    }

    [Fact]
    public void PersistentSwapsItsSpriteThenCloses()
    {
        var popup = Spawn(Type.persistent);
        host.Run("close 0");
        // The first close swaps the window sprite and leaves the popup open; Same checks that it
        // is that very sprite object.
        Assert.Same(popup.newSprite, Host.SpriteOf(popup, 0));
        Assert.Equal(1, host.container.childCount);
        host.Run("close 0");
        Assert.Equal(0, host.container.childCount);
        Assert.Equal(0, Manager.currentSpawnedPopups);
    }

    [Fact]
    public void TakeTrophyClosesAtOnce()
    {
        Spawn(Type.takeTrophy);
        host.Run("close 0");
        Assert.Equal(0, host.container.childCount);
    }

    [Fact]
    public void SliderClosesAtZeroOnly()
    {
        Spawn(Type.slider);
        var other = Spawn(Type.slider);
        host.Run("slide 0 0.5");
        Assert.Equal(2, host.container.childCount);
        host.Run("slide 0 0");
        // Closing popup 0 shifts the other popup down to index 0.
        Assert.Same(other, host.Popup(0));
        host.Run("slide 0 0.5");
        Assert.Equal(1, Manager.currentSpawnedPopups);
    }

    [Fact]
    public void DownloadOpensOneUploadCloses()
    {
        Spawn(Type.upload);
        host.Run("download 0");
        Assert.Equal(2, Manager.currentSpawnedPopups);
        host.Run("upload 0");
        Assert.Equal(1, host.container.childCount);
    }

    [Fact]
    public void DragIconSpawnsUntilTrashed()
    {
        var popup = Spawn(Type.dragIcon);
        Manager.nextPopup = Manager.popupTypes[(int)Type.persistent];
        // 2.9 s is 145 frames; with the 0.14 s below, 152 frames in all.
        host.Run("wait 2.9");
        Assert.True(Host.Lit(popup) > 0);
        host.Run("wait 0.14");
        Assert.Equal(2, Manager.currentSpawnedPopups);
        Assert.Equal(0, Host.Lit(popup));
        host.Run("trash 0");
        Assert.Same(popup.newSprite, Host.SpriteOf(popup, 2));
        host.Run("wait 3");
        // The overloaded == treats a destroyed object as null; Assert.Null would fail here, since
        // the reference itself is not null.
        Assert.True(popup == null);
        Assert.Equal(1, Manager.currentSpawnedPopups);
    }

    [Fact]
    public void FireClosesADraggedPopup()
    {
        var popup = Spawn(Type.bgFire);
        host.Run("drag 0 5000 5000");
        // This is 10 from the fire on x and 25 on y, outside FireReach, so the drag sent no
        // trigger.
        Assert.Equal((40f, 15f), (popup.transform.position.x, popup.transform.position.y));
        // A trigger from a collider without the fire's tag must not close the popup.
        popup.gameObject.SendMessage("OnTriggerEnter2D", new GameObject("wall").AddComponent<Collider2D>());
        host.Run("wait 0.02");
        Assert.Equal(1, host.container.childCount);
        host.Run("drag 0 1272 436");
        Assert.Equal(0, host.container.childCount);
    }

    [Fact]
    public void SecondManagerRemovesOnlyItself()
    {
        var second = new GameObject("second");
        second.AddComponent<_GameManager>();
        host.Run("wait 0.02");
        Assert.Null(second.GetComponent<_GameManager>());
        // The object itself survives; this != is the overloaded one, true while the object is not
        // destroyed.
        Assert.True(second != null);
        Assert.Same(Manager, _GameManager.Instance);
    }

    [Fact]
    public void UnreadableLinesAndMissingPopupsChangeNothing()
    {
        var popup = Spawn(Type.takeTrophy);
        // Refused in turn as unknown, missing its number, not a number, out of range, negative,
        // and missing the slider value.
        foreach (var line in new[] { "jump", "close", "close x", "close 1", "close -1", "slide 0" }) host.Run(line);
        Assert.True(popup != null);
        Assert.Equal(1, Manager.currentSpawnedPopups);
    }
}
