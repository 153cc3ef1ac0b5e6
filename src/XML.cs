/*
 * Loads an XML document into a static root node shared by every instance, from a Resources text
 * asset or from a URL. loaded becomes true once node holds a parsed document. The static helpers
 * shuffle a node's children or pick random ones. GetRandomNodesNoRepeat keeps the indices it
 * picked in a static list, so the next call tries to avoid them until ClearLastNodeNumbers empties
 * it.
 */
using System;
using Boo.Lang.Runtime;
using System.Collections;
using UnityEngine;
using UnityScript.Lang;

[Serializable]
public class XML : MonoBehaviour
{
	public string resourceName;

	public string URL;

	public XMLLoadFrom LoadFrom;

	public static XMLNode node;

	public static bool loaded;

	public XML()
	{
		resourceName = string.Empty;
		URL = string.Empty;
		LoadFrom = XMLLoadFrom.Resources;
	}

	private static UnityScript.Lang.Array lastNodeNumbers = new UnityScript.Lang.Array();

	public virtual void Load()
	{
		// The old root's children are emptied before it is dropped, so code still holding that
		// node sees no children.
		if (node != null)
		{
			node.children.length = 0;
			node = null;
			loaded = false;
		}
		// If LoadFrom is Resources but the name is empty, control reaches the else branch and
		// returns there, since LoadFrom is not URL.
		if (LoadFrom == XMLLoadFrom.Resources && resourceName != string.Empty)
		{
			LoadXMLFromResources(resourceName);
		}
		else
		{
			if (LoadFrom != XMLLoadFrom.URL)
			{
				return;
			}
			if (URL == string.Empty)
			{
				return;
			}
			// The URL load finishes on a later frame, so loaded stays false until the download
			// succeeds.
			StartCoroutine_Auto(LoadXMLFromWWW(URL));
		}
	}

	private void LoadXMLFromResources(string resName)
	{
		UnityEngine.TextAsset textAsset = (UnityEngine.TextAsset)UnityEngine.Resources.Load(resName);
		// If the asset is not found, node stays null and loaded stays false.
		if (textAsset)
		{
			XMLReader reader = new XMLReader();
			node = reader.read(textAsset.text);
			loaded = true;
		}
	}

	private IEnumerator LoadXMLFromWWW(string url)
	{
		UnityEngine.WWW www = new UnityEngine.WWW(Utils.GetAbsolutePath(url));
		yield return www;
		if (www.error == null)
		{
			XMLReader parser = new XMLReader();
			node = parser.read(www.text);
			loaded = true;
		}
	}

	/// <summary>
	/// Performs count random swaps in place; a draw that picks the same index twice is skipped, so
	/// fewer swaps than count can happen.
	/// </summary>
	public static void BlendNodeChildren(XMLNode node, int count)
	{
		XMLNode temp = null;
		int i = 0;
		while (i < count)
		{
			int first = UnityEngine.Random.Range(0, node.children.length);
			int second = UnityEngine.Random.Range(0, node.children.length);
			if (first != second)
			{
				temp = (XMLNode)node.children[first];
				node.children[first] = node.children[second];
				node.children[second] = temp;
			}
			i++;
		}
	}

	/// <summary>
	/// Picks count distinct children in random order by redrawing until the index is unused; count
	/// is capped at the child count, so an empty node yields an empty result. The new node's
	/// children are the original child objects.
	/// </summary>
	public static XMLNode GetRandomNodes(XMLNode baseNode, int count)
	{
		XMLNode result = new XMLNode();
		UnityScript.Lang.Array picked = new UnityScript.Lang.Array();
		if (count > baseNode.children.length)
		{
			count = baseNode.children.length;
		}
		int i = 0;
		while (i < count)
		{
			int index = UnityEngine.Random.Range(0, baseNode.children.length);
			while (RuntimeServices.op_Member(index, picked))
			{
				index = UnityEngine.Random.Range(0, baseNode.children.length);
			}
			result.children.Push(baseNode.children[index]);
			picked.Push(index);
			i++;
		}
		return result;
	}

	public static XMLNode GetRandomNodesNoRepeat(XMLNode baseNode, int count)
	{
		XMLNode result = new XMLNode();
		UnityScript.Lang.Array picked = new UnityScript.Lang.Array();
		// Each pick first tries up to 25 draws to avoid both this call's picks and the previous
		// call's. After that it only avoids this call's picks. With 5 children, 3 picked last time
		// and count 4, at most 2 picks can avoid the last call. Indices are compared by number,
		// whatever node they came from.
		int maxAttempts = 25;
		if (count > baseNode.children.length)
		{
			count = baseNode.children.length;
		}
		int i = 0;
		while (i < count)
		{
			int index = UnityEngine.Random.Range(0, baseNode.children.length);
			int attempts = 0;
			while ((RuntimeServices.op_Member(index, picked) || RuntimeServices.op_Member(index, lastNodeNumbers)) && attempts < maxAttempts)
			{
				index = UnityEngine.Random.Range(0, baseNode.children.length);
				attempts++;
			}
			if (attempts >= maxAttempts)
			{
				while (RuntimeServices.op_Member(index, picked))
				{
					index = UnityEngine.Random.Range(0, baseNode.children.length);
				}
			}
			result.children.Push(baseNode.children[index]);
			picked.Push(index);
			i++;
		}
		CopyNodeNumbersToLastNodeNumbers(picked);
		return result;
	}

	/// <summary>
	/// Copies the values into the static list, so lastNodeNumbers does not share the caller's
	/// array.
	/// </summary>
	private static void CopyNodeNumbersToLastNodeNumbers(UnityScript.Lang.Array numbers)
	{
		lastNodeNumbers.Clear();
		int i = 0;
		while (i < numbers.length)
		{
			lastNodeNumbers.Push(numbers[i]);
			i++;
		}
	}

	public static void ClearLastNodeNumbers()
	{
		lastNodeNumbers.Clear();
	}

	public virtual void Main()
	{
	}
}
