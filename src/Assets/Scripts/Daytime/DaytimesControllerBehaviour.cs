using UnityEngine;
using System.Collections;


[AddComponentMenu("EVLENO/Daytimes Controller")]
public class DaytimesControllerBehaviour : MonoBehaviour
{	
	// SINGLETON.
    private static DaytimesControllerBehaviour instance = null;
	public event DaytimeChangedHandler DaytimeChangedEvent;
	
    public static DaytimesControllerBehaviour Instance()
    {
        return instance;
    }

    private void Awake()
	{
        instance = this;
	}
	
	public void ResetDaytimeChangedEvent()
	{
		// Drops every subscriber at once.
		DaytimeChangedEvent = null;
	}

	// Public switch on how the room should load content.
	public bool loadFromResources = false;

	private struct DaytimeData
	{
		public int number;
		public string daytimeName;
		public int daytimeStartHour;
		public int daytimeEndHour;
		public int skyboxNr;
		public Material skyboxMaterial;
		public string skyboxName;
		public Vector3 lightRotation;
		public Color lightColor;
		public float lightIntensity;
		public float shadowDarkness;
		public Color ambientColor;
		public float bloomIntensity;
		public float bloomThreshhold;
		public Color fogColor;
		
		public WWW steam;
	};

	private struct LightmapSet
	{
		public AssetBundle bundle;
		public string bundleName;
		public int bundleVersion;
		public int numberOfLms;
		public bool isSetDone;
	};
	
	// STATE VARIABLES.
	private bool areDaytimesAvailable = false;
	private bool areLightmapsAvailable = false;
	// GENERAL VARAIBLES.
	private LightmapSet[] lightmapSets;
	private DaytimeData[] daytimesData;
	// DIRECTIONAI LIGHT.
	private GameObject dirLight;
	private Light dirLightSettings;

    private int activeDaytimeNr = 0;
	
	
	// WAITING OBJECTS.
	private int lmCounter = 0;
	private float progressMultiplier;
	private WWW lmWWW;
	
	
	// GENERAL SETTERS.
	private void SetDaytimesAvailability(bool available = false)
	{
		areDaytimesAvailable = available;
	}
	
	private void SetLightmapsAvailability(bool available = false)
	{
		areLightmapsAvailable = available;
	}
	
	public bool AreDaytimesAvailable()
	{
		return areDaytimesAvailable;
	}
	
	// DATA SETTERS.
	public void InitDaytimesData(int numberOfDaytimes)
	{
		daytimesData = new DaytimeData[numberOfDaytimes];
	}
	
	public void InitLightmapSets(int numberOfSets)
	{
		lightmapSets = new LightmapSet[numberOfSets];
	}
	
	public void InitFogSettings(float fogStart, float fogEnd)
	{
		RenderSettings.fog = true;
		RenderSettings.fogMode = FogMode.Linear;
		RenderSettings.fogStartDistance = fogStart;
		RenderSettings.fogEndDistance = fogEnd;
		RenderSettings.fogColor = new Color(0.5f, 0.5f, 0.5f);
		
		// Far clip matches fog end, so nothing past the fully fogged distance is drawn.
		CameraControllerBehaviour.Instance().SetFarClipPlane(fogEnd);
	}
	
	public void AddLightmapData(int setNr, string name, int lmNumber, int bundleVersion)
	{
		lightmapSets[setNr].bundleName = name;
		lightmapSets[setNr].bundleVersion = bundleVersion;
		lightmapSets[setNr].numberOfLms = lmNumber;
	}
	
	public void AddDaytimeData(int setNr, 
	                  			int dtNr, 
	                  			int sH, 
	                  			int eH, 
	                  			int sNr, 
	                  			Vector3 lR, 
	                  			Color lC, 
	                  			float lI, 
	                  			float sD, 
	                  			Color aC, 
	                  			float bI, 
	                  			float bT, 
	                  			Color fC)
	{
		daytimesData[setNr].number = dtNr;
		daytimesData[setNr].daytimeName = Texts.Get(6 + dtNr);
		daytimesData[setNr].daytimeStartHour = sH;
		daytimesData[setNr].daytimeEndHour = eH;
		daytimesData[setNr].skyboxNr = sNr;
		daytimesData[setNr].lightRotation = lR;
		daytimesData[setNr].lightColor = lC;
		daytimesData[setNr].lightIntensity = lI;
		daytimesData[setNr].shadowDarkness = sD;
		daytimesData[setNr].ambientColor = aC;
		daytimesData[setNr].bloomIntensity = bI;
		daytimesData[setNr].bloomThreshhold = bT;
		daytimesData[setNr].fogColor = fC;
	}
	
