/*
 * Shows a screen-space label at this object's viewport position: a GUIText over a background
 * GUITexture. The label fades with camera distance, and linked Lines fade with it. Start
 * instantiates the two GUI prefabs and applies font and texture settings. Update runs each frame
 * while XML is loaded or text is set and the layer is in the active camera's culling mask. It
 * reads text from XML unless inspector text exists, sizes the background, computes alpha from the
 * visibility point and fade distances, and passes that alpha to the lines. TextGlobalSettings
 * copies overridden settings onto child Text components in Awake.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityScript.Lang;

[Serializable]
public class FadeDistance
{
	/// <summary>
	/// World-unit bounds on camera distance. A bound of zero or less is ignored.
	/// </summary>
	public float inner = 0.1f;
	public float outer = 100;
}

[Serializable]
public class Text : MonoBehaviour
{
	public TextAlignment alignment = TextAlignment.Center;
	public FadeDistance fadeDistance;
	public float fadeSpeed = 4;
	public int fontSize = 22;
	public FontStyle fontStyle = FontStyle.Normal;
	public bool hasTexture = true;
	public Line[] lines = new Line [0];
	public float offset;
	public string text = string.Empty;
	public Color textColor = new Color(1, 1, 1);
	public Color textureColor = new Color(0.27f, 0.27f, 0.27f, 0.21f);
	public Vector3 visibilityPoint;
	public bool visible = true;
	/// <summary>
	/// Indices into XML.node.children and then that child's children; the "text" attribute there
	/// supplies the label when no inspector text was given.
	/// </summary>
	public int XMLChildren1;
	public int XMLChildren2;
	public bool ignoreGlobalSettings;
	GameObject textObject;
	GUIText _guiText;
	GameObject textureObject;
	GUITexture _guiTexture;
	/// <summary>
	/// Set in Start when the inspector text is non-empty; it stops Update from replacing that text
	/// with the XML value.
	/// </summary>
	bool hasEditorText;
	string PREFAB_GUITEXT = "Prefabs/GUI Text/GUI Text";
	string PREFAB_GUITEXTURE = "Prefabs/GUI Text/GUI Texture";
	
	public virtual void Start()
	{
		textObject = (GameObject) Instantiate(Resources.Load(PREFAB_GUITEXT));
		_guiText = (GUIText) textObject.GetComponent(typeof(GUIText));
		_guiText.alignment = alignment;
		_guiText.fontSize = fontSize;
		_guiText.fontStyle = fontStyle;
		textureObject = (GameObject) Instantiate(Resources.Load(PREFAB_GUITEXTURE));
		_guiTexture = (GUITexture) textureObject.GetComponent(typeof(GUITexture));
		// Zero scale leaves pixelInset alone to define the background's size.
		_guiTexture.transform.localScale = Vector3.zero;
		_guiTexture.color = textureColor;
		textObject.layer = gameObject.layer;
		textObject.transform.parent = Utils.MainTemporary().transform;
		textureObject.layer = gameObject.layer;
		textureObject.transform.parent = Utils.MainTemporary().transform;
		textureObject.active = hasTexture;
		if (text != String.Empty) // If text is set in inspector
		{
			hasEditorText = true;
			// Turns a typed backslash-n in the inspector into a real line break.
			text = text.Replace("\\n", "\n");
		}
	}
	
	public virtual void Update()
	{
		if (XML.node != null || text != string.Empty) // If text is set from XML, or text is set in inspector
		{
			if ((Dispatcher.cameras.GetActiveCamera().cullingMask >> (gameObject.layer & 31) & 1) == 1)
			{
				// XML text is re-read every frame, so changes to the loaded node show up
				// immediately.
				if (!hasEditorText)
					text = (string) ((XMLNode) ((XMLNode) XML.node.children[XMLChildren1]).children[XMLChildren2]).attributes["text"];
				textureObject.active = hasTexture;
				Camera cam = Dispatcher.cameras.GetActiveCamera();
				// Viewport x and y run 0 to 1 across the screen; z is the distance in front of the
				// camera.
				Vector3 viewportPosition = cam.WorldToViewportPoint(transform.position); // Text position
				_guiText.transform.position = viewportPosition;
				_guiText.text = text;
				_guiText.material.color = textColor;
				_guiTexture.transform.position = _guiText.transform.position;
				// The background is the text rectangle grown 13 px wide and 3 px high, centred
				// with a small nudge. A 100x20 text gives a 113x23 inset at x -55.5, y -8.
				Rect r = _guiText.GetScreenRect();
				r.width += 13;
				r.height += 3;
				r.x = 0 - r.width * 0.5f + 1;
				r.y = 0 - r.height * 0.5f + 3.5f;
				_guiTexture.pixelInset = r;
				// visDistance is the camera's distance to the visibility point plus offset;
				// visDifference is the visibility point's length.
				float distance = Vector3.Distance(transform.position, cam.transform.position);
				float visDistance = Vector3.Distance(transform.position + visibilityPoint, cam.transform.position);
				float visDifference = Vector3.Distance(transform.position, transform.position + visibilityPoint);
				visDistance = visDistance + offset;
				Vector3 textLocalPosition = _guiText.transform.localPosition;
				// A negative distance as z makes nearer labels draw over farther ones. The
				// background sits 0.01 behind its own text.
				textLocalPosition.z = -distance;
				_guiText.transform.localPosition = textLocalPosition;
				Vector3 textureLocalPosition = _guiTexture.transform.localPosition;
				textureLocalPosition.z = -distance - 0.01f;
				_guiTexture.transform.localPosition = textureLocalPosition;
				float textAlpha = 0; float textureAlpha = 0;
				// A point behind the camera (z <= 0) gets zero alpha.
				if (viewportPosition.z > 0)
				{
					// Full alpha up to visDistance - visDifference, zero from visDistance, and a
					// clamped linear ramp between. With visDistance 12, visDifference 2 and
					// fadeSpeed 4, alpha is full up to 11.5 and reaches zero at 12. With a zero
					// visibility point and zero offset, the first branch always holds.
					if (distance <= visDistance - visDifference)
					{
						textAlpha = textColor.a;
						textureAlpha = textureColor.a;
					}
					else if (distance >= visDistance)
					{
						textAlpha = 0;
						textureAlpha = 0;
					}
					else
					{
						textAlpha = Mathf.Clamp(textColor.a / visDifference * (visDistance - distance) * fadeSpeed, 0, textColor.a);
						textureAlpha = Mathf.Clamp(textureColor.a / visDifference * (visDistance - distance) * fadeSpeed, 0, textureColor.a);
					}
					if (fadeDistance.inner > 0 || fadeDistance.outer > 0) // Don't fade if values are smaller than or equal to 0
					{
						// Fade-in spans 20% of inner and fade-out 40% of outer. With 0.1 and 100,
						// the label is hidden below 0.1 and above 100, fades in over 0.1 to 0.12,
						// and at 80 its alpha is halved.
						float innerTransitionDistance = fadeDistance.inner * 0.2f;
						float outerTransitionDistance = fadeDistance.outer * 0.4f;
						if ((fadeDistance.outer > 0 && distance > fadeDistance.outer) || (fadeDistance.inner > 0 && distance < fadeDistance.inner)) // Do not show text if further than outer distance or closer than inner distance
						{
							textAlpha = 0; textureAlpha = 0;
						}
						else if (distance > fadeDistance.inner && distance < fadeDistance.inner + innerTransitionDistance && fadeDistance.inner > 0) // Transition text in from inner distance
						{
							textAlpha = textAlpha / innerTransitionDistance * (distance - fadeDistance.inner);
							textureAlpha = textureAlpha / innerTransitionDistance * (distance - fadeDistance.inner);
						}
						else if (distance < fadeDistance.outer && distance > fadeDistance.outer - outerTransitionDistance && fadeDistance.outer > 0) // Transition text out at outer distance
						{
							textAlpha = textAlpha / outerTransitionDistance * (fadeDistance.outer - distance);
							textureAlpha = textureAlpha / outerTransitionDistance * (fadeDistance.outer - distance);
						}
					}
				}
				else
				{
					textAlpha = 0;
					textureAlpha = 0;
				}
				// Only alpha is replaced here; the RGB came from textColor earlier.
				Color textMaterialColor = _guiText.material.color;
				textMaterialColor.a = textAlpha;
				_guiText.material.color = textMaterialColor;
				Color guiTextureColor = _guiTexture.color;
				guiTextureColor.a = textureAlpha;
				_guiTexture.color = guiTextureColor;
				// Applied after alpha, so visible false hides the label whatever its alpha.
				SetVisible(visible);
				// Lines receive the text alpha; SetSymbolAlpha further multiplies it by each end's
				// colour alpha.
				for (int i = 0; i < lines.Length; i++) // Fade lines along with text
				{
					if (lines[i])
					{
						lines[i].SetLineAlpha(textAlpha);
						lines[i].SetSymbolAlpha(textAlpha);
					}
				}
			}
			else
				SetVisible(false);
		}
		else
			SetVisible(false);
	}

	/// <summary>
	/// Toggles components rather than GameObjects, so Update keeps running while hidden.
	/// </summary>
	private void SetVisible(bool textVisible)
	{
		_guiText.enabled = textVisible;
		_guiTexture.enabled = textVisible;
	}

	public virtual void OnDrawGizmos()
	{
		Gizmos.DrawIcon(transform.position, "Gizmo Text Object");
	}

	public virtual void OnDrawGizmosSelected()
	{
		// A non-zero visibility point is drawn in the editor as a magenta line with an icon.
		if (visibilityPoint != Vector3.zero)
		{
			Gizmos.color = new Color(1, 0.2f, 1);
			Gizmos.DrawLine(transform.position, transform.position + visibilityPoint);
			Gizmos.DrawIcon(transform.position + visibilityPoint, "Gizmo Visibility Point");
		}
	}
}


/// <summary>
/// Each setting class pairs a value with an override flag. TextGlobalSettings copies the value only
/// when the flag is true.
/// </summary>
[Serializable]
public class TextSettingAlignment
{
	public bool overrideProperty;
	public TextAlignment alignment = TextAlignment.Center;
}

[Serializable]
public class TextSettingFadeDistance
{
	public bool overrideProperty;
	public FadeDistance fadeDistance;
}

[Serializable]
public class TextSettingFadeSpeed
{
	public bool overrideProperty;
	public float fadeSpeed = 4;
}

[Serializable]
public class TextSettingFontSize
{
	public bool overrideProperty;
	public int fontSize = 22;
}

[Serializable]
public class TextSettingFontStyle
{
	public bool overrideProperty;
	public FontStyle fontStyle = FontStyle.Normal;
}

[Serializable]
public class TextSettingHasTexture
{
	public bool overrideProperty;
	public bool hasTexture = true;
}

[Serializable]
public class TextSettingTextColor
{
	public bool overrideProperty;
	public Color textColor = new Color(1, 1, 1);
}

[Serializable]
public class TextSettingTextureColor
{
	public bool overrideProperty;
	public Color textureColor = new Color(0.27f, 0.27f, 0.27f, 0.21f);
}

[Serializable]
public class TextSettingVisible
{
	public bool overrideProperty;
	public bool visible = true;
}

[Serializable]
public class TextGlobalSettings : MonoBehaviour
{
	public TextSettingAlignment alignment;
	public TextSettingFadeDistance fadeDistance;
	public TextSettingFadeSpeed fadeSpeed;
	public TextSettingFontSize fontSize;
	public TextSettingFontStyle fontStyle;
	public TextSettingHasTexture hasTexture;
	public TextSettingTextColor textColor;
	public TextSettingTextureColor textureColor;
	public TextSettingVisible visible;
	
	public virtual void Awake()
	{
		// Includes Text components on this GameObject itself. Texts with ignoreGlobalSettings keep
		// their own values.
		Component[] texts = GetComponentsInChildren(typeof(Text));
		foreach (Text text in texts)
		{
			if (text && !text.ignoreGlobalSettings)
			{
				if (alignment.overrideProperty)
					text.alignment = alignment.alignment;
				if (fadeDistance.overrideProperty)
					text.fadeDistance = fadeDistance.fadeDistance;
				if (fadeSpeed.overrideProperty)
					text.fadeSpeed = fadeSpeed.fadeSpeed;
				if (fontSize.overrideProperty)
					text.fontSize = fontSize.fontSize;
				if (fontStyle.overrideProperty)
					text.fontStyle = fontStyle.fontStyle;
				if (hasTexture.overrideProperty)
					text.hasTexture = hasTexture.hasTexture;
				if (textColor.overrideProperty)
					text.textColor = textColor.textColor;
				if (textureColor.overrideProperty)
					text.textureColor = textureColor.textureColor;
				if (visible.overrideProperty)
					text.visible = visible.visible;
			}
		}
	}	
}
