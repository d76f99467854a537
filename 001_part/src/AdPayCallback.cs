/*
 * Receives purchase results that native code sends to the "PayCallback" object, and hands the
 * third comma-separated field to a callback set through SetCallback, clearing it after one use.
 * Awake publishes the single instance and keeps it across scene loads.
 */
using UnityEngine;

public class AdPayCallback : MonoBehaviour {
	private System.Action<string> callback_Str;
	// Instance
	private static AdPayCallback mInstance;
	public static AdPayCallback Instance{
		get{
			return mInstance;
		}
	}
	// Awake
	void Awake()
	{
		Debug.Log("+++AdPayCallback Awake: ");
		mInstance = this; 
		DontDestroyOnLoad(gameObject); 
	}
	
	// handle
	public void handleResult(string result){
		Debug.Log("+++AdPayCallback handleResult: "+result);
		if(!string.IsNullOrEmpty(result)){ 
			// A result "1,3,abc" gives status "1", pay id 3 and info "abc"; any other status does
			// nothing beyond the log.
			string[] results = result.Split(',');
			if(results[0].Equals("1"))
			{
				Debug.Log("+++AdPayCallback payid : "+results[1]);
				Debug.Log("+++AdPayCallback payStr : "+results[2]);
				CheckADFree(int.Parse(results[1])); //add a service
				if(callback_Str != null){
					callback_Str(results[2]);//valid info
					callback_Str = null;
				}
			}
		}
	}

	//设置购买成功后回调
	public void SetCallback(System.Action<string> action){
		callback_Str = action;
	}

	public void CheckADFree(int payID){ // add service
	}
}
