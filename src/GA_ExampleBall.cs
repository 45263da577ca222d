/*
 * Keeps the ball moving at a fixed speed Speed, starting mostly downward with a small random
 * sideways drift.
 */
using UnityEngine;

public class GA_ExampleBall : MonoBehaviour
{
    public float Speed = 1.0f;

    private void Start()
    {
        rigidbody.velocity = new Vector3((Random.value * (0.2f)) - 0.1f, -1, 0) * Speed;
    }

    private void Update()
    {
        rigidbody.AddForce(Vector3.down * 0.0001f);
        rigidbody.velocity = rigidbody.velocity.normalized * Speed;
    }
}
