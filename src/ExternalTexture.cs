/*
 * Load is a coroutine that replaces the main texture of each textured child renderer with an image
 * downloaded from textureURL. While the download runs, those renderers are switched to a
 * transparent shader with alpha 0 so they are hidden. On success one ARGB32 texture, sized like
 * the first textured renderer's current texture, is shared by all of them, and the named shader
 * and full alpha are restored. After a failed download the renderers stay hidden.
 */
using System;
using System.Collections;
using UnityEngine;

[Serializable]
public class ExternalTexture : MonoBehaviour
{
	public bool generateMipMaps;

	public float mipMapBias;

	public string textureURL;

	private Texture2D texture;

	public ExternalTexture()
	{
		textureURL = string.Empty;
	}

	public virtual IEnumerator Load()
	{
		Shader origShader = Shader.Find("QUANOVEX/TextShader");
		Shader tempShader = Shader.Find("Transparent/Diffuse");
		// A blank or whitespace-only URL leaves every renderer untouched.
		if (textureURL.Trim() != string.Empty)
		{
			Component[] renderers = GetComponentsInChildren(typeof(Renderer));
			for (int i = 0; i < renderers.Length; i++)
			{
				Renderer renderer = (Renderer)renderers[i];
				if (renderer && renderer.material && renderer.material.mainTexture)
				{
					renderer.material.shader = tempShader;
					Color color = renderer.material.color;
					color.a = 0f;
					renderer.material.color = color;
				}
			}
			WWW www = new WWW(Utils.GetAbsolutePath(textureURL));
			yield return www;
			if (www.error == null)
			{
				for (int j = 0; j < renderers.Length; j++)
				{
					Renderer renderer = (Renderer)renderers[j];
					if (renderer && renderer.material && renderer.material.mainTexture)
					{
						// The texture is created once and kept in the field, so later calls and
						// later renderers reuse the same object.
						if (!texture)
						{
							texture = new Texture2D(renderer.material.mainTexture.width, renderer.material.mainTexture.height, TextureFormat.ARGB32, generateMipMaps);
							if (generateMipMaps)
							{
								texture.mipMapBias = mipMapBias;
							}
						}
						renderer.material.mainTexture = texture;
						www.LoadImageIntoTexture((Texture2D)renderer.material.mainTexture);
						renderer.material.shader = origShader;
						Color color = renderer.material.color;
						color.a = 1f;
						renderer.material.color = color;
					}
				}
			}
		}
	}

	public virtual void Main()
	{
	}
}
