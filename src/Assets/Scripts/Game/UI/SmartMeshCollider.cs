using UnityEngine;

/// <summary>
/// Keeps the collider of its object (a MeshCollider, added if there is none) enabled exactly while
/// this is enabled, so the object can be picked only then.
/// </summary>
public class SmartMeshCollider : MonoBehaviour
{
	void OnEnable()
	{
		Collider c = collider;

		if (c == null)
			c = gameObject.AddComponent<MeshCollider>();

		c.enabled = true;
	}

	void OnDisable()
	{
		if (collider != null)
			collider.enabled = false;
	}
}
