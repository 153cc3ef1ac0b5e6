using System;
using System.Xml;

/// <summary>
/// Turns XML text into an XMLNode tree. The node returned holds the document's top-level elements
/// in children; each element keeps its tag, its parent, its attributes and its child elements in
/// document order.
/// </summary>
[Serializable]
public class XMLReader
{
	public virtual XMLNode read(string text)
	{
		XmlDocument document = new XmlDocument();
		document.LoadXml(text);
		XMLNode node = new XMLNode();
		ReadChildren(document, node);
		return node;
	}

	private void ReadChildren(XmlNode source, XMLNode node)
	{
		foreach (XmlNode child in source.ChildNodes)
		{
			if (child.NodeType != XmlNodeType.Element)
				continue;
			XMLNode element = new XMLNode();
			element.tagName = child.Name;
			element.parentNode = node;
			foreach (XmlAttribute attribute in child.Attributes)
				element.attributes[attribute.Name] = attribute.Value;
			ReadChildren(child, element);
			node.children.Push(element);
		}
	}
}
