/*
 * Draws a two-point line from this object (the peak) to a base object, with an optional cone or
 * disc symbol at each end. Each frame it rescales the line's width, symbol sizes and end offsets
 * with distance from the active camera. Start builds the LineRenderer material and the symbol
 * objects from the peak and base settings. Update recomputes everything for the active camera, and
 * hides the line and symbols when this object's layer is outside that camera's culling mask.
 * LineGlobalSettings copies overridden values onto child Lines in Awake, ahead of the Start that
 * reads them for objects present at scene load; SetLineAlpha and SetSymbolAlpha let other
 * components fade the line.
 */
using System;
using UnityEngine;

[Serializable]
[RequireComponent(typeof(LineRenderer))]
public class Line : MonoBehaviour
{
	public LineBase @base;
	public LinePeak peak;
	public Color materialTintColor = new Color(0.5f, 0.5f, 0.5f);
	public bool visible = true;
	public bool ignoreGlobalSettings;
	LineRenderer LineRenderer;
	GameObject PeakSymbolObject;
	/// <summary>
	/// Symbol scales captured at Start. Update multiplies them by distance * 0.1, so a symbol shows
	/// its configured scale at 10 units from the camera.
	/// </summary>
	Vector3 PeakOrigScale = new Vector3(0, 0, 0);
	GameObject BaseSymbolObject;
	Vector3 BaseOrigScale = new Vector3(0, 0, 0);
	string PREFAB_CONE = "Prefabs/GUI Text/GUI Line Cone";
	string PREFAB_DISC = "Prefabs/GUI Text/GUI Line Disc";
	string SHADER = "Particles/Alpha Blended";
	string TINTCOLOR = "_TintColor";
	/// <summary>
	/// Camera distances recorded when the active camera changes. Offsets are scaled by current
	/// distance over recorded distance: offset 0.5, recorded 10, now 20 gives an effective offset
	/// of 1.0.
	/// </summary>
	float BaseOrigDistance;
	float PeakOrigDistance;
	/// <summary>
	/// Last camera seen by Update, used to detect a camera switch.
	/// </summary>
	Camera CurrCam;
	
	public virtual void Start()
	{
		LineRenderer = (LineRenderer) GetComponent(typeof(LineRenderer));
		LineRenderer.castShadows = false;
		LineRenderer.receiveShadows = false;
		LineRenderer.useWorldSpace = true;
		// The tint set here is the colour whose alpha SetLineAlpha later rewrites.
		LineRenderer.material = new Material(Shader.Find(SHADER));
		LineRenderer.material.SetColor(TINTCOLOR, materialTintColor);
		if (peak.symbol == PeakSymbol.Cone)
			PeakSymbolObject = (GameObject) Instantiate(Resources.Load(PREFAB_CONE));
		else if (peak.symbol == PeakSymbol.Disc)
			PeakSymbolObject = (GameObject) Instantiate(Resources.Load(PREFAB_DISC));
		if (PeakSymbolObject)
		{
			// Symbols share this object's layer so the culling-mask test in Update applies to them
			// as well.
			PeakSymbolObject.transform.parent = Utils.MainTemporary().transform;
			PeakSymbolObject.layer = gameObject.layer;
			PeakSymbolObject.transform.position = transform.position;
			if (@base.@object)
				PeakSymbolObject.transform.LookAt(@base.@object.transform.position);
			PeakSymbolObject.transform.localScale = peak.symbolScale;
			PeakSymbolObject.renderer.material = new Material(Shader.Find(SHADER));
			// Symbol tint is the end colour multiplied component-wise by the material tint.
			PeakSymbolObject.renderer.material.SetColor(TINTCOLOR, peak.color * materialTintColor);
			PeakOrigScale = PeakSymbolObject.transform.localScale;
		}
		if (@base.symbol == PeakSymbol.Cone)
			BaseSymbolObject = (GameObject) Instantiate(Resources.Load(PREFAB_CONE));
		else if (@base.symbol == PeakSymbol.Disc)
			BaseSymbolObject = (GameObject) Instantiate(Resources.Load(PREFAB_DISC));
		// The base symbol is positioned, aimed at the peak and tinted only when a base object
		// exists.
		if (BaseSymbolObject && @base.@object)
		{
			BaseSymbolObject.transform.parent = Utils.MainTemporary().transform;
			BaseSymbolObject.layer = gameObject.layer;
			BaseSymbolObject.transform.position = @base.@object.transform.position;
			BaseSymbolObject.transform.LookAt(transform.position);
			BaseSymbolObject.transform.localScale = @base.symbolScale;
			BaseSymbolObject.renderer.material = new Material(Shader.Find(SHADER));
			BaseSymbolObject.renderer.material.SetColor(TINTCOLOR, @base.color * materialTintColor);
			BaseOrigScale = BaseSymbolObject.transform.localScale;
		}
		if (LineRenderer && @base.@object)
		{
			// The peak is vertex 0 and the base vertex 1; colours run from the peak colour to the
			// base colour.
			LineRenderer.SetVertexCount(2);
			LineRenderer.SetPosition(0, transform.position);
			LineRenderer.SetPosition(1, @base.@object.transform.position);
			LineRenderer.SetWidth(0, peak.lineWidth);
			LineRenderer.SetWidth(1, @base.lineWidth);
			LineRenderer.SetColors(peak.color, @base.color);
		}
	}
	
