// Stand-in for the agent side of the ML-Agents package: Agent, Academy, EnvironmentParameters, VectorSensor,
// and the Behavior Parameters that size the action array. There is no trainer, no trained model and no
// communicator: every agent acts by its Heuristic, as Behavior Type "Heuristic Only", and the curriculum's
// values are set by example/ through EnvironmentParameters.Set in the trainer's place. Each fixed step
// (Engine) steps every running agent: OnEpisodeBegin before its first step, then CollectObservations,
// Heuristic and OnActionReceived.
using System.Collections.Generic;
using System.Linq;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Policies;
using Unity.MLAgents.Sensors;
using UnityEngine;

namespace Unity.MLAgents
{
    public class Agent : MonoBehaviour
    {
        float reward;
        bool begun;

        public int CompletedEpisodes { get; private set; }

        public virtual void OnEpisodeBegin() { }
        public virtual void CollectObservations(VectorSensor sensor) { }
        public virtual void Heuristic(float[] actionsOut) { }
        public virtual void OnActionReceived(float[] vectorAction) { }

        public void AddReward(float increment) => reward += increment;
        public float GetCumulativeReward() => reward;

        /// <summary>Logs the episode's reward, zeroes it and begins the next episode.</summary>
        public void EndEpisode()
        {
            CompletedEpisodes++;
            Debug.Log("Episode " + CompletedEpisodes + " ended with reward " + reward);
            reward = 0f;
            OnEpisodeBegin();
        }

        internal void Step()
        {
            if (!begun)
            {
                begun = true;
                OnEpisodeBegin();
            }
            CollectObservations(new VectorSensor());
            var actions = new float[GetComponent<BehaviorParameters>().BrainParameters.ActionSpec.NumDiscreteActions];
            Heuristic(actions);
            OnActionReceived(actions);
        }
    }

    public class Academy
    {
        static Academy instance;

        public static Academy Instance => instance ??= new Academy();

        public EnvironmentParameters EnvironmentParameters { get; } = new EnvironmentParameters();

        /// <summary>Steps every agent on an active object whose script is enabled.</summary>
        public void EnvironmentStep()
        {
            foreach (var agent in Engine.Running().OfType<Agent>()) agent.Step();
        }

        internal static void Reset() => instance = null;
    }

    public class EnvironmentParameters
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();

        public float GetWithDefault(string key, float defaultValue) => values.TryGetValue(key, out var value) ? value : defaultValue;

        /// <summary>The trainer's side, not the package's API: sets a curriculum value.</summary>
        public void Set(string key, float value) => values[key] = value;
    }
}

namespace Unity.MLAgents.Sensors
{
    public class VectorSensor
    {
        internal readonly List<float> observations = new List<float>();

        public void AddObservation(float observation) => observations.Add(observation);
    }
}

namespace Unity.MLAgents.Actuators
{
    public struct ActionSpec
    {
        public int[] BranchSizes;

        public int NumDiscreteActions => BranchSizes.Length;

        public static ActionSpec MakeDiscrete(params int[] branchSizes) => new ActionSpec { BranchSizes = branchSizes };
    }
}

namespace Unity.MLAgents.Policies
{
    /// <summary>The agent's Behavior Parameters component; only the action spec is held.</summary>
    public class BehaviorParameters : MonoBehaviour
    {
        public BrainParameters BrainParameters = new BrainParameters();
    }

    public class BrainParameters
    {
        public ActionSpec ActionSpec;
    }
}
