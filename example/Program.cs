// The start: dotnet run --project example -- MODE ...
//   study ID [controller]                    the participant study, played as a participant would
//   model ID                                 the same study, PlayerController_WarrenModel steering
//   ai                                       the AI study, PlayerAgent steering
//   training [visual] [lesson N] [seconds S] the training arena, the curriculum raised to lesson N
// It prints what a user would see: the Debug.Log lines, the end screen and where the CSV files went.
using System;
using System.IO;
using System.Linq;
using Unity.MLAgents;
using UnityEngine;

static class Program
{
    const float StudyLimit = 7200f;

    static int Main(string[] args)
    {
        string mode = args.FirstOrDefault();
        string csv = Path.Combine(Application.dataPath, "OutData", "CSV");
        int before = Directory.Exists(csv) ? Directory.GetFiles(csv).Length : 0;
        bool quit;
        if ((mode == "study" || mode == "model") && args.Length > 1)
        {
            var manager = Scenes.Study(mode == "model");
            quit = Engine.Run(StudyLimit, Scenes.Participant(manager, args[1], args.Contains("controller"), mode == "study"));
            if (manager.endScreenUI.activeSelf) Console.WriteLine(manager.endScreenText.text);
        }
        else if (mode == "ai")
        {
            var manager = Scenes.AIStudy();
            quit = Engine.Run(StudyLimit, Scenes.AgentKeys(manager.playerAgent, manager.Target));
        }
        else if (mode == "training")
        {
            quit = Train(args.Contains("visual"), Option(args, "lesson", 0), Option(args, "seconds", 120));
        }
        else
        {
            Console.Error.WriteLine("usage: study ID [controller] | model ID | ai | training [visual] [lesson N] [seconds S]");
            return 2;
        }
        Console.WriteLine(quit ? "The program quit." : "The time limit passed.");
        if (Directory.Exists(csv)) Console.WriteLine((Directory.GetFiles(csv).Length - before) + " CSV files written to " + csv);
        return 0;
    }

    static int Option(string[] args, string name, int fallback)
    {
        int at = Array.IndexOf(args, name);
        return at >= 0 && at + 1 < args.Length ? int.Parse(args[at + 1]) : fallback;
    }

    /// <summary>Trains with the curriculum raised to the given lesson, printing each new episode's placement.</summary>
    static bool Train(bool visual, int lesson, int seconds)
    {
        var manager = Scenes.Training(visual);
        var agent = manager.Player.GetComponent<Agent>();
        var keys = Scenes.AgentKeys(manager.playerAgent, manager.Target);
        var curriculum = Scenes.Curriculum(agent, lesson);
        int episodes = 0;
        return Engine.Run(seconds, () =>
        {
            keys();
            if (agent.CompletedEpisodes == episodes) return;
            episodes = agent.CompletedEpisodes;
            Console.WriteLine("Episode " + (episodes + 1) + " begins at lesson "
                + Academy.Instance.EnvironmentParameters.GetWithDefault("lesson", 0f) + ": player at " + manager.playerAgent.localPosition
                + ", goal at " + manager.Target.localPosition);
            curriculum();
        });
    }
}
