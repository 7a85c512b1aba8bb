/*
 * Checks the game's framework helpers: frame and time waits, countdowns and stored timestamps,
 * then CSV tables, line files, byte encryption and saved data, then the task queue and the state
 * machine. The timer and file tests boot the game in a fresh sandbox load and step the engine in
 * fixed frames through TestGame.Run. The task and state machine tests need no boot and run their
 * objects directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>Jobs 19, 20 and 21: timers, data tables and files, the task queue and state machine.</summary>
public class FrameworkTests
{
    [Fact]
    public void TimersFireOnceWhenDue()
    {
        // Sandbox.Enter returns true in the outer load once a sandboxed copy of this method has
        // run, so the outer call stops here. Inside the sandbox it returns false and the body
        // runs.
        if (Sandbox.Enter(this)) return;
        TestGame.NewDataRoot();
        TestGame.Boot(false);
        // Half a second of frames is stepped before any timer is registered.
        TestGame.Run(0.5f);

        int frames = 0, seconds = 0, countdown = 0;
        // The callback is expected on the third stepped frame and not the second.
        Utility.Instance.WaitForFrames(3, ar => frames++, null);
        // The last argument comes back as ar.Param in the callback.
        Utility.Instance.WaitForTime(1f, ar => { seconds++; Assert.Equal("state", ar.Param); }, "state");
        DateTime now = DateTime.Now;
        ICountDown cd = TimeManager.Instance.AddCountDown(now, now.AddSeconds(2), () => countdown++);

        // After two frames the three-frame wait has not fired. One more frame makes three, and it
        // fires.
        TestGame.Run(2 * TestGame.Frame);
        Assert.Equal(0, frames);
        TestGame.Run(TestGame.Frame);
        Assert.Equal(1, frames);
        // The 1-second wait is still expected to fire with timeScale at 0, so its time is not
        // stopped by the scale.
        Time.timeScale = 0;
        // About 1.2 s of frames have run by now, short of the countdown's 2 s. The next 1.5 s
        // passes it.
        TestGame.Run(1.1f);
        Assert.Equal(1, seconds);
        Assert.Equal(0, countdown);
        TestGame.Run(1.5f);
        Assert.Equal(1, countdown);
        Assert.True(cd.IsOver);
        // One more second shows that each callback fired exactly once.
        TestGame.Run(1f);
        Assert.Equal(new[] { 1, 1, 1 }, new[] { frames, seconds, countdown });

        // An unknown key reads back as the default passed in.
        Assert.Equal(now, TimeManager.Instance.ReadTimestamp("never", now));
        TimeManager.Instance.WriteTimestamp("stamp", new DateTime(2026, 12, 18, 10, 0, 0));
        Assert.Equal(new DateTime(2026, 12, 18, 10, 0, 0), TimeManager.Instance.ReadTimestamp("stamp", now));

        DateTime clock = DateTime.MinValue;
        // No frame is stepped before the assert, so GetDateTime is expected to call back before it
        // returns.
        new WorldClockAPI(false).GetDateTime(r => clock = r.Time, null);
        Assert.NotEqual(DateTime.MinValue, clock);
    }

    [Fact]
    public void TablesFilesAndSavedDataRoundTrip()
    {
        if (Sandbox.Enter(this)) return;
        TestGame.NewDataRoot();
        TestGame.Boot(false);
        TestGame.Run(0.2f);

        File.WriteAllText(TestGame.ScriptFile("t.csv"), "A,B\n1,2\n3\n4,5,6\n7,8\n");
        List<List<string>> table = CSVHelper.ReadCSV("t.csv");
        // The header has two fields. The one-field and three-field rows are expected to be
        // dropped.
        Assert.Equal(new[] { "A,B", "1,2", "7,8" }, table.ConvertAll(r => string.Join(",", r)));

        // The out folder does not exist in the new root, so WriteCSV is expected to create it.
        string written = Path.Combine(TestGame.Root, "out", "w.csv");
        CSVHelper.WriteCSV(table, written);
        Assert.Equal(new[] { "A,B", "1,2", "7,8" }, File.ReadAllLines(written));
        // An empty table writes no file at all.
        CSVHelper.WriteCSV(new List<List<string>>(), Path.Combine(TestGame.Root, "none.csv"));
        Assert.False(File.Exists(Path.Combine(TestGame.Root, "none.csv")));

        string text = Path.Combine(TestGame.Root, "lines.txt");
        Utility.Instance.WriteFile(text, new List<string> { "one", "two" });
        Assert.Equal(new List<string> { "one", "two" }, Utility.Instance.ReadFile(text));
        // A missing file reads as null, not as an empty list.
        Assert.Null(Utility.Instance.ReadFile(text + ".missing"));
        // The copy folder is new too, so CopyFile is expected to create it.
        Utility.Instance.CopyFile(text, Path.Combine(TestGame.Root, "copy", "lines.txt"));
        Assert.Equal("one", File.ReadAllLines(Path.Combine(TestGame.Root, "copy", "lines.txt"))[0]);

        byte[] data = { 1, 2, 250 };
        // On this platform Encrypt changes the bytes, while Decrypt of plain bytes is expected to
        // return them as they were.
        Assert.NotEqual(data, Utility.Instance.Encrypt(data));
        Assert.Equal(data, Utility.Instance.Decrypt(data));
        // On Android, Decrypt is expected to undo Encrypt.
        EngineHost.Platform = RuntimePlatform.Android;
        Assert.Equal(data, Utility.Instance.Decrypt(Utility.Instance.Encrypt(data)));
        EngineHost.Platform = RuntimePlatform.WindowsEditor;
        // The file pair runs on WindowsEditor: encrypting to .enc and decrypting to .dec must give
        // back the original bytes.
        Utility.Instance.EncryptFile(text, text + ".enc");
        Utility.Instance.DecryptFile(text + ".enc", text + ".dec");
        Assert.Equal(File.ReadAllBytes(text), File.ReadAllBytes(text + ".dec"));

        Assert.True(Utility.Instance.SaveData("key", new List<int> { 4, 5 }));
        Assert.Equal(new List<int> { 4, 5 }, Utility.Instance.LoadData<List<int>>("key"));
        Assert.Null(Utility.Instance.LoadData<List<int>>("missing"));
        // A GameObject value makes SaveData return false instead of throwing.
        Assert.False(Utility.Instance.SaveData("bad", new GameObject("not serializable")));
    }

    [Fact]
    public void TasksRunInTurnAndAWaitHoldsTheQueue()
    {
        List<string> order = new List<string>();
        TaskManager tasks = new TaskManager();
        CallbackTask first = new CallbackTask();
        first.CallbackHander += () => order.Add("first");
        // The wait task holds the queue until OnTrigger is called.
        WaitForTask wait = new WaitForTask();
        CallbackTask last = new CallbackTask();
        last.CallbackHander += () => order.Add("last");
        tasks.AddTask(first);
        tasks.AddTask(wait);
        tasks.AddTask(last);
        tasks.Start();
        // Ten updates are more than enough for the first task, yet the queue stops at the wait.
        for (int i = 0; i < 10; i++)
        {
            tasks.Update();
        }
        Assert.Equal(new[] { "first" }, order);
        // One task of three done gives progress 1/3, compared to three decimals.
        Assert.Equal(1f / 3f, tasks.Request.Progress, 3);
        Assert.False(tasks.Request.IsDone);

        wait.OnTrigger();
        for (int i = 0; i < 10; i++)
        {
            tasks.Update();
        }
        Assert.Equal(new[] { "first", "last" }, order);
        Assert.Equal(1f, tasks.Request.Progress);
        Assert.True(tasks.Request.IsDone);
        // Starting the finished first task again by hand is expected not to run its callback
        // again.
        first.Start();
        Assert.Equal(2, order.Count);
    }

    /// <summary>
    /// Each instance writes its Enter, Exit and Update calls, tagged with its Name, so the order of
    /// calls can be read from the log.
    /// </summary>
    class RecordingState : State
    {
        /// <summary>
        /// The same list is shared by all states in a test, so their entries interleave in call
        /// order.
        /// </summary>
        public List<string> Log;
        public string Name;
        public void Enter() { Log.Add(Name + ".Enter"); }
        public void Exit() { Log.Add(Name + ".Exit"); }
        public void TimeUpdate() { }
        public void Update() { Log.Add(Name + ".Update"); }
        public void LateUpdate() { }
        public void FixedUpdate() { }
    }

    [Fact]
    public void TheStateMachineKeepsTheFirstRegistrationAndIgnoresUnknownIds()
    {
        List<string> log = new List<string>();
        StateMachine machine = new StateMachine();
        machine.AddState("run", new RecordingState { Log = log, Name = "run" });
        // A second state under an id already used is expected to be ignored: the log shows run,
        // never other.
        machine.AddState("run", new RecordingState { Log = log, Name = "other" });
        machine.AddState("stop", new RecordingState { Log = log, Name = "stop" });
        // An empty id is accepted without error and never entered here.
        machine.AddState("", new RecordingState { Log = log, Name = "empty" });

        machine.ChangeState("run");
        machine.Update();
        // An unknown id leaves the current state as it is, with no Exit logged.
        machine.ChangeState("nowhere");
        machine.ChangeState("stop");
        Assert.Equal(new[] { "run.Enter", "run.Update", "run.Exit", "stop.Enter" }, log);
        Assert.Equal("stop", machine.CurStateId);
    }
}
