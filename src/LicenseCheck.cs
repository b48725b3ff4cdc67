/*
 * Gates the Windows player and editor behind a seven-day trial stored in PlayFab title data, keyed
 * by the device's unique identifier. Start shows that ID and calls CheckDatabase. CheckDatabase
 * reads the device's "ProductKey" override value and acts on it: a missing entry creates a record
 * and starts a full countdown, a "date&key" value counts as a redeemed key, and a bare date sets
 * the time left from that date. CountdownTimer, run once a second by InvokeRepeating, lowers the
 * shared RemainSeconds and raises OnFailed once it goes below zero. Key entry checks internal
 * title data, marks the key "SOLD", stores "date&key" for this device and then rereads the record.
 */
using System.Collections;
using System.Collections.Generic;
using PlayFab.AdminModels;
using PlayFab;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class LicenseCheck : MonoBehaviour
{
    /// <summary>
    /// Trial start as a UTC date string; key redemption writes it as the part before "&amp;", so
    /// CheckDatabase should have filled it first.
    /// </summary>
    public string FirstLoginDate;
    public TMP_InputField YourID;
    public TMP_InputField ProductKeyInput;
    public UnityEvent OnStart;
    public UnityEvent OnSuccess;
    public UnityEvent OnFailed;
    public UnityEvent OnProductKeyWrong;
    /// <summary>
    /// Seconds left in the trial, lowered by CountdownTimer and compared with zero to decide
    /// between OnSuccess and OnFailed.
    /// </summary>
    public double RemainSeconds;

    public static string UDID()
    {
        // Every read and write in this class keys the device's record by this identifier.
        return SystemInfo.deviceUniqueIdentifier;
    }

    public static string UniqueID()
    {
        // Returns a new random GUID on each call, so two calls never give the same device ID.
        return System.Guid.NewGuid().ToString();
    }

    void Start()
    {
        var platform = Application.platform;
        // Destroy only takes effect at the end of the frame, so the return below is what stops the
        // ID display and database check on other platforms.
        if (platform == RuntimePlatform.WindowsPlayer || platform == RuntimePlatform.WindowsEditor)
        {
            OnStart.Invoke();
        }
        else
        {
            Destroy(this);
            return;
        }

        YourID.text = UDID();

        CheckDatabase();
    }

    public void CheckDatabase()
    {
        var key = UDID();
        // Reads under the "ProductKey" override label, the same label AddNewRecord and key
        // redemption write to.
        var request = new GetTitleDataRequest()
        {
            Keys = new List<string>() { key },
            OverrideLabel = "ProductKey"
        };

        PlayFabAdminAPI.GetTitleData(request, result =>
        {
            if (!result.Data.ContainsKey(key)) // 첫 로그인
            {
                AddNewRecord();
                OnSuccess.Invoke();
                // A full trial is 7 × 86400 = 604800 seconds.
                RemainSeconds = new System.TimeSpan(7, 0, 0, 0).TotalSeconds;
                FirstLoginDate = System.DateTime.UtcNow.ToString();
                InvokeRepeating("CountdownTimer", 0.0f, 1.0f);
            }
            else
            {
                var valueString = result.Data[key];
                // A redeemed record such as "date&key" splits into two or more parts; only the
                // date part is kept and no countdown starts.
                var array = valueString.Split('&');
                if (array.Length >= 2)
                {
                    this.FirstLoginDate = array[0];
                    OnSuccess.Invoke();
                    return;
                }

                // TryParse overwrites this value, so the initial UtcNow is never used when parsing
                // succeeds.
                var Value = System.DateTime.UtcNow;

                if (System.DateTime.TryParse(valueString, out Value))
                {
                    this.FirstLoginDate = valueString;
                    // Cancelling first keeps repeated calls from stacking timers that would each
                    // subtract a second per tick.
                    CancelInvoke("CountdownTimer");
                    // Time left is start + 7 days − now; a start two days ago gives 432000
                    // seconds, one eight days ago gives −86400 and raises OnFailed.
                    RemainSeconds = (Value - System.DateTime.UtcNow + new System.TimeSpan(7, 0, 0, 0)).TotalSeconds;
                    if (RemainSeconds < 0)
                    {
                        OnFailed.Invoke();
                    }
                    else
                    {
                        OnSuccess.Invoke();
                    }

                    // Runs even when already expired; the first tick at time zero then finds
                    // RemainSeconds negative, cancels itself and raises OnFailed.
                    InvokeRepeating("CountdownTimer", 0.0f, 1.0f);
                }
                else
                {
                    // A value that neither splits on "&" nor parses as a date ends the trial.
                    OnFailed.Invoke();
                }
            }
        }, error =>
        {
            // A failed read still writes a fresh record for this device but reports failure.
            AddNewRecord();
            OnFailed.Invoke();
        });
    }

    public void CompareKeyInDatabase(TMP_InputField input)
    {
        StartCoroutine(Routine_CompareKeyInDatabase(input.text));
    }

    IEnumerator Routine_CompareKeyInDatabase(string inputTxt)
    {
        var wait = false;
        var key = UDID();

        // Blank or whitespace-only input skips the key lookup and goes straight to rereading the
        // device record.
        if (!string.IsNullOrEmpty(inputTxt) && !string.IsNullOrWhiteSpace(inputTxt))
        {
            wait = true;
            var request = new GetTitleDataRequest()
            {
                Keys = new List<string>() { inputTxt },
            };
            // Product keys live in internal title data keyed by the key text; a missing key or one
            // whose value is "SOLD" is rejected.
            PlayFabAdminAPI.GetTitleInternalData(request, result =>
            {
                if (!result.Data.ContainsKey(inputTxt) || result.Data[inputTxt] == "SOLD")
                {
                    OnProductKeyWrong.Invoke();
                }
                else
                {
                    // Stores "date&key" for this device, the form CheckDatabase treats as
                    // redeemed.
                    PlayFabAdminAPI.SetTitleDataAndOverrides(new SetTitleDataAndOverridesRequest()
                    {
                        KeyValues = new List<TitleDataKeyValue>()
                {
                    new TitleDataKeyValue()
                    {
                        Key = key,
                        Value = FirstLoginDate + "&" + inputTxt,
                    }
                },
                        OverrideLabel = "ProductKey"
                    }, rs =>
                    {
                    }, error =>
                    {
                    });

                    // Marking the key "SOLD" makes a later lookup of the same key on any device
                    // end in OnProductKeyWrong.
                    PlayFabAdminAPI.SetTitleInternalData(new SetTitleDataRequest()
                    {
                        Key = inputTxt,
                        Value = "SOLD",
                    }, rs =>
                    {
                    }, error =>
                    {
                    });

                    OnSuccess.Invoke();
                }
            }, error =>
            {
                wait = false;
            });
        }

        // wait starts false for blank input, and the lookup's error callback sets it back to
        // false.
        yield return new WaitUntil(() => wait == false);

        var request2 = new GetTitleDataRequest()
        {
            Keys = new List<string>() { key },
            OverrideLabel = "ProductKey"
        };
        PlayFabAdminAPI.GetTitleData(request2, result =>
        {
            if (!result.Data.ContainsKey(key))
            {
                OnProductKeyWrong.Invoke();
            }
            else
            {
                var valueString = result.Data[key];
                var array = valueString.Split('&');
                if (array.Length >= 2)
                {
                    // The comparison ignores case, so input "abc-123" matches a stored "ABC-123".
                    if (inputTxt.ToUpper() == array[1].ToUpper())
                    {
                        OnSuccess.Invoke();
                    }
                    else
                    {
                        OnProductKeyWrong.Invoke();
                    }
                }
                else
                {
                    // A record without "&" means no key has been redeemed for this device.
                    OnProductKeyWrong.Invoke();
                }
            }
        }, error =>
        {
            OnProductKeyWrong.Invoke();
        });
    }

    public void AddNewRecord()
    {
        // Writes "ACTIVE" as plain title data and, under the "ProductKey" override, the current
        // UTC time that CheckDatabase later parses as the trial start.
        PlayFabAdminAPI.SetTitleData(new SetTitleDataRequest()
        {
            Key = UDID(),
            Value = "ACTIVE",
        }, result =>
        {
        }, error => { });
        // 다른 진영 때문에 오버라이드 버젼도 만들어 놓는다.
        PlayFabAdminAPI.SetTitleDataAndOverrides(new SetTitleDataAndOverridesRequest()
        {
            KeyValues = new List<TitleDataKeyValue>()
            {
                new TitleDataKeyValue()
                {
                    Key = UDID(),
                    Value = System.DateTime.UtcNow.ToString(),
                }
            },
            OverrideLabel = "ProductKey"
        }, result =>
        {
        }, error => { });
    }

    public void CountdownTimer()
    {
        // Once below zero the timer cancels itself, so OnFailed fires only once per running
        // countdown.
        RemainSeconds -= 1.0f;
        if (RemainSeconds < 0)
        {
            CancelInvoke("CountdownTimer");
            OnFailed.Invoke();
        }
    }
}