	// MAIN METHODS.
	public IEnumerator StartDaytime()
	{
		// Check if daytimes are available.
		if (daytimesData == null || daytimesData.Length == 0)
		{
			SetDaytimesAvailability(false);
		}
		else
		{
			SetDaytimesAvailability(true);
		}
		
		// Check if lightmaps are available.
		if (lightmapSets == null || lightmapSets.Length == 0 ||
			lightmapSets.Length != daytimesData.Length)
		{
			SetLightmapsAvailability(false);
		}
		else
		{
			SetLightmapsAvailability(true);
		}
		
		// Start daytimes.
		if (areDaytimesAvailable)
		{
			// Check which daytime we're starting.
			int nrToStart = 0;
			
			// Check current time, to know what daytime we want to start on.
			System.DateTime localDate = System.DateTime.Now;
			
			// Store direct light reference.
			dirLight = GameObject.Find("directional_light");
			dirLightSettings = dirLight.GetComponent<Light>();

			// If we have more
			if( daytimesData.Length > 1 )
			{
				for(int i=0; i<daytimesData.Length; ++i)
				{
					// Check if start hour is lower than end hour.
					if( daytimesData[i].daytimeStartHour <= daytimesData[i].daytimeEndHour )
					{
						// If current hour is included.
						if (localDate.Hour >= daytimesData[i].daytimeStartHour
							&& localDate.Hour <= daytimesData[i].daytimeEndHour)
						{
							nrToStart = i;
							break;
						}
					}
					// If it's not.
					else
					{
						// If current hour is included.
						if ((localDate.Hour >= daytimesData[i].daytimeStartHour
							&& localDate.Hour >= daytimesData[i].daytimeEndHour)
							|| (localDate.Hour <= daytimesData[i].daytimeStartHour
							&& localDate.Hour <= daytimesData[i].daytimeEndHour))
						{
							nrToStart = i;
							break;
						}
					}
				}
			}
			
			// Check if we have lightmaps.
			if (areLightmapsAvailable)
			{
				// Set counter for waiting screen.
				lmCounter = 0;
				// Lightmap sets share the upper 50 percent of the waiting screen; with 4 sets each
				// is worth 12.5.
				progressMultiplier = 50.0f / lightmapSets.Length;

				// Start at current daytime - give the first thing that waiting screen will show.
				// Let go with it.
				if (Application.isEditor)
				{
					lmWWW = new WWW("file://" + Application.dataPath + "/Bundles/" + lightmapSets[nrToStart].bundleName);
				}
				else
				{
					lmWWW = WWW.LoadFromCacheOrDownload("http://content.example/app/Android/Bundles/" + lightmapSets[nrToStart].bundleName,
						lightmapSets[nrToStart].bundleVersion);
				}
				// The starting daytime's lightmaps come first. In the editor they are read from
				// the project's Bundles folder; on device LoadFromCacheOrDownload reuses the
				// cached copy when bundleVersion matches.
				yield return lmWWW;
				// Setup lightmap bundle here, if it came.
				if (lmWWW.error != null)
				{
					Debug.LogError(lightmapSets[nrToStart].bundleName + "\n" + lmWWW.error);
				}
				else
				{
					lightmapSets[nrToStart].bundle = lmWWW.assetBundle;
				}
				lmWWW.Dispose();
				lmWWW = null;

				// Marked done even when the download failed, so it is not fetched again and still
				// counts for progress. Its bundle stays null, so ApplyDaytimeSet leaves the
				// lightmaps as they are.
				lightmapSets[nrToStart].isSetDone = true;

				lmCounter++;
			}
			
			// Download starting skybox - similar thing, give waiting screen short text, short bundle download and continue.
			yield return StartCoroutine(DownloadSkybox(nrToStart));
			
			// Start daytime - but wait until its lightmaps and skybox are applied.
			yield return StartCoroutine(ApplyDaytimeSet(nrToStart));


			// If we have only one, we won't bother with other daytimes.
			if(daytimesData.Length == 1)
			{
				SetDaytimesAvailability(false);
			}
			else
			{
				// If we have lightmaps available.
				if (areLightmapsAvailable && lightmapSets.Length > 1)
				{
					// Worker function downloading lightmaps in the background.
					yield return StartCoroutine(DownloadOtherLightmaps());
				}
				else
				{
					SetLightmapsAvailability(false);
				}
				
				// Worker function downloading skyboxes in the background.
				yield return StartCoroutine(DownloadOtherSkyboxes());
			}
		}
	}

