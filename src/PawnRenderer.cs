/*
 * Animates a pawn: an entry slide, a springy move whenever the board's moveId changes, a small
 * nudge when a move leaves the pawn in place, a shrinking solved effect and a note per move.
 * Update compares the board's moveId with the last one seen, then starts GoToPlace or FakeMove.
 * Each animation takes a new serial and quits once a newer one starts, so only the latest drives
 * the transform. Static audio fields are shared by every pawn, so a note only starts when no pawn
 * has one flagged as playing.
 */
using UnityEngine;
using System.Collections;

public class PawnRenderer : MonoBehaviour {

	/// <summary>
	/// Loaded in Awake by audioMood only if not already set; any other mood leaves it null.
	/// </summary>
	public AudioClip[] audioKeys;
	/// <summary>
	/// Set after a note starts and cleared when that GoToPlace ends or is superseded; any pawn's
	/// move checks it.
	/// </summary>
	public static bool playingAudio = false;
	public static int  audioKey		= 0;
	/// <summary>
	/// Index of the last note played by any pawn, so the next pick differs.
	/// </summary>
	private static int lastSound	= -1;
	
	public BoardRenderer boardRenderer;
	public Pawn pawn;
	private Transform trans;
	private bool nameChanged = false;
	private PackedSprite sprite;
	/// <summary>
	/// Cell the pawn was last animated to; compared with pawn.cell to tell a real move from a
	/// nudge.
	/// </summary>
	private int cellX;
	private int cellY;
	private bool isShowing = false;
	private static int id = 0;
	public int number;
	private Vector3 desiredScale;
	public float freq = 5f;
	public float decay = 8f;
	private float z = -1.2f;
	private float moveLinearDuration = 0.1f;
	private static readonly string pawnSolvedEffectPrefab = "GameItems/PawnSolvedEffect";
	
	/// <summary>
	/// Counts Restart calls; DoSolvedEffect abandons itself when this changes.
	/// </summary>
	private int restarts;
	private int lastMoveId;
	public bool finishedTransition;
	
	/// <summary>
	/// Bumped by GoToPlace and FakeMove; a running animation stops once it no longer matches its
	/// own copy.
	/// </summary>
	private int serial;
	private int effectSerial;
	private Vector3 initGoalPostion;
	
	public void Awake ()
	{
		serial = 0;
	
		if (audioKeys == null)
		{
			if(ServerData.audioMood == "MAJOR")
			{
				audioKeys = new AudioClip[ 7 ];

				audioKeys[ 0 ] = Resources.Load("Audio/SFX/Major/Do")	as AudioClip;
				audioKeys[ 1 ] = Resources.Load("Audio/SFX/Major/Re") 	as AudioClip;
				audioKeys[ 2 ] = Resources.Load("Audio/SFX/Major/Mi") 	as AudioClip;
				audioKeys[ 3 ] = Resources.Load("Audio/SFX/Major/Fa") 	as AudioClip;
				audioKeys[ 4 ] = Resources.Load("Audio/SFX/Major/Sol") 	as AudioClip;
				audioKeys[ 5 ] = Resources.Load("Audio/SFX/Major/La") 	as AudioClip;
				audioKeys[ 6 ] = Resources.Load("Audio/SFX/Major/Do2") 	as AudioClip;
			}
			else if (ServerData.audioMood == "MINOR")
			{
				audioKeys = new AudioClip[ 8 ];
				
				audioKeys[ 0 ] 	= Resources.Load("Audio/SFX/Minor/Move A")	as AudioClip;
				audioKeys[ 1 ] 	= Resources.Load("Audio/SFX/Minor/Move B") 	as AudioClip;
				audioKeys[ 2 ] 	= Resources.Load("Audio/SFX/Minor/Move C") 	as AudioClip;
				audioKeys[ 3 ] 	= Resources.Load("Audio/SFX/Minor/Move D") 	as AudioClip;
				audioKeys[ 4 ] 	= Resources.Load("Audio/SFX/Minor/Move E") 	as AudioClip;
				audioKeys[ 5 ] 	= Resources.Load("Audio/SFX/Minor/Move F") 	as AudioClip;
				audioKeys[ 6 ] 	= Resources.Load("Audio/SFX/Minor/Move G") 	as AudioClip;
				audioKeys[ 7 ] 	= Resources.Load("Audio/SFX/Minor/Move H") 	as AudioClip;
			}
		}
	}
	
