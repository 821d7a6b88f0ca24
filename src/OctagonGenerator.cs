/*
 * Builds a level as rows of octagon parts along z, one row at a time, adding every part to the
 * caller's list. A safe side wanders around the octagon by at most one step per row, and both it
 * and the side it moves to are floor; every side of the first four rows is floor as well. A floor
 * on one side is stretched across consecutive rows rather than made again for each row, and each
 * obstacle is shaped by whether its neighbours are obstacles too.
 */
using UnityEngine;
using System.Collections.Generic;

public class OctagonGenerator : MonoBehaviour
{
	static OctagonGenerator instance;

	public float octagonRadius = 5;
	public float octagonPartHeight = 1;

	const float rowLength = 2.5f;

	void Awake()
	{
		instance = this;
	}

	public float GenerateLevel(int levelIndex, bool isEndlessMode, List<OctagonPart> parts, ref Vector2 finishPosition, ref int eulerAnglesZ)
	{
		// Level 0 gives 20 rows and level 4 gives 40; endless mode has 400 rows, 1000 units long.
		int rows = isEndlessMode ? 400 : 20 + 5 * levelIndex;
		OctagonPart[] floors = new OctagonPart[8];
		int[] cells = new int[8];
		int safe = 0;

		for (int row = 0; row < rows; ++row) {
			float from = row * rowLength, to = from + rowLength;
			// Endless gets harder along z, reaching the level 10 difficulty at its end.
			float level = isEndlessMode ? row / 40f : levelIndex;
			// Both chances grow with level up to a cap: at level 4 a gap has 0.22 and an obstacle
			// 0.15, and from level 10 on they stay at 0.4 and 0.3.
			float gapChance = Mathf.Min (0.4f, 0.1f + 0.03f * level);
			float obstacleChance = Mathf.Min (0.3f, 0.05f + 0.025f * level);
			// Random.value * 2 rounds to 0, 1 or 2, so adding 7 and taking mod 8 moves the safe
			// side by -1, 0 or +1: from safe side 0 it goes to 7, 0 or 1.
			int nextSafe = (safe + Mathf.RoundToInt (Random.value * 2) + 7) % 8;

			// Cells: 0 gap, 1 floor, 2 floor with obstacle. The safe side and the side it steps to
			// stay clear floor, as does every side of the first rows.
			for (int side = 0; side < 8; ++side) {
				float value = Random.value;
				// One roll per side: below gapChance gives a gap, below gapChance + obstacleChance
				// an obstacle on floor, and anything else plain floor.
				cells [side] = (row < 4 || side == safe || side == nextSafe || value >= gapChance + obstacleChance) ? 1 : (value < gapChance ? 0 : 2);
			}

			for (int side = 0; side < 8; ++side) {
				if (cells [side] == 0) {
					floors [side] = null;
					continue;
				}

				// A floor carried over from the previous row is extended to this row's end; a gap
				// clears the slot so that the next floor on that side starts a new part.
				if (floors [side]) {
					floors [side].SetToPos (to);
				} else {
					floors [side] = CreatePart (parts, side, from, to);
					floors [side].SetAsOctagonPart ();
				}

				if (cells [side] == 2) {
					// Neighbours wrap around the octagon, so side 0's left neighbour is side 7.
					bool left = cells [(side + 7) % 8] == 2, right = cells [(side + 1) % 8] == 2;
					CreatePart (parts, side, from, to).SetAsObstacle (left ? (right ? OctagonPart.ObstacleJoinType.LeftRight : OctagonPart.ObstacleJoinType.Left) : (right ? OctagonPart.ObstacleJoinType.Right : OctagonPart.ObstacleJoinType.None));
				}
			}

			safe = nextSafe;
		}

		finishPosition = new Vector2 (0, 0);
		// The last safe side is handed back in eulerAnglesZ, and finishPosition is set to the
		// origin.
		eulerAnglesZ = safe;

		return rows * rowLength;
	}

	OctagonPart CreatePart(List<OctagonPart> parts, int side, float from, float to)
	{
		GameObject partObject = new GameObject ();
		partObject.AddComponent<MeshFilter> ();
		partObject.AddComponent<MeshRenderer> ();
		OctagonPart part = partObject.AddComponent<OctagonPart> ();
		part.SetPart (new Vector2 (0, 0), side, from, to);
		parts.Add (part);
		return part;
	}

	public static OctagonGenerator Instance {
		get {
			return instance;
		}
	}
}
