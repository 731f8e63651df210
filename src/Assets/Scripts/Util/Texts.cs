/*
 * Keeps a static key-to-text table loaded from an XML TextAsset in Resources. Each child of the
 * document's last node supplies a KEY attribute and its inner text. Lookups search the two
 * parallel lists linearly, so on a duplicate key the first entry wins, and a missing key returns a
 * marker string instead of throwing.
 */
using System.Xml;
using UnityEngine;
using System.Collections;

public class Texts
{
    private static ArrayList keys;
    private static ArrayList texts;

    public static void InitTexts(string xmlName)
    {
        TextAsset textAsset = (TextAsset)Resources.Load(xmlName, typeof(TextAsset));

        XmlDocument doc = new XmlDocument();
        // With no resolver, external DTDs and entities are not fetched.
        doc.XmlResolver = null;
        doc.LoadXml(textAsset.text);

        // LastChild picks the root element even when an XML declaration precedes it.
        XmlNode root = doc.LastChild;

        keys = new ArrayList();
        texts = new ArrayList();

        if (root != null && root.ChildNodes.Count > 0)
            for (int i = 0; i < root.ChildNodes.Count; i++)
            {
                string key = root.ChildNodes[i].Attributes["KEY"].Value;
                string text = root.ChildNodes[i].InnerText;

                Add(key, text);
            }
        else
            Debug.LogWarning("XML data file with texts is empty!");
    }

    public static void Add(string key, string text)
    {
        keys.Add(key);
        texts.Add(text);	
    }

    public static string Get(string key)
    {
        int index = keys.IndexOf(key);
		
        if (index < 0)
		{
            return "!BAD_KEY:" + key + "!";
		}
		
        return (string)texts[index];
    }
	
    // @NOTE - allows to use int as key but IT WILL NOT BE PARSED!!!
    public static string Get(int key)
    {
        // The int is matched through its string form: 7 finds key "7" but not "07".
        int index = keys.IndexOf(key.ToString());
		
        if (index < 0)
		{
            return "!BAD_KEY:" + key + "!";
		}
		
        return (string)texts[index];
    }

    /// <summary>
    /// After this, Ready returns false and Get and Add throw until InitTexts runs again.
    /// </summary>
    public static void Reset()
    {
        keys.Clear();
        texts.Clear();
        keys = null;
        texts = null;
    }
	
    public static bool Ready()
    {
        return texts != null && texts.Count != 0;
    }
}
