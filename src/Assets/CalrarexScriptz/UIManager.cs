/*
 * Holds a TextMeshPro label and replaces its text with a given string.
 */
using UnityEngine;
using TMPro;

public class UIManager : MonoBehaviour
{

    public TMP_Text interactionText;

    public void setInteractionText(string text) {
        interactionText.text = text;
    }

}
