/*
 * Fades a PackedSprite between its starting color and clickedColor. A button calls Press or
 * Release with a speed, and Update then steps the color until it reaches the target.
 */
using UnityEngine;

public class SpriteColorTween : MonoBehaviour {

    public PackedSprite sprite;
    private Color normalColor;
    public Color clickedColor;
    private float speed = 10;

    private Color desiredColor;
    private Color color;
    // Use this for initialization
    void Awake()
    {
        // The starting color is read once. After that the fade uses its own copy, so it overwrites
        // color changes made to the sprite elsewhere.
        normalColor = color = sprite.color;
        enabled = false;
    }

    public void Press(float speed)
    {
        // The caller's speed replaces the default of 10.
        this.speed = speed;
        desiredColor = clickedColor;
        enabled = true;
    }

    public void Release(float speed)
    {
        this.speed = speed;
        desiredColor = normalColor;
        enabled = true;

    }

    public void Update()
    {
        color = Color.Lerp(color, desiredColor, speed * Time.deltaTime);
        sprite.SetColor(color);
        if (color == desiredColor)
        {
            enabled = false;
        }
    }
}
