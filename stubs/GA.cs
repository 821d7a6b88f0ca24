// Stand-in for the analytics service: each design event is logged.
using UnityEngine;

public static class GA
{
	public static class API
	{
		public static class Design
		{
			public static void NewEvent(string eventName)
			{
				Debug.Log("analytics " + eventName);
			}
		}
	}
}
