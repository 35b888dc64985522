// Part of the engine stand-in (stubs/UnityEngine): stands in for the engine's standard assets water (a surface
// that reflects and refracts the layers of its masks): the masks are kept and given back; nothing is drawn here.
public class Water : UnityEngine.MonoBehaviour
{
	public UnityEngine.LayerMask m_ReflectLayers = -1;

	public UnityEngine.LayerMask m_RefractLayers = -1;
}
