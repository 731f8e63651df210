/*
 * Loads the main dataset XML at start and opens the investment menu in a mode picked from its
 * counts. On request, it downloads an investment's scene bundle, loads that scene additively,
 * reads the investment's settings XML, then hides the loading screen and enables camera input. It
 * also downloads flat sketches, models and lightmaps, passes them to FlatsControllerBehaviour, and
 * resets static state before reloading level 0. In the editor, files come from the project's data
 * path; otherwise they come from the server paths.
 */
using UnityEngine;
using System.Collections;

public class MainControllerBehaviour : MonoBehaviour {

	/// <summary>
	/// Returned by GetAppVersion.
	/// </summary>
	public int appVersion = 1;
	
	private string serverBundlesPath = "http://www.obrinor.example/WD/Android/Bundles/";
	private string serverXmlsPath = "http://content.example/app/Android/XMLs/";
	
	private WWW sceneWWW;
	
	private static MainControllerBehaviour instance;
	public static MainControllerBehaviour Instance()
	{
		return instance;
	}
	private void Awake()
	{
		instance = this;
	}
	
	private IEnumerator Start()
	{
		Texts.InitTexts("Texts_EN");
		
		WWW www;
		if(Application.isEditor) {
			www = new WWW("file://" + Application.dataPath + "/XMLs/dataset_main.xml");
		} else {
			// A random number from 0 to 9999999 is added as a query parameter, so each request URL
			// differs.
			www = new WWW(serverXmlsPath + "dataset_main.xml?fakeParam=" + Random.Range(0, 10000000));
		}
		yield return www;
		// On an error the coroutine stops after logging, and no investment menu is shown.
		if(www.error != null) {
			Debug.LogError("dataset_main.xml\n" + www.error);
			yield break;
		}
		XmlDataManager.Instance().ReadMainSettingsFromXML(www.text);
		
		// Exactly one developer gives PickFromOne. Otherwise PickFromSelected is used when any
		// investment is enabled, and Init when none is.
		if(XmlDataManager.GetDevelopersDataCount() == 1) {
			GuiBehaviour.Instance().ShowInvestmentMenu(GuiBehaviour.InvestmentMenuMode.PickFromOne);
		} else if(XmlDataManager.IsAtLeastOneInvestmentEnabled()) {
			GuiBehaviour.Instance().ShowInvestmentMenu(GuiBehaviour.InvestmentMenuMode.PickFromSelected);
		} else {
			GuiBehaviour.Instance().ShowInvestmentMenu(GuiBehaviour.InvestmentMenuMode.Init);
		}
	}
	
	public int GetAppVersion()
	{
		return appVersion;
	}
	
	public IEnumerator DownloadScene(int devNr, int invNr)
	{
		XmlDataManager.MainSettingsData invData = XmlDataManager.GetInvestmentData(devNr, invNr);
		
		// Passing the bundle version lets a cached copy of the same version be reused.
		sceneWWW = WWW.LoadFromCacheOrDownload(serverBundlesPath + invData.sceneBundleName, invData.sceneBundleVersion);
		yield return sceneWWW;
		if(sceneWWW.error != null) {
			Debug.LogError(invData.sceneBundleName + "\n" + sceneWWW.error);
			yield break;
		}
		AssetBundle sceneBundle = sceneWWW.assetBundle;
		
		// The bundle stays loaded until the scene has loaded. Unload(false) then frees the bundle
		// but keeps the objects already loaded from it.
		yield return Application.LoadLevelAdditiveAsync(invData.sceneName);
		sceneBundle.Unload(false);
		
		WWW www;
		if(Application.isEditor) {
			www = new WWW("file://" + Application.dataPath + "/XMLs/" + invData.iniName);
		} else {
			www = new WWW(serverXmlsPath + invData.iniName + "?fakeParam=" + Random.Range(0, 10000000));
		}
		yield return www;
		if(www.error != null) {
			Debug.LogError(invData.iniName + "\n" + www.error);
			yield break;
		}
		// The loading screen is hidden and input is enabled only after the settings coroutine
		// finishes. An error at any earlier step ends the coroutine before these three calls.
		yield return StartCoroutine(XmlDataManager.Instance().ReadSettingsFromXML(www.text));
		
		GuiBehaviour.Instance().HideInvestmentLoadingScreen();
		ImagesController.Instance().ClearLoadingScreen();
		CameraControllerBehaviour.Instance().DisableInput(false);
	}
	
