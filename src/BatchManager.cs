/*
 * Init hooks a handler for automatically redeemed offers, then starts the Batch plugin with an
 * Android key.
 */
using UnityEngine;
using Batch;

public class BatchManager : MonoBehaviour {

	public BatchPlugin BatchPlugin;

	public GUIManager guiManager;
	public OctagonManager octagonManager;
	// Use this for initialization
	public void Init () {
		Debug.Log ("Initializing Batch");

		// The handler is subscribed before StartPlugin, so it is already in place once the plugin
		// runs.
		BatchPlugin.RedeemAutomaticOffer += BatchRedeemAutomaticOffer;

		Config config = new Config();

		config.AndroidAPIKey = "YOUR_BATCH_ANDROID_API_KEY";
	

		BatchPlugin.StartPlugin(config);
	}

	private void BatchRedeemAutomaticOffer(Offer offer)
	{
	}


}
