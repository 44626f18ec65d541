/*
 * Builds the game's scene in code instead of a scene file, runs its frames and carries out typed
 * commands on it. Load resets the engine, may seed Random, registers Build as the loader of the
 * scene "Game" and then runs one frame. Build creates every object inactive, wires fields directly
 * or by reflection, and activates the roots last so each Awake sees its fields filled. Run turns a
 * command into input or a reflected method call and then advances one frame. Screen draws the grid
 * and UI state as text from the static main, player and grid fields that Build sets, so it needs
 * Load first.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Plays the Unity host's part: builds the scene "Game", runs frames and carries out typed
/// commands on it.
/// </summary>
public static class Host
{
    /// <summary>
    /// Build puts the cell prefab on this layer and gives the grid the mask 1 &lt;&lt; 6 = 64, so
    /// picking finds cells only while both come from this one constant.
    /// </summary>
    public const int InteractableLayer = 6;
    /// <summary>
    /// Build assigns this to player.resource before the roots are activated, so the value is in
    /// place when the player's Awake runs.
    /// </summary>
    public const int StartingResource = 30;

    /// <summary>
    /// Program prints this once at start, so it must stay in step with the letters Cell writes and
    /// the cases Run accepts.
    /// </summary>
    public const string Legend =
        "Rows y = 9 down to 0, columns x = 0 to 9. A cell shows its owner (. neutral, P player, E enemy),\n" +
        "then its building as its view shows it: kind (T tower, F farm, B base, S temple) and whose\n" +
        "(n neutral, p player, e enemy), then * when it is highlighted (the player can invade it).\n" +
        "Commands: click X Y | key NAME | press Type.Method [number] | wait SECONDS";

    /// <summary>
    /// These stay null until Build runs inside Load.
    /// </summary>
    public static Main main;
    public static PlayerController player;
    public static GridController grid;

    /// <summary>Starts a new game: clears everything, seeds Random and loads the scene.</summary>
    public static void Load(int? seed = null)
    {
        // Reset comes first so objects from an earlier game are gone, including ones kept across
        // loads such as the tween updater, and the clock restarts at frame 0.
        Engine.Reset();
        // Engine.Reset does not touch Random, so without a seed the number stream simply continues
        // from the previous game.
        if (seed.HasValue) UnityEngine.Random.InitState(seed.Value);
        // LoadScene calls loader, so it must be set before the call.
        SceneManager.loader = Build;
        SceneManager.LoadScene("Game");
        // This frame runs Start for every awoken behaviour, so the first Screen already shows the
        // state after Start.
        Engine.Frame();
    }

    /// <summary>Carries out one command line; returns what went wrong, or null.</summary>
    public static string Run(string line)
    {
        // RemoveEmptyEntries lets words be separated by several spaces; a blank line returns null
        // without advancing a frame.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return null;
        try
        {
            // Each case also checks the word count, so a count that doesn't match falls to
            // default: "click 3" gives "cannot read: click 3".
            switch (words[0])
            {
                case "click" when words.Length == 3:
                    // The stub camera's ScreenPointToRay keeps the point unchanged as the ray
                    // origin, so X and Y are world coordinates. Button 0 stays down only until the
                    // frame below clears the input, so Update sees the click once.
                    Input.Click(new Vector3(Number(words[1]), Number(words[2]), 0));
                    break;
                case "key" when words.Length == 2:
                    // An unknown key name makes Enum.Parse throw ArgumentException, which the
                    // catch turns into "cannot read".
                    Input.ReleaseKey(Enum.Parse<KeyCode>(words[1]));
                    break;
                case "press" when words.Length is 2 or 3 && words[1].Contains('.'):
                    // The optional number is parsed as a float and boxed: "press Type.Method 2"
                    // passes { 2f }, and with no number the array is empty.
                    Press(words[1], words.Skip(2).Select(Number).Cast<object>().ToArray());
                    break;
                case "wait" when words.Length == 2:
                    // Wait runs its own frames, so this returns before the trailing frame; "wait
                    // 0" advances nothing.
                    Wait(Number(words[1]));
                    return null;
                default:
                    return $"cannot read: {line}";
            }
        }
        catch (Exception e) when (e is FormatException or ArgumentException or TargetParameterCountException)
        {
            return $"cannot read: {line}";
        }
        // The frame runs after the input is set, so Update reads it before Engine.Frame clears it.
        Engine.Frame();
        return null;
    }

    public static void Wait(float seconds)
    {
        // Frames = round(seconds / 0.02): "wait 1" runs 50 frames, while "wait 0.01" gives 0.5,
        // which Math.Round takes to the even 0, so no frame runs.
        for (int i = 0; i < Math.Round(seconds / Time.deltaTime); i++) Engine.Frame();
    }

    /// <summary>
    /// The invariant culture makes "0.5" parse the same whatever the system locale.
    /// </summary>
    static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    static void Press(string target, object[] args)
    {
        var names = target.Split('.');
        // The type is looked up by its full name in the assembly holding Main, so a type with no
        // namespace is found by its bare name. Only the first two dot-separated parts are used.
        var type = typeof(Main).Assembly.GetType(names[0]) ?? throw new ArgumentException(target);
        var method = type.GetMethod(names[1], BindingFlags.Public | BindingFlags.Instance) ?? throw new ArgumentException(target);
        // This takes the first active component of that type, in creation order.
        var component = UnityEngine.Object.FindObjectOfType(type) ?? throw new ArgumentException(target);
        method.Invoke(component, args);
    }

    public static string Screen()
    {
        var text = new StringBuilder();
        // Rows run from height - 1 down to 0, so y grows upward as on screen.
        for (int y = grid.height - 1; y >= 0; y--)
        {
            text.Append(y).Append(" |");
            // Each column is a space plus Cell's five characters, 6 in all. In "9 |", the owner
            // letter of column x sits at position 4 + 6x, under the digit that the footer's "  {x}
            // " places there.
            for (int x = 0; x < grid.width; x++) text.Append(' ').Append(Cell(grid.GetController(grid.gridData.GetCell(x, y))));
            text.AppendLine();
        }
        text.Append("  ").AppendJoin("", Enumerable.Range(0, grid.width).Select(x => $"  {x}   ")).AppendLine();
        // Every active cursor is listed, comma-separated; if none is active, the list is empty.
        var cursors = new[] { (player.invaseCurs, "invade"), (player.attackCurs, "attack"), (player.towerCurs, "tower"), (player.templeCurs, "temple") };
        var panels = new[] { (main.tutorial, "tutorial"), (main.pause, "pause"), (main.win, "win"), (main.lose, "lose") };
        // Field reads musicSource by reflection because the field is not accessible from here.
        var music = Field<AudioSource>(AudioManager.Instance, "musicSource");
        text.AppendLine($"resource: {Field<TextMeshProUGUI>(player, "resText").text}   action: {string.Join(",", cursors.Where(c => c.Item1.activeSelf).Select(c => c.Item2))}" +
                        $"   panels: {string.Join(",", panels.Where(p => p.Item1.activeSelf).Select(p => p.Item2))}");
        // Volumes use the format 0.##, so 0.5 prints as "0.5" and 1 as "1"; the clip name appears
        // only while the music is playing.
        text.AppendLine($"music: {(music.isPlaying ? music.clip.name : "none")} at {music.volume:0.##}   sfx volume: {AudioManager.Instance.GetSFXVolume():0.##}");
        return text.ToString();
    }

    static string Cell(CellController cell)
    {
        // The player visual is checked first, so a cell with both visuals active shows P.
        var owner = cell.playerVisual.activeSelf ? "P" : cell.enemyVisual.activeSelf ? "E" : ".";
        var build = cell.build;
        // A missing or destroyed build tests false through Unity-style null and gives two spaces.
        // Any build that is not a base, tower or farm shows S. A tower with its player view active
        // gives "Tp", making a full cell such as "PTp* ".
        var kind = !build ? "  " : (build is MainBuild ? "B" : build is Tower ? "T" : build is Farm ? "F" : "S") +
                                   (build.playerView.activeSelf ? "p" : build.enemyView.activeSelf ? "e" : "n");
        return owner + kind + (cell.highlight.activeSelf ? "*" : " ") + " ";
    }

    /// <summary>
    /// GetField searches only the runtime type, so a private field declared in a base class is not
    /// found; GetValue on the null result then throws NullReferenceException.
    /// </summary>
    static T Field<T>(object target, string name) =>
        (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);

    static void Set(object target, string name, object value)
    {
        // DeclaredOnly on each base type in turn reaches private fields of base classes, which a
        // single GetField would miss. The most derived match wins, and no match throws
        // MissingFieldException.
        for (var type = target.GetType(); type != null; type = type.BaseType)
        {
            var field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
            if (field == null) continue;
            field.SetValue(target, value);
            return;
        }
        throw new MissingFieldException(target.GetType().Name, name);
    }

    static GameObject Make(string name, GameObject parent, bool active = true)
    {
        var go = new GameObject(name);
        // A null parent leaves the object as a root.
        go.transform.SetParent(parent?.transform);
        // Roots are made inactive before any component is added, so AddComponent's AwakeTree does
        // nothing until the final SetActive.
        go.SetActive(active);
        return go;
    }

    static T Make<T>(string name, GameObject parent) where T : Component, new() => Make(name, parent).AddComponent<T>();

    /// <summary>
    /// The clips carry only a name, which shows in the sound lines and in Screen's music line.
    /// </summary>
    static AudioClip Clip(string name) => new AudioClip { name = name };

    /// <summary>
    /// Builds the scene "Game". Every root starts inactive and is switched on at the end, so that
    /// Awake runs once its fields are filled, as when Unity loads a scene. The prefabs stay under
    /// an inactive holder.
    /// </summary>
    static void Build(string sceneName)
    {
        // The holder stays inactive, so templates never get Awake, Start or Update. The templates
        // themselves are active, so copies placed under an active parent awake.
        var prefabs = Make("Prefabs", null, false);
        var audioRoot = Make("AudioManager", null, false);
        var gameRoot = Make("Game", null, false);
        var canvas = Make("Canvas", null, false);
        var gridRoot = Make("Grid", null, false);
        // The camera is an active root, which the stub Camera.main looks for.
        Make<Camera>("Main Camera", null);

        var audio = audioRoot.AddComponent<AudioManager>();
        var musicSlider = Make<Slider>("MusicSlider", canvas);
        var sfxSlider = Make<Slider>("SFXSlider", canvas);
        // Set is used for fields that cannot be assigned from outside their class.
        Set(audio, "musicSource", Make<AudioSource>("Music", audioRoot));
        Set(audio, "sfxSource", Make<AudioSource>("SFX", audioRoot));
        Set(audio, "musicSlider", musicSlider);
        Set(audio, "sfxSlider", sfxSlider);
        Set(audio, "musicTracks", new[] { Clip("music-calm"), Clip("music-march"), Clip("music-storm") });
        Set(audio, "rockSFX", new System.Collections.Generic.List<AudioClip> { Clip("rock-1"), Clip("rock-2") });
        // Each clip is named after its field minus "SFX", lower-cased: "canonSFX" becomes "canon",
        // and "playerIvasionSFX" becomes "playerivasion".
        foreach (var clip in new[] { "playerIvasionSFX", "damageSFX", "canonSFX", "laserSFX", "woodSFX", "resSFX", "clickSFX" })
            Set(audio, clip, Clip(clip.Replace("SFX", "").ToLowerInvariant()));

        var damageVFX = Make<ParticleSystem>("DamageVFX", prefabs);
        GameObject view(BaseBuild build, string name) => Make(name, build.gameObject);
        // Makes a template under the prefabs holder with three views as children and HP starting
        // at maxHP.
        T Build<T>(string name, float hp) where T : BaseBuild, new()
        {
            var build = Make<T>(name, prefabs);
            (build.playerView, build.enemyView, build.neutralView) = (view(build, "PlayerView"), view(build, "EnemyView"), view(build, "NeutralView"));
            (build.HP, build.maxHP, build.damageVFX) = (hp, hp, damageVFX);
            build.Bar = Make<Image>("Bar", build.gameObject);
            return build;
        }
        var tower = Build<Tower>("Tower", 30);
        (tower.range, tower.damage) = (3, 10);
        tower.canon = Make("Canon", tower.gameObject);
        tower.firePoint = Make("FirePoint", tower.canon);
        tower.projectilePrefab = Make("Projectile", prefabs);
        // The tower gets an inactive laser and the base an inactive cannon, leaving each build one
        // visible weapon.
        tower.laserCanon = Make("LaserCanon", tower.gameObject, false);
        var basis = Build<MainBuild>("Base", 60);
        (basis.range, basis.damage) = (4, 15);
        basis.canon = Make("Canon", basis.gameObject, false);
        basis.laserCanon = Make("LaserCanon", basis.gameObject);
        basis.laserFirePoint = Make("LaserFirePoint", basis.laserCanon).transform;
        basis.laserRoot = Make("LaserRoot", basis.gameObject).transform;
        var farm = Build<Farm>("Farm", 1);
        (farm.resourceAdd, farm.resourseBonus) = (3, 2);
        var temple = Build<Temple>("Temple", 20);

        var cell = Make<CellController>("Cell", prefabs);
        // Stub picking needs both the layer bit in the mask and a Collider2D, which defaults to a
        // 1 x 1 box around the cell's position.
        cell.gameObject.layer = InteractableLayer;
        cell.gameObject.AddComponent<Collider2D>();
        cell.neutralVisual = Make<SpriteRenderer>("Neutral", cell.gameObject).gameObject;
        cell.playerVisual = Make<SpriteRenderer>("Player", cell.gameObject).gameObject;
        cell.enemyVisual = Make<SpriteRenderer>("Enemy", cell.gameObject).gameObject;
        cell.highlight = Make("Highlight", cell.gameObject);
        cell.curseParticle = Make<ParticleSystem>("CurseVFX", prefabs);

        grid = gridRoot.AddComponent<GridController>();
        (grid.cellPrefab, grid.towerPrefab, grid.basePrefab, grid.farmPrefab, grid.templePrefab) = (cell, tower, basis, farm, temple);
        // The mask is 1 << 6 = 64, matching the cell's layer.
        Set(grid, "interactableLayer", (LayerMask)(1 << InteractableLayer));

        main = gameRoot.AddComponent<Main>();
        player = gameRoot.AddComponent<PlayerController>();
        // EnemyController gets its grid by reflection, like the other fields Set fills.
        Set(gameRoot.AddComponent<EnemyController>(), "grid", grid);
        (main.tutorial, main.win, main.lose, main.pause) = (Make("Tutorial", canvas), Make("Win", canvas), Make("Lose", canvas), Make("Pause", canvas));
        player.grid = grid;
        player.resource = StartingResource;
        (player.invaseCurs, player.attackCurs, player.towerCurs, player.templeCurs) =
            (Make("InvaseCurs", canvas), Make("AttackCurs", canvas), Make("TowerCurs", canvas), Make("TempleCurs", canvas));
        Set(player, "resText", Make<TextMeshProUGUI>("ResText", canvas));
        Set(player, "resPrefab", Make("ResIcon", prefabs));

        // Each SetActive awakes that root's tree, so AudioManager wakes first, then Main,
        // PlayerController and EnemyController, then the canvas and the grid last.
        foreach (var root in new[] { audioRoot, gameRoot, canvas, gridRoot }) root.SetActive(true);
    }
}
