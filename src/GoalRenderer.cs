/*
 * Draws a goal marker tinted from the palette and fades its colour toward a lit or unlit tint
 * depending on goal.IsSolved. When colour-blind mode is on and the board has more than one colour,
 * it also shows the colour number as text. BoardRenderer assigns goal and calls ShowBoard; the
 * marker waits 0.2 s, slides in from the left, and only then is positioned each frame.
 */
using UnityEngine;
using System.Collections;

public class GoalRenderer : MonoBehaviour {
	public BoardRenderer boardRenderer;
	public Goal goal;
	private Transform trans;
	private Color color;
	private Color onColor;
	private Color onColorMin;
	private Color onColorMax;
	private Color offColor;
	private float z = -1f;
	private PackedSprite sprite;
	private bool isShowing = false;

	public int number;
	/// <summary>
	/// Shared by all goal renderers: Start hands out numbers in call order, and Awake sets it back
	/// to zero. PawnRenderer uses number to stagger solved effects.
	/// </summary>
	static int id = 0;
	public void Awake ()
	{
		id = 0;
	}
	 
	public void Start () {
	
		number = id++;
		trans = transform;
		
		SetColors ();

		sprite = gameObject.GetComponent<PackedSprite>();
		sprite.SetColor (boardRenderer.palette[goal.color]);
		onColor = GetColor (0.6f);
		
		bool colorBlind = ServerData.instance.IsColorBlind();
		if (goal.cell.board.numberOfColors == 1)
						colorBlind = false;
		
		foreach(Transform child in transform)
		{
			if(child.name == "Text_LevelAndNumber")
			{
				SpriteText text = child.gameObject.GetComponent<SpriteText>();
				if(!colorBlind)
				{
					text.Hide(true);
				}
				else
				{
					text.Hide(false);
					// Colour indices start at zero, so colour 2 shows as "3".
					text.Text = ""+(goal.color+1);
				}
			}
		}
	}
	public void Update () {
		if (goal == null)
			return;
		if (goal.cell == null)
			return;
		
		// Eases toward the target tint at rate deltaTime * 5 each frame, including before the
		// slide-in has finished.
		color = Color.Lerp (color, goal.IsSolved () ? onColor : offColor, Time.deltaTime * 5f);
		sprite.SetColor (color);
		if (!isShowing)
			return;
		trans.localPosition = new Vector3 (goal.cell.x + 0.5f, -goal.cell.y - 0.5f, z);
	}
	
	private Color GetColor (float intensity) {
		Color c = boardRenderer.palette[goal.color];
		// Keeps the palette RGB and only replaces alpha.
		c.a = intensity;
		return c;
	}
	IEnumerator PulsateOnColor () {
		while (true) {
			yield return new WaitForEndOfFrame();
			onColor = Color.Lerp (onColorMin, onColorMax, Mathf.PingPong (Time.time * 1.5f, 1));
		}
	}

	public void Solved () {
		// Both ends of the lit range become full alpha.
		onColorMax = onColorMin = GetColor (1f);
	}

	public void Restart () {
		SetColors ();
	}

	private void SetColors () {
		onColorMax = GetColor (0.5f);
		onColorMin = GetColor (0.5f);
		// Resets every tint to half alpha and snaps the current colour to the unlit one.
		color = offColor = GetColor (0.5f);
	}

	public void ShowBoard () {
		StartCoroutine (DoShowBoard ());	
	}

	IEnumerator DoShowBoard () {
		while (goal == null)
			yield return true;

		yield return new WaitForSeconds (0.2f);
		
		trans.localPosition = new Vector3 (goal.cell.x + 0.5f - goal.cell.board.width, -goal.cell.y - 0.5f, z);
		Vector3 goalPosition = new Vector3 (goal.cell.x + 0.5f, -goal.cell.y - 0.5f, z);
		while (true) {
			trans.localPosition = Vector3.Lerp(trans.localPosition, goalPosition, Time.deltaTime * 20f);
			if (trans.localPosition == goalPosition)
				break;
			yield return new WaitForEndOfFrame();
		}
		isShowing = true;
	}
}
