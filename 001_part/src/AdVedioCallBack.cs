/*
 * Drives rewarded-video icons and full-screen ads through Adunion4Unity and turns a successful
 * video into a reward. ShowDelayIcon picks an icon, has the native side draw it and stores the
 * matching reward method with SetCallback. LateUpdate watches touches and starts the video tied to
 * the tapped icon, or hides a "pop" icon touched outside. On success handleResult runs the stored
 * callback; the gun rewards count views in PlayerPrefs, unlock a gun at a threshold and offer the
 * next gun.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections;

public class AdVedioCallBack : MonoBehaviour
{
    public enum IconType
    {
        getGun = 0,
        freeCoins,
        freeEagles,
        boosts,
        quintuple,
        getPromo,
        // The game's names for the same icons.
        Bullet = getGun,
        Icon1 = freeCoins,
        MenuPanel = freeEagles,
        mission = boosts,
        NewClick = quintuple,
        full = getPromo
    }

    /// <summary>
    /// Reward for a successful video; it stays set after running, so it is used again for each
    /// later success until SetCallback replaces it.
    /// </summary>
    private System.Action callback;
    // Instance
    private static AdVedioCallBack mInstance;
    public static AdVedioCallBack Instance
    {
        get
        {
            return mInstance;
        }
    }
    /// <summary>
    /// Counts promo icons already used; it picks which of the three promo images is shown, and at 3
    /// the promo icon is no longer offered.
    /// </summary>
    public int freePromo
    {
        get
        {
             return PlayerPrefs.GetInt("FREEPROMO", 0);
        }
        set
        {
            PlayerPrefs.SetInt("FREEPROMO", value);
        }
    }
    /// <summary>
    /// View counters for the three free guns, stored under the keys also held in freeGunName1..3
    /// and appended to the icon image name.
    /// </summary>
    public int freeGun1
    {
        get
        {
            return PlayerPrefs.GetInt("FREEGUN_FNFAL", 0);
        }
        set
        {
            PlayerPrefs.SetInt("FREEGUN_FNFAL", value);
        }
    }
    public int freeGun2
    {
        get
        {
            return PlayerPrefs.GetInt("FREEGUN_AWP", 0);
        }
        set
        {
            PlayerPrefs.SetInt("FREEGUN_AWP", value);
        }
    }
    public int freeGun3
    {
        get
        {
            return PlayerPrefs.GetInt("FREEGUN_PKM", 0);
        }
        set
        {
            PlayerPrefs.SetInt("FREEGUN_PKM", value);
        }
    }
    /// <summary>
    /// Used as the image-name prefix, e.g. freeGunName2 with two views gives "FREEGUN_AWP_pop2".
    /// </summary>
    public readonly string freeGunName1 = "FREEGUN_FNFAL";
    public readonly string freeGunName2 = "FREEGUN_AWP";
    public readonly string freeGunName3 = "FREEGUN_PKM";

    // Awake
    void Awake()
    {
        Debug.Log("+++AdVedioCallBack Awake: ");
        mInstance = this;
        DontDestroyOnLoad(gameObject); 
    }
        
    // receiver
    public void handleResult(string result){
        Debug.Log("+++AdVedioCallBack handleResult: "+result);
        if(!string.IsNullOrEmpty(result)){
            // The result is a decimal status; 1 means the video finished, and a non-numeric string
            // makes int.Parse throw.
            int type = int.Parse(result);
            if(type == 1)
            {
                // UI
                Debug.Log("+++AdVedioCallBack");
                if(callback != null){
                    callback();  //执行用户代码
                }
            }
        }
    }

    //设置播放成功后回调
    public void SetCallback(System.Action action){
        callback = action;
    }

    ///////////////////// 弹延迟出广告 //////////////////
    IEnumerator IEShowDelay(string adNumber)
    {
        Debug.Log("+++ IEnumerator IEShowDelay()");
        float delayTime = 0;
        if (adNumber == "11") //pause
        {
            delayTime = 0;
        }
        else //wingame
        {
            delayTime = 0;

        }
        // Real time is used so the wait still ends while Time.timeScale is 0, such as on a pause
        // screen.
        float startTime = Time.realtimeSinceStartup + delayTime;
        while (Time.realtimeSinceStartup < startTime)
        {
            yield return 0;
        }
        Adunion4Unity.Instance.ShowFullScreenAd(adNumber);
        Debug.Log("+++ Show Delay Ad after "+delayTime+" seconds");
    }

    public void ShowDelayFullScreen (string adNumber){
        // Stopping any pending delay first keeps at most one delayed full-screen ad waiting; the
        // string form of StartCoroutine is what lets CancelPauseAd stop it by name.
        CancelPauseAd();
        Debug.Log("+++ void ShowDelayFullScreen(string adNumber)");
        StartCoroutine("IEShowDelay", adNumber);
    }

    public void CancelPauseAd(){
        Debug.Log ("+++ void CancelPauseAd()");
        StopCoroutine("IEShowDelay");
    }


    /// <summary>
    /// Runs after all Update calls each frame. The icon name picks the video slot: "boosts_pop"
    /// uses 25, "quintuple_pop" 24, the coin and eagle icons 20, and any other icon 21, matching
    /// the slots given when each icon was shown.
    /// </summary>
    public void LateUpdate(){
        if (Adunion4Unity.Instance.CheckInVideoIconArea())
        {
            if (Adunion4Unity.Instance.curIconName.Contains("pop"))
            {
                if (Adunion4Unity.Instance.curIconName == "boosts_pop")
                    Adunion4Unity.Instance.ShowVideoAd("25");
                else if (Adunion4Unity.Instance.curIconName == "quintuple_pop")
                    Adunion4Unity.Instance.ShowVideoAd("24");
                else
                    Adunion4Unity.Instance.ShowVideoAd("21");
            }
            else
            {
                if (Adunion4Unity.Instance.curIconName == "freeCoins_icon" || Adunion4Unity.Instance.curIconName == "freeEagles_icon")
                    Adunion4Unity.Instance.ShowVideoAd("20");
                else
                    Adunion4Unity.Instance.ShowVideoAd("21");
            }
        }

        // Only a "pop" icon is dismissed by a touch outside it; the plain icons stay up.
        if (Adunion4Unity.Instance.CheckNoInVideoIconArea() && Adunion4Unity.Instance.curIconName.Contains("pop"))
        {
            Adunion4Unity.Instance.HiddenVideoIcon();
        }
    }

    public void ShowDelayIcon(IconType type)
    {
        StartCoroutine("IEShowDelayIcon", type);
    }

    public void CancelShowDelayIcon()
    {
        StopCoroutine("IEShowDelayIcon");
    }

    IEnumerator IEShowDelayIcon(IconType type)
    {
        // Waits one frame before showing anything, so CancelShowDelayIcon, which stops the
        // coroutine by name, can still cancel the request.
        yield return null;
        switch (type)
        {
            case IconType.getGun:
                this.ShowGetGunIcon();
                break;
            case IconType.freeCoins:
                Adunion4Unity.Instance.ShowVideoIcon("freeCoins_icon", "20", 55, 10, 297, 92, false);
                this.SetCallback( this.VideoReward_FreeCoins );
                break;
            case IconType.freeEagles:
                Adunion4Unity.Instance.ShowVideoIcon("freeEagles_icon", "20", 75, 99, 260, 229, false);
                this.SetCallback( this.VideoReward_FreeEagles );
                break;
            case IconType.boosts:
                Adunion4Unity.Instance.ShowVideoIcon("boosts_pop", "25", 50, 50, 830, 628, false);
                this.SetCallback(PMPurchaseController.Instance.VideoReward_Boosts);
                break;
            case IconType.quintuple:
                // No callback is set here, so the one stored by an earlier SetCallback stays in
                // effect.
                Adunion4Unity.Instance.ShowVideoIcon("quintuple_pop", "24", 50, 50, 830, 606, false);
                break;
            case IconType.getPromo:
                // With freePromo at 0, 1 or 2 the image is "freePromo0" to "freePromo2"; at 3 or
                // more no icon is shown.
                if (freePromo < 3)
                {
                    Adunion4Unity.Instance.ShowVideoIcon("freePromo" + freePromo, "21", 50, 99, 297, 91, false);
                }
                break;
        }
    }

    public void ShowGetGunIcon()
    {
        // Offers the first gun whose unlock flag is not set, checked in the order fnFal, awp, pkm;
        // when all three are set nothing is shown and the callback is left unchanged.
        bool flag = ObscuredPrefs.GetInt("fnFal") > 0;
        if (!flag)
        {
            Adunion4Unity.Instance.ShowVideoIcon(freeGunName1 + "_pop" + freeGun1, "21", 50, 50, 851, 461, false);
            this.SetCallback( this.VideoReward_GetGun1 );
        }
        else
        {
            bool flag2 = ObscuredPrefs.GetInt("awp") > 0;
            if (!flag2)
            {
                Adunion4Unity.Instance.ShowVideoIcon(freeGunName2 + "_pop" + freeGun2, "21", 50, 50, 851, 461, false);
                this.SetCallback( this.VideoReward_GetGun2 );
            }
            else
            {
                bool flag3 = ObscuredPrefs.GetInt("pkm") > 0;
                if (!flag3)
                {
                    Adunion4Unity.Instance.ShowVideoIcon(freeGunName3 + "_pop" + freeGun3, "21", 50, 50, 851, 461, false);
                    this.SetCallback( this.VideoReward_GetGun3 );
                }
            }
        }
    }

    /// <summary>
    /// ///////////广告回调方法区///////////////
    /// </summary>
    public void VideoReward_GetGun1()
    {
        freeGun1 += 1;
        // The first gun needs one view, so the first success unlocks it and the following
        // ShowGetGunIcon moves on to the next gun.
        if (freeGun1 >= 1)
        {
            Galnovia.PersistentData.SetInt("fnFal", 1, true);
			string msg = "Get FN FAL!";
				Adunion4Unity.Instance.Toast(msg);
        }
        this.ShowGetGunIcon();
    }
    public void VideoReward_GetGun2()
    {
        freeGun2 += 1;
        // Three views unlock this gun: after the first view 3 - 1 = 2 more are announced.
        if (freeGun2 >= 3)
        {
            Galnovia.PersistentData.SetInt("awp", 1, true);
			string msg = "Get AWP!";
				Adunion4Unity.Instance.Toast(msg);
        }
        else
        {
            int needTime = 3 - freeGun2;
            string msg = "You need to watch " + needTime + " more ads.";
				Adunion4Unity.Instance.Toast(msg);
        }
        this.ShowGetGunIcon();
    }
    public void VideoReward_GetGun3()
    {
        freeGun3 += 1;
        // Five views unlock this gun; on unlock the icon is hidden instead of re-shown, as this is
        // the last gun in the chain.
        if (freeGun3 >= 5)
        {
            Galnovia.PersistentData.SetInt("pkm", 1, true);
			string msg = "Get PKM!";
				Adunion4Unity.Instance.Toast(msg);
			Adunion4Unity.Instance.HiddenVideoIcon();
        }
        else
        {
            int needTime = 5 - freeGun3;
            string msg = "You need to watch " + needTime + " more ads.";
				Adunion4Unity.Instance.Toast(msg);
            this.ShowGetGunIcon();
        }
    }
    public void VideoReward_FreeCoins()
    {
        // Fixed reward amounts; the toast text repeats them, so both must change together.
        UserPreferences.SoftCurrency += 5000;
        string msg = "Get 5000 Coins!";
			Adunion4Unity.Instance.Toast(msg);
    }
    public void VideoReward_FreeEagles()
    {
        UserPreferences.HardCurrency += 20;
        string msg = "Get 20 Eagles!";
        Adunion4Unity.Instance.Toast(msg);
    }


}
