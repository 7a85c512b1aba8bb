using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;

/// <summary>
/// The example host: does the engine's part for the game. It loads the startup layout, runs
/// frames at 30 a second of real time and turns console keys into key presses
/// (A/D or the arrows change lane, W or up fires NOS, S or down fires the car's skill) and
/// clicks the failed dialog (1 Retry, 2 Give up).
///   dotnet run --project example/Play -- [--seconds N] [--track]
/// --track makes the demo track loadable, so the start runs a race on it.
/// Esc stops, as does the end of --seconds.
/// </summary>
public static class Program
{
    static readonly Dictionary<ConsoleKey, KeyCode> Keys = new Dictionary<ConsoleKey, KeyCode>
    {
        { ConsoleKey.A, KeyCode.A }, { ConsoleKey.D, KeyCode.D }, { ConsoleKey.W, KeyCode.W }, { ConsoleKey.S, KeyCode.S },
        { ConsoleKey.LeftArrow, KeyCode.LeftArrow }, { ConsoleKey.RightArrow, KeyCode.RightArrow }, { ConsoleKey.UpArrow, KeyCode.UpArrow },
        { ConsoleKey.DownArrow, KeyCode.DownArrow },
    };

    public static void Main(string[] args)
    {
        double seconds = double.MaxValue;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--seconds")
                seconds = double.Parse(args[++i]);
            else if (args[i] == "--track")
                DemoTrack.Register();
        }

        EngineHost.LoadLayout(Path.Combine("Data", "layout", "Startup.txt"));

        const float frame = 1f / 30f;
        Stopwatch clock = Stopwatch.StartNew();
        List<KeyCode> held = new List<KeyCode>();
        int frames = 0;
        while (clock.Elapsed.TotalSeconds < seconds)
        {
            foreach (KeyCode key in held)
                EngineHost.Release(key);
            held.Clear();
            while (!Console.IsInputRedirected && Console.KeyAvailable)
            {
                ConsoleKey key = Console.ReadKey(true).Key;
                if (key == ConsoleKey.Escape)
                    return;
                if (key == ConsoleKey.D1 || key == ConsoleKey.D2)
                    ClickDialog(key == ConsoleKey.D1 ? "BT_Button0" : "BT_Button1");
                KeyCode code;
                if (Keys.TryGetValue(key, out code))
                {
                    EngineHost.Press(code);
                    held.Add(code);
                }
            }

            EngineHost.Step(frame);
            frames++;
            if (frames % 60 == 0)
                ShowPlayer();

            double wait = frames * frame - clock.Elapsed.TotalSeconds;
            if (wait > 0)
                Thread.Sleep(TimeSpan.FromSeconds(wait));
        }
    }

    /// <summary>A click on a button of the shown message box (the failed dialog: 1 Retry, 2 Give up).</summary>
    static void ClickDialog(string button)
    {
        Transform dialog = GameApp.Instance.transform.Find("GUIRoot/Canvas/UICommonPanel/MessageBoxDlg");
        if (dialog != null && dialog.gameObject.activeSelf)
            EngineHost.Click(dialog.Find(button).gameObject);
    }

    static void ShowPlayer()
    {
        GameCar player = GameCarManager.Instance.GetCar(GameCarManager.PlayerCarGUID);
        if (player != null && player.IsStart)
        {
            Skill skill = player.SkillMgr.GetSkill(player.Info.Setting.Attr.SkillID);
            Console.WriteLine("[Play] lane {0}  speed {1:F0} km/h  mileage {2:F0} m  life {3}  countdown {4:F0} s  NOS {5:F1}  {6} {7:F1}/{8:F1} s",
                player.Info.Status.LaneIndex, player.Info.Status.Speed, player.Info.Status.Mileage, player.CStatus.Life,
                player.CStatus.CountdownTime, player.CurNOS.PlayDeltaTime, player.Info.Setting.Attr.SkillID,
                skill == null ? 0 : skill.PlayDeltaTime, skill == null ? 0 : skill.CDDeltaTime);
        }
    }
}