	public int GetSceneDownloadProgress()
	{
		if(sceneWWW == null) {
			return 0;
		}
		// Progress from 0 to 1 maps to 0 to 50; for example, 0.5 gives 25. Before any scene
		// download has started, the result is 0.
		return (int)(sceneWWW.progress * 50.0f);
	}
	
	public void RestartApplication()
	{
		// All static state is cleared before level 0 is reloaded, and both spawn-point totals are
		// set to zero.
		XmlDataManager.Instance().ResetAllStatics();
		DaytimesControllerBehaviour.Instance().ResetDaytime();
		DaytimesControllerBehaviour.Instance().ResetDaytimeChangedEvent();
		CameraControllerBehaviour.Instance().ResetCamera();
		CameraControllerBehaviour.Instance().ResetAllCameraControlls();
		ImagesController.Instance().ClearAllIcons();
		ImagesController.Instance().ClearLoadingScreen();
		DynamicCarSpawnPointBehaviour.ms_iTotalCount = 0;
		DynamicHumanSpawnPointBehaviour.ms_iTotalCount = 0;
		
		Application.LoadLevel(0);
	}
	
	public IEnumerator DownloadSketchFromServer(FlatInfo flatInfo)
	{
		// A second call for the same flat returns at once while the flag is set. The flag is
		// cleared on error, so a later call downloads again.
		if(flatInfo.IsDownloadingSketch()) {
			yield break;
		}
		flatInfo.SetDownloadingSketch(true);
		
		WWW www = new WWW(flatInfo.sketchURL);
		yield return www;
		if(www.error != null) {
			Debug.LogError("Sketch: " + flatInfo.sketchURL + "\n" + www.error);
			flatInfo.SetDownloadingSketch(false);
		} else {
			flatInfo.sketch = www.texture;
			FlatsControllerBehaviour.GetInstance().AddSketchToList(flatInfo);
		}
	}
	
	private WWW BundleWWW(string path)
	{
		// In the editor, bundles are read from the Bundles folder under the data path.
		if(Application.isEditor) {
			return new WWW("file://" + Application.dataPath + "/Bundles/" + path);
		}
		return new WWW(serverBundlesPath + path);
	}
	
	public IEnumerator DownloadFlat(string path, string name)
	{
		WWW www = BundleWWW(path);
		yield return www;
		if(www.error != null) {
			Debug.LogError("Flat model: " + name + "\n" + www.error);
			yield break;
		}
		// Unloading with false frees the bundle but keeps the flat object usable.
		GameObject flat = (GameObject)www.assetBundle.mainAsset;
		www.assetBundle.Unload(false);
		FlatsControllerBehaviour.GetInstance().OnFlatLoaded(flat);
	}
	
	public IEnumerator DownloadLightmapsForFlat(string path, string name)
	{
		WWW www = BundleWWW(path);
		yield return www;
		if(www.error != null) {
			Debug.LogError("Flat lightmaps: " + name + "\n" + www.error);
			// On failure the flats controller is still called, with an empty array.
			FlatsControllerBehaviour.GetInstance().OnLightmapsLoaded(new Texture2D[0]);
			yield break;
		}
		// Every Texture2D asset in the bundle is copied into a typed array in the order LoadAll
		// returns them.
		Object[] assets = www.assetBundle.LoadAll(typeof(Texture2D));
		Texture2D[] lightmaps = new Texture2D[assets.Length];
		for(int i = 0; i < assets.Length; i++) {
			lightmaps[i] = (Texture2D)assets[i];
		}
		www.assetBundle.Unload(false);
		FlatsControllerBehaviour.GetInstance().OnLightmapsLoaded(lightmaps);
	}
}
