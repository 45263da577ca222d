/*
 * Holds a compact copy of a board for the solver, with each cell packed into one sbyte, and
 * applies moves in which each pawn that can moves shifts one cell. LoadHT builds the cells and
 * goal list from the board's hashtable. Move, IsSolved and the distance estimate then read and
 * change cells directly, while Serial and ToPawnsSignature give the search a key and a snapshot to
 * restore with LoadPawnSignature.
 */
using UnityEngine;
using System.Collections;

public class SolverBoard {
	public sbyte[] cells;
	
	private GoalS[] goals;
	
	private int width;
	private int height;
	private int numberOfPawns;
	private int numberOfColors;
	
	struct GoalS {
		public int x;
		public int y;
		public sbyte color;
	}
	
	public SolverBoard() {
	}
	
	/// <summary>
	/// Row-major index; with width 4, (1, 2) is 9.
	/// </summary>
	int GetCell(int x, int y) {
		return x + y * width;
	}
	
	public bool LoadHT(Hashtable ht) {
		goals = new GoalS[numberOfPawns];
		
		width = (int) UVUtil.ToLong(ht["width"]);
		height = (int) UVUtil.ToLong(ht["height"]);
		numberOfPawns = (int) UVUtil.ToLong(ht["numberOfPawns"]);
		numberOfColors = (int) UVUtil.ToLong(ht["numberOfColors"]);
		goals = new GoalS[numberOfPawns];
		int goalIndex = 0;
		
		cells = new sbyte[width * height];
		for (int y = 0; y < height; y++) {
			ArrayList row = (ArrayList) ((ArrayList)ht["cells"])[y];
			for (int x = 0; x < width; x++) {
				Cell cell = new Cell(null, x, y, (ArrayList)row[x]);
				cells[GetCell(x,y)] = GetIntForCell(cell);
				// Goals are recorded in scan order, top row first, with color stored as the goal
				// color plus one.
				sbyte goal = GetGoal(cells[GetCell(x,y)]);
				if (goal != -1) {
					goals[goalIndex].x = x;
					goals[goalIndex].y = y;
					goals[goalIndex].color = goal;
					goalIndex++;
				}
			}
		}
		
		return true;
	}
	
	/// <summary>
	/// Encoding: -1 is a block, the tens hold the goal color plus one and the units hold the pawn
	/// color plus one. A goal of color 1 under a pawn of color 0 gives 20 + 1 = 21. A block returns
	/// -1 whatever else the cell holds.
	/// </summary>
	sbyte GetIntForCell(Cell cell) {
		if(cell.items == null) {
			return 0;
		}
		
		sbyte res = 0;
		foreach (Item item in cell.items) {
			switch (item.itemType) {
			case Item.ItemType.Pawn:
				Pawn pawn = item as Pawn;
				res += (sbyte) (pawn.color + 1);
				break;
			case Item.ItemType.Goal:
				Goal goal = item as Goal;
				res += (sbyte) ((goal.color + 1) * 10);
				break;
			case Item.ItemType.Block:
				return -1;
			}
		}
		return res;
	}
	
	/// <summary>
	/// For 21 this gives 1, the pawn color plus one; an empty or goal-only cell gives -1.
	/// </summary>
	sbyte GetPawn(sbyte cell) {
		if(cell <= 0) return -1;
		sbyte pawn = (sbyte)(cell % 10);
		if(pawn > 0) return pawn;
		return -1;
	}
	
	sbyte GetGoal(sbyte cell) {
		if(cell <= -1) return -1;
		sbyte goal = (sbyte)(cell / 10);
		if(goal > 0) return goal;
		return -1;
	}
	
	bool CanAddPawn(sbyte cell) {
		if (cell == -1) {
			return false;
		}
		
		if(GetPawn(cell) > 0) {
			return false;
		}
		return true;
	}
	
