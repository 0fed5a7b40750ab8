using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Unity.MLAgents;
using UnityEngine;
using Xunit;

public class AgentTests : SceneTest
{
    [Fact]
    public void TheAIStudyRunsEachRoundsEighteenConditionsOnceEachInFilesOfTheirOwnAndQuits()
    {
        var manager = Scenes.AIStudy();
        // Engine.Run is given the AgentKeys callback and must return true within its 7200 limit.
        Assert.True(Engine.Run(7200f, Scenes.AgentKeys(manager.playerAgent, manager.Target)));

        // Each file name is split on underscores: the third part is grouped as the round, the
        // fourth is the trial and the fifth to seventh are the condition.
        var names = Directory.GetFiles(Csv).Select(file => Path.GetFileName(file).Split('_')).ToArray();
        // 108 files are 6 rounds of 18, which the checks below confirm.
        Assert.Equal(108, names.Length);
        foreach (var round in names.GroupBy(name => name[2]))
        {
            // Within a round no trial part and no condition repeats, so each of the 18 conditions
            // runs once.
            Assert.Equal(18, round.Select(name => name[3]).Distinct().Count());
            Assert.Equal(18, round.Select(name => string.Join("_", name[4..7])).Distinct().Count());
        }
        Assert.Equal(6, names.Select(name => name[2]).Distinct().Count());
        // The seventh part takes exactly 3 values across all files.
        Assert.Equal(3, names.Select(name => name[6]).Distinct().Count());
    }

    [Fact]
    public void TrainingWinsEpisodesAndFromTheEpisodeAfterALessonOneEpisodePlacesLessonTwo()
    {
        var manager = Scenes.Training(false);
        var agent = manager.Player.GetComponent<PlayerAgent>();
        var keys = Scenes.AgentKeys(manager.playerAgent, manager.Target);
        var curriculum = Scenes.Curriculum(agent, 2);
        var starts = new List<float>();
        var rewards = Rewards(() => Engine.Run(60f, () =>
        {
            keys();
            curriculum();
            // Comparing with the count stored so far keeps at most one x per frame, taken on the
            // frame the episode count rises.
            if (agent.CompletedEpisodes > starts.Count) starts.Add(manager.playerAgent.localPosition.x);
        }));

        // At least five episodes in 60, each ending with a winning reward between 0.5 and 1.
        Assert.True(rewards.Count >= 5);
        Assert.All(rewards, reward => Assert.InRange(reward, 0.5f, 1f));
        // From the third stored start on, every start is at x = -16, while the first is not.
        Assert.All(starts.Skip(2), x => Assert.Equal(-16f, x));
        Assert.NotEqual(-16f, starts[0]);
    }

    [Fact]
    public void AnotherTargetOrThirtySecondsLoseOnceAndLessonOneShowsTheVisualAgentsTargets()
    {
        var manager = Scenes.Training(true);
        var agent = manager.Player.GetComponent<PlayerAgentVisual>();
        var player = manager.playerAgent;
        var lesson = Academy.Instance.EnvironmentParameters;
        var rewards = Rewards(() =>
        {
            Steps(1);
            // The lesson is set through the academy's environment parameters; putting the player
            // on the target then wins episode 1.
            lesson.Set("lesson", 1f);
            player.localPosition = manager.Target.localPosition;
            UntilEpisode(agent, 1);
            Assert.True(new[] { agent.newtarget1, agent.newtarget2, agent.newtarget3, agent.newtarget4 }.All(t => t.activeSelf));

            // Touching newtarget2 instead of the target must end episode 2 with a reward in [-1.1,
            // -1].
            player.localPosition = agent.newtarget2.transform.localPosition;
            UntilEpisode(agent, 2);
            lesson.Set("lesson", 2f);
            player.localPosition = new Vector3(0f, 1f, 0f);
            manager.Target.localPosition = new Vector3(16f, 1f, 0f);
            // With lesson 2 and the target 16 away, 1520 frames bring no win, so the third episode
            // ends by time with a reward in [-2, -1], and its reset leaves the player at x -16 and
            // the target at 16.
            Steps(1520);
        });

        Assert.Equal(3, agent.CompletedEpisodes);
        Assert.InRange(rewards[0], 0.9f, 1f);
        Assert.InRange(rewards[1], -1.1f, -1f);
        Assert.InRange(rewards[2], -2f, -1f);
        Assert.Equal(-16f, player.localPosition.x);
        Assert.Equal(16f, manager.Target.localPosition.x);
    }

