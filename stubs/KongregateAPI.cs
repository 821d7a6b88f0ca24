// Stand-in for the game portal's API: connecting always succeeds, and a submitted score is logged.
using System;
using UnityEngine;

public class KongregateAPI : MonoBehaviour
{
	public static bool Connected { get; private set; }
	public static event Action OnAPIConnect;

	public void Connect()
	{
		Connected = true;
		OnAPIConnect?.Invoke();
	}

	public static void Submit(string statName, int value)
	{
		Debug.Log("leaderboard " + statName + " = " + value);
	}
}
