/*
 * Lets a person steer with the Horizontal axis and drive forward by holding Space or Fire1, with
 * physics velocity cleared every frame.
 */
using UnityEngine;

public class PlayerController : MonoBehaviour
{
    public float movementSpeed = 10f;
    public float rotationSpeed = 50f;

    public bool newtrial;

    void Update()
    {
        GetComponent<Rigidbody>().velocity = Vector3.zero;
        GetComponent<Rigidbody>().angularVelocity = Vector3.zero;

        float Angle = Input.GetAxis("Horizontal") * rotationSpeed * Time.deltaTime;
        transform.Rotate(Vector3.up * Angle);

        float start = 0f;

        // While newtrial is false, holding the button moves nothing until a fresh press sets it.
        if (Input.GetKeyDown(KeyCode.Space) || Input.GetButtonDown("Fire1"))
        {
            newtrial = true;
        }

        if ((Input.GetKey(KeyCode.Space) || Input.GetButton("Fire1")) & newtrial) start = 1f;

        Vector3 movement = transform.forward * start * movementSpeed * Time.deltaTime;

        

        transform.localPosition += movement;
    }
}
