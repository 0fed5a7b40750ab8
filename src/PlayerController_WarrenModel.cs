/*
 * Steers an object toward a target and away from obstacles at constant speed. Each physics step it
 * integrates a turning equation with a damping term, a goal term that weakens with distance, and
 * one repulsive term per obstacle that fades with angle and distance.
 */
using UnityEngine;

public class PlayerController_WarrenModel : MonoBehaviour
{
    public float movementSpeed = 5f;
    private Transform tr;
    private Rigidbody rb;

    public Transform targetObject;

    public float b = 3.25f;
    public float kg = 7.5f;

    public float c1 = 0.4f;
    public float c2 = 0.4f;

    public float ko = 198f;
    public float c3 = 6.5f;
    public float c4 = 0.4f;

    public GameObject Obstacles;
    [SerializeField]
    private Transform[] trObstacles;


    /// <summary>
    /// Holds ADx × fixedDeltaTime from the previous step; it feeds the damping term and is this
    /// step's turn in radians.
    /// </summary>
    private float aDx;

    public void Start()
    {
        tr = GetComponent<Transform>();
        rb = GetComponent<Rigidbody>();

        trObstacles = getChildren(Obstacles);

    }

    private void FixedUpdate()
    {
        rb.velocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;

        Vector3 difference = targetObject.position - tr.position;
        // SignedAngle runs from the target direction to the heading, so the -kg term turns the
        // heading back toward the target, while positive obstacle terms turn it away.
        float targetAngle = Mathf.Deg2Rad*Vector3.SignedAngle(difference,transform.forward,Vector3.up);

        
        float obsSum = 0f;
        float obstacleAngle = 0f;
        Vector3 obsdifference = Vector3.zero;
        float ADx;

        for (int i=0; i<trObstacles.Length; i++)
        {
            obsdifference = trObstacles[i].position - tr.position; 
            obstacleAngle= Mathf.Deg2Rad * Vector3.SignedAngle(obsdifference, transform.forward, Vector3.up);

            // For example, an obstacle 0.2 rad off the heading at 5 units adds 198 × 0.2 × e^-1.3
            // × e^-2 ≈ 1.46.
            obsSum += ko * obstacleAngle * Mathf.Exp(-c3 * Mathf.Abs(obstacleAngle)) * Mathf.Exp(-c4 * obsdifference.magnitude);

            

        }


        ADx = (-b * aDx) - (kg * targetAngle * (Mathf.Exp(-c1 * difference.magnitude) + c2)) + obsSum;

        aDx = ADx * Time.fixedDeltaTime;

        transform.Rotate(Vector3.up * (aDx*Mathf.Rad2Deg));

        // Moves forward at movementSpeed every step; only the heading is controlled.
        transform.localPosition += transform.forward * movementSpeed * Time.fixedDeltaTime;


    }

    private Transform[] getChildren(GameObject parent)
    {
        Transform[] trTempArray = parent.GetComponentsInChildren<Transform>();
        Transform[] trReturnArray = new Transform[parent.transform.childCount];
        int i = 0;
        foreach (Transform tr in trTempArray)
        {
            if (tr.parent == parent.transform)
            {
                trReturnArray[i] = tr;
                i++;
            }
        }
        return trReturnArray;
    }

}
