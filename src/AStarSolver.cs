/*
 * Searches for a move sequence that solves a board. Solve copies the board into a SolverBoard,
 * FindPath expands states from an OpenSet ordered by moves made plus estimated remaining moves,
 * and RenderSolution follows parent links to fill the inherited solution list. The one SolverBoard
 * is shared scratch state that FindPath reloads from a node's stored cells before trying moves.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class AStarSolver : Solver
{
	private const int MAX_MOVES = 20;
	private SolverBoard solverBoard;
	private SearchNode solutionStart;
	private long nodesChecked;
	private long totalNodes = 1;
	private OpenSet openList;
	
	public override void Solve (Board board)
	{
		if (board.IsSolved()) return;
		
		long totalTicks = 0;
		int tries = 1;
		for (int i = 0; i < tries; i++) {
			long curTicks = DateTime.Now.Ticks;
			
			solverBoard = new SolverBoard();
			solverBoard.LoadHT(board.ToHashtable());
			
			SearchNode solutionEnd = FindPath();
				
			if (solutionEnd != null) {
				this.RenderSolution(solutionEnd);
				
				long diff = DateTime.Now.Ticks - curTicks;
				totalTicks += diff;
			}
			else {
				solution = null;
				Debug.Log("Cant find solution :(");
			}
		}
	}
	
	public SearchNode FindPath() {
		nodesChecked = 0L;
		totalNodes = 1L;
		sbyte[] pawnSignature = solverBoard.ToPawnsSignature();
		
		long serial = solverBoard.Serial();
		SearchNode startNode = new SearchNode(serial, pawnSignature, Board.Movement.Start, 1, 0, null);
		
		Dictionary<long, SearchNode> visited = new Dictionary<long, SearchNode>();
		openList = new OpenSet();
		
		SearchNode lastClone = null;
		openList.Add(startNode);
		
		while (openList.HasNext()) {
			nodesChecked++;
			SearchNode cur = openList.ExtractFirst();
			visited[cur.serial] = cur;
			// Succeeds when the estimated remainder is zero, which GetMinMovesToSolution gives for
			// a solved board; the start node (1 against 0) cannot match.
			if (cur.minTotalMoves == cur.moves) {
				return cur;
			}
			
			if(cur.moves > MAX_MOVES) {
				return null;
			}
			
			// The board still holds cur's cells only if cur was created by the last direction of
			// the previous pass. After any successful Move, cloned stays true, so the next
			// direction reloads from cur.
			bool cloned = lastClone != cur;
			for (int i = 0; i < 4; i++) {
				totalNodes++;
				lastClone = null;
				if(cloned) {
					solverBoard.LoadPawnSignature( cur.pawnSignature );
				}
				Board.Movement move = (Board.Movement)i;
				
				cloned = solverBoard.Move(move);
				if (!cloned) continue;
				long nodeSerial = solverBoard.Serial();
				int moves = cur.moves + 1;
				if (visited.ContainsKey(nodeSerial)) {
					continue;
				}
				
				pawnSignature = solverBoard.ToPawnsSignature();
				lastClone = new SearchNode( nodeSerial, pawnSignature, move, moves + solverBoard.GetMinMovesToSolution(), moves, cur);
				openList.Add(lastClone);
				
			}
		}
		
		return null;
	}
	
	void RenderSolution(SearchNode solutionEnd) {
		solution = new List<Board.Movement>();
		SearchNode node = solutionEnd;
		
		
		// Stops before the start node, so start→Left→Up collects Up, Left, which is reversed to
		// Left, Up.
		while(node != null && node.cameFrom != null) {
            solution.Add(node.movement);
            node = node.cameFrom;
        }
		solution.Reverse();
	}
}
