// Stand-in for the offers service's plug-in. There is no server here, so no offers ever come.
using System;
using UnityEngine;

namespace Batch
{
	public class Config
	{
		public string AndroidAPIKey;
	}

	public class Offer { }

	public class BatchPlugin : MonoBehaviour
	{
#pragma warning disable 67
		public event Action<Offer> RedeemAutomaticOffer;
#pragma warning restore 67

		public void StartPlugin(Config config)
		{
			Debug.Log("offers plug-in started with key " + config.AndroidAPIKey);
		}
	}
}
