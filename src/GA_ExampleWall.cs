/*
 * Only paints the wall gray at start.
 */
using UnityEngine;

public class GA_ExampleWall : MonoBehaviour
{
    private void Start()
    {
        renderer.material.color = Color.gray;
    }
}
