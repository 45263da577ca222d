/*
 * Edits a JSON level pack set in the inspector and logs the re-encoded pack. If both switchLevel
 * and withLevel are set as 1-based indices, the two entries are swapped. If only switchLevel is
 * set, every board is loaded to learn the size, colours, pawns and block range. Random boards are
 * then generated until one's A* solution has exactly `moves` steps, and it replaces that entry.
 * Hash keys of all boards seen are used to skip duplicates.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class LevelSwitcher : MonoBehaviour {

	public TextAsset originalPack;
	int width;
	int height;
	int numberOfColors;
	int numberOfPawns;
	/// <summary>
	/// Starts high so that the first Mathf.Min call takes the first board's block count.
	/// </summary>
	int minNumberOfBlocks = 1000;
	int maxNumberOfBlocks;
	public ArrayList levelPackAL;

	List<string> levelBoards;
	AStarSolver solver;
	
	public int switchLevel = -1;
	public int withLevel = -1;
	public int moves = 10;

	void Start () {		
		solver = gameObject.AddComponent<AStarSolver>();
		StartCoroutine(Switch());
	}
	
	IEnumerator Switch() {
		levelPackAL = (System.Collections.ArrayList)MiniJSON.jsonDecode(originalPack.text);

		if (switchLevel == -1) {	
			yield break;
		}


		if (withLevel != -1) {
			Hashtable level = (Hashtable)levelPackAL[switchLevel-1];
			levelPackAL[switchLevel-1] = levelPackAL[withLevel-1];
			levelPackAL[withLevel-1] = level;
		} else {
			levelBoards = new List<string>();
			
			foreach (Hashtable ht in levelPackAL) { //copy all boards
				Board tempBoard = new Board();
				tempBoard.LoadHT (ht);
				// These are overwritten for each board, so the last board's dimensions are the
				// ones used for generation.
				width = tempBoard.width;
				height = tempBoard.height;
				numberOfColors = tempBoard.numberOfColors;
				numberOfPawns = tempBoard.numberOfPawns;
				minNumberOfBlocks = Mathf.Min(minNumberOfBlocks, tempBoard.numberOfBlocks);
				maxNumberOfBlocks = Mathf.Max(maxNumberOfBlocks, tempBoard.numberOfBlocks);
				levelBoards.Add(tempBoard.HashKey());
			}
					
			// Up to 1000 outer attempts, each trying up to 1000 boards in MakeLevel. A frame
			// passes between failed attempts.
			int attempts = 1000;
			while (attempts-- > 0)  {
				// Passing `moves` as both bounds means only an exact solution length is accepted.
				Board board = MakeLevel (moves, moves); //Gwrnerate one boarfd
				if (board != null) {
					levelPackAL[switchLevel-1] = board.ToHashtable();
					break;
				}
				yield return true; //wait for eyreul iteration
					                            
			}	
		}
		yield return true; //wait for eyreul iteration
		string edit = MiniJSON.jsonEncode(levelPackAL);
		Debug.Log(edit);
		
	}
	
	Board MakeLevel(int minSteps, int maxSteps)
	{
		int iter = 1000;
		while (iter-- > 0) {
			// Integer Random.Range excludes its upper bound, so maxNumberOfBlocks itself is never
			// picked unless it equals the minimum.
			Board board = new Board(width, height, numberOfPawns,numberOfColors, Random.Range(minNumberOfBlocks, maxNumberOfBlocks));
			
			board.SetupNewRandom();
			
			string hash = board.HashKey();
			if (levelBoards.Contains(hash)) continue;

			levelBoards.Add(hash);

			solver.Solve(board);
			board.minMoves = solver.solution.Count;
			
			// Clamp changes the count only when it lies outside the range, so this keeps boards
			// whose count is within minSteps..maxSteps.
			if(Mathf.Clamp(solver.solution.Count, minSteps, maxSteps) != solver.solution.Count) continue;
			
			return board;
		}
		
		return null;
	}
}
