/*
 * Downloads developer logos, small investment icons and one loading-screen image as Unity
 * coroutines, and caches the textures in arrays indexed by developer and investment number. File
 * names and enabled flags come from XmlDataManager. In the editor, files are read from the
 * project's data folder through file URLs; elsewhere they come from the server path. DownloadIcons
 * fetches enabled items first and DownloadRemainingIcons later fills the disabled ones into the
 * same arrays, while DownloadAllIcons fetches everything in one sequence. Getters return null for
 * anything not loaded, and the clear methods destroy textures and null the arrays, which the
 * coroutines check after each yield.
 */
using UnityEngine;
using System.Collections;

// single instance of this class prepares all DLC textures. So that, main menu is smooth

public class ImagesController : MonoBehaviour
{
	/// <summary>
	/// One logo per developer, indexed like GetAllDeveloperLogoNames; entries stay null for skipped
	/// developers or failed downloads.
	/// </summary>
	Texture[] developersIcons;
	/// <summary>
	/// Jagged array: the outer index is the developer number and the inner index is the investment
	/// number; each inner array is created by whichever coroutine reaches that developer.
	/// </summary>
	Texture[][] investIcons;
	/// <summary>
	/// Only one loading screen is held; each new download destroys the previous one first.
	/// </summary>
	Texture loadingScreen;
    /// <summary>
    /// Base URL used outside the editor; logos sit under Android/Logos, and investment and loading
    /// images under Images.
    /// </summary>
    string serverPath = "http://www.imagestore.example/WD";

	// Use this for initialization
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{

	}

    /// <summary>
    /// Must run before DownloadRemainingIcons, because that coroutine writes into the arrays
    /// allocated here and stops when investIcons is null.
    /// </summary>
    public IEnumerator DownloadIcons()
    {
        string[] temp = XmlDataManager.GetAllDeveloperLogoNames();
        // Sized for every developer so indices match developer numbers even though disabled ones
        // are skipped.
        developersIcons = new Texture[temp.Length];
        for (int i = 0; i < temp.Length; i++)
        {
            string name = temp[i];
            if (XmlDataManager.IsDeveloperEnabled(i))
            {
                WWW www;
                if (Application.isEditor)
                    www = new WWW("file://" + Application.dataPath + "/Logos/" + name);
                else
                    www = new WWW(serverPath + "/" + "Android/Logos" + "/" + name);
                yield return www;
                // The array is checked after the yield because ClearAllIcons may have nulled it
                // while the request was pending; then the coroutine ends without storing the
                // texture.
                if (www.error != null)
                    Debug.LogError("Dev logo: " + name + "\n" + www.error);
                else if (developersIcons != null)
                    developersIcons[i] = www.texture;
                else
                    yield break;
                www.Dispose();
            }
            else
            {
                if (developersIcons != null)
                    developersIcons[i] = null;
                else
                    yield break;
            }
        }

        // The outer size comes from GetDevelopersDataCount, not from the logo name count used
        // above.
        int devsNb = XmlDataManager.GetDevelopersDataCount();
        investIcons = new Texture[devsNb][];
        for (int j = 0; j < devsNb; j++)
            if (XmlDataManager.IsDeveloperEnabled(j))
                StartCoroutine(DownloadInvestmentsIcons(j));
    }

    IEnumerator DownloadInvestmentsIcons(int devNr)
    {
        string[] temp = XmlDataManager.GetAllLoadingScreenNames(devNr);
        // Allocated before the first yield, so the row exists as soon as StartCoroutine returns;
        // investIcons must already be allocated by DownloadIcons.
        investIcons[devNr] = new Texture[temp.Length];
        for (int j = 0; j < temp.Length; j++)
        {
            // Inserts _Small before the last dot, e.g. house.png becomes house_Small.png; a name
            // without a dot makes LastIndexOf return -1 and Substring throw.
            string name = temp[j].Substring(0, temp[j].LastIndexOf(".")) + "_Small" + temp[j].Substring(temp[j].LastIndexOf("."));
            if (XmlDataManager.IsInvestmentEnabled(devNr, j))
            {
                WWW www;
                if (Application.isEditor)
                    www = new WWW(string.Format("file://" + Application.dataPath + "/Images/" + name));
                else
                    www = new WWW(serverPath + "/" + "Images" + "/" + name);
                yield return www;
                // Here break only leaves the loop, which also ends this coroutine because nothing
                // follows the loop.
                if (www.error != null)
                    Debug.LogError("Inv image: " + name + "\n" + www.error);
                else if (investIcons != null)
                    investIcons[devNr][j] = www.texture;
                else
                    break;
                www.Dispose();
            }
            else
            {
                if (investIcons != null)
                    investIcons[devNr][j] = null;
                else
                    break;
            }
        }
    }

