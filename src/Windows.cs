/*
 * Forwards window calls to a component on windowObject, picked by its type name, using late-bound
 * calls so that any window script with matching members works. Each method does nothing, or
 * reports false, when windowObject is unset or the component is missing.
 */
using System;
using Boo.Lang;
using Boo.Lang.Runtime;

using UnityEngine;
using UnityScript.Lang;

[Serializable]
public class Windows : MonoBehaviour
{
	public GameObject windowObject;
	
	//Враппер для доступа к компонентам окна, находить параметры окна по имени не очень хорошо, но будет работать
	[DuckTyped]
	public virtual object GetWindowComponent(string windowName) 
	{
		if (!windowObject)
			return null;
		
		return windowObject.GetComponent(windowName);
	}
	
	public virtual void SetWindowVisible(string windowName, bool visible)
	{
		if (windowObject)
		{
			var o = GetWindowComponent(windowName);
			if (RuntimeServices.ToBool(o))
				UnityRuntimeServices.Invoke(o, "SetWindowVisible", new object[]{visible}, typeof(MonoBehaviour));
		}
	}
	
	public virtual bool GetWindowVisible(string windowName)
	{
		bool visible = false;
		if (windowObject)
		{
			// Visibility is read as the component's enabled flag, not through a getter.
			var o = GetWindowComponent(windowName);
			if (RuntimeServices.ToBool(o))
				visible = (bool) UnityRuntimeServices.GetProperty(o, "enabled");
		}
		return visible;
	}
	
	public virtual void SetWindowSize(string windowName, int width, int height) 
	{
		if (windowObject)
		{
			var o = GetWindowComponent(windowName);
			if (RuntimeServices.ToBool(o))
			{
				// The size is stored in the component's width and height members before its
				// SetWindowSize method is called with the same values.
				RuntimeServices.SetProperty(o, "width", width);
				RuntimeServices.SetProperty(o, "height", height);
				UnityRuntimeServices.Invoke(o, "SetWindowSize", new object[]{width, height}, typeof(MonoBehaviour));
			}
		}
	}
	
	public virtual void Main() {}
}
