/*
 * Exposes the shader values _Color and _Progress of the renderer's material as properties; every
 * access goes through renderer.material.
 */
using UnityEngine;

public class RadialSprite : MonoBehaviour
{
	public Color RadialSpriteColor {
		get {
			return renderer.material.GetColor ("_Color");
		}
		set {
			renderer.material.SetColor ("_Color", value);
		}
	}

	public float RadialSpriteProgress {
		get {
			return renderer.material.GetFloat ("_Progress");
		}
		set {
			renderer.material.SetFloat ("_Progress", value);
		}
	}
}
