/*
 * Colors the floor red and ends the game when an object named "Ball" hits it. It reports the
 * contact position, then destroys the ball.
 */
using UnityEngine;

public class GA_ExampleFloor : MonoBehaviour
{
    private void Start()
    {
        renderer.material.color = Color.red;
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.name.Equals("Ball"))
        {
            GA_ExampleHighScore.GameOver(collision.transform.position);
            Destroy(collision.gameObject);
        }
    }
}
