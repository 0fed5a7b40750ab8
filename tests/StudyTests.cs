/*
 * Runs the study scenes through whole sessions and single trials. Each test checks the CSV files
 * the trials write, their headers and conditions, the end screen and quitting, and how a trial
 * ends on a goal, a timeout or a touch. The callback from Scenes.Participant is called after each
 * frame to act as the participant.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

public class StudyTests : SceneTest
{
    [Fact]
    public void TheStudyGatesPracticeAndStartRuns108TrialsShowsTheIdInHexAndQuits()
    {
        var manager = Scenes.Study(false);
        Steps(1);
        // Before an id is entered, the practice button cannot be clicked.
        Assert.False(Scenes.Clickable(manager.practiceButton));

        var participant = Scenes.Participant(manager, "255", false, true);
        string statusWhenStartEnabled = null;
        float ended = 0f;
        bool quit = Engine.Run(3600f, () =>
        {
            // Keeps the status text from the first frame the start button is enabled; ??= ignores
            // all later frames.
            if (manager.startNewGameButton.interactable) statusWhenStartEnabled ??= manager.trialStatusText.text;
            // Records when the end screen first appears; quitting must follow 8 later, to one
            // decimal.
            if (manager.endScreenUI.activeSelf && ended == 0f) ended = Time.timeSinceLevelLoad;
            participant();
        });

        Assert.Equal("6/5", statusWhenStartEnabled);
        var files = Directory.GetFiles(Csv);
        // 108 trials with one file each, and every file has a header starting with P1xpos and at
        // least one data row.
        Assert.Equal(108, files.Length);
        Assert.All(files, file => Assert.True(File.ReadLines(file).Skip(1).Any() && File.ReadLines(file).First().StartsWith("P1xpos,")));
        // Participant id 255 must appear as FF at the end of the text.
        Assert.EndsWith("\nFF", manager.endScreenText.text);
        Assert.True(quit);
        Assert.Equal(8f, Time.timeSinceLevelLoad - ended, 1);
    }

    [Fact]
    public void ATimedOutTrialIsClosedInItsOwnFileAndRunsAgainWithTheSameConditionInANewFile()
    {
        var manager = Scenes.Study(false);
        var participant = Scenes.Participant(manager, "3", false, true);
        // Steps and acts as the participant until a trial starts recording.
        while (!manager.recordDataOn)
        {
            Engine.Step();
            participant();
        }
        // With Space released, the trial runs until it stops recording on its own.
        Engine.SetKey(KeyCode.Space, false);
        while (manager.recordDataOn) Engine.Step();
        var lost = Directory.GetFiles(Csv).Single();
        Thread.Sleep(1000); // a file's name ends with the wall clock's second, and a real timeout lasts 30 s
        Steps(20);
        int lostRows = File.ReadAllLines(lost).Length;
        Steps(20);

        // Puts the lost file first so files[1] is the rerun.
        var files = Directory.GetFiles(Csv).OrderBy(file => file == lost ? 0 : 1).ToArray();
        Assert.Equal(2, files.Length);
        // The row count taken after 20 frames is the same 20 frames later, so the lost file is
        // closed.
        Assert.Equal(lostRows, File.ReadAllLines(lost).Length);
        // Both files share the same condition, and the rerun has its own header and more than 20
        // lines.
        Assert.Equal(Condition(files[0]), Condition(files[1]));
        Assert.StartsWith("P1xpos,", File.ReadLines(files[1]).First());
        Assert.True(File.ReadAllLines(files[1]).Length > 20);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void AGoalReachedJustBeforeTheTimeLimitEndsItsTrialOnceAndTheNextTrialRunsInOneFile(bool ai)
    {
        Transform player, goal;
        if (ai)
        {
            var manager = Scenes.AIStudy();
            (player, goal) = (manager.playerAgent, manager.Target);
        }
        else
        {
            var manager = Scenes.Study(false);
            Steps(1);
            manager.participantidfield.text = "3";
            manager.OnStartGameClicked();
            (player, goal) = (manager.playerAgent, manager.Target);
        }
        // After 1492 frames the trial is just short of its limit; the goal is then touched, and 40
        // frames must leave two files, each with exactly one header.
        Steps(1492);
        player.localPosition = goal.localPosition;
        Steps(40);

        var files = Directory.GetFiles(Csv);
        Assert.Equal(2, files.Length);
        Assert.All(files, file => Assert.Single(File.ReadLines(file), line => line.StartsWith("P1xpos,")));
    }

    /// <summary>The file name less its time stamp: participant, round, trial, start, goal and layout.</summary>
    static string Condition(string file) => string.Join("_", Path.GetFileName(file).Split('_').SkipLast(2));

    [Theory]
    [InlineData(0)]
    [InlineData(7)]
    public void TheModelSteersRoundAnObstacleOnItsWayToTheGoal(int child)
    {
        var manager = Scenes.Study(true);
        Steps(1);
        var player = manager.playerAgent;
        player.localPosition = new Vector3(-16f, 1.1f, 0f);
        manager.Target.localPosition = new Vector3(16f, 1f, 0f);
        var obstacles = manager.Obstacles.GetComponentsInChildren<Collider>().Select(c => c.transform).ToArray();
        // Player and target are 32 apart on z = 0, and the chosen obstacle is moved just off that
        // line, to z 0.3.
        obstacles[child].localPosition = new Vector3(0f, 1f, 0.3f);

        float nearest = float.MaxValue;
        // Runs up to 1000 frames until the player is within 1 of the target, tracking the least
        // distance to the obstacle, which must stay above 1.
        for (int frame = 0; frame < 1000 && (manager.Target.position - player.position).magnitude >= 1f; frame++)
        {
            Engine.Step();
            nearest = Math.Min(nearest, (obstacles[child].position - player.position).magnitude);
        }

        Assert.True((manager.Target.position - player.position).magnitude < 1f);
        Assert.True(nearest > 1f, "passed " + nearest + " from the obstacle");
    }

    [Fact]
    public void OnlyABodyTaggedAgentEndsATrialReportedByTheTouchedTargetsName()
    {
        var manager = Scenes.AIStudy();
        Steps(1);
        var stranger = new GameObject("Stranger");
        stranger.AddComponent<Rigidbody>();
        stranger.AddComponent<Collider>();
        // A new object with a Rigidbody and a Collider sits on the target for 20 frames without
        // ending the trial.
        stranger.transform.localPosition = manager.Target.localPosition;
        Steps(20);
        Assert.True(manager.recordDataOn);

        manager.playerAgent.localPosition = manager.Target.localPosition;
        Steps(20);
        // Ordered by creation time, files[0] is the ended trial and files[1] the next one.
        var files = Directory.GetFiles(Csv).OrderBy(File.GetCreationTimeUtc).ToArray();
        Assert.Equal(2, files.Length);
        Assert.Contains("_trial1_", files[1]);
        // In the ended trial's last row, the column before the last is Target.
        Assert.EndsWith(",Target", string.Join(",", File.ReadAllLines(files[0]).Last().Split(',').SkipLast(1)));
    }
}