	public void Start () {
		trans = transform;
		number = id++;
		
		sprite = gameObject.GetComponent<PackedSprite>();
		sprite.SetColor (boardRenderer.palette[pawn.color]);
		
		bool colorBlind = ServerData.instance.IsColorBlind();
		if (pawn.cell.board.numberOfColors == 1)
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
					text.Text = ""+(pawn.color+1);
				}
			}
		}
		
		desiredScale = trans.localScale;
		cellX = pawn.cell.x;
		cellY = pawn.cell.y;
		// Jitters each pawn's wobble frequency by up to ±1 so the pawns bounce out of step.
		freq += Random.Range (-1f, 1f);
		// Starting from the current moveId keeps a freshly created pawn from animating an old
		// move.
		lastMoveId = pawn.cell.board.moveId;
	}
	
	public void Update () {
		if (pawn == null)
			return;
		if (pawn.cell == null)
			return;
		if (!nameChanged && pawn != null && pawn.cell != null) {
			gameObject.name = "Pawn " + pawn.cell.x + "_" + pawn.cell.y;
			nameChanged = true;
		}
		if (!isShowing)
			return;
		if (lastMoveId == pawn.cell.board.moveId)
			return;
		lastMoveId = pawn.cell.board.moveId;

		// A move happened but the pawn's cell did not change, so it only nudges in the move's
		// direction.
		if (cellX == pawn.cell.x && cellY == pawn.cell.y) {
			StartCoroutine (FakeMove (pawn.cell.board.lastMove));
			return;
		}

		Vector3 desiredPosition = new Vector3 (pawn.cell.x + 0.5f, -pawn.cell.y - 0.5f, z);
		
		StartCoroutine(GoToPlace (freq, decay, desiredPosition));
	}
	
	IEnumerator GoToPlace (float freq, float decay, Vector3 goalPos) {
		int formerCellX = cellX;
		int formerCellY = cellY;
		cellX = pawn.cell.x;
		cellY = pawn.cell.y;
		int ser = ++serial;
		float startTime = Time.time;
		Vector3 startPos = trans.localPosition;
		while (true) {
			if (ser != serial) {
				yield break;
			}
			// Linear phase: t reaches 1 after moveLinearDuration, 0.1 s, and Vector3.Lerp clamps
			// anything beyond.
			float t = (Time.time - startTime) / moveLinearDuration;
			trans.localPosition = Vector3.Lerp (startPos, goalPos, t);
			yield return true;
			// Tested after the yield, so the frame that had t >= 1 has already placed the pawn at
			// goalPos.
			if (t >= 1) {
				break;
			}
		}
		if (!isShowing)
			isShowing = true;
		
		// Speed of the linear phase, used as the spring's amplitude: 3 units in 0.1 s gives 30.
		float amp = Vector3.Distance(startPos, goalPos) / moveLinearDuration;
		
		// Silent when no moves have been made yet or while another note is flagged.
		if( Game.anInstance != null && Game.anInstance.moves > 0 && !playingAudio )
		{
			int rnd = lastSound;
			// Picks a clip index different from the previous one; with 7 clips and last 2, one of
			// the other 6.
			while ( rnd == lastSound ) {
				rnd = Random.Range(0, audioKeys.Length);
			}
			lastSound = rnd;
			audio.PlayOneShot( audioKeys[rnd] );
			
			playingAudio = true;
		}

		while (true) {
			if (ser != serial) {
				playingAudio = false;
				yield break;
			}
			float t = Time.time - startTime;
			// Only an axis whose cell changed wobbles; the other is held at the goal.
			float x = formerCellX != cellX ? Overshoot (amp, startPos.x, goalPos.x, t, moveLinearDuration, freq, decay) : goalPos.x; 
			float y = formerCellY != cellY ? Overshoot (amp, startPos.y, goalPos.y, t, moveLinearDuration, freq, decay) : goalPos.y;
			Vector3 lastPosition = trans.localPosition;
			trans.localPosition = new Vector3 (x, y, z);
			// Stops once the frame-to-frame movement falls below 0.00001 units as the decay damps
			// the sine.
			if (Vector3.Distance (lastPosition, trans.localPosition) < 0.00001f) {
				break;
			}

			yield return true;
		}

		// Clears the shared flag whether or not this pawn started the note.
		playingAudio = false;
	}

	IEnumerator FakeMove (Board.Movement movement) {
		int ser = ++serial;
		Vector3 offset = Vector3.zero;
		// Offset of 0.02 units in the move direction; up is +y, matching the negated rows.
		switch (movement) {
		case Board.Movement.Down:
			offset = Vector3.down * 0.02f;
			break;
		case Board.Movement.Up:
			offset = Vector3.up * 0.02f;
			break;
		case Board.Movement.Left:
			offset = Vector3.left * 0.02f;
			break;
		case Board.Movement.Right:
			offset = Vector3.right * 0.02f;
			break;
		}
		
		float amp = 1f;
		Vector3 goalPos = new Vector3 (pawn.cell.x + 0.5f, -pawn.cell.y - 0.5f, z);

		float startTime = Time.time;
		while (true) {
			if (ser != serial) {
				yield break;
			}
			float t = Time.time - startTime;
			// Springs around the cell from goal + offset with amplitude 1 and 90 % of the pawn's
			// frequency.
			float x = Overshoot (amp, goalPos.x + offset.x, goalPos.x, t, moveLinearDuration, freq * 0.9f, decay);
			float y = Overshoot (amp, goalPos.y + offset.y, goalPos.y, t, moveLinearDuration, freq * 0.9f, decay);
			// Only the axis of the move wobbles.
			if (movement == Board.Movement.Left || movement == Board.Movement.Right)
				y = goalPos.y;
			else
				x = goalPos.x;
			trans.localPosition = new Vector3 (x, y, z);
			
			// This loop has no exit of its own; it ends when a newer animation changes serial.
			yield return true;
		}
	}
	
	public void Solved () {
		StartCoroutine (DoSolvedEffect ());
	}
	
	public void Restart () {
		if (trans == null)
			return;
		// Undoes the solved shrink; bumping restarts cancels any solved effect, and lastMoveId -1
		// makes the next Update treat the board's moveId as a new move.
		trans.localScale = desiredScale;
		restarts++;
		lastMoveId = -1;
	}
	
	public void PutInInitPosition()
	{
		trans.localPosition = initGoalPostion;
		trans.localScale = desiredScale;
	}
	
	IEnumerator DoSolvedEffect () {
		effectSerial = restarts;

		yield return new WaitForSeconds (0.2f);
		// Staggers pawns by their goal's number: goal 3 waits 0.2 + 0.3 s.
		yield return new WaitForSeconds (0.1f * boardRenderer.GetGoalRendererForGoal(pawn.cell.GetGoal ()).number);
		if (effectSerial != restarts)
			yield break;
		
		GameObject effectGO = (GameObject) Instantiate (Resources.Load (pawnSolvedEffectPrefab), transform.position + new Vector3 (0, 0, -1), Quaternion.identity);
		effectGO.transform.parent = trans;
		PawnSolvedEffect solvedEffect = effectGO.GetComponent<PawnSolvedEffect>();
		solvedEffect.DoEffect (boardRenderer.palette[pawn.color], renderer.bounds.size.x);

		float startTime = Time.time;
		// The scale starts at 1.3 times the current size and springs toward zero.
		Vector3 startScale = trans.localScale * 1.3f;
		Vector3 desScale = Vector3.zero;
		float scaleAmp = Vector3.Distance (startScale, desScale);
		while (true) {
			if (effectSerial != restarts)
				yield break;
			float t = Time.time - startTime;
			// The vector overload applies amplitude scaleAmp * 5, frequency 3 and decay 3 to each
			// axis.
			trans.localScale = Overshoot (scaleAmp * 5, startScale, desScale, t, moveLinearDuration, 3, 3);
			yield return true;
		}
	}

	float Overshoot (float amp, float startVal, float endVal, float t, float dur, float freq, float decay) {
		// With s = t - dur and w = 2π·freq, the offset is amp·sin(ws)/exp(decay·s)/w. It is zero
		// at t = dur, where the linear phase ends, and its rate of change there equals amp, so the
		// motion carries on at the same speed. For amp 30, freq 5 and decay 8, the first peak, at
		// s = 0.05, is 30/31.4/e^0.4 ≈ 0.64 units. The sign follows the direction from startVal to
		// endVal.
		float angularFreq = freq * Mathf.PI * 2f;
		float overshoot = amp * ((Mathf.Sin((t - dur) * angularFreq)) / Mathf.Exp(decay * (t - dur)) / angularFreq);
		if (startVal < endVal)
			return endVal + overshoot;
		else
			return endVal - overshoot;
	}
	
	Vector3 Overshoot (float amp, Vector3 startVal, Vector3 endVal, float t, float dur, float freq, float decay) {
		return new Vector3 (Overshoot(amp, startVal.x, endVal.x, t, dur, freq, decay), Overshoot (amp, startVal.y, endVal.y, t, dur, freq, decay), Overshoot(amp, startVal.z, endVal.z, t, dur, freq, decay));
	}


	public void ShowBoard () {
		StartCoroutine (DoShowBoard ());	
	}
	
	IEnumerator DoShowBoard () {
		// The entry uses z -1.6 and switches back to -1.2 once it has finished.
		z = -1.6f;
		while (pawn == null)
			yield return true;
		
		yield return new WaitForSeconds (0.2f);
		
		trans.localPosition = new Vector3 (-pawn.cell.board.width + pawn.cell.x + 0.5f, -pawn.cell.y - 0.5f, z);
		// Pretending the pawn came from one board width to the left makes GoToPlace wobble along
		// x; cellY is unchanged, so y stays fixed.
		cellX = pawn.cell.x - pawn.cell.board.width;
		Vector3 goalPos = initGoalPostion = new Vector3 (pawn.cell.x + 0.5f, -pawn.cell.y - 0.5f, z);

		// Waits for the entry move, which uses a random frequency of 4–6 and a stronger decay of
		// 11.
		yield return StartCoroutine (GoToPlace (Random.Range(4f, 6f), 11f, goalPos));
		z = -1.2f;
		
		// BoardRenderer's ShowBoard polls this flag.
		finishedTransition = true;
	}
	
	public void OnDestroy () {
	}
}
