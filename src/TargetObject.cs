/*
 * Stores its starting local position. When an object tagged Agent collides with it, it sends
 * GameOver with this object's name to the assigned manager.
 */
using UnityEngine;

public class TargetObject : MonoBehaviour
{
    
    public Vector3 defaultPosition;
    public MonoBehaviour gameManager;

    private void Awake()
    {
        defaultPosition = transform.localPosition;
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.tag == "Agent")
        {
            
            gameManager.SendMessage("GameOver", gameObject.name);
            

        }
    }

}