	public bool Move(Board.Movement movement) {
		bool changed = false;
		switch (movement) {
		case Board.Movement.Left:
			for (int y = 0; y < height; y++) {
				for (int x = 1; x < width; x++) {
					sbyte pawn = GetPawn(cells[GetCell(x,y)]);
					if (pawn == -1) continue;
					// Scanning from the side the pawns move toward lets a line advance together:
					// row [_,P,P] moving left becomes [P,P,_], each pawn shifting one cell into
					// the cell vacated just before.
					if (CanAddPawn(cells[GetCell(x-1,y)])) {
						// Subtracting and adding only the pawn digit leaves any goal digit in both
						// cells in place.
						cells[GetCell(x,y)] -= pawn;
						cells[GetCell(x-1,y)] += pawn;
						changed = true;
					}
				}
			}
			break;
				
		case Board.Movement.Right:
			for (int y = 0; y < height; y++) {
				for (int x = width-2; x >= 0; x--) {
					sbyte pawn = GetPawn(cells[GetCell(x,y)]);
					if (pawn == -1) continue;
					if (CanAddPawn(cells[GetCell(x+1,y)])) {
						cells[GetCell(x,y)] -= pawn;
						cells[GetCell(x+1,y)] += pawn;
						changed = true;
					}
				}
			}
			break;
				
		case Board.Movement.Up:
			for (int x = 0; x < width; x++) {
				for (int y = 1; y < height; y++) {
					sbyte pawn = GetPawn(cells[GetCell(x,y)]);
					if (pawn == -1) continue;
					if (CanAddPawn(cells[GetCell(x,y-1)])) {
						cells[GetCell(x,y)] -= pawn;
						cells[GetCell(x,y-1)] += pawn;
						changed = true;
					}
				}
			}
			break;
				
		case Board.Movement.Down:
			for (int x = 0; x < width; x++) {
				for (int y = height-2; y >= 0; y--) {
					sbyte pawn = GetPawn(cells[GetCell(x,y)]);
					if (pawn == -1) continue;
					if (CanAddPawn(cells[GetCell(x,y+1)])) {
						cells[GetCell(x,y)] -= pawn;
						cells[GetCell(x,y+1)] += pawn;
						changed = true;
					}
				}
			}
			break;
		}
		
		// False when no pawn moved; FindPath then skips that direction.
		return changed;
	}
	
	public bool IsSolved() {
		foreach (GoalS goal in goals) {
			sbyte pawn = GetPawn(cells[GetCell(goal.x, goal.y)]);
			if(pawn != goal.color) return false;
		}
		return true;
	}
	
	public void LoadPawnSignature(sbyte[] cells) {
		this.cells = (sbyte[]) cells.Clone();
	}
	
	public sbyte[] ToPawnsSignature() {
		return (sbyte[])cells.Clone();
	}
	
	public string HashKey() {
		string sig = string.Empty;
		for (int y = 0; y < height; y++) {
			for (int x = 0; x < width; x++) {
				if(sig != string.Empty) sig += ",";
				sig += cells[GetCell(x,y)].ToString();
			}
		}
		return sig;
	}
	
	public long Serial() {
		long res = 0;
		for (int y = 0; y < height; y++) {
			for (int x = 0; x < width; x++) {
				// Base-6 accumulation over the cells in row-major order; cells [0, 1, -1] give
				// ((0·6+1)·6) − 1 = 5.
				res *= 6;
				res += cells[GetCell(x,y)];
			}
		}
		return res;
		
	}
	
	public override string ToString ()
	{
		string res = string.Empty;
		for (int y = 0; y < height; y++) {
			string row = string.Empty;
			for (int x = 0; x < width; x++) {
				if(row != string.Empty) row += "|";
				if(cells[GetCell(x,y)] == -1) {
					row += "X";
					continue;
				}
				if(GetGoal(cells[GetCell(x,y)]) != -1) {
					if(GetPawn(cells[GetCell(x,y)]) != -1) {
						row += "V";
					}
					else {
						row += "G";
					}
					continue;
				}
				if(GetPawn(cells[GetCell(x,y)]) != -1) {
					row += "P";
					continue;
				}
				row += "_";
			}
			res += row + "\n";
		}
		res += HashKey();
		
		return res;
	}
	
	public int GetMinMovesToSolution() {
		if(IsSolved()) {
			return 0;
		}
		// With more pawns than colors, the estimate is fixed at 1 for any unsolved board.
		if(numberOfColors < numberOfPawns) {
			return 1;
		}
		int max = 0;
		foreach (GoalS goal in goals) {
			int steps = GetMinStepsToGoal(goal.color, goal.x, goal.y);
			// width + height - 2 is the largest Manhattan distance on the grid, so no later goal
			// can raise the maximum; on a 5×4 board it is 7.
			if(steps >= width + height - 2) {
				return steps;
			}
			max = Mathf.Max(max, steps);
		}
		return max;
	}
	
	/// <summary>
	/// Returns the largest Manhattan distance from the goal cell at (x, y) to any pawn whose
	/// encoded color equals goal, or 0 when there is none.
	/// </summary>
	public int GetMinStepsToGoal(sbyte goal, int x, int y) {
		int max = 0;
		
		for (int otherY = 0; otherY < height; otherY++) {
			for (int otherX = 0; otherX < width; otherX++) {
				int pawn = GetPawn(cells[GetCell(otherX,otherY)]);
				if(pawn != goal) continue;
				int steps = Mathf.Abs(x-otherX) + Mathf.Abs(y-otherY);
				if(steps >= width + height - 2) {
					return steps;
				}
				max = Mathf.Max(max, steps);
			}
		}
		return max;
	}
}
