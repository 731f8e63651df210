/*
 * Loads extra scene content (plants, items, people, cars) from asset bundles and hands it to the
 * matching scene controller. Callers first size a type's entry list with InitializeDlcData, fill
 * each entry with AddDlcData, then run DlcStart as a coroutine. For each entry, DlcStart fetches
 * its INI, lets XmlDataManager fill in the entry's prefab and texture names, then fetches the
 * bundle by version. Prefabs, textures and static/dynamic flags from all bundles of one type are
 * gathered before a single hand-off. The one instance is set in Awake and reached through
 * Instance().
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AdditionalContentController : MonoBehaviour
{
	// Kinds of extra content (ASSET_BUNDLES: PLANTS_BUNDLE, ITEMS_BUNDLE, PEOPLE_BUNDLE, CARS_BUNDLE).
	public enum ContentType
	{
		Plants = 0,
		Items = 1,
		People = 2,
		Cars = 3
	}

	public struct DlcData
	{
		public string bundleName;				//nazwa pliku z bundlem
		public string bundleIniName;			//nazwa pliku INI bundla
		public bool isBundleIniOk;				//czy INI bundla odczytany
		public int bundleVersion;				//wersja bundla (sprawdzana przed pobraniem)
		public string[] objNames;				//nazwy prefabow w bundlu
		public string[][] texNames;				//nazwy tekstur kazdego prefabu
		public bool[] isStatic;					//samochody: czy prefab do statycznych
		public bool[] isDynamic;				//samochody: czy prefab do dynamicznych
		public string[] extraTexNames;			//samochody: tekstury kierowcow
	}

	/// <summary>
	/// One entry array per ContentType, indexed by its int value; it stays null until
	/// InitializeDlcData sizes it, and DlcStart does nothing for that type until then.
	/// </summary>
	private DlcData[][] dlcData = new DlcData[4][];

	// SINGLETON.
	private static AdditionalContentController instance = null;
	public static AdditionalContentController Instance()
	{
		return instance;
	}

	void Awake()
	{
		// The last object to wake becomes the instance; Instance() returns null before any Awake.
		instance = this;
	}

	// DATA SETTERS.
	public void InitializeDlcData(string type, int count)
	{
		int typeNr = GetTypeNr(type);
		if (typeNr < 0)
			return;

		// Calling again for a type replaces its earlier entries along with whatever was read into
		// them.
		dlcData[typeNr] = new DlcData[count];
	}

	public void AddDlcData(string type, int nr, string bundleName, string iniName)
	{
		int typeNr = GetTypeNr(type);
		if (typeNr < 0)
			return;

		// nr must be below the count given to InitializeDlcData for this type.
		dlcData[typeNr][nr].bundleName = bundleName;
		dlcData[typeNr][nr].bundleIniName = iniName;
	}

	// MAIN METHOD.
	public IEnumerator DlcStart(string type, bool isStatic, bool isDynamic)
	{
		int typeNr = GetTypeNr(type);
		if (typeNr < 0 || dlcData[typeNr] == null)
			yield break;

		ContentType contentType = (ContentType)typeNr;
		// data is the stored array itself, so the names and flags written below remain in dlcData
		// after the coroutine ends.
		DlcData[] data = dlcData[typeNr];

		// Content of all bundles of this type.
		List<GameObject> objects = new List<GameObject>();
		// These lists stay index-aligned with objects, because each kept prefab adds exactly one
		// entry to each list.
		List<Texture[]> textures = new List<Texture[]>();
		List<bool> objStatic = new List<bool>();
		List<bool> objDynamic = new List<bool>();
		List<Texture> extraTextures = new List<Texture>();

		for (int i = 0; i < data.Length; i++)
		{
			WWW www = null;

			// Get the INI.
			if (Application.isEditor)
			{
				www = new WWW("file://" + Application.dataPath + "/XMLs/" + data[i].bundleIniName);
			}
			else
			{
				www = new WWW("http://content.example/app/Android/XMLs/" + data[i].bundleIniName + "?fakeParam=" + Random.Range(0,10000000));
			}
			// Yielding the WWW suspends the coroutine until the download is done.
			yield return www;

			if (www.error != null)
			{
				Debug.LogError(data[i].bundleIniName + "\n" + www.error);
				// A failed INI skips only this entry; the other bundles of the type still load.
				data[i].isBundleIniOk = false;
				www.Dispose();
				continue;
			}

			// The flag is set before parsing, so the reader can clear it through the ref; a
			// cleared flag skips this bundle's download.
			data[i].isBundleIniOk = true;
			XmlDataManager.Instance().ReadAdditionalContentData(ref data[i], www.text, contentType);
			www.Dispose();
			if (!data[i].isBundleIniOk)
				continue;

			// Get the bundle.
			if (Application.isEditor)
			{
				// LoadFromCacheOrDownload reuses a copy cached under the same URL and
				// bundleVersion, which comes from the INI.
				www = WWW.LoadFromCacheOrDownload("file://" + Application.dataPath + "/Bundles/" + data[i].bundleName, data[i].bundleVersion);
			}
			else
			{
				www = WWW.LoadFromCacheOrDownload("http://content.example/app/Android/Bundles/" + data[i].bundleName, data[i].bundleVersion);
			}
			yield return www;

			if (www.error != null)
			{
				Debug.LogError(data[i].bundleName + "\n" + www.error);
				www.Dispose();
				continue;
			}

			// The bundle is taken before Dispose frees the downloaded data.
			AssetBundle bundle = www.assetBundle;
			www.Dispose();

			// Prefabs and their textures.
			for (int j = 0; j < data[i].objNames.Length; j++)
			{
				GameObject obj = bundle.Load(data[i].objNames[j], typeof(GameObject)) as GameObject;
				// A missing prefab is skipped, so its texNames[j] is never paired with another
				// prefab.
				if (obj == null)
				{
					Debug.LogWarning("There's no '" + data[i].objNames[j] + "' in '" + data[i].bundleName + "'!");
					continue;
				}

				objects.Add(obj);
				textures.Add(LoadTextures(bundle, data[i].texNames[j], data[i].bundleName));
				// A null flag array counts every prefab as both static and dynamic; only cars use
				// the flags below.
				objStatic.Add(data[i].isStatic == null || data[i].isStatic[j]);
				objDynamic.Add(data[i].isDynamic == null || data[i].isDynamic[j]);
			}

			// Extra textures (cars' drivers).
			extraTextures.AddRange(LoadTextures(bundle, data[i].extraTexNames, data[i].bundleName));

			// Unload(false) frees the bundle but keeps the loaded prefabs and textures for the
			// controllers.
			bundle.Unload(false);
		}

		// If no bundle yielded a prefab, nothing is handed on.
		if (objects.Count == 0)
			yield break;

		// Hand the content on.
		switch (contentType)
		{
		case ContentType.Plants:
			PlantsControllerBehaviour scrPlantsCB = PlantsControllerBehaviour.GetInstance();
			if (scrPlantsCB != null)
			{
				scrPlantsCB.StartMakingPlants(objects.ToArray(), textures.ToArray());
			}
			else
			{
				Debug.Log("ERROR: can't find plants_controller!");
			}
			break;

		case ContentType.Items:
			Debug.LogWarning("Items controller is not yet ready!");
			break;

		case ContentType.People:
			PeopleControllerBehaviour scrPeopleCB = PeopleControllerBehaviour.GetInstance();
			if (scrPeopleCB != null)
			{
				// People get every prefab for both static and dynamic use; the per-prefab flags
				// are not consulted.
				if (isStatic)
					scrPeopleCB.StartMakingStaticPeople(objects.ToArray(), textures.ToArray());
				if (isDynamic)
					scrPeopleCB.StartMakingDynamicPeople(objects.ToArray(), textures.ToArray());
			}
			else
			{
				Debug.Log("ERROR: can't find people_controller!");
			}
			break;

		case ContentType.Cars:
			CarsControllerBehaviour scrCCB = CarsControllerBehaviour.GetInstance();
			if (scrCCB != null)
			{
				if (isStatic)
				{
					GameObject[] cars;
					Texture[][] carsTextures;
					// Example: prefabs A, B, C with static flags true, false, true give cars {A,
					// C} and their two texture arrays.
					SelectObjects(objects, textures, objStatic, out cars, out carsTextures);
					if (cars.Length != 0)
						scrCCB.StartMakingStaticCars(cars, carsTextures);
				}
				if (isDynamic)
				{
					GameObject[] cars;
					Texture[][] carsTextures;
					SelectObjects(objects, textures, objDynamic, out cars, out carsTextures);
					if (cars.Length != 0)
						scrCCB.StartMakingDynamicCars(cars, carsTextures, extraTextures.ToArray());
				}
			}
			else
			{
				Debug.Log("ERROR: can't find cars_controller!");
			}
			break;
		}
	}

	// HELPERS.
	private int GetTypeNr(string type)
	{
		// Matching is case-sensitive. An unknown string returns -1, which every public method
		// treats as a no-op.
		switch (type)
		{
		case "PLANTS":
			return (int)ContentType.Plants;
		case "ITEMS":
			return (int)ContentType.Items;
		case "PEOPLE":
			return (int)ContentType.People;
		case "CARS":
			return (int)ContentType.Cars;
		default:
			Debug.LogError("Unknown additional content type '" + type + "'!");
			return -1;
		}
	}

	private Texture[] LoadTextures(AssetBundle bundle, string[] names, string bundleName)
	{
		List<Texture> tex = new List<Texture>();
		foreach (string n in names)
		{
			// Missing textures are dropped, so the result can be shorter than names.
			Texture t = bundle.Load(n, typeof(Texture2D)) as Texture;
			if (t != null)
			{
				tex.Add(t);
			}
			else
			{
				Debug.LogWarning("There's no '" + n + "' in '" + bundleName + "'!");
			}
		}
		return tex.ToArray();
	}

	private void SelectObjects(List<GameObject> objects, List<Texture[]> textures, List<bool> flags,
	                           out GameObject[] selObjects, out Texture[][] selTextures)
	{
		List<GameObject> o = new List<GameObject>();
		List<Texture[]> t = new List<Texture[]>();
		for (int i = 0; i < objects.Count; i++)
		{
			if (flags[i])
			{
				o.Add(objects[i]);
				t.Add(textures[i]);
			}
		}
		selObjects = o.ToArray();
		selTextures = t.ToArray();
	}
}
