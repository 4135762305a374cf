/*
 * Logs the assigned text asset's text at start or from a button.
 */
using UnityEngine;

public class SectionReader : MonoBehaviour
{
    [SerializeField] private TextAsset section;

    [EasyButtons.Button]
    private void Start()
    {
        Debug.Log(section.text);
    }
}