	private IEnumerator DownloadOtherLightmaps()
	{
		// Generate all lightmaps.
		for (int l=0; l<lightmapSets.Length; ++l)
		{
			// Skip the one that's already downloaded.
			if(!lightmapSets[l].isSetDone)
			{
				// Get it through WWW game object.
				if (Application.isEditor)
				{
					lmWWW = new WWW("file://" + Application.dataPath + "/Bundles/" + lightmapSets[l].bundleName);
				}
				else
				{
					lmWWW = WWW.LoadFromCacheOrDownload("http://content.example/app/Android/Bundles/" + lightmapSets[l].bundleName,
						lightmapSets[l].bundleVersion);
				}
				yield return lmWWW;
				// Setup lightmap bundle here, if it came.
				if (lmWWW.error != null)
				{
					Debug.LogError(lightmapSets[l].bundleName + "\n" + lmWWW.error);
				}
				else
				{
					lightmapSets[l].bundle = lmWWW.assetBundle;
				}
				lmWWW.Dispose();
				lmWWW = null;
				
				// Increment the counter.
				lightmapSets[l].isSetDone = true;
				lmCounter++;
			}
		}
	}


	private IEnumerator DownloadOtherSkyboxes()
	{
		// Generate all other skyboxes.
		for (int i=0; i<daytimesData.Length; ++i)
		{
			yield return StartCoroutine(DownloadSkybox(i));
		}
	}
	
	// Waitind screen getter.
	public int GetLmsDownloadProgress()
	{
		// Check if we don't have a WWW (between downloads)
		// -> assume that we downloaded first lightmap right away.
		if (lmWWW == null)
		{
			// Between downloads the count alone sets progress: 2 of 4 sets done gives 50 + 2 *
			// 12.5 = 75.
			return 50 + (int)( lmCounter * progressMultiplier);
		}
		else
		{
			if (lightmapSets.Length == 1)
			{
				return 50 + (int)(lmWWW.progress * 50.0f);
			}
			else
			{
				// Check how many lightmaps we made.
				if (lmCounter == lightmapSets.Length)
				{
					return 100;
				}
				else
				{
					// Adds the running download's share: 1 of 4 done and 0.4 into the next gives
					// 50 + 12.5 + 5 = 67.
					return 50 + (int)( lmCounter * progressMultiplier + progressMultiplier * lmWWW.progress );
				}
			}
		}
	}

