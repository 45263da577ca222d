/*
 * Same fade as SpriteColorTween, but for a SpriteText label. It moves between the label's starting
 * color and clickedColor when Press or Release is called.
 */
using UnityEngine;

public class TextColorTween : MonoBehaviour {

    public SpriteText label;
    private Color normalColor;
    public Color clickedColor;
    private float speed = 10;

    private Color desiredColor;
    private Color color;
	// Use this for initialization
	void Awake () 
    {
        // The label's color is read only here. Update writes the tracked copy back each frame.
        normalColor = color = label.color;
        enabled = false;
	}
	
    public void Press(float speed)
    {
        this.speed = speed;
        desiredColor = clickedColor;
        enabled = true;
    }

    public void Release(float speed )
    {
        this.speed = speed;
        desiredColor = normalColor;
        enabled = true;
       
    }

    public void Update() 
    {
        // The fade moves by speed * deltaTime of the remaining gap each frame, and the component
        // disables itself once the color matches the target.
        color = Color.Lerp(color, desiredColor, speed * Time.deltaTime);
        label.SetColor(color);
        if (color == desiredColor) 
        {
            enabled = false;
        }
    }
}
