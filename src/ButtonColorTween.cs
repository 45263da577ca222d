/*
 * Fades a UIButton's color toward a clicked color on press and back to its starting color on
 * release, and forwards each press or release to every TextColorTween and SpriteColorTween on the
 * same GameObject. Awake registers InputDelegate with the button, so pointer events drive Pressed
 * and Released. Those set the target color and switch the component on, and Update then moves the
 * button's color toward that target. The component switches itself off once the target is reached,
 * so it only runs while a fade is in progress.
 */
using UnityEngine;

public class ButtonColorTween : MonoBehaviour {

	public float speed = 5;
    private UIButton btn;
	
	private Color normalColor;
    public Color clickedColor;
	
	private Color desiredColor;
	
    public bool changeColor  = true;

    private TextColorTween[] textColorTweens;
    private SpriteColorTween[] spriteColorTweens;
	
	/// <summary>
	/// Needs a UIButton on the same GameObject. The child tweens are collected once here, so tweens
	/// added later are never driven.
	/// </summary>
	void Awake() 
	{

        // Notify the button we need touch input events
        btn = this.GetComponent<UIButton>();

        btn.AddInputDelegate(InputDelegate);
		
		// Save both colors
		desiredColor = normalColor = btn.color;

        textColorTweens = this.gameObject.GetComponents<TextColorTween>();
        spriteColorTweens = this.gameObject.GetComponents<SpriteColorTween>();


        // Stays disabled until the first press or release, so Update does not run while idle.
        enabled = false;
	}

    /// <summary>
    /// NO_CHANGE, MOVE and MOVE_OFF return early. TAP, RELEASE and RELEASE_OFF fade back to the
    /// normal color.
    /// </summary>
    public void InputDelegate(ref POINTER_INFO ptr)
    {
    if (ptr.evt == POINTER_INFO.INPUT_EVENT.NO_CHANGE)
    {
    return;
    }
    if (ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE)
    {
    return;
    }
    if (ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE_OFF)
    {
    return;
    }
    if (ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS)
    {
    Pressed();
    }

    if (ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE || ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE_OFF || ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE_OFF || ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
    {
    Released();
    }

    // Any event that gets this far without isTap set also calls Released.
    if (!ptr.isTap)
    {
    Released();
    }

    }
	
	void Pressed() 
	{
        // The child tweens are given the same speed, so every part of the button fades at one
        // rate.
        desiredColor = clickedColor;
        enabled = true;

        foreach(TextColorTween t in textColorTweens)
        {
            t.Press(speed);
        }

        foreach (SpriteColorTween s in spriteColorTweens)
        {
            s.Press(speed);
        }
	}

    void Released()
    {
        desiredColor = normalColor;
        enabled = true;

        foreach (TextColorTween t in textColorTweens)
        {
            t.Release(speed);
        }

        foreach (SpriteColorTween s in spriteColorTweens)
        {
            s.Release(speed);
        }	
	}
	
	void Update() 
	{
        // With changeColor off, only the button's own fade stops; the child tweens still run.
        if (!changeColor)
        {
            enabled = false;
            return;
        }
		       
		// Change color
		btn.SetColor(Color.Lerp(btn.color, desiredColor, speed * Time.deltaTime));
		// Clear current script?
		if (btn.color == desiredColor) 
		{
			enabled = false;
		}
	}
}
