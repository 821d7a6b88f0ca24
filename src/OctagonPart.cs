/*
 * Builds and places one piece of the octagonal tunnel, either a wall segment or an obstacle. Each
 * mesh is built once in a unit frame, one octagon side at y = -radius spanning z 0 to 1, sized
 * from OctagonGenerator.Instance. The meshes are cached in static fields that all instances share.
 * SetPart places a piece by stretching z to toPos - fromPos, rotating 45 degrees per side index
 * and moving it to the pivot, so one mesh serves every side and length. The SetAs methods pick the
 * mesh and the OctagonManager material, independent of SetPart.
 */
using UnityEngine;

public class OctagonPart : MonoBehaviour
{
	public enum ObstacleJoinType
	{
		None,
		Left,
		Right,
		LeftRight
	};

	private Vector2 pivot;
	private int side;
	private float fromPos, toPos;

	bool isObstacle;

	/// <summary>
	/// Static caches built on first use with the generator's values at that moment; later radius or
	/// height changes do not rebuild them.
	/// </summary>
	static Mesh octagonPartMesh;
	static Mesh[] obstacleMesh;

	static Mesh CreateOctagonPartMesh()
	{
		OctagonGenerator generator = OctagonGenerator.Instance;

		float radius = generator.octagonRadius;
		float height = generator.octagonPartHeight;

		Mesh mesh = new Mesh();

		mesh.name = "OctagonPartMesh";

		// Half the side length at the inner radius; width2 is the same at the outer radius, giving
		// a trapezoid cross-section.
		float width = Mathf.Tan (Mathf.PI / 8) * radius;
		float width2 = Mathf.Tan (Mathf.PI / 8) * (radius + height);

		Vector3[] vertices = new Vector3[] {
			new Vector3(-width2, -radius - height, 0),
			new Vector3(width2, -radius - height, 0),
			new Vector3(width2, -radius - height, 1),
			new Vector3(-width2, -radius - height, 1),

			new Vector3(-width, -radius, 0),
			new Vector3(width, -radius, 0),
			new Vector3(width, -radius, 1),
			new Vector3(-width, -radius, 1)
		};

		// Five faces of the extruded trapezoid; the z = 1 end has no face.
		int[] vertexTriangles = new int[] {
			0, 1, 2, 0, 2, 3, // Outside
			4, 7, 5, 5, 7, 6, // Inside
			0, 3, 7, 0, 7, 4, // Left
			1, 5, 6, 1, 6, 2, // Right
			0, 4, 1, 1, 4, 5, // Bottom
		};

		// Each index gets its own vertex copy, so faces share no vertex and RecalculateNormals
		// yields flat per-face normals; 30 indices give 30 vertices.
		Vector3[] vertices2 = new Vector3[vertexTriangles.Length];
		Vector2[] uv = new Vector2[vertexTriangles.Length];
		int[] triangles = new int[vertexTriangles.Length];

		for (int i = 0; i < vertexTriangles.Length; ++i) {
			// Every vertex has the same UV, so the whole part samples one texture coordinate;
			// obstacles use v = 0.75.
			uv [i] = new Vector2 (0, 0.25f);
			vertices2 [i] = vertices [vertexTriangles[i]];
			triangles [i] = i;
		}

		mesh.vertices = vertices2;
		mesh.uv = uv;
		mesh.triangles = triangles;

		mesh.RecalculateNormals();

		return mesh;
	}