    /// <summary>
    /// Downloads all icons
    /// </summary>
    /// <returns></returns>
    public IEnumerator DownloadAllIcons()
    {
        // Ignores the enabled flags and downloads every logo, then every investment icon, strictly
        // one after another in this single coroutine.
        string[] temp = XmlDataManager.GetAllDeveloperLogoNames();
        // The developer count is taken from the logo names, so investIcons gets one row per logo.
        int devsNb = temp.Length;
        developersIcons = new Texture[devsNb];
        for (int i = 0; i < devsNb; i++)
        {
            string name = temp[i];
            WWW www;
            if (Application.isEditor)
                www = new WWW("file://" + Application.dataPath + "/Logos/" + name);
            else
                www = new WWW(serverPath + "/" + "Android/Logos" + "/" + name);
            yield return www;
            if (www.error != null)
                Debug.LogError("Dev logo: " + name + "\n" + www.error);
            else if (developersIcons != null)
                developersIcons[i] = www.texture;
            else
                yield break;
            www.Dispose();
        }

        // investIcons is replaced only after all logos finish; until then getters see whatever it
        // held before.
        investIcons = new Texture[devsNb][];
        for (int i = 0; i < devsNb; i++)
        {
            temp = XmlDataManager.GetAllLoadingScreenNames(i);
            investIcons[i] = new Texture[temp.Length];
            for (int j = 0; j < temp.Length; j++)
            {
                string name = temp[j].Substring(0, temp[j].LastIndexOf(".")) + "_Small" + temp[j].Substring(temp[j].LastIndexOf("."));
                WWW www;
                if (Application.isEditor)
                    www = new WWW(string.Format("file://" + Application.dataPath + "/Images/" + name));
                else
                    www = new WWW(serverPath + "/" + "Images" + "/" + name);
                yield return www;
                if (www.error != null)
                    Debug.LogError("Inv image: " + name + "\n" + www.error);
                else if (investIcons != null)
                    investIcons[i][j] = www.texture;
                else
                    yield break;
                www.Dispose();
            }
        }

    }

    /// <summary>
    /// Downloads Remaining icons if dev is not active
    /// </summary>
    /// <returns></returns>
    public IEnumerator DownloadRemainingIcons()
    {
        string[] temp = XmlDataManager.GetAllDeveloperLogoNames();
        int devsNb = temp.Length;
        for (int i = 0; i < devsNb; i++)
        {
            // Only disabled developers are fetched here; enabled ones were handled by
            // DownloadIcons.
            if (!XmlDataManager.IsDeveloperEnabled(i))
            {
                string name = temp[i];
                WWW www;
                if (Application.isEditor)
                    www = new WWW("file://" + Application.dataPath + "/Logos/" + name);
                else
                    www = new WWW(serverPath + "/" + "Android/Logos" + "/" + name);
                yield return www;
                // If the array was cleared, break leaves only the logo loop; the null check at the
                // top of the investment loop then ends the coroutine.
                if (www.error != null)
                    Debug.LogError("Dev logo: " + name + "\n" + www.error);
                else if (developersIcons != null)
                    developersIcons[i] = www.texture;
                else
                    break;
                www.Dispose();
            }
        }

        for (int i = 0; i < devsNb; i++)
        {
            if (investIcons == null)
                yield break;
            temp = XmlDataManager.GetAllLoadingScreenNames(i);
            // Disabled developers got no row from DownloadIcons, so one is made here; enabled
            // developers keep the row DownloadInvestmentsIcons created, and only their disabled
            // entries are filled.
            if (!XmlDataManager.IsDeveloperEnabled(i))
                investIcons[i] = new Texture[temp.Length];
            for (int j = 0; j < temp.Length; j++)
            {
                if (!XmlDataManager.IsInvestmentEnabled(i, j))
                {
                    string name = temp[j].Substring(0, temp[j].LastIndexOf(".")) + "_Small" + temp[j].Substring(temp[j].LastIndexOf("."));
                    WWW www;
                    if (Application.isEditor)
                        www = new WWW(string.Format("file://" + Application.dataPath + "/Images/" + name));
                    else
                        www = new WWW(serverPath + "/" + "Images" + "/" + name);
                    yield return www;
                    // Here break only ends the inner loop; the null check at the top of the outer
                    // loop then stops the coroutine.
                    if (www.error != null)
                        Debug.LogError("Inv image: " + name + "\n" + www.error);
                    else if (investIcons != null)
                        investIcons[i][j] = www.texture;
                    else
                        break;
                    www.Dispose();
                }
            }
        }
    }