	public virtual void Update()
	{
		Camera cam = Dispatcher.cameras.GetActiveCamera();
		// Shifts the culling mask right by the layer (0 to 31) and tests the lowest bit, so for
		// layer 8 bit 8 decides. Drawing also needs a base object.
		if (LineRenderer && @base.@object && (cam.cullingMask >> (gameObject.layer & 31) & 1) == 1)
		{
			float peakDistance = Vector3.Distance(cam.transform.position, transform.position);
			float baseDistance = Vector3.Distance(cam.transform.position, @base.@object.transform.position);
			// Recording distances on a switch makes the offset ratio 1 at that moment, so the new
			// camera starts from the configured offsets.
			if (CurrCam != cam)
			{
				CurrCam = cam;
				PeakOrigDistance = peakDistance;
				BaseOrigDistance = baseDistance;
			}
			// A positive offset pushes each end away from the other end. Peak at the origin, base
			// at (10,0,0), offset 1 gives a peak point of (-1,0,0).
			Vector3 peakPosition = OffsetVector(transform.position, @base.@object.transform.position, peak.offset * peakDistance / PeakOrigDistance);
			Vector3 basePosition = OffsetVector(@base.@object.transform.position, transform.position, @base.offset * baseDistance / BaseOrigDistance);
			LineRenderer.SetPosition(0, peakPosition); // Set endpoints
			LineRenderer.SetPosition(1, basePosition);
			// At distance 10 the width equals lineWidth; lineWidth 0.02 seen from 50 units becomes
			// 0.1.
			LineRenderer.SetWidth(peakDistance * peak.lineWidth * 0.1f, baseDistance * @base.lineWidth * 0.1f); // Scale line width with distance
			if (PeakSymbolObject) // Position peak symbol
			{
				PeakSymbolObject.transform.position = peakPosition;
				PeakSymbolObject.transform.localScale = PeakOrigScale * peakDistance * 0.1f;
			}
			if (BaseSymbolObject) // Position base symbol
			{
				BaseSymbolObject.transform.position = basePosition;
				BaseSymbolObject.transform.localScale = BaseOrigScale * baseDistance * 0.1f;
			}
			// The visible flag applies only while the line passes the camera test; otherwise it is
			// forced hidden.
			SetVisible(visible);
		}
		else
			SetVisible(false);
	}
	
	/// <summary>
	/// Uses this object's renderer, the required LineRenderer, and changes only the tint's alpha. A
	/// material without _TintColor is left untouched. Text calls this every frame with its own
	/// alpha.
	/// </summary>
	public virtual void SetLineAlpha(float alpha)
	{
		if (renderer.material.HasProperty(TINTCOLOR)) {
			Color temp = renderer.material.GetColor(TINTCOLOR);
			temp.a = alpha;
			renderer.material.SetColor(TINTCOLOR, temp);
		}
	}
	
	/// <summary>
	/// The given alpha is multiplied by each end's colour alpha, so passing 1 restores the
	/// configured opacity. The base symbol is faded only while a base object exists.
	/// </summary>
	public virtual void SetSymbolAlpha(float alpha)
	{
		Color temp = new Color();
		if (PeakSymbolObject)
		{
			temp = PeakSymbolObject.renderer.material.GetColor(TINTCOLOR);
			temp.a = alpha * peak.color.a;
			PeakSymbolObject.renderer.material.SetColor(TINTCOLOR, temp);
		}
		if (BaseSymbolObject && @base.@object)
		{
			temp = BaseSymbolObject.renderer.material.GetColor(TINTCOLOR);
			temp.a = alpha * @base.color.a;
			BaseSymbolObject.renderer.material.SetColor(TINTCOLOR, temp);
		}
	}
	
