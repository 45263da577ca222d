/*
 * Drives the tutorial popups for the first levels from game events. Show picks a popup for level 1
 * or 2 and subscribes to the game's move and new-board events and to the in-game back event. Move
 * counts 0 and 1 show that level's two steps and later moves hide them; Hide unsubscribes
 * everything. It is a plain class kept as a lazily created singleton, and Setup builds the four
 * popups the first time it runs.
 */
using UnityEngine;

public class Tutorializer {
	static Tutorializer instance;
	
	static readonly string tutorial1Name = "Popup_Tutorial_01";
	static readonly string tutorial2Name = "Popup_Tutorial_02";
	static readonly string tutorial3Name = "Popup_Tutorial_03";
	static readonly string tutorial4Name = "Popup_Tutorial_04";


	
	Tutorial tutorial1;
	Tutorial tutorial2;
	Tutorial tutorial3;
	Tutorial tutorial4;
	
	Tutorial tutorial;
	
	bool ready = false;
	
	Game game;
	
	public static Tutorializer GetInstance() {
		if (instance != null) {
			return instance;
		}
		instance = new Tutorializer();
		return instance;
	}
	
	
	
	
	void Awake() {
		if (!ready) {
			Setup();
		}
		
	}
	
	private void Setup() {
		tutorial1 = Tutorial.MakeInstance(tutorial1Name);
		tutorial2 = Tutorial.MakeInstance(tutorial2Name);
		tutorial3 = Tutorial.MakeInstance(tutorial3Name);
		tutorial4 = Tutorial.MakeInstance(tutorial4Name);

		ready = true;
    }
	
	public void Show (Game game) {
		
		if (!ready) {
			Setup();
		}
		
		this.game = game;
		
		this.game.onMove += OnMove;
		this.game.onNewBoard += OnNewBoard;
		
		InGameScreen.onBack += Hide;
		
		switch (game.level) {
			case 1:
				tutorial = tutorial1;
				break;
			case 2:
				tutorial = tutorial3;
				break;
		}
		
		tutorial.Show();
		
	}
	
	
    public void OnMove(int moves)
	{

		switch (game.level) {
			
		case 1:
			switch (moves) {
			case 0:			
				ShowTutorial(tutorial1);
				break;
				
			case 1:
				ShowTutorial(tutorial2);			
				break;
				
			default:				
				HideTutorial();
				break;
			}			
			break;

		case 2:	
			
			switch (moves) {
			case 0:			
				ShowTutorial(tutorial3);
				break;
				
			case 1:
				ShowTutorial(tutorial4);			
				break;
				
			default:				
				HideTutorial();
				break;
			}			
			break;
		}
    }
	
	
	
	/// <summary>
	/// Hides the current popup only when switching to a different one, so showing the same step
	/// again does not hide it first.
	/// </summary>
	private void ShowTutorial (Tutorial tut) {
		if (tutorial != tut) {
			tutorial.Hide();
		}
		tutorial = tut;
		tutorial.Show();
	}
	
	
	private void HideTutorial() {
		tutorial.Hide();		
	}

	void Hide() {
		this.game.onMove -= OnMove;	
		InGameScreen.onBack -= Hide;
		this.game.onNewBoard -= OnNewBoard;
		
		HideTutorial();
	}
	
	/// <summary>
	/// Ends the tutorial on any board outside the first pack or beyond level 2.
	/// </summary>
	void OnNewBoard(int level) {
		if (game.pack.order != 0) {
			Hide();
		}
		if (game.level > 2) {
			Hide();
		}
	}
}