	private IEnumerator DownloadSkybox(int daytimeNr)
	{
		// Begin with checking if we don't already have a skybox from XML.
		int result = CheckIfSkyboxAlreadyDownloaded(daytimeNr);
		// Daytimes sharing a skyboxNr share one material, taken from whichever daytime already has
		// it.
		if(result < 0)
		{
			// Prepare string that will become the file name
			WWW www = null;
			int skyboxNr = daytimesData[daytimeNr].skyboxNr;
			string name = "SkyboxBundle";
			XmlDataManager.SkyboxData data;
			data = new XmlDataManager.SkyboxData();

			// Bundle names are 1-based and padded to two digits: skyboxNr 0 gives SkyboxBundle01,
			// 11 gives SkyboxBundle12.
			skyboxNr++;
			if (skyboxNr < 10)
			{
				name += "0";
			}
			name+= skyboxNr.ToString();

			// Get the XML!
			if(Application.isEditor)
			{
				www = new WWW("file://" + Application.dataPath + "/XMLs/" + name + "_INI.xml");
			}
			else
			{
				// The random query value makes each request URL different, so an HTTP cache cannot
				// return an old XML.
				www = new WWW(string.Format("http://content.example/app/Android/XMLs/" + name + "_INI.xml?fakeParam=" + Random.Range(0,10000000)));
			}
			yield return www;
			
			// See if use the data.
			if (www.error != null)
			{
				Debug.LogError(www.error);
			}
			else
			{
				// Use the data.
				data = XmlDataManager.Instance().ReadDataForSkybox(www.text);
			}
			www.Dispose();
			
			// Check if we have valid data.
			if (data.name == "NULL" || data.version == -1)
			{
				Debug.LogError("Skybox INI file " + name +"is incomplete!" );
			}
			else
			{
				// When loading from resources.
				if( loadFromResources )
				{
					daytimesData[daytimeNr].skyboxName = data.name;
				}
				
				// When loading from bundle.
				else
				{
					// Get the download going!
					if (Application.isEditor)
					{
						www = WWW.LoadFromCacheOrDownload("file://" + Application.dataPath + "/Bundles/" + name + ".unity3d", data.version);
					}
					else
					{
						www = WWW.LoadFromCacheOrDownload("http://content.example/app/Android/Bundles/" + name + ".unity3d", data.version);
					}
					yield return www;
					
					// See if use the data.
					if (www.error != null)
					{
						Debug.LogError(name + ".unity3d\n" + www.error);
					}
					else
					{
						// Using data from it.
						AssetBundleRequest abr = new AssetBundleRequest();
						
						abr = www.assetBundle.LoadAsync(data.name, typeof(Material));
						
						yield return abr;
						
						// Assign.
						daytimesData[daytimeNr].skyboxMaterial = (Material)abr.asset;
						
						// Unload(false) frees the bundle but keeps the material already loaded
						// from it.
						www.assetBundle.Unload(false);
					}
					www.Dispose();
				}
			}
		}
		
		// If we do.
		else
		{
			// Assume that all skyboxes are already downloaded.
			daytimesData[daytimeNr].skyboxMaterial = daytimesData[result].skyboxMaterial;
		}
	}
	

	
	private int CheckIfSkyboxAlreadyDownloaded(int daytimeNr)
	{
		// Go thru all daytime sets that we have.
		for(int i=0; i<daytimesData.Length; ++i)
		{
			// If it's not the one we're checking - then check if it has a skybox with a same nr,
			// and if it has a skybox set already.
			if (i != daytimeNr && 
			    daytimesData[i].skyboxNr == daytimesData[daytimeNr].skyboxNr &&
			    daytimesData[i].skyboxMaterial != null)
			{
				// Return its index, we already use one.
				return i;
			}
		}
		// Return -1, not used yet.
		return -1;
	}

