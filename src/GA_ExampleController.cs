/*
 * Steers the player sideways with the Horizontal axis by changing its x velocity directly. The
 * change is capped at MaxVelocityChange per frame. For example, with axis 1, Speed 1 and x
 * velocity -20, the change of 21 is clamped to 10.
 */
using UnityEngine;

public class GA_ExampleController : MonoBehaviour
{
    public float Speed = 1.0f;
    public float MaxVelocityChange = 10.0f;

    private void Update()
    {
        Vector3 targetVelocity = new Vector3(Input.GetAxis("Horizontal"), 0, 0);
        targetVelocity = targetVelocity * Speed;
        // Apply a force that attempts to reach our target velocity
        Vector3 velocity = rigidbody.velocity;
        Vector3 velocityChange = (targetVelocity - velocity);
        velocityChange.x = Mathf.Clamp(velocityChange.x, -MaxVelocityChange, MaxVelocityChange);
        velocityChange.y = 0;
        velocityChange.z = 0;

        // VelocityChange ignores mass and applies the change at once. y and z were zeroed, so only
        // horizontal motion changes.
        rigidbody.AddForce(velocityChange, ForceMode.VelocityChange);
    }
}
