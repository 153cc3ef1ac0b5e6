// Stand-in for the engine's Standard Assets scripts that src/ uses: MouseLook (no member is
// called, so it is an empty behaviour) and Water (only its quality mode is read and set).
using UnityEngine;

public class MouseLook : MonoBehaviour {}

public class Water : MonoBehaviour
{
	public enum WaterMode { Simple = 0, Reflective = 1, Refractive = 2 }

	public WaterMode m_WaterMode = WaterMode.Refractive;
}
