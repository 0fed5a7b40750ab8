// The scenes, built as objects with the fields that each scene's inspector sets, and the user's part.
using System;
using TMPro;
using Unity.MLAgents;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Policies;
using UnityEngine;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>The arena that every scene shares: the player, the goal, eight obstacles and the manager's object.</summary>
    class Arena
    {
        public readonly GameObject Player = new GameObject("Player") { tag = "Agent" };
        public readonly GameObject Target = new GameObject("Target");
        public readonly GameObject Obstacles = new GameObject("Obstacles");
        public readonly GameObject Manager = new GameObject("GameManager");
        public readonly TargetObject Goal;

        public Arena()
        {
            Player.AddComponent<Rigidbody>();
            Player.AddComponent<Collider>();
            Player.transform.localPosition = new Vector3(-16f, 1.1f, 5f);
            Player.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
            Target.AddComponent<Collider>();
            Target.transform.localPosition = new Vector3(16f, 1f, 0f);
            Goal = Target.AddComponent<TargetObject>();
            for (int i = 0; i < 8; i++)
            {
                var obstacle = new GameObject("Obstacle" + (i + 1));
                obstacle.AddComponent<Collider>();
                obstacle.transform.SetParent(Obstacles.transform);
                obstacle.transform.localPosition = new Vector3(3f * i - 10.5f, 1f, 18f);
            }
            Manager.AddComponent<DataRecorder>();
        }

        public void BehaviorParameters() =>
            Player.AddComponent<BehaviorParameters>().BrainParameters.ActionSpec = ActionSpec.MakeDiscrete(2, 3);
    }

    static GameObject Panel(string name, GameObject parent)
    {
        var panel = new GameObject(name);
        panel.transform.SetParent(parent.transform);
        return panel;
    }

    static T Ui<T>(string name, GameObject parent) where T : Component, new() => Panel(name, parent).AddComponent<T>();

    /// <summary>The participant study; with model, PlayerController_WarrenModel steers the player.</summary>
    public static GameManager_fixedobstacles Study(bool model)
    {
        Engine.Reset();
        var arena = new Arena();
        var manager = arena.Manager.AddComponent<GameManager_fixedobstacles>();
        manager.playerAgent = arena.Player.transform;
        manager.Target = arena.Target.transform;
        manager.Obstacles = arena.Obstacles;
        manager.Player = arena.Player;
        arena.Goal.gameManager = manager;
        arena.Player.AddComponent<PlayerController>();
        if (model)
        {
            var warren = arena.Player.AddComponent<PlayerController_WarrenModel>();
            warren.targetObject = arena.Target.transform;
            warren.Obstacles = arena.Obstacles;
        }
        var canvas = new GameObject("Canvas");
        manager.startScreenUI = Panel("StartScreen", canvas);
        manager.participantidfield = Ui<InputField>("ParticipantID", manager.startScreenUI);
        manager.practiceButton = Ui<Button>("PracticeButton", manager.startScreenUI);
        manager.startNewGameButton = Ui<Button>("StartButton", manager.startScreenUI);
        manager.trialStatusText = Ui<TextMeshProUGUI>("TrialStatus", canvas);
        manager.trialStatusUI = manager.trialStatusText.gameObject;
        manager.practiceGameUI = Panel("PracticeScreen", canvas);
        manager.endScreenText = Ui<TextMeshProUGUI>("EndScreen", canvas);
        manager.endScreenUI = manager.endScreenText.gameObject;
        return manager;
    }

    /// <summary>The AI study: the agent runs the participant's schedule by itself.</summary>
    public static GameManager_fixedobstaclesAI AIStudy()
    {
        Engine.Reset();
        var arena = new Arena();
        var manager = arena.Manager.AddComponent<GameManager_fixedobstaclesAI>();
        manager.playerAgent = arena.Player.transform;
        manager.Target = arena.Target.transform;
        manager.Obstacles = arena.Obstacles;
        manager.Player = arena.Player;
        arena.Goal.gameManager = manager;
        arena.Player.AddComponent<PlayerAgent>().targetObject = arena.Target;
        arena.BehaviorParameters();
        return manager;
    }

    /// <summary>The training arena; when visual, PlayerAgentVisual with four extra targets, inactive.</summary>
    public static GameManager Training(bool visual)
    {
        Engine.Reset();
        var arena = new Arena();
        var manager = arena.Manager.AddComponent<GameManager>();
        manager.playerAgent = arena.Player.transform;
        manager.Target = arena.Target.transform;
        manager.Obstacles = arena.Obstacles;
        manager.Player = arena.Player;
        manager.intructionsText = Ui<TextMeshProUGUI>("Instructions", new GameObject("Canvas"));
        manager.isTraining = true;
        manager.isVisual = visual;
        arena.Goal.gameManager = manager;
        if (visual)
        {
            var agent = arena.Player.AddComponent<PlayerAgentVisual>();
            agent.gameManager = manager;
            agent.targetObject = arena.Target;
            agent.newtarget1 = ExtraTarget(1, -10f, 10f, manager);
            agent.newtarget2 = ExtraTarget(2, 10f, 10f, manager);
            agent.newtarget3 = ExtraTarget(3, -10f, -10f, manager);
            agent.newtarget4 = ExtraTarget(4, 10f, -10f, manager);
        }
        else
        {
            var agent = arena.Player.AddComponent<PlayerAgent>();
            agent.gameManager = manager;
            agent.targetObject = arena.Target;
        }
        arena.BehaviorParameters();
        return manager;
    }

    static GameObject ExtraTarget(int number, float x, float z, MonoBehaviour manager)
    {
        var target = new GameObject("Target" + number);
        target.AddComponent<Collider>();
        target.transform.localPosition = new Vector3(x, 1f, z);
        target.AddComponent<TargetObject>().gameManager = manager;
        target.SetActive(false);
        return target;
    }

    /// <summary>A click reaches its handler only while the button is interactable and shown.</summary>
    public static bool Clickable(Button button) => button.interactable && button.gameObject.activeInHierarchy;

    /// <summary>
    /// The participant, once a frame: types the ID (and picks the controller), clicks Practice, then Start
    /// when it is enabled, and drives unless the model steers.
    /// </summary>
    public static Action Participant(GameManager_fixedobstacles manager, string id, bool controller, bool drive)
    {
        bool practiced = false;
        return () =>
        {
            if (manager.participantidfield.text == "")
            {
                manager.participantidfield.text = id;
                manager.OnInputChanged();
                if (controller) manager.keyboarddropdownchanged();
            }
            else if (!practiced && Clickable(manager.practiceButton))
            {
                practiced = true;
                manager.OnPracticeGameClicked();
            }
            else if (practiced && Clickable(manager.startNewGameButton))
                manager.OnStartGameClicked();
            if (drive) Drive(manager.Player.GetComponent<PlayerController>(), manager.Target, controller);
        };
    }

    /// <summary>
    /// Steers toward the goal with the arrow keys and the Horizontal axis, and holds Space (Fire1 with a
    /// controller), let go for a frame when a new trial begins so that it is pressed afresh.
    /// </summary>
    public static void Drive(PlayerController player, Transform goal, bool controller)
    {
        float angle = Vector3.SignedAngle(player.transform.forward, goal.position - player.transform.position, Vector3.up);
        Engine.SetAxis("Horizontal", Mathf.Clamp(angle / 5f, -1f, 1f));
        Engine.SetKey(KeyCode.RightArrow, angle > 1f);
        Engine.SetKey(KeyCode.LeftArrow, angle < -1f);
        bool held = controller ? Input.GetButton("Fire1") : Input.GetKey(KeyCode.Space);
        bool press = player.newtrial || !held;
        if (controller) Engine.SetButton("Fire1", press);
        else Engine.SetKey(KeyCode.Space, press);
    }

    /// <summary>
    /// The keys that the agents' Heuristic reads, which can only turn right: Horizontal 1 until the goal is
    /// nearly straight ahead, then Vertical 1.
    /// </summary>
    public static Action AgentKeys(Transform player, Transform goal) => () =>
    {
        Vector3 toGoal = goal.position - player.position, forward = player.forward;
        bool ahead = toGoal.x * forward.x + toGoal.z * forward.z > 0f && Math.Abs(toGoal.x * forward.z - toGoal.z * forward.x) < 0.5f;
        Engine.SetAxis("Horizontal", ahead ? 0f : 1f);
        Engine.SetAxis("Vertical", ahead ? 1f : 0f);
    };

    /// <summary>In the trainer's place: "lesson" rises by one for each ended episode until the given lesson.</summary>
    public static Action Curriculum(Agent agent, int lesson) =>
        () => Academy.Instance.EnvironmentParameters.Set("lesson", Math.Min(lesson, agent.CompletedEpisodes));
}
