/*
 * Turns each child renderer toward the active camera every frame, in Update or LateUpdate as
 * updateIn selects. Renderers are cached in Awake, so children added later are not turned.
 */
using System;
using UnityEngine;

[Serializable]
public class Facing : MonoBehaviour
{
	public bool isFacing;

	public bool reverseOrientation;

	public UpdateIn updateIn;

	public bool YAxisOnly;

	private Component[] renderers;

	public Facing()
	{
		isFacing = true;
		updateIn = UpdateIn.Update;
	}

	public virtual void Awake()
	{
		renderers = GetComponentsInChildren(typeof(Renderer));
	}

	public virtual void Update()
	{
		if (isFacing && updateIn == UpdateIn.Update)
		{
			DoFacing();
		}
	}

	public virtual void LateUpdate()
	{
		if (isFacing && updateIn == UpdateIn.LateUpdate)
		{
			DoFacing();
		}
	}

	public virtual void DoFacing()
	{
		Camera activeCamera = Dispatcher.cameras.GetActiveCamera();
		// By default each renderer's forward axis points opposite the camera's forward, toward the
		// viewer; reverseOrientation flips this.
		Vector3 backwards = !reverseOrientation ? Vector3.back : Vector3.forward;
		for (int i = 0; i < renderers.Length; i++)
		{
			Renderer renderer = (Renderer)renderers[i];
			// Only the horizontal direction to the camera is used, because the target shares the
			// renderer's own height.
			if (YAxisOnly)
			{
				Vector3 cameraPosition = activeCamera.transform.position;
				Vector3 target = new Vector3(cameraPosition.x, renderer.transform.position.y, cameraPosition.z);
				renderer.transform.LookAt(target);
			}
			else
			{
				// Passing the camera's up vector makes the renderer copy the camera's roll as well
				// as its heading.
				renderer.transform.LookAt(renderer.transform.position + activeCamera.transform.rotation * backwards, activeCamera.transform.rotation * Vector3.up);
			}
		}
	}

	public virtual void Main()
	{
	}
}
