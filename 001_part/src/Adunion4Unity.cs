/*
 * Wraps the native Android ad and pay classes behind a lazily created singleton, passing each
 * request to a static Java method through AndroidJavaClass. On first access Init loads both
 * classes, fetches the current Unity activity, initializes both SDKs and creates the
 * "AdVedioCallBack" and "PayCallback" objects whose names are registered with native code, so
 * results come back to their handleResult methods. It also keeps the state of the single video
 * icon, which AdVedioCallBack reads each frame, plus daily-bonus timing and the product-id mapping
 * used for purchases.
 */
using UnityEngine;

public class Adunion4Unity 
{
	private static Adunion4Unity mInstance;
	//android pakage
	private readonly string AdndroidAdPackageName = "com.sdkcallaside.UnityCallAsideOnline";
	private readonly string UnityPlayerName = "com.unity3d.player.UnityPlayer";
	private readonly string AndroidPayClassName = "paycom.payaside.PayCallAsideOnline";
	
	//ad
	private AndroidJavaClass mAndroidAdClass;
	//pay
	private AndroidJavaClass mAndroidPayClass;
	private AndroidJavaObject mActivity;
	//icon
	private bool isShowVideoIcon = false;
	public string curIconName = "";
	public string lastIconName = "";

	
	// static Adunion4Unity Instance
	public static Adunion4Unity Instance
	{
		get
		{
			if(mInstance == null)
			{
				// Init runs once, on the first access; it creates GameObjects and reads
				// currentActivity, so that first access has to come from Unity's main thread.
				mInstance = new Adunion4Unity();
				mInstance.Init();
			}
			return mInstance;
		}
	}
	
	// init
	void Init()
	{	
		//ADClass java method
		if (null == mAndroidAdClass)
		{
			mAndroidAdClass = new AndroidJavaClass(AdndroidAdPackageName);
		}
		//PayClass java method
		if (null == mAndroidPayClass)
		{
			mAndroidPayClass = new AndroidJavaClass(AndroidPayClassName);
		}
		//context
		if (null == mActivity)
		{
			// The using block releases the UnityPlayer class reference; the activity object read
			// from it is kept for all later calls.
			using (AndroidJavaClass UnityPlayer = new AndroidJavaClass(UnityPlayerName))
			{
				mActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
			}
		}
		//初始化
		if(mAndroidAdClass != null && mActivity != null)
		    mAndroidAdClass.CallStatic("init", mActivity);
		//初始化支付类
		if(mAndroidPayClass != null && mActivity != null)
			mAndroidPayClass.CallStatic("onCreate", mActivity);
		//CallBack gameObject
		GameObject gameObj = new GameObject();
		gameObj.name = "AdVedioCallBack";
		// The ad class learns this object's name before the component exists; AddComponent runs
		// Awake at once, which sets AdVedioCallBack.Instance.
		SetHandleName(gameObj.name);
		gameObj.AddComponent<AdVedioCallBack>();
		//支付回调设置
		GameObject gameObj2 = new GameObject();
		gameObj2.name = "PayCallback";
		if(mAndroidPayClass != null){
			mAndroidPayClass.CallStatic("setHandleName", gameObj2.name);
		}
		//add
		gameObj2.AddComponent<AdPayCallback>();
	}
	
	void SetHandleName(string name)
	{
		mAndroidAdClass.CallStatic("setHandleName", mActivity, name);
	}
	
	public void ShowBanner(string position)
	{
		//check ads
		int noAds = PlayerPrefs.GetInt("NoAds", 0);
		// A non-zero "NoAds" preference suppresses banners and full-screen ads; ShowVideoAd has no
		// such check, so rewarded videos stay available.
		if(noAds != 0)return;

		
		Debug.Log("+++ ShowBanner: " + position);
	}
	
	
	public void CloseBanner()
	{
		Debug.Log("+++ CloseBanner: ");
	}
	
	
	public void ShowFullScreenAd(string type)
	{
		//check ads
		int noAds = PlayerPrefs.GetInt("NoAds", 0);
		if(noAds != 0)return;

		
		Debug.Log("+++ ShowFullScreenAd: " + type);
		mAndroidAdClass.CallStatic("showFullAd", mActivity, type); 
	}
	
	
	public void ShowVideoAd(string type)
	{
		Debug.Log("+++ ShowVideoAd: " + type);
		mAndroidAdClass.CallStatic("showVideo", mActivity, type);
	}
	
	
	public void MoreGame()
	{
		Debug.Log("+++ MoreGame: ");
	}
	
	public void ExitGame()
	{
		if(mAndroidAdClass != null)
		{
			Debug.Log("+++ ExitGame: ");
			mAndroidAdClass.CallStatic("showExitDialog", mActivity, "Are you sure exit game?");
		}		
	}
	
	
	// toast
	public void Toast(string msg)
	{
		Debug.Log("+++ Show Toast:" + msg);
		mAndroidAdClass.CallStatic("showAlertDialog",  msg);
	}
	
	
	// video icon
	public void ShowVideoIcon(string imgName, string position, int x, int y, int w, int h, bool animation)
	{
		Debug.Log("+++ ShowVideoIcon(): " + imgName);
		// Names are recorded before the native call so LateUpdate can choose the video slot from
		// curIconName, and the visible flag gates the touch checks.
		lastIconName = curIconName;
		curIconName = imgName;
		isShowVideoIcon = true;
		mAndroidAdClass.CallStatic("showVideoIcon", imgName, position, x, y, w, h, animation);
	}
	
