/*
 * Asset holding country dropdown options, each a text and a flag image, that looks up a flag
 * sprite or a list position from a country code. Blank or whitespace codes map to the first entry.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu(fileName = "Data", menuName = "Assets/New Country DB", order = 1)]
public class CountryDB : ScriptableObject
{
    [HideInInspector]
    public List<Dropdown.OptionData> Data;


    public Sprite GetCountrySprite(string code)
    {
        if (string.IsNullOrEmpty(code) || string.IsNullOrWhiteSpace(code))
        {
            return Data[0].image;
        }
        else
        {
            foreach (Dropdown.OptionData opt in Data)
            {
                // Sprite lookup matches option text ignoring case; no match returns null rather
                // than the first entry.
                if (opt.text.ToUpper() == code.ToUpper())
                {
                    return opt.image;
                }
            }

            return null;
        }
    }

    public int GetCountryIndex(string code)
    {
        if (string.IsNullOrEmpty(code) || string.IsNullOrWhiteSpace(code))
        {
            return 0;
        }
        else
        {
            for (int i = 0; i < Data.Count; ++i)
            {
                // Index lookup compares the upper-cased image name against code unchanged, so code
                // must already be upper case; no match gives 0.
                if (Data[i].image.name.ToUpper() == code)
                {
                    return i;
                }
            }
            return 0;
        }
    }
}

[System.Serializable]
public class CountryCodeItem
{
    public string Code;
    public string Name;
}

[System.Serializable]
public class CountyCodeList
{
    public List<CountryCodeItem> List;
}