	// DAYTIMES METHODS.
	private IEnumerator ApplyDaytimeSet(int setNr)
	{
		if (setNr < daytimesData.Length)
		{
			// Update active daytime nr.
			activeDaytimeNr = setNr;

			// Check if we have ready lightmaps and apply them.
			if( areLightmapsAvailable && lightmapSets[setNr].bundle != null)
			{
				// Remember how many lightmaps we have active.
				int lmNb = 0;
				if( LightmapSettings.lightmaps != null && LightmapSettings.lightmaps.Length != 0 )
				{
					// If there are already some, keep them all, with room for the set's ones.
					lmNb = Mathf.Max(LightmapSettings.lightmaps.Length, lightmapSets[setNr].numberOfLms);
				}
				else
				{
					// If not, take from data.
					lmNb = lightmapSets[setNr].numberOfLms;
				}

				// Prepare empty LightmapData array.
				LightmapData[] lmD = new LightmapData[lmNb];
				AssetBundleRequest abr = new AssetBundleRequest();

				// Fill it with actual data.
				for (int j = 0; j < lightmapSets[setNr].numberOfLms; ++j)
				{
					// First remove last references, if there are any.
					if( LightmapSettings.lightmaps != null &&
						LightmapSettings.lightmaps.Length > j &&
						LightmapSettings.lightmaps[j] != null &&
						LightmapSettings.lightmaps[j].lightmapFar != null )
					{
						LightmapSettings.lightmaps[j].lightmapFar = null;
					}

					// Start loading Texture2D assets.
					abr = lightmapSets[setNr].bundle.LoadAsync("LightmapFar-" + j, typeof(Texture2D));

					yield return abr;

					// Build the lightmap element.
					lmD[j] = new LightmapData();
					lmD[j].lightmapFar = (Texture2D)abr.asset;
					lmD[j].lightmapNear = null;
				}
				
				// If there are some "extra" lightmaps - like on beach, where there's 44 lightmaps,
				// even when we only need 33.
				if(lmNb != lightmapSets[setNr].numberOfLms)
				{
					for (int j = lightmapSets[setNr].numberOfLms; j < lmNb; ++j)
					{
						// Build the lightmap element.
						lmD[j] = new LightmapData();
						lmD[j].lightmapFar = LightmapSettings.lightmaps[j].lightmapFar;
						lmD[j].lightmapNear = null;
					}
				}
				
				// Apply all of them to the scene.
				LightmapSettings.lightmaps = lmD;
			}
			
			// Use the skybox.
			if (loadFromResources)
			{
				RenderSettings.skybox = Resources.Load<Material>(daytimesData[setNr].skyboxName);
			}
			else
			{
				RenderSettings.skybox = daytimesData[setNr].skyboxMaterial;
			}
			
			// Setup direct lighting.
			dirLight.transform.rotation = Quaternion.Euler(daytimesData[setNr].lightRotation);
			dirLightSettings.color = daytimesData[setNr].lightColor;
			dirLightSettings.intensity = daytimesData[setNr].lightIntensity;
			dirLightSettings.shadowStrength = daytimesData[setNr].shadowDarkness;
			
			// Setup ambient lighting.
			RenderSettings.ambientLight = daytimesData[setNr].ambientColor;

			// Setup fog.
			RenderSettings.fogColor = daytimesData[setNr].fogColor;
			
			// Notify listeners about the new light direction.
			if(DaytimeChangedEvent != null)
			{
				// Listeners get the light's forward direction after all lighting values are set.
				DaytimeChangedEvent(dirLight.transform.forward);
			}
		}
		else
		{
			Debug.LogWarning("Unknown daytime nr!");
		}
	}

    // Active daytime getter - for puzzle checker.
    public int GetActiveDaytimeNr()
    {
        return activeDaytimeNr;
    }

	public bool IsLightmapSetAvailable(int nr)
	{
		// Also true for a set whose download failed, since isSetDone is set either way.
		if(nr < lightmapSets.Length)
		{
			return lightmapSets[nr].isSetDone;
		}
		else
		{
			return false;
		}
	}

	// Getters for author tool.
	public int GetActiveDaytimeNrByName()
	{
		// Returns number minus one, the form IsDaytimeAvailableByName and ApplyDaytimeSetByName
		// take.
		return daytimesData[activeDaytimeNr].number - 1;
	}
	
	public bool IsDaytimeAvailableByName(int nr)
	{
		// 4 or more - assume that we're always allowed to use that nr.
		if( daytimesData.Length >= 4)
		{
			return true;
		}
		else
		{
			for (int i = 0; i < daytimesData.Length; i++)
			{
				if (daytimesData[i].number - 1 == nr)
				{
					return true;
				}
			}
		}
		return false;
	}
	
	public void ApplyDaytimeSetByName(int nr)
	{
		// 4 or more - assume that we are always allowed to use that nr.
		if( daytimesData.Length >= 4)
		{
			StartCoroutine(ApplyDaytimeSet(nr));
		}
		else
		{
			for (int i = 0; i < daytimesData.Length; i++)
			{
				if (daytimesData[i].number - 1 == nr)
				{
					StartCoroutine(ApplyDaytimeSet(i));
					return;
				}
			}
		}
	}

	// RESET METHOD.
	public void ResetDaytime()
	{
		// Clean.
		areDaytimesAvailable = false;
		areLightmapsAvailable = false;
		
		// Unload all lightmaps bundles from memory!
		if (lightmapSets != null)
		{
			for (uint g = 0; g < lightmapSets.Length; ++g)
			{
				if (lightmapSets[g].bundle != null)
				{
					// Unload(true) also destroys the textures loaded from the bundle, including
					// lightmaps in use.
					lightmapSets[g].bundle.Unload(true);
				}
			}
		}
		
		// The Init and Add calls must run again before the next StartDaytime.
		lightmapSets = null;
		daytimesData = null;

	}
}
