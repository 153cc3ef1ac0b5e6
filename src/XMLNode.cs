/*
 * Plain tree node for XML data: a tag name (default "NONE"), a parent link, a child list and an
 * attribute hash.
 */
using System;
using Boo.Lang;

using UnityScript.Lang;
using Array = UnityScript.Lang.Array;

[Serializable]
public class XMLNode
{
	public string tagName;
	public XMLNode parentNode;	
	public Array children;
	public Hash attributes;
	
	public XMLNode()
	{
		tagName = "NONE";
		parentNode = null;
		children = new Array();
		attributes = new Hash();
	}
}