	static Mesh CreateObstacleMesh(ObstacleJoinType joinType)
	{
		OctagonGenerator generator = OctagonGenerator.Instance;

		float radius = generator.octagonRadius;
		float height = generator.octagonPartHeight;

		Mesh mesh = new Mesh();

		mesh.name = "ObstacleMesh" + joinType.ToString();

		float width = Mathf.Tan (Mathf.PI / 8) * radius;

		Quaternion quaternion = Quaternion.Euler(0, 0, -45);
		Matrix4x4 matrix = Matrix4x4.TRS (Vector3.zero, quaternion, Vector3.one);

		// The corner (-width, radius + height) is rotated by -45 degrees and shifted down
		// 2·radius; e.g. r = 1, h = 0.1 gives about (0.485, -0.929).
		Vector2 v1 = matrix.MultiplyPoint3x4(new Vector3 (-width, radius + height, 0));
		v1 -= new Vector2 (0, 2 * radius);
		Debug.Log (v1.x.ToString("0.0000000"));
		Debug.Log (v1.y.ToString("0.0000000"));

		// Vertices 0-7 form a box rising height inward from the side; vertices 8-11 are the join
		// points at ±v1.x across both z ends.
		Vector3[] vertices = new Vector3[] {
			new Vector3(-width, -radius, 0),
			new Vector3(width, -radius, 0),
			new Vector3(width, -radius, 1),
			new Vector3(-width, -radius, 1),

			new Vector3(-width, -radius + height, 0),
			new Vector3(width, -radius + height, 0),
			new Vector3(width, -radius + height, 1),
			new Vector3(-width, -radius + height, 1),

			new Vector3(-v1.x, v1.y, 0),
			new Vector3(-v1.x, v1.y, 1),
			new Vector3(v1.x, v1.y, 0),
			new Vector3(v1.x, v1.y, 1)
		};

		int[] vertexTrianglesLeft = new int[] {
			4, 7, 5, 5, 7, 6, // Inside
			0, 3, 7, 0, 7, 4, // Left
			1, 5, 6, 1, 6, 2, // Right
			0, 4, 1, 1, 4, 5, // Bottom
			0, 8, 4, 7, 4, 9, 4, 8, 9, // Left obstacle
			1, 5, 10, 5, 6, 11, 5, 11, 10, // Right obstacle
		};

		int[] vertexTrianglesRight = new int[] {
			4, 7, 5, 5, 7, 6, // Inside
			0, 3, 7, 0, 7, 4, // Left
			1, 5, 6, 1, 6, 2, // Right
			0, 4, 1, 1, 4, 5, // Bottom
			1, 5, 10, 5, 6, 11, 5, 11, 10, // Right obstacle
		};

		// None uses only the first 24 box indices; Left adds the left wedge (33); LeftRight adds
		// both (42) from this array; Right uses its own array to reach the right wedge within 33.
		int[] vertexTriangles = vertexTrianglesLeft;

		int vertexTriangleCount = 4 * 6;

		if (joinType == ObstacleJoinType.Left) {
			vertexTriangleCount = 4 * 6 + 9;
		}

		if (joinType == ObstacleJoinType.Right) {
			vertexTriangleCount = 4 * 6 + 9;
			vertexTriangles = vertexTrianglesRight;
		}

		if (joinType == ObstacleJoinType.LeftRight) {
			vertexTriangleCount = 4 * 6 + 18;
		}

		Vector3[] vertices2 = new Vector3[vertexTriangleCount];
		Vector2[] uv = new Vector2[vertexTriangleCount];
		int[] triangles = new int[vertexTriangleCount];

		for (int i = 0; i < vertexTriangleCount; ++i) {
			uv [i] = new Vector2 (0, 0.75f);
			vertices2 [i] = vertices [vertexTriangles[i]];
			triangles [i] = i;
		}

		mesh.vertices = vertices2;
		mesh.uv = uv;
		mesh.triangles = triangles;

		mesh.RecalculateNormals();

		return mesh;
	}

	public void SetPart(Vector2 pivot, int side, float fromPos, float toPos)
	{
		this.pivot = pivot;
		this.side = side;
		this.fromPos = fromPos;
		this.toPos = toPos;

		// The mesh spans z 0 to 1, so a z scale of toPos - fromPos makes it cover exactly that
		// range.
		transform.localScale = new Vector3 (1, 1, toPos - fromPos);
		transform.eulerAngles = new Vector3 (0, 0, 45 * side);
		transform.position = new Vector3 (pivot.x, pivot.y, fromPos);
	}

	public void SetAsOctagonPart()
	{
		isObstacle = false;

		if (octagonPartMesh == null) {
			octagonPartMesh = CreateOctagonPartMesh ();
		}

		GetComponent<MeshFilter> ().sharedMesh = octagonPartMesh;
		renderer.material = OctagonManager.Instance.octagonMaterial;
	}

	public void SetAsObstacle(ObstacleJoinType joinType)
	{
		isObstacle = true;

		if (obstacleMesh == null) {
			obstacleMesh = new Mesh[4];
		}

		// Indexed by enum value, so the four members map to slots 0 to 3, each built lazily.
		if (obstacleMesh [(int)joinType] == null) {
			obstacleMesh [(int)joinType] = CreateObstacleMesh (joinType);
		}

		GetComponent<MeshFilter> ().sharedMesh = obstacleMesh [(int)joinType];
		renderer.material = OctagonManager.Instance.obstacleMaterial;
	}

	public Vector2 GetPivot()
	{
		return pivot;
	}

	public int GetSide()
	{
		return side;
	}

	public float GetFromPos()
	{
		return fromPos;
	}

	public float GetToPos()
	{
		return toPos;
	}

	public void SetFromPos(float newFromPos)
	{
		// Re-applies the whole transform, not just the changed end.
		SetPart (pivot, side, newFromPos, toPos);
	}

	public void SetToPos(float newToPos)
	{
		SetPart (pivot, side, fromPos, newToPos);
	}

	public bool IsObstacle()
	{
		return isObstacle;
	}
}
