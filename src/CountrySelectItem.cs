/*
 * Colors a country list row by its position and, on Start, records its parent as LoginManager's
 * container for country rows.
 */
using UnityEngine;
using UnityEngine.UI;

public class CountrySelectItem : MonoBehaviour
{
    public Image Background;
    public Color[] BackgroundColors;

    public Text ContentText;

    public string text
    {
        get
        {
            return ContentText.text;
        }
    }

    public void UpdateBackgroundColor(int index)
    {
        // Colors cycle: with 2 colors, sibling index 5 gets color 1.
        Background.color = BackgroundColors[index % BackgroundColors.Length];
    }

    public void Start()
    {
        UpdateBackgroundColor(transform.GetSiblingIndex());
        LoginManager.instance.CountrySelectItemsContainer = transform.parent;
    }
}
