/*
 * Base solver component; its Solve does nothing, and subclasses fill solution.
 */
using System.Collections.Generic;


using UnityEngine;


public class Solver : MonoBehaviour
{
	public List<Board.Movement> solution;
	
	public virtual void Solve(Board board) {
	}
}
