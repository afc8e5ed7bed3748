/*
 * Holds free text in an inspector box of three to twenty lines.
 */
using UnityEngine;

public class Note : MonoBehaviour
{
    [TextArea (3, 20)]
    public string note;
}