    [Fact]
    public void AGoalReachedJustBeforeTheTimeLimitEndsOneEpisodeWithItsWin()
    {
        var manager = Scenes.Training(false);
        var agent = manager.Player.GetComponent<PlayerAgent>();
        var rewards = Rewards(() =>
        {
            Steps(1);
            manager.Target.localPosition = new Vector3(16f, 1f, 0f);
            manager.playerAgent.localPosition = new Vector3(0f, 1f, 0f);
            // One frame plus 1491 makes 1492 frames, just before the limit; the goal touched then
            // must yield one episode with a win, not a win followed by a timeout.
            Steps(1491);
            manager.playerAgent.localPosition = manager.Target.localPosition;
            Steps(40);
        });

        Assert.Equal(1, agent.CompletedEpisodes);
        Assert.InRange(Assert.Single(rewards), 0.5f, 1f);
    }

    static void UntilEpisode(Agent agent, int episodes)
    {
        // Gives up after 100 frames, so an episode that never ends fails the later assertions
        // instead of hanging.
        for (int frame = 0; frame < 100 && agent.CompletedEpisodes < episodes; frame++) Engine.Step();
    }

    /// <summary>The rewards that ended episodes logged while the scene ran.</summary>
    static List<float> Rewards(Action run)
    {
        var log = new StringWriter();
        var console = Console.Out;
        // The console is captured for the run, and the finally restores it even when an assertion
        // inside run throws.
        Console.SetOut(log);
        try
        {
            run();
        }
        finally
        {
            Console.SetOut(console);
        }
        // Each line with " ended with reward " gives the float after its last space: "... ended
        // with reward 0.95" yields 0.95.
        return log.ToString().Split('\n').Where(line => line.Contains(" ended with reward "))
            .Select(line => float.Parse(line.Split(' ').Last())).ToList();
    }

    [Fact]
    public void TheAgentsActionsMoveTurnOrHoldItClampItsPositionAndItsStepPenaltyGrowsWithDistance()
    {
        var manager = Scenes.AIStudy();
        var agent = manager.Player.GetComponent<PlayerAgent>();
        var player = manager.playerAgent;
        Steps(1);
        player.localPosition = new Vector3(0f, 1.1f, 0f);
        player.rotation = Quaternion.Euler(0f, 90f, 0f);
        // Facing +x (yaw 90), a first value of 1 moves the player 0.2 along x.
        agent.OnActionReceived(new[] { 1f, 0f });
        Assert.Equal(0.2f, player.localPosition.x, 4);
        // A second value of 1 turns the heading to -1°; 2 turns the other way, so two such actions
        // reach +1°.
        agent.OnActionReceived(new[] { 0f, 1f });
        Assert.Equal(-1f, Heading(player), 3);
        agent.OnActionReceived(new[] { 0f, 2f });
        agent.OnActionReceived(new[] { 0f, 2f });
        Assert.Equal(1f, Heading(player), 3);
        // A first value of 0.5 with a second value of 3 changes neither the heading nor the
        // position.
        agent.OnActionReceived(new[] { 0.5f, 3f });
        Assert.Equal(1f, Heading(player), 3);
        Assert.Equal(0.2f, player.localPosition.x, 4);

        player.rotation = Quaternion.Euler(0f, 90f, 0f);
        player.localPosition = new Vector3(18.9f, 1.1f, 0f);
        // Five moves of 0.2 from 18.9 would reach 19.9, but x is held at 19.
        for (int i = 0; i < 5; i++) agent.OnActionReceived(new[] { 1f, 0f });
        Assert.Equal(19f, player.localPosition.x);

        // One step's reward change 30 from the target must be below that 3 away.
        Assert.True(PenaltyAt(agent, manager.Target.localPosition.x - 30f) < PenaltyAt(agent, manager.Target.localPosition.x - 3f));
    }

    /// <summary>
    /// Gives the forward direction's angle in the x–z plane, in degrees from +x toward +z, so yaw
    /// 90 gives 0.
    /// </summary>
    static float Heading(Transform player) => Mathf.Atan2(player.forward.z, player.forward.x) * 180f / MathF.PI;

    static float PenaltyAt(PlayerAgent agent, float x)
    {
        // z matches the target so only x sets the distance; the first step is left out and only
        // the second is measured.
        agent.transform.localPosition = new Vector3(x, 1.1f, agent.targetObject.transform.localPosition.z);
        Steps(1);
        float before = agent.GetCumulativeReward();
        Steps(1);
        return agent.GetCumulativeReward() - before;
    }
}
