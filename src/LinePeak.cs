/*
 * Serializable line style for peaks: color, width, offset, peak symbol and symbol scale.
 */
using System;
using UnityEngine;

[Serializable]
public class LinePeak
{
	public Color color = new Color (0, 0, 0);
	public float lineWidth = 0.02f;
	public float offset;
	public PeakSymbol symbol = PeakSymbol.None;
	public Vector3 symbolScale = new Vector3 (1, 1, 1);
}
