/*
 * Starts the Batch plugin in Start with the GCM sender ID and the live iOS and Android keys. It
 * then sets the Batch custom user ID to the DeltaDNA user ID.
 */
using UnityEngine;

public class BatchInitializer : MonoBehaviour {
		
	[SerializeField]
	string _GCMSenderID;
	[SerializeField]
	string _IOSAPIDevKey;
	[SerializeField]
	string _IOSAPILiveKey;
	[SerializeField]
	string _AndroidAPIDevKey;
	[SerializeField]
	string _AndroidAPILiveKey;
	[SerializeField]
	Batch.BatchPlugin _BatchPlugin;
	
	public void Awake()
	{
	}

	void Start () 
	{		
		_BatchPlugin.Push.GCMSenderID = _GCMSenderID;
		Batch.Config config = new Batch.Config();
		config.IOSAPIKey = _IOSAPILiveKey;
		config.AndroidAPIKey = _AndroidAPILiveKey;
		_BatchPlugin.StartPlugin(config);
		
		//Setup custom user ID as DNA ID
		_BatchPlugin.DefaultUserProfile.CustomUserID = DeltaDNA.Singleton<DeltaDNA.DDNA>.Instance.UserID;
	}
}
