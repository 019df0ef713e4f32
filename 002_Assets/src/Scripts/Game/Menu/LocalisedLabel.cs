/*
 * Shows the translation of a stored key on a tk2d text mesh, filling the text at Start and
 * whenever SetKey is called. Setting Key maps the value through the shared options table first,
 * but only SetKey refreshes the text.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class LocalisedLabel : MonoBehaviour {
    static string[] choicesArray;
    [SerializeField][HideInInspector] tk2dTextMesh label;
    [SerializeField][HideInInspector] int choiceIndex = 0;
    [SerializeField][HideInInspector] string key;
	static Language language = new Language();
	
	static List<string> choices = new List<string>();
	static Dictionary<string,string> options = new Dictionary<string, string>();
	
    public static List<string> GetChoices()
    {
        return choices;
    }

    public static string[] GetChoicesArray()
    {
        return choicesArray;
    }
    
    public int ChoiceIndex
    {
        get
        {
            // Gives the index of Key in the shared choices list, or −1 if it is absent; the setter
            // ignores its value.
            return choices.IndexOf(Key);
        }
        set
        {
        }
    }

	public static void InitChoices(){
	}
	
    public string Key
    {
        get
        {
            return key;
        }
        set
        {
            key = options.ContainsKey(value) ? options[value] : value;
            if (label == null)
                label = GetComponent<tk2dTextMesh>();
        }
    }
    
    void Start()
    {
        UpdateLabel();
    }

    public void SetKey(string newKey)
    {
        key = newKey;
        UpdateLabel();
    }

    void UpdateLabel()
    {
        if (key != null && label != null)
        {
             string translation = Language.Translate(key);
             label.text = translation;
             // maxChars is set to the translation's length so the mesh has room for every
             // character.
             label.maxChars = translation.Length;
        }
    }
}