	/// <summary>
	/// Moves v1 along the v2-to-v1 direction by offset units. A zero offset returns v1 unchanged.
	/// </summary>
	private Vector3 OffsetVector(Vector3 v1, Vector3 v2, float offset)
	{
		if (offset != 0)
		{
			Vector3 direction = v2 - v1;
			Vector3 newVector = v1 + direction.normalized * -offset;
			return newVector;
		}
		else 
		{
			return v1;
		}
	}
	
	/// <summary>
	/// Toggles renderers rather than GameObjects, so Update keeps running while hidden.
	/// </summary>
	private void SetVisible(bool lineVisible)
	{
		LineRenderer.enabled = lineVisible;
		if (PeakSymbolObject)
			PeakSymbolObject.renderer.enabled = lineVisible;
		if (BaseSymbolObject)
			BaseSymbolObject.renderer.enabled = lineVisible;
	}

	public virtual void OnDrawGizmos()
	{
		Gizmos.DrawIcon(transform.position, "Gizmo Line Object");
	}

	public virtual void OnDrawGizmosSelected()
	{
		// In the editor, a selected line draws a black line to its base object.
		if (@base != null && @base.@object)
		{
			Gizmos.color = new Color(0, 0, 0);
			Gizmos.DrawLine(transform.position, @base.@object.transform.position);
		}
	}
}


/// <summary>
/// Each setting class pairs a value with an override flag. LineGlobalSettings copies the value only
/// when the flag is true.
/// </summary>
[Serializable]
public class LineColor
{
	public bool overrideProperty;
	public Color color = new Color(0, 0, 0);
}

[Serializable]
public class LineWidth
{
	public bool overrideProperty;
	public float lineWidth = 0.02f;
}

[Serializable]
public class LineSymbol
{
	public bool overrideProperty;
	public PeakSymbol symbol = PeakSymbol.None;
}

[Serializable]
public class LineSymbolScale
{
	public bool overrideProperty;
	public Vector3 symbolScale = new Vector3(1, 1, 1);
}

[Serializable]
public class LineSettingMaterialTintColor
{
	public bool overrideProperty;
	public Color materialTintColor = new Color(0.5f, 0.5f, 0.5f);
}

[Serializable]
public class LineSettingVisible
{
	public bool overrideProperty;
	public bool visible = true;
}

[Serializable]
public class LineGlobalSettings : MonoBehaviour
{
	public LineColor baseColor;
	public LineWidth baseLineWidth;
	public LineSymbol baseSymbol;
	public LineSymbolScale baseSymbolScale;
	public LineColor peakColor;
	public LineWidth peakLineWidth;
	public LineSymbol peakSymbol;
	public LineSymbolScale peakSymbolScale;
	public LineSettingMaterialTintColor materialTintColor;
	public LineSettingVisible visible;
	
	public virtual void Awake()
	{
		// GetComponentsInChildren also includes Line components on this GameObject itself.
		Component[] lines = GetComponentsInChildren(typeof(Line));
		foreach (Line line in lines)
		{
			// A line with ignoreGlobalSettings keeps all of its own values.
			if (line && !line.ignoreGlobalSettings)
			{
				if (baseColor.overrideProperty)
					line.@base.color = baseColor.color;
				if (baseLineWidth.overrideProperty)
					line.@base.lineWidth = baseLineWidth.lineWidth;
				if (baseSymbol.overrideProperty)
					line.@base.symbol = baseSymbol.symbol;
				if (baseSymbolScale.overrideProperty)
					line.@base.symbolScale = baseSymbolScale.symbolScale;
				if (peakColor.overrideProperty)
					line.peak.color = peakColor.color;
				if (peakLineWidth.overrideProperty)
					line.peak.lineWidth = peakLineWidth.lineWidth;
				if (peakSymbol.overrideProperty)
					line.peak.symbol = peakSymbol.symbol;
				if (peakSymbolScale.overrideProperty)
					line.peak.symbolScale = peakSymbolScale.symbolScale;
				if (materialTintColor.overrideProperty)
					line.materialTintColor = materialTintColor.materialTintColor;
				if (visible.overrideProperty)
					line.visible = visible.visible;
			}
		}
	}	
}
