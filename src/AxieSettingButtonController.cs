/*
 * On/off settings button whose state lives in PlayerPrefs under key. On Start it reads or seeds
 * the stored value, shows the matching on or off object and can fire afterToggleEvent.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DarkTonic.MasterAudio;
using UnityEngine.Events;

public class AxieSettingButtonController : MonoBehaviour
{
    public bool triggerToggleEventOnStart;
    public bool defaultToTrue = true;
    public string key;
    public GameObject onObject;
    public GameObject offObject;
    public UnityEvent afterToggleEvent;

    public bool isOn;

    /// <summary>
    /// Writes the opposite of isOn, so isOn must match the stored value, which RefreshToggle keeps
    /// true. The order is save, refresh visuals, then invoke listeners, so listeners read the new
    /// preference.
    /// </summary>
    public void ToggleValue()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        if(isOn)
        {
            PlayerPrefs.SetInt(key, 0);
        }
        else
        {
            PlayerPrefs.SetInt(key, 1);
        }

        PlayerPrefs.Save();
        RefreshToggle();
        TriggerToggleEvent();
    }

    public void TriggerToggleEvent()
    {
        if (afterToggleEvent != null)
        {
            afterToggleEvent.Invoke();
        }
    }

    public void RefreshToggle()
    {
        // A missing key is seeded with the default and saved.
        if (!PlayerPrefs.HasKey(key))
        {
            PlayerPrefs.SetInt(key, defaultToTrue ? 1 : 0);
            PlayerPrefs.Save();
            isOn = defaultToTrue;
            onObject.SetActive(defaultToTrue);
            offObject.SetActive(!defaultToTrue);
        }
        else
        {
            // Any stored value other than 1 counts as off.
            if (PlayerPrefs.GetInt(key) == 1)
            {
                isOn = true;
                onObject.SetActive(true);
                offObject.SetActive(false);
            }
            else
            {
                isOn = false;
                onObject.SetActive(false);
                offObject.SetActive(true);
            }
        }
    }

    // Start is called before the first frame update
    private void Start()
    {
        RefreshToggle();
        if (triggerToggleEventOnStart)
        {
            TriggerToggleEvent();
        }
    }
}
