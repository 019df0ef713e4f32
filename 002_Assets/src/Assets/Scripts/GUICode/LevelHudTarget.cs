using UnityEngine;
using System.Globalization;

public class LevelHudTarget : MonoBehaviour {

    public tk2dTextMesh TargetText;

    /// <summary>
    /// Sets the number to be displayed in the text mesh. This method will format the integer to display
    /// a comma in between every 3 digits. Example: 1,000,000
    /// </summary>
    public void SetTargetScore(int score)
    {        
        // The grouping character comes from the current culture, so it is a comma only in locales
        // that use one.
        TargetText.text = score.ToString("#,0",System.Globalization.CultureInfo.CurrentCulture.NumberFormat);
    }
}