    public Texture GetDeveloperLogo(int nr)
    {
        // Returns null instead of throwing when nr is past the end, the array was cleared, or the
        // logo is not loaded yet.
        if (developersIcons != null && developersIcons.Length > nr && developersIcons[nr] != null)
            return developersIcons[nr];
        else
            return null;
    }

    public Texture GetInvestIcon(int devNr, int invNr)
    {
        // Checks each level of the jagged array in turn, so a missing row, a short row or a
        // pending download all give null.
        if (investIcons != null && investIcons.Length > devNr && investIcons[devNr] != null && investIcons[devNr].Length > invNr && investIcons[devNr][invNr] != null)
            return investIcons[devNr][invNr];
        else
            return null;
    }

    /// <summary>
    /// Destroys every cached texture immediately and nulls both arrays; running download coroutines
    /// see the null after their next yield and stop storing results.
    /// </summary>
    public void ClearAllIcons()
    {
        if (developersIcons != null)
            for (int i = 0; i < developersIcons.Length; i++)
                if (developersIcons[i] != null)
                    DestroyImmediate(developersIcons[i]);
        developersIcons = null;

        if (investIcons != null)
            for (int i = 0; i < investIcons.Length; i++)
                if (investIcons[i] != null)
                    for (int j = 0; j < investIcons[i].Length; j++)
                        if (investIcons[i][j] != null)
                            DestroyImmediate(investIcons[i][j]);
        investIcons = null;
    }

    public IEnumerator DownloadLoadingScreen(string name)
    {
        // Clearing first means GetLoadingScreen returns null while the download runs and stays
        // null if it fails.
        ClearLoadingScreen();
        WWW www;
        if (Application.isEditor)
            www = new WWW("file://" + Application.dataPath + "/Images/" + name);
        else
            www = new WWW(serverPath + "/" + "Images" + "/" + name);
        yield return www;
        if (www.error != null)
            Debug.LogError("Loading screen: " + name + "\n" + www.error);
        else
            loadingScreen = www.texture;
        www.Dispose();
    }

    public IEnumerator DownloadLoadingScreen(int devNr, int invNr)
    {
        ClearLoadingScreen();
        // The name is looked up from the developer and investment numbers and used as is, without
        // the _Small suffix the icons use.
        string name = XmlDataManager.GetLoadingScreenName(devNr, invNr);
        WWW www;
        if (Application.isEditor)
            www = new WWW("file://" + Application.dataPath + "/Images/" + name);
        else
            www = new WWW(serverPath + "/" + "Images" + "/" + name);
        yield return www;
        if (www.error != null)
            Debug.LogError("Loading screen: " + name + "\n" + www.error);
        else
            loadingScreen = www.texture;
        www.Dispose();
    }

    public Texture GetLoadingScreen()
    {
        return loadingScreen;
    }

    public void ClearLoadingScreen()
    {
        if (loadingScreen != null)
            DestroyImmediate(loadingScreen);
        loadingScreen = null;
    }

    static ImagesController instance = null;

    /// <summary>
    /// Set in Awake by each instance, so the last instance to wake is the one returned; it is null
    /// before any Awake runs.
    /// </summary>
    public static ImagesController Instance()
    {
        return instance;
    }

    void Awake()
    {
        instance = this;
    }
}
