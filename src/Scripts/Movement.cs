/*
 * Flies the object freely: the Horizontal and Vertical axes move it relative to the main camera, Q
 * and E move it along world up, and Shift or Alt change its speed.
 */
using UnityEngine;

public class Movement : MonoBehaviour
{
    float speedMultiplier=1;

    /// <summary>
    /// Runs once per physics step without deltaTime scaling, so each speed is a distance per step.
    /// Shift takes priority over Alt when both are held.
    /// </summary>
    void FixedUpdate()
    {
        //Speed setting
        if (Input.GetKey(KeyCode.LeftShift))
        {
            speedMultiplier = 1.2f;
        }
        else if (Input.GetKey(KeyCode.LeftAlt))
        {
            speedMultiplier = 0.1f;
        }
        else
        {
            speedMultiplier = 0.3f;
        }

        //Up & down movement
        if(Input.GetKey(KeyCode.Q)) {
            transform.Translate(-Vector3.up*speedMultiplier, Space.World);
        }

        if(Input.GetKey(KeyCode.E)) {
            transform.Translate(Vector3.up*speedMultiplier, Space.World);
        }

        //Directional movement
        transform.Translate(Input.GetAxisRaw("Horizontal")*speedMultiplier,0,
        Input.GetAxisRaw("Vertical")*speedMultiplier,Camera.main.transform);
    }
}
