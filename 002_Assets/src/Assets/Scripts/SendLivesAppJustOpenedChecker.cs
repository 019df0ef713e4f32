/*
 * Returns true only on the first read of AppJustOpened per component instance, then false. The
 * setter ignores any assigned value.
 */
using UnityEngine;
public class SendLivesAppJustOpenedChecker : MonoBehaviour
{
    private bool appJustOpened = true;
    public bool AppJustOpened
    {
        get
        {
            if (appJustOpened)
            {
                appJustOpened = false;
                return true;
            }
            return appJustOpened;
        }
        set { }
    }
}
