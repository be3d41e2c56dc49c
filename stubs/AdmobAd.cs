// Stand-in for the AdMob plug-in, not the real one: it shows no ad and only says that one was asked for.
public class AdmobAd {
	static AdmobAd instance = new AdmobAd();
	public static AdmobAd Instance() => instance;
	public void ShowInterstitialAd() => System.Console.WriteLine("AdMob: interstitial asked for");
}
