using System;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Boots the game as the example host does, from a data root of the test's own: a copy of the
/// repository's Build/ and Data/ that the test may edit, and a fresh folder for PlayerPrefs.
/// </summary>
static class TestGame
{
    public const float Frame = 1f / 30f;

    public static string Root;

    public static string RepoRoot
    {
        get
        {
            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Game.csproj")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            return dir;
        }
    }

    /// <summary>A new data root; persistent names the PlayerPrefs folder to share with another start.</summary>
    public static string NewDataRoot(string persistent = null)
    {
        Root = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Copy(Path.Combine(RepoRoot, "Build"), Path.Combine(Root, "Build"));
        Copy(Path.Combine(RepoRoot, "Data"), Path.Combine(Root, "Data"));
        EngineHost.DataRoot = Root;
        EngineHost.PersistentDataPath = persistent ?? Path.Combine(Root, "persistent");
        return EngineHost.PersistentDataPath;
    }

    static void Copy(string from, string to)
    {
        foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
        {
            string target = Path.Combine(to, Path.GetRelativePath(from, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target);
        }
    }

    public static string ScriptFile(string name)
    {
        return Path.Combine(Root, "Data", "script", name);
    }

    /// <summary>Sets a race.csv setting.</summary>
    public static void SetRace(string key, string value)
    {
        string[] lines = File.ReadAllLines(ScriptFile("race.csv"));
        File.WriteAllLines(ScriptFile("race.csv"), lines.Select(l => l.StartsWith(key + ",") ? key + "," + value : l));
    }

    public static void AddRows(string file, params string[] rows)
    {
        File.AppendAllLines(ScriptFile(file), rows);
    }

    /// <summary>Loads the startup layout; with a track, the start runs a race on the demo track.</summary>
    public static void Boot(bool track)
    {
        if (track)
        {
            DemoTrack.Register();
        }
        EngineHost.LoadLayout(Path.Combine("Data", "layout", "Startup.txt"));
    }

    /// <summary>A new data root and the start without a track, run until Root is initialised.</summary>
    public static void BootWithoutTrack()
    {
        NewDataRoot();
        Boot(false);
        RunUntil(() => global::Root.Instance.Initialised, 5);
    }

    public static void Run(float seconds)
    {
        for (float t = 0; t < seconds; t += Frame)
        {
            EngineHost.Step(Frame);
        }
    }

    public static bool RunUntil(Func<bool> done, float maxSeconds)
    {
        for (float t = 0; t < maxSeconds; t += Frame)
        {
            if (done())
            {
                return true;
            }
            EngineHost.Step(Frame);
        }
        return done();
    }

    public static GameCar Player
    {
        get { return GameCarManager.Instance.GetCar(GameCarManager.PlayerCarGUID); }
    }

    /// <summary>The start with the demo track, run until the race has started.</summary>
    public static GameCar StartRace()
    {
        Boot(true);
        return WaitForRace();
    }

    public static GameCar WaitForRace()
    {
        if (!RunUntil(() => Player != null && Player.IsStart, 60))
        {
            throw new TimeoutException("The race did not start");
        }
        return Player;
    }

    /// <summary>Traffic faster than the player, so it pulls away instead of meeting the player's car.</summary>
    public static void FastTraffic()
    {
        SetRace("NpcTrafficSpeedMax", "400");
        SetRace("NpcAISpeedMax", "400");
    }

    /// <summary>A traffic car on the road (oncoming if reverse), once NPCCarManager has started one.</summary>
    public static GameCar RunningTraffic(bool reverse = false)
    {
        GameCar found = null;
        RunUntil(() => (found = GameCarManager.Instance.GetCarList().Select(GameCarManager.Instance.GetCar)
            .FirstOrDefault(c => c.IsStart && c.Info.Status.Reverse == reverse && c.CarObj.transform.parent.name == "NPC_Runtime")) != null, 30);
        return found;
    }

    /// <summary>Puts a started car on the player's road, distance metres ahead, in the given lane.</summary>
    public static void PlaceAhead(GameCar car, float distance, int lane)
    {
        RacewayObject raceway;
        float mileage;
        Player.RequestRaceway(distance, out raceway, out mileage);
        car.Info.Status.CurRacewayObj = raceway;
        car.Info.Status.CurRacewayMileage = mileage;
        car.Info.Status.LaneIndex = lane;
        car.Info.Status.HorizontalPosition = lane;
    }

    /// <summary>A mark point on the player's raceway, its trigger box on the MarkPoint layer as a scene has it.</summary>
    public static void AddMark(string name, float ahead)
    {
        RacewayObject raceway = Player.Info.Status.CurRacewayObj;
        raceway.AddMarkPoint(Player.Info.Status.CurRacewayMileage + ahead, name);
        MarkPointObject mark = raceway.GetMarkPoint(name);
        mark.gameObject.AddComponent<BoxCollider>();
        mark.gameObject.layer = LayerMask.NameToLayer("MarkPoint");
        mark.transform.localScale = new Vector3(20, 4, 2);
    }

    /// <summary>Tap a key: pressed on the next frame, released on the one after.</summary>
    public static void Tap(KeyCode key)
    {
        EngineHost.Press(key);
        EngineHost.Step(Frame);
        EngineHost.Release(key);
        EngineHost.Step(Frame);
    }
}
