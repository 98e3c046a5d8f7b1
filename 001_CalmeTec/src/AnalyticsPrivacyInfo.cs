/*
 * Opens the privacy info URL set in the inspector when OpenPrivacyInfoPage is called.
 */
using UnityEngine;

public class AnalyticsPrivacyInfo : MonoBehaviour
{
    [SerializeField] private string PrivacyInfoURL;
    
    public void OpenPrivacyInfoPage()
    {
        Application.OpenURL(PrivacyInfoURL);
    }
}
