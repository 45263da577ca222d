/*
 * A yellow target that spins about the z axis. Each hit by "Ball" scores 10 and flashes it green
 * for 0.5 seconds.
 */
using UnityEngine;
using System.Collections;

public class GA_ExampleTarget : MonoBehaviour
{
    public float SpinSpeed = 0.5f;

    private bool _hit;

    private void Start()
    {
        renderer.material.color = Color.yellow;
    }

    private void Update()
    {
        if (!_hit)
        {
            rigidbody.AddTorque(Vector3.forward * SpinSpeed);
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.name.Equals("Ball") && !_hit)
        {
            // add score
            GA_ExampleHighScore.AddScore(10, gameObject.name, collision.transform.position);

            StartCoroutine(FlashColor(0.5f));
        }
    }

    private IEnumerator FlashColor(float duration)
    {
        // While _hit is true, further hits score nothing and the spin torque stops.
        _hit = true;
        renderer.material.color = Color.green;

        yield return new WaitForSeconds(duration);

        _hit = false;
        renderer.material.color = Color.yellow;

    }
}
