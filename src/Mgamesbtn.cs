/*
 * Picks a store-page link from the Store setting when the component starts, and opens it when
 * GoToShop is called, so GoToShop depends on Start having run first.
 */
using UnityEngine;

public class Mgamesbtn : MonoBehaviour {
    /// <summary>
    /// Static, so all instances share it and the last Start to run decides which link GoToShop
    /// opens.
    /// </summary>
    public static string Link = "http://m.examplegames.example";
	public string Googleplay = "https://play.google.com/store/apps/developer?id=EXAMPLE.GAMES";
 	public string Apple = "http://appstore.com/examplegames/";
    public string Amazon = "amzn://apps/android?s=examplegames";
    public string Windows = "http://www.windowsphone.com/en-us/store/app/examplegame/00000000-0000-0000-0000-000000000000";


    public Store Store = Store.GooglePlay;
	void Start() {
        switch (Store)
        {
            case Store.GooglePlay:
                Link = Googleplay;
                break;
            case Store.Amazon:
                Link = Amazon;
                break;
            case Store.Itunes:
                Link = Apple;
                break;
            case Store.Windows:
                Link = Windows;
                break;
                // Any other Store value leaves Link at its current value.
                default: return;
        }
       
	}
	
	// Update is called once per frame
	void Update () {
	
	}


    public void GoToShop()
    {
        Application.OpenURL(Link);
    }
    public void GoToSite()
    {
        FOG.API.GoToMore();
    }

}
