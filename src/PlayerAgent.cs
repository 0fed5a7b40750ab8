/*
 * Drives an ML-Agents learner toward a target on a flat arena. Each decision it observes its
 * steering angle and ground-plane distance to the target, takes a penalty in proportion to that
 * distance, and turns or moves by fixed steps from its discrete actions. Curriculum lessons read
 * from the Academy advance its flags and, at lesson 2, set the manager's islesson2.
 */
using UnityEngine;

using Unity.MLAgents;
using Unity.MLAgents.Sensors;
using Unity.MLAgents.Actuators;

public class PlayerAgent : Agent
{
    private Transform tr;
    private Rigidbody rbody;
    public GameManager gameManager;
    public GameObject targetObject;
    /// <summary>
    /// Forward speed is in units per second and turning speed in degrees per second; MoveAgent
    /// scales both by Time.deltaTime.
    /// </summary>
    private float movementSpeed = 10f;
    private float rotationSpeed = 50f;
    /// <summary>
    /// Latest distance from CollectObservations, reused for the step penalty.
    /// </summary>
    public float dist;
    private EnvironmentParameters environmentParameters;
    private bool awaitingLesson1 = true;
    private bool awaitingLesson2 = false;


    // Start is called before the first frame update
    void Start()
    {
        tr = GetComponent<Transform>();
        rbody = GetComponent <Rigidbody>();
    }

    /// <summary>
    /// Curriculum hooks: at lesson 1 or above it first only advances its flags once; at lesson 2 it
    /// then sets the manager's islesson2 flag once.
    /// </summary>
    public override void OnEpisodeBegin()
    {
        environmentParameters = Academy.Instance.EnvironmentParameters;
        float lesson = environmentParameters.GetWithDefault("lesson", 0f);


        if (lesson >= 1 & awaitingLesson1)
        {
            awaitingLesson1 = false;
            awaitingLesson2 = true;
            return;
        }

        if (lesson == 2 & awaitingLesson2)
        {
            gameManager.islesson2 = true;
            awaitingLesson2 = false;
        }

    }

    /// <summary>
    /// Adds two observations. The first is the DeltaAngle between the heading angle and the angle
    /// toward the target, both from Atan2 in the x–z plane; the second is the distance in that
    /// plane, ignoring height.
    /// </summary>
    public override void CollectObservations(VectorSensor sensor)
    {

        float tAngle = Mathf.Atan2(tr.forward.z, tr.forward.x);
        Vector3 difference = targetObject.transform.localPosition - tr.localPosition;

        float targetAngle = Mathf.Atan2(difference.z, difference.x);
        float steeringAngle = Mathf.DeltaAngle(tAngle, targetAngle);

        Vector2 pos = new Vector2(difference.x, difference.z);


        float distanceToTarget = pos.magnitude;
        sensor.AddObservation(steeringAngle);
        sensor.AddObservation(distanceToTarget);
        dist = distanceToTarget;

    }

    public override void OnActionReceived(float[] vectorAction)
    {
        // The penalty grows with distance: at dist 28.285 it is -0.0005 per action, at 56.57 it is
        // -0.001.
        AddReward(-0.001f*dist/56.57f);
        MoveAgent(vectorAction);
    }

    public void MoveAgent(float[] act) {

        // Zeroing velocities stops collisions from adding motion between steps; all movement comes
        // from the transform changes below.
        rbody.velocity = Vector3.zero;
        rbody.angularVelocity = Vector3.zero;
        float act0 = 0f;
        float act1 = 0f;


        // Only exact values count: act[0] of 1 moves forward, and act[1] of 1 or 2 turns in
        // opposite directions. At deltaTime 0.02, a turn is 1 degree and a move 0.2 units.
        if (1.0f.Equals(act[0]))
        {
            act0 = 1f;
        }

        if (1.0f.Equals(act[1]))
        {
            act1 = 1f;
        }
        else if (2.0f.Equals(act[1]))
        {
            act1 = -1f;
        }
        
        
        
        var Angle = act1 * rotationSpeed * Time.deltaTime;
        transform.Rotate(Vector3.up * Angle);


        var movement = transform.forward * act0 * movementSpeed * Time.deltaTime;

        transform.localPosition += movement;

        // Keeps x and z within ±19 and leaves y unchanged.
        transform.localPosition = new Vector3(Mathf.Clamp(transform.localPosition.x, -19f, 19f), transform.localPosition.y,
             Mathf.Clamp(transform.localPosition.z, -19f, 19f));

    }
    

    
    // Extras: Default Heuristic settings for use by the Inference engine override for use while TRAINING
    public override void Heuristic(float[] vectorAction)
    {
        // Raw axis values pass straight through, so MoveAgent acts only on an exact 1; a
        // Horizontal of -1 matches no turn case.
        vectorAction[0] = Input.GetAxis("Vertical");
        vectorAction[1] = Input.GetAxis("Horizontal");
    }
}
