/*
 * Serializable line style settings: color, width, offset, target object, peak symbol and symbol
 * scale.
 */
using System;
using UnityEngine;

[Serializable]
public class LineBase
{
	public Color color = new Color (0, 0, 0);
	public float lineWidth = 0.02f;
	public float offset;
	public GameObject @object;
	public PeakSymbol symbol = PeakSymbol.None;
	public Vector3 symbolScale = new Vector3 (1, 1, 1);
}
