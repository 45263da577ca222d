/*
 * Holds one search state and the open list that orders states by estimated total moves. OpenSet
 * keeps a singly linked list through nextSetElement, sorted ascending by minTotalMoves, plus a
 * dictionary by serial so each board state has at most one live entry. Replaced entries are
 * flagged deleted and are skipped when they reach the head.
 */
using UnityEngine;
using System.Collections.Generic;

public class SearchNode
{
	public IntArray pawnSignature;
	public Board.Movement movement;
	public int minTotalMoves;
	public int moves;
	public long serial;
	public SearchNode cameFrom;
	public SearchNode nextSetElement;
	public bool isDeleted;
	
	public SearchNode(long serial, IntArray pawnSignature, Board.Movement movement, int minTotalMoves, int moves, SearchNode cameFrom)
	{
		this.serial = serial;
		this.pawnSignature = pawnSignature;
		this.movement = movement;
		this.moves = moves;
		this.minTotalMoves = minTotalMoves;
		this.cameFrom = cameFrom;
	}
}

public class OpenSet {
	
	private SearchNode head;
	private Dictionary<long, SearchNode> nodes = new Dictionary<long, SearchNode>();
	
	public bool HasNext() {
		return head != null;
	}
	
	/// <summary>
	/// Returns false when an entry with the same serial is already open at an equal or lower
	/// estimate. Ties go before existing equal values: adding 5 to [3,5,7] gives [3,5new,5,7].
	/// </summary>
	public bool Add(SearchNode item) {
		if (nodes.ContainsKey(item.serial)) {
			SearchNode node = nodes[item.serial];
			if (node.minTotalMoves > item.minTotalMoves) {
				Remove(node);
			}
			else {
				return false;
			}
		}
		
		nodes[item.serial] = item;
		
		if (head == null) {
			head = item;
		}
		else if(item.minTotalMoves <= head.minTotalMoves) {
			item.nextSetElement = head;
			head = item;
		}
		else {
			SearchNode cur = head;
			while (cur.nextSetElement != null) {
				if (cur.nextSetElement.minTotalMoves >= item.minTotalMoves) break;
				cur = cur.nextSetElement;
			}
			
			item.nextSetElement = cur.nextSetElement;
			cur.nextSetElement = item;
		}
		
		return true;
	}
	
	void Remove(SearchNode item) {
		nodes.Remove(item.serial);
		item.isDeleted = true;
	}
	
	public SearchNode ExtractFirst() {
		if (head == null) return null;
		while (head.isDeleted) {
			head = head.nextSetElement;
			if (head == null) return null;
		}
		SearchNode res = head;
		nodes.Remove(res.serial);
		head = head.nextSetElement;
		return res;
	}
}
