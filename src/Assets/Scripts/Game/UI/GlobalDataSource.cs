using UnityEngine;

/// <summary>
/// Marks the documents that belong to the whole workplace (OSHA data, company records).
/// </summary>
public class GlobalDataSource : MonoBehaviour
{
}
