/*
 * A learner variant that adds no vector observations of its own. It computes its distance penalty
 * from the target inside OnActionReceived and shows four extra targets once lesson 1 is reached.
 * Movement uses the same fixed-size steps from exact action values, clamped to ±19 in x and z.
 */
using UnityEngine;

using Unity.MLAgents;
using Unity.MLAgents.Sensors;
using Unity.MLAgents.Actuators;

public class PlayerAgentVisual : Agent
{
    private Transform tr;
    private Rigidbody rbody;
    public GameManager gameManager;
    public GameObject targetObject;
    private float movementSpeed = 10f;
    private float rotationSpeed = 50f;
    private EnvironmentParameters environmentParameters;
    private bool awaitingLesson1 = true;
    private bool awaitingLesson2 = false;
    /// <summary>
    /// Extra targets, switched on once at the first episode with lesson 1 or above; nothing here
    /// hides them again.
    /// </summary>
    public GameObject newtarget1;
    public GameObject newtarget2;
    public GameObject newtarget3;
    public GameObject newtarget4;


    // Start is called before the first frame update
    void Start()
    {
        tr = GetComponent<Transform>();
        rbody = GetComponent<Rigidbody>();
    }

    /// <summary>
    /// Clears physics velocity every frame, so collisions cannot keep pushing the agent between
    /// actions.
    /// </summary>
    void Update()
    {

        GetComponent<Rigidbody>().velocity = Vector3.zero;
        GetComponent<Rigidbody>().angularVelocity = Vector3.zero;

        

    }

    public override void OnEpisodeBegin()
    {
        environmentParameters = Academy.Instance.EnvironmentParameters;
        // lesson defaults to 0 when the trainer sets no value.
        float lesson = environmentParameters.GetWithDefault("lesson", 0f);


        // On the first episode at lesson 1 or above the four extra targets are shown, and that
        // episode skips the lesson 2 check.
        if (lesson >= 1 & awaitingLesson1)
        {
            newtarget1.SetActive(true);
            newtarget2.SetActive(true);
            newtarget3.SetActive(true);
            newtarget4.SetActive(true);
            awaitingLesson1 = false;
            awaitingLesson2 = true;
            return;
        }

        // Can only pass on a later episode, after the lesson 1 branch has set awaitingLesson2; it
        // sets the manager's islesson2 once.
        if (lesson == 2 & awaitingLesson2)
        {
            gameManager.islesson2 = true;
            awaitingLesson2 = false;
        }

    }

    public override void CollectObservations(VectorSensor sensor)
    {
    }

    public override void OnActionReceived(float[] vectorAction)
    {
        // Distance uses only x and z; for example, at 56.57 units the step penalty is -0.001.
        Vector3 difference = targetObject.transform.localPosition - tr.localPosition;
        Vector2 pos = new Vector2(difference.x, difference.z);
        float distanceToTarget = pos.magnitude;

        AddReward(-0.001f * distanceToTarget / 56.57f);
        MoveAgent(vectorAction);
    }

    public void MoveAgent(float[] act)
    {

        
        float act0 = 0f;
        float act1 = 0f;



        // Here 1 on act[0] moves forward, and 1 or 2 on act[1] turns in opposite directions; any
        // other value does nothing.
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

        // Clamps x and z to ±19 after the move.
        transform.localPosition = new Vector3(Mathf.Clamp(transform.localPosition.x, -19f, 19f), transform.localPosition.y,
             Mathf.Clamp(transform.localPosition.z, -19f, 19f));

    }



    // Extras: Default Heuristic settings for use by the Inference engine override for use while TRAINING
    public override void Heuristic(float[] vectorAction)
    {
        // Passes the raw axes; only values of exactly 1 (or 2 for turning) trigger movement.
        vectorAction[0] = Input.GetAxis("Vertical");
        vectorAction[1] = Input.GetAxis("Horizontal");
    }
}
