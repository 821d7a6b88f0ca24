/*
 * Holds two particle systems; Player plays and stops the fountain one.
 */
using UnityEngine;

public class LensManager : MonoBehaviour
{
	public ParticleSystem backgroundLensParticleSystem, fountainLensParticleSystem;
}
