// The Unity player's part for this game: lays out its scene (there is no scene file) and runs it from typed commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;

public static class Example
{
    public const float Step = 0.02f;

    /// <summary>
    /// Names of SpotlightMovement's private fields, which Set fills; texts[0] is roundText and
    /// texts[6] is GAMEOVER.
    /// </summary>
    static readonly string[] hud =
        { "roundText", "scoreText", "livesText", "warriorScoreText", "kingScoreText", "deathBringerCountText", "GAMEOVER" };
    static readonly List<TextMeshProUGUI> texts = new List<TextMeshProUGUI>();
    static Transform spotlight;

    // Lays out the game's scene in an empty one and sets the scripts' fields, as Unity loads a scene.
    public static GameMaster Load()
    {
        // Each test loads again, so the last scene's objects and coroutines go first.
        Engine.Clear();
        texts.Clear();
        var camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.AddComponent<Camera>();
        camera.AddComponent<Animator>();

        var light = new GameObject("Spotlight");
        spotlight = light.transform;
        spotlight.position = new Vector3(2, 0, 0);
        light.AddComponent<Rigidbody2D>();
        light.AddComponent<Collider2D>();
        var movement = light.AddComponent<SpotlightMovement>();
        var gui = new GameObject("GUI");
        // Its texts are children, so none shows in Main's line until the GUI is activated.
        gui.SetActive(false);
        Set(movement, "GUI", gui);
        var bars = new GameObject("bars");
        bars.AddComponent<Animator>();
        Set(movement, "bars", bars);
        foreach (var field in hud)
        {
            texts.Add(new GameObject(field).AddComponent<TextMeshProUGUI>());
            texts[^1].transform.parent = gui.transform;
            Set(movement, field, texts[^1]);
        }
        texts[0].text = "ROUND: 1";
        texts[6].text = "GAME OVER";
        // Hidden on its own, so activating the GUI still leaves it off.
        texts[6].gameObject.SetActive(false);

        var master = new GameObject("GameMaster") { tag = "GameController" }.AddComponent<GameMaster>();
        string[] tags = { "Warrior", "Warrior", "Warrior", "King", "DeathBringer" };
        Set(master, "characters", Array.ConvertAll(tags, tag => Prefab(tag, tag)));
        Set(master, "spawnPoint", Prefab("SpawnPoint", null));
        var start = new GameObject("StartingSpawn").transform;
        // Top-left cell; the tests find cells 4 apart, so cell 11 (row 1, column 1) sits at (-14,
        // 8).
        start.position = new Vector3(-18, 12, 0);
        Set(master, "startingSpawn", start);
        Set(master, "numOfCellsPerRow", 10);
        Set(master, "numOfRows", 7);
        Set(master, "spotlight", movement);
        return master;
    }

    // With the spotlight's 0.5, it touches a cell's spawn point and character within 2 of its centre: never two cells at once.
    static GameObject Prefab(string name, string tag)
    {
        var prefab = new GameObject(name) { tag = tag };
        prefab.AddComponent<Collider2D>().radius = 1.5f;
        prefab.SetActive(false);
        return prefab;
    }

    /// <summary>
    /// A name that is no non-public instance field makes GetField null, and this throws.
    /// </summary>
    static void Set(object script, string field, object value) =>
        script.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(script, value);

    public static void Run(float seconds)
    {
        // Rounded so 2.1 s gives 105 frames even when float division falls just short.
        for (int i = 0; i < Math.Round(seconds / Step); i++) Engine.Frame(Step);
    }

    static void Main()
    {
        var master = Load();
        Engine.Frame(Step); // the player shows the first frame before any input
        for (string line; (line = Console.ReadLine()) != null;)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            switch (words.FirstOrDefault())
            {
                case "play": master.BeginGame(); break;
                case "space": Input.Press(KeyCode.Space); goto default; // held for the frame that it runs
                // Invariant culture: "wait 0.5" reads the same on any locale.
                case "wait": Run(float.Parse(words[1], CultureInfo.InvariantCulture)); break;
                default: Engine.Frame(Step); break;
            }
            var shown = texts.Where(t => t.isActiveAndEnabled).Select(t => t.text);
            Console.WriteLine($"spotlight ({spotlight.position.x:0.00}, {spotlight.position.y:0.00})  " + string.Join("  ", shown));
        }
    }
}
