/*
 * Shared helpers for name lookup, colour conversion, asset paths and fixed scene objects.
 * GetNameFindMode turns a leading or trailing '*' into a match mode and IsMatch applies it.
 * GetObjectComponents uses both to collect components by pattern, or by exact name with an
 * optional '@' prefix that includes children. Other classes reach the audio, control and temporary
 * objects through the fixed names below.
 */
using System;
using Boo.Lang;

using UnityEngine;
using UnityScript.Lang;
using Array = UnityScript.Lang.Array;

[Serializable]
public class RGBColor
{
	public int r;
	public int g;
	public int b;
}

[Serializable]
public class Utils : MonoBehaviour
{
	public static string	MAIN_TEMPORARY = "Main Temporary";	
	public static string	MAIN_CONTROL = "Main Control";	
	public static string	MAIN_AUDIO_LISTENER = "Main Audio Listener";	
	private static string 	ALLCHILD_MARK = "@";
	private static string 	ASTERISK_MARK = "*";

	/// <summary>
	/// Measures the length after trimming, so a blank name counts as empty for callers that return
	/// early on 0.
	/// </summary>
	public static int GetStrLength(string str)
	{
		str = str.Trim();
		return str.Length;
	}

	//0 - all
	//1 - equal
	//2 - endswith
	//3 - beginswith
	//4 - contains
	public static int GetNameFindMode(string str)
	{
		int mode = 1; //По умолчанию
		int length = str.Length;
		if (length == 0)
			return mode;

		// Examples: "*" → 0, "Door" → 1, "*Door" → 2, "Door*" → 3, "*Door*" → 4.
		if (str == ASTERISK_MARK) 
			mode = 0;
		else if ((str.Substring(0, 1) != ASTERISK_MARK) && (str.Substring(length - 1) != ASTERISK_MARK))  
			mode = 1;
		else if ((str.Substring(0, 1) == ASTERISK_MARK) && (str.Substring(length - 1) != ASTERISK_MARK))  
			mode = 2;
		else if ((str.Substring(0, 1) != ASTERISK_MARK) && (str.Substring(length - 1) == ASTERISK_MARK))  
			mode = 3;
		else if ((str.Substring(0, 1) == ASTERISK_MARK) && (str.Substring(length - 1) == ASTERISK_MARK))  
			mode = 4;
		
		return mode;
	}

	public static bool IsMatch(string str, string expression, bool caseSensitive)
	{
		bool flag = false;
		
		str = str.Trim();
		expression = expression.Trim();
		
		if(!caseSensitive)
		{
			str = str.ToLower();
			expression = expression.ToLower();
		}

		// The mode is read before the asterisks are removed; after removal "*door*" is searched as
		// "door", and mode 3 means the match starts at index 0.
		int mode = Utils.GetNameFindMode(expression);
		expression = expression.Replace("*", string.Empty);
		switch (mode)
		{
			case 0: flag = true; break;
			case 1: flag = (str == expression); break;
			case 2: flag = str.EndsWith(expression); break;
			case 3: flag = str.IndexOf(expression) == 0; break;
			case 4: flag = str.IndexOf(expression) >= 0; break;
		}
		
		return flag;
	}

	public static string RGBToHex(float r, float g, float b)
	{
		var rInt = (int) Mathf.Round(r);
		var gInt = (int) Mathf.Round(g);
		var bInt = (int) Mathf.Round(b);
		// Inputs are expected in the range 0–255: RGBToHex(255, 128, 0) gives 16744448, written as
		// "#ff8000".
		int color = bInt + (gInt * 256) + (rInt * 256 * 256);
		return "#" + string.Format("{0:x6}", color);
	}

	public static RGBColor HexToRGB(string hexColor)
	{
		// The inverse of RGBToHex: "#ff8000" and "ff8000" both give 255, 128, 0.
		int color = Convert.ToInt32(hexColor.Trim().TrimStart('#'), 16);
		var rgb = new RGBColor();
		rgb.r = (color >> 16) & 255;
		rgb.g = (color >> 8) & 255;
		rgb.b = color & 255;
		return rgb;
	}

	public static bool ApplyToAllChild(string objectName)
	{
		bool flag = false;
		
		if (GetStrLength(objectName) == 0)  
			return flag;

		if (objectName.Substring(0, 1) == ALLCHILD_MARK) 
			flag = true;

		return flag;
	}

	public static Component[] GetObjectComponents(string objectName, Type type)
	{
		Component[] components = new Component[0];

		GameObject gameObject = null;
		// A pattern searches all active components of the type and keeps those whose object name
		// matches, ignoring case. An exact name goes through GameObject.Find, which returns one
		// object. No match leaves an empty array, not null.
		if (GetNameFindMode(objectName) != 1)
		{
			var comps = new Array();
			foreach (Component o in UnityEngine.Object.FindObjectsOfType(type))
			{
				if (IsMatch(o.name, objectName, false))
					comps.Push(o);
			}
			components = (Component[]) comps.ToBuiltin(typeof(Component));
		}
		else
		{
			if (ApplyToAllChild(objectName)) 
			{
				// Every '@' is removed, then the components of the named object and of its
				// descendants are returned.
				objectName = objectName.Replace(ALLCHILD_MARK, string.Empty);
				gameObject = GameObject.Find(objectName);
				if (gameObject) 
					components = gameObject.GetComponentsInChildren(type);
			}
			else
			{
				gameObject = GameObject.Find(objectName);
				if(gameObject) 
					components = gameObject.GetComponents(type);
			}
		}
		
		return components;
	}

	public static Component GetObjectComponent(string objectName, Type type)
	{
		Component component = null;
		
		// Strips '@' but treats the rest as an exact name, returning only the first component of
		// that type, or null.
		objectName = objectName.Replace(ALLCHILD_MARK, string.Empty);		
		var gameObject = GameObject.Find(objectName);
		if (gameObject)
			component = gameObject.GetComponent(type);
		
		return component;
	}

	public static string GetAbsolutePath(string url)
	{
		var path = string.Empty;
		//http://docs.unity3d.com/Documentation/ScriptReference/Application-platform.html	
		
		if (Application.platform == RuntimePlatform.WindowsEditor)
			path = "file://" + Application.dataPath + "/HtmlData/" + url;
		else if (Application.platform == RuntimePlatform.WindowsPlayer)  
			path = "file://" + Application.dataPath + "/" + url;
		else if (Application.platform == RuntimePlatform.WindowsWebPlayer || Application.platform == RuntimePlatform.OSXWebPlayer) 
		{
			if ((url.IndexOf("http://")) != 0 )
				path = Application.dataPath + "/" + url;
			else 
				path = url;
		}
		else //Пока для остальных платформ ставим такую схему
			path = "file://" + Application.dataPath + "/" + url;
		
		return path;
	}

	public static GameObject MainTemporary()
	{
		// The object is created on demand, so this never returns null, unlike MainControl and
		// MainAudioListener.
		GameObject gameObject = GameObject.Find(MAIN_TEMPORARY);
		if (!gameObject)
			gameObject = new GameObject(MAIN_TEMPORARY);
		return gameObject;
	}

	public static GameObject MainControl()
		=> GameObject.Find(MAIN_CONTROL);

	public static GameObject MainAudioListener()
		=> GameObject.Find(MAIN_AUDIO_LISTENER);

	public virtual void Main() {}
}
