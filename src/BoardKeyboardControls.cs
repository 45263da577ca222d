/*
 * Turns arrow key presses into board moves and R into a restart on the linked Game, checking each
 * key separately every frame.
 */
using UnityEngine;

public class BoardKeyboardControls : MonoBehaviour {

	public Game game;

	// Update is called once per frame
	void Update () {
		if(Input.GetKeyDown( KeyCode.LeftArrow )){
			game.Move( Board.Movement.Left );
		}
		if(Input.GetKeyDown( KeyCode.RightArrow )){
			game.Move( Board.Movement.Right );
		}
		if(Input.GetKeyDown( KeyCode.UpArrow )){
			game.Move( Board.Movement.Up );
		}
		if(Input.GetKeyDown( KeyCode.DownArrow )){
			game.Move( Board.Movement.Down );
		}
		if(Input.GetKeyDown( KeyCode.R )){
			game.RestartBoard();
		}
	}
}
