/*
 * Checks the game's scripts by driving them on the stub engine. Each test builds the example scene
 * with Example.Load. It then moves the spotlight onto cells, presses Space and runs simulated
 * seconds. Finally it reads HUD texts, Animator triggers, constraints and positions. Scene
 * objects, coroutines and the pressed key live in static state of Engine and Input, so the tests
 * run one at a time.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test loads the example's scene and runs its first frame.
public class GameTests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets a fresh scene; Load clears the
    /// objects and coroutines left by the previous test.
    /// </summary>
    readonly GameMaster master = Example.Load();
    readonly Transform spotlight = Find("Spotlight").transform;

    /// <summary>
    /// Running one frame makes every behaviour run Awake and Start before the test acts, as the
    /// player does.
    /// </summary>
    public GameTests() => Engine.Frame(Example.Step);

    static GameObject Find(string name) => Engine.objects.First(o => o.name == name);
    static string Text(string name) => Find(name).GetComponent<TextMeshProUGUI>().text;
    Rigidbody2D Body => spotlight.GetComponent<Rigidbody2D>();

    void Play()
    {
        master.BeginGame();
        // Running 2.1 s is 105 frames of 0.02 s, just past the two seconds after which the game
        // counts as started.
        Example.Run(2.1f);
    }

    static void Space()
    {
        Input.Press(KeyCode.Space);
        // Frame clears the pressed key at its end, so GetKeyDown sees Space during this one frame
        // only.
        Engine.Frame(Example.Step);
    }

    // Locks to the row of a character with this tag, then stops on it.
    Vector3 Reveal(string tag)
    {
        // Prefabs are inactive, so this finds the first placed character with the tag, never a
        // prefab.
        var cell = GameObject.FindGameObjectWithTag(tag).transform.position;
        spotlight.position = cell;
        Space();
        // The frame after the first Space moved the spotlight along the row, so it is put back on
        // the cell before the second Space stops it there.
        spotlight.position = cell;
        Space();
        return cell;
    }

    [Fact]
    public void BoardPutsACharacterOnEachSpawnPoint()
    {
        string[] kinds = { "Warrior", "King", "DeathBringer" };
        var characters = Engine.objects.Where(o => o.activeInHierarchy && kinds.Contains(o.tag)).ToList();
        Assert.Equal(70, master.spawnPoints.Count);
        Assert.Equal(new Vector3(-18, 12, 0), master.spawnPoints[0].transform.position);
        // Index 11 is row 1, column 1 of 10 per row. Its position, (-14, 8), is 4 right of and 4
        // below the starting spawn at (-18, 12).
        Assert.Equal(new Vector3(-14, 8, 0), master.spawnPoints[11].transform.position);
        Assert.Equal(master.spawnPoints.Select(s => s.transform.position), characters.Select(c => c.transform.position));
        Assert.InRange(characters.Count(c => c.transform.localScale.x == -1), 8, 40);
    }

    [Fact]
    public void PlayStartsTheGameTwoSecondsAfterTheCameraZoom()
    {
        // Before BeginGame, Space neither shows the GUI nor freezes the spotlight.
        Space();
        Assert.False(Find("scoreText").activeInHierarchy);
        Assert.Equal(RigidbodyConstraints2D.None, Body.constraints);
        master.BeginGame();
        Assert.Equal(new[] { "startGame" }, Camera.main.GetComponent<Animator>().triggers);
        Example.Run(1.9f);
        Assert.False(master.hasStarted);
        Example.Run(0.2f);
        Assert.True(master.hasStarted);
        Assert.True(spotlight.GetComponent<SpotlightMovement>().canInput);
    }

    [Fact]
    public void LaunchFliesDiagonallyWithItsForce()
    {
        var start = spotlight.position;
        Example.Run(1);
        // Equal moves of 3.54 on both axes after one second mean a diagonal speed of about 3.54 ×
        // √2 ≈ 5.
        Assert.Equal(3.54, Math.Abs(spotlight.position.x - start.x), 2);
        Assert.Equal(3.54, Math.Abs(spotlight.position.y - start.y), 2);
    }

    [Theory, InlineData(1), InlineData(-1)]
    public void FirstSpaceLocksToTheRowAndGoesOnTheWayItMoved(int direction)
    {
        Play();
        var cell = master.spawnPoints[33].transform.position;
        spotlight.position = cell;
        Engine.Frame(Example.Step);
        spotlight.position = new Vector3(cell.x + direction, cell.y + 1, 0); // moved this way since the last frame
        Space();
        Assert.True(Find("GUI").activeInHierarchy);
        Assert.Equal(RigidbodyConstraints2D.FreezePositionY, Body.constraints);
        Example.Run(0.5f);
        // With FreezePositionY, the stub zeroes the vertical velocity each frame, so the spotlight
        // stays exactly on the cell's row.
        Assert.Equal(cell.y, spotlight.position.y);
        Assert.Equal(direction, Math.Sign(spotlight.position.x - cell.x));
    }

    [Fact]
    public void SecondSpaceScoresTheCellThenStartsTheNextRound()
    {
        Play();
        var cell = Reveal("King");
        var bars = Find("bars").GetComponent<Animator>().triggers;
        Assert.Equal("TOTAL SCORE: 5", Text("scoreText"));
        Assert.Equal(new[] { "lift" }, bars);
        Example.Run(2.1f);
        Assert.Equal(new[] { "lift", "drop" }, bars);
        // Even 2.1 s after the reveal, the spotlight has not left the cell. It moves off on both
        // axes only once the next round starts, by 3.1 s.
        Assert.Equal(cell, spotlight.position);
        Example.Run(1);
        Assert.Equal("ROUND: 2", Text("roundText"));
        Assert.NotEqual(cell.x, spotlight.position.x);
        Assert.NotEqual(cell.y, spotlight.position.y);
    }

    [Fact]
    public void HudCountsAWarriorOneAndAKingFive()
    {
        Play();
        Reveal("Warrior");
        // This waits past the next round's start, about three seconds after a reveal, so the
        // second Reveal scores normally.
        Example.Run(3.1f);
        Reveal("King");
        Assert.Equal("TOTAL SCORE: 6", Text("scoreText"));
        Assert.Equal("REMAINING LIVES: 3", Text("livesText"));
        Assert.Equal("1", Text("warriorScoreText"));
        Assert.Equal("1 (x5)", Text("kingScoreText"));
        Assert.Equal("0/3", Text("deathBringerCountText"));
    }

    [Fact]
    public void ThirdDeathBringerEndsTheGameAndSpaceRestarts()
    {
        Play();
        Reveal("DeathBringer");
        Assert.Equal("REMAINING LIVES: 2", Text("livesText"));
        Assert.False(Find("GAMEOVER").activeInHierarchy);
        // Together with the first reveal, this loop makes three DeathBringers, which uses up all
        // three lives.
        for (int i = 0; i < 2; i++)
        {
            Example.Run(3.1f);
            Reveal("DeathBringer");
        }
        Assert.True(Find("GAMEOVER").activeInHierarchy);
        Assert.Equal("REMAINING LIVES: 0", Text("livesText"));
        Assert.Equal("3/3", Text("deathBringerCountText"));
        Space();
        Assert.False(Find("GAMEOVER").activeInHierarchy);
        Assert.Equal("REMAINING LIVES: 3", Text("livesText"));
        Assert.Equal("0/3", Text("deathBringerCountText"));
        Example.Run(3);
        Assert.Equal("ROUND: 1", Text("roundText")); // the restart set the round to 0, and force to 50: now 52
        var start = spotlight.position;
        Engine.Frame(Example.Step);
        // At speed 52, one frame of 0.02 s moves 1.04 along the diagonal, about 0.735 on each
        // axis.
        Assert.Equal(52 * Example.Step / Math.Sqrt(2), Math.Abs(spotlight.position.x - start.x), 2);
    }
}