	public void HiddenVideoIcon()
	{
		Debug.Log("+++ HiddenVideoIcon()"); 
		isShowVideoIcon = false;
		mAndroidAdClass.CallStatic("hiddenVideoIcon");
	}
	
	public bool IsBoundNewDay()
	{
		// Both times are whole seconds since 1970 from the local clock; e.g. stored 1,000 and now
		// 87,401 give 86,401, above 86,400 (one day), so a new day counts. With nothing stored the
		// difference is the whole time since 1970, so the first check is true.
		long bonusTicket = Instance.GetFakeServerTime() - (long)PlayerPrefs.GetInt("LastBonusTimeTicks", 0);
		return bonusTicket > (long)86400;
	}
	
	public long GetFakeServerTime()
	{
		System.DateTime epochStart = new System.DateTime(1970, 1, 1);
		// Ticks are 100 ns, so dividing by 10,000,000 yields whole seconds.
		return (System.DateTime.Now - epochStart).Ticks/10000000;
	}
	
	public void SetBonusDay()
	{
		// Cast to int because PlayerPrefs stores only int, float and string; IsBoundNewDay reads
		// it back the same way.
		PlayerPrefs.SetInt("LastBonusTimeTicks", (int)Instance.GetFakeServerTime());
	}
	
	public bool CheckInVideoIconArea()	{
		if (!isShowVideoIcon)
			return false;
		// Only the frame in which the first touch begins counts, and the native side decides
		// whether that point lies on the icon.
		if(Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began){	
			float x =  Input.GetTouch(0).position.x;
			float y = (float) Input.GetTouch(0).position.y;
			bool flag = mAndroidAdClass.CallStatic<bool>("checkVideoIconClick", x, y);
			Debug.Log("+++ CheckInVideoIconArea : x: " + x + " y: " + y + "flag: " + flag);
			return flag;
		}
		return false;
	}
	
	/// <summary>
	/// Not the plain negation of CheckInVideoIconArea: both return false when no icon is shown or
	/// no touch began this frame.
	/// </summary>
	public bool CheckNoInVideoIconArea()	{
		if (!isShowVideoIcon)
			return false;
		if(Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began){	
			float x =  Input.GetTouch(0).position.x;
			float y = (float) Input.GetTouch(0).position.y;
			bool flag = mAndroidAdClass.CallStatic<bool>("checkVideoIconClick", x, y);
			Debug.Log("+++ CheckInVideoIconArea : x: " + x + " y: " + y + "flag: " + flag);
			return !flag;
		}
		return false;
	}
	
	public void ShareFB()
	{
		Debug.Log("+++ ShareFB");
		mAndroidAdClass.CallStatic("shareFb", mActivity);
	}



	public static void Log(object msg){
		Debug.Log(msg);
	}

	public void LogComponentsName(GameObject go)
	{
		Component[] comp = go.GetComponents<Component>();
		string output = "+++ GameObject " + go.name + " has components as follow: ";
		foreach(Component c in comp){
			output = output + "\n" + c.GetType().ToString();
		}
		Debug.Log(output);
	}

	public void LogGOsChildsName(GameObject go)
	{
		Transform[] comp = go.GetComponentsInChildren<Transform>(); 
		string output = "+++ GameObject " + go.name + " has childs as follow: ";
		foreach(Transform c in comp){
			output = output + "\n" + c.name;
		}
		Debug.Log(output);
	}

	public string[] proArr = new string[] {
		"mobi.galnovia.gunreloaded.goldenakpromo",
		"mobi.galnovia.gunreloaded.starterpack",
		"mobi.galnovia.gunreloaded.assaultpack",
		"mobi.galnovia.gunreloaded.propack",
		"mobi.galnovia.gunreloaded.sniperpack",
		"mobi.galnovia.gunreloaded.handfullofcoins",
		"mobi.galnovia.gunreloaded.pileofcoins",
		"mobi.galnovia.gunreloaded.bagofcoins",
		"mobi.galnovia.gunreloaded.caseofcoins",
		"mobi.galnovia.gunreloaded.chestofcoins",
		"mobi.galnovia.gunreloaded.vaultofcoins",
		"mobi.galnovia.gunreloaded.handfullofeagles",
		"mobi.galnovia.gunreloaded.pileofeagles",
		"mobi.galnovia.gunreloaded.bagofeagles",
		"mobi.galnovia.gunreloaded.caseofeagles",
		"mobi.galnovia.gunreloaded.chestofeagles",
		"mobi.galnovia.gunreloaded.vaultofeagles",
		"mobi.galnovia.gunreloaded.boostpack"
	};

	public void Pay(string payStr){
		// Product strings map to their index in proArr, e.g. the third entry yields id 2; unknown
		// strings fall through to id 18, one past the last index.
		for (int i = 0; i < proArr.Length; i++) {
			if(payStr.Equals(proArr[i])){
				this.Pay(i, payStr);
				return;
			}
		}
		this.Pay(18, payStr);
	}

	public void Pay(int payid, string payStr){
		// With no pay class the call does nothing and nothing is logged.
		if(mAndroidPayClass != null) {
			Debug.Log("+++ pay id: " + payid);
			Debug.Log("+++ pay Str: " + payStr);
			mAndroidPayClass.CallStatic("doCharge", payid, payStr);
		}
	}

	/////////////////便捷方法////////////////////
	public void ShowVideoIcon(){
		ShowVideoIcon("doublereward_icon", "14", 0, 0, 0, 0, true);
	}
}
