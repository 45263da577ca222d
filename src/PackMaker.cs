/*
 * Generates a pack of random boards matching a list of target solution lengths, then logs it as
 * JSON. Start builds a LevelPack from the size settings, adds an A* solver and, when
 * loadFormMovesArray is set, starts the generation coroutine. The coroutine takes new,
 * non-duplicate boards from MakeLevel, solved within minMoves..maxMoves. It places each board in
 * the first empty slot whose target equals its move count, continuing until every slot is filled.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class PackMaker : MonoBehaviour {	
	public int packNumber;		
	/// <summary>
	/// Inspector statistics: boardVariations counts distinct boards tried, and maxPossibleMoves
	/// keeps the longest solution seen.
	/// </summary>
	public int boardVariations = 0;
	public int maxPossibleMoves = 0;
	public bool loadFormMovesArray = false;
	/// <summary>
	/// Target solution lengths, one per level. A filled slot has its target set to 0.
	/// </summary>
	public int [] moves;
	private Board [] boards;

	public int width = 3;
	public int height = 3;
	public int numberOfPawns = 3;
	public int numberOfColors = 1;
	public int minBlocks = 2;
	public int maxBlocks = 4;
	
	public int numberOfLevels = 100;                        //number of levels                   
	public int minMoves = 3;
    public int maxMoves = 30;

	LevelPack levelPack;

	List<string> levelBoards;
	AStarSolver solver;
	void Start () {
        //Create emtpy level pack
		levelPack = new LevelPack(packNumber, width, height, numberOfPawns, numberOfColors, minBlocks, maxBlocks, numberOfLevels);

		solver = gameObject.AddComponent<AStarSolver>();

		levelBoards = new List<string>();



		if (loadFormMovesArray) {
			StartCoroutine(GenerateLevelsFromMovesArray());
			return;
		}
	}

	IEnumerator GenerateLevelsFromMovesArray () {
		boards = new Board[moves.Length];
		int iterations = 0;
		// Every target must fall within minMoves..maxMoves and be reachable, or this loop keeps
		// running.
		while (true) {
			Board board = MakeLevel (minMoves, maxMoves); //Gwrnerate one boarfd
			if (board == null) { //if no board found skip this cicle
				yield return true; //wait for eyreul iteration
				continue;
			}
			bool done = true;
			// A board fills at most one slot, because the loop breaks after the first match.
			for (int i =0; i < moves.Length; i++) { //check every expected move counts
				if (boards[i] != null) continue; 
				done = false;

				if (moves[i] == board.minMoves) { //if match set this move and move on
					moves[i] = 0;
					boards[i] = board;
					yield return true; //wait for eyreul iteration
					break;
				}
			}

			// Yields on iterations 0, 100, 200 and so on, so the editor stays responsive during
			// long searches.
			if (iterations++ % 100 == 0){
				yield return true; //wait for eyreul iteration
			}
			// `done` stays true only when every slot was already full at the start of this pass,
			// so the loop ends one pass after the last slot is filled.
			if (done) break;   //when all the boars is generated end cicle
		}

		CreateFile (); //put generated levels to file
		Debug.Log("Generated " + moves.Length + " boards");
		yield return true;
	}

	void CreateFile ()
	{
		System.Collections.ArrayList levelAL = new System.Collections.ArrayList();
		foreach (Board board in boards) {
			if (board == null) continue;
			levelAL.Add(board.ToHashtable());
		}
		string edit = MiniJSON.jsonEncode(levelAL);
		Debug.Log(edit);

	}
	
	Board MakeLevel(int minSteps, int maxSteps)
	{
		int iter = 1000;
		while (iter-- > 0) {
			Board board = new Board(levelPack.width, levelPack.height, levelPack.numberOfPawns,
			                        levelPack.numberOfColors,                        
			                        Random.Range( levelPack.numberOfBlocksMin, levelPack.numberOfBlocksMax + 1 ));
			
			board.SetupNewRandom();
			
			string hash = board.HashKey();
			if (levelBoards.Contains(hash)) continue;			

			levelBoards.Add(hash);

			boardVariations++;
			
			solver.Solve(board);
			board.minMoves = solver.solution.Count;
			
			maxPossibleMoves = Mathf.Max(maxPossibleMoves, board.minMoves);
			
			if(Mathf.Clamp(solver.solution.Count, minSteps, maxSteps) != solver.solution.Count) continue;
			
			return board;
		}
		
		return null;
	}
}
