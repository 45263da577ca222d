/*
 * Turns a single mouse or touch drag into one board move. The press point is stored, and once the
 * pointer has travelled far enough, the larger axis of travel picks the direction. endOfSwipe then
 * blocks further moves until the button is released.
 */
using UnityEngine;

public class BoardTouchControls : MonoBehaviour {

    bool dragging;
    Vector3 startDragPosition;
    /// <summary>
    /// Measured in pixels. Without a reported dpi it is 10% of screen width; otherwise
    /// 0.19/(width/dpi)*width reduces to 0.19*dpi, so at 320 dpi it is about 61 pixels.
    /// </summary>
    float distanceForDrag;
    public Game game;
    bool endOfSwipe;

    void Awake() {
        Input.multiTouchEnabled = false;
        if(Screen.dpi == 0) {
            distanceForDrag = Screen.width * .1f;
        } else {
            distanceForDrag = (0.19f / (Screen.width / Screen.dpi))*Screen.width;
            Debug.Log("Distance For Drag "+distanceForDrag);
        }
    }

    void Update() {
        if(Input.GetMouseButton(0)) {
            if(endOfSwipe) {
                return;
            }
            if(!dragging) {
                dragging = true;
                startDragPosition = Input.mousePosition;
            } else {
                if(Vector3.Distance( startDragPosition, Input.mousePosition ) < distanceForDrag) {
                    return;
                }
                endOfSwipe = true;
                // Equal travel on both axes goes to the vertical branch; screen y grows upward, so
                // positive y travel means Up.
                if(Mathf.Abs(Input.mousePosition.x - startDragPosition.x) > Mathf.Abs(Input.mousePosition.y - startDragPosition.y)) {
                    if(Input.mousePosition.x - startDragPosition.x > 0) {
                        game.Move( Board.Movement.Right );
                    } else {
                        game.Move( Board.Movement.Left );
                    }
                } else {
                    if(Input.mousePosition.y - startDragPosition.y > 0) {
                        game.Move( Board.Movement.Up );
                    } else {
                        game.Move( Board.Movement.Down );
                    }
                }
            }
        } else {
            dragging = false;
            endOfSwipe = false;
        }
    }
}
