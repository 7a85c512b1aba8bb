using UnityEngine;

/// <summary>
/// A straight four-lane track scene, built the way the game's editor builds one: Bezier curves
/// laid with BezierCurveObject.AddACPoint and baked by RacewayObject.Bake. Registered with the
/// engine stand-in under the scene name the block list (Data/script/blocks.csv) loads.
/// </summary>
public static class DemoTrack
{
    public const string SceneName = "Area1_Scene1";
    public const int BlockCount = 4;
    public const float BlockLength = 200f;
    public const float LaneWidth = 3.5f;

    /// <summary>Makes the track loadable; another scene name builds the same track under that name.</summary>
    public static void Register(string sceneName = SceneName)
    {
        EngineHost.RegisterScene(sceneName, () => Build(sceneName));
    }

    static void Build(string sceneName)
    {
        GameObject scene = new GameObject(sceneName);
        scene.AddComponent<SceneSetting>();
        for (int i = 0; i < BlockCount; i++)
        {
            Transform block = Utility.Instance.CreateGameObject(scene.transform, "Block_" + i).transform;
            Transform raceway = Utility.Instance.CreateGameObject(block, "Raceway").transform;
            AddLane(raceway, "MileageRuler", 0f);
            for (int lane = 0; lane < 4; lane++)
            {
                AddLane(raceway, "Lane " + lane, (lane - 1.5f) * LaneWidth);
            }
            Utility.Instance.CreateGameObject(block, "EndPoint").transform.localPosition = new Vector3(0, 0, BlockLength);
            raceway.gameObject.AddComponent<RacewayObject>().Bake();
        }
    }

    static void AddLane(Transform raceway, string name, float x)
    {
        Transform lane = Utility.Instance.CreateGameObject(raceway, name).transform;
        lane.localPosition = new Vector3(x, 0, 0);
        lane.gameObject.AddComponent<LaneObject>();
        BezierCurveObject curve = Utility.Instance.CreateGameObject(lane, "Curve").AddComponent<BezierCurveObject>();
        for (float laid = 0; laid < BlockLength; laid += 50f)
        {
            curve.AddACPoint(50f);
        }
    }
}
