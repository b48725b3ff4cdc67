/*
 * Central UI controller for the login scene, reached through the static instance set in Awake.
 * Login, sign-up, logout and lobby actions are forwarded to PlayfabLogin.instance. This class
 * itself runs the waiting popup, the confirm popup, the country search list and the sign-up button
 * state. The confirm popup is shared by logout and quit: TryLogout and TryQuitGame record the case
 * in ConfirmCase before showing it, and AgreeConfirmDialog acts on whichever case was set last.
 */
using Ricimi;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public enum ConfirmPopupCase { DisconnectConfirm, QuitGame }

public class LoginManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so other components may use it only after this object has awoken; a second
    /// LoginManager replaces it.
    /// </summary>
    public static LoginManager instance;

    [Header("Core Properties")]
    public int TotalMembers;

    public CountryDB CountryDatabase;

    [Header("Sign Up")]
    public AnimatedButton SignUpButton;
    public Dropdown CountrySelect;
    /// <summary>
    /// Assigned from outside the inspector; UpdateCountrySearch does nothing while it is null.
    /// </summary>
    [HideInInspector]
    public Transform CountrySelectItemsContainer;

    [Header("Waiting Popup")]
    public GameObject WaitingPopupDialog;
    public TextMeshProUGUI WaitingPopupContent;

    [Header("Confirm Popup")]
    public GameObject ConfirmPopupDialog;
    public TextMeshProUGUI ConfirmPopupContent;
    /// <summary>
    /// Decides what AgreeConfirmDialog does, so it must be set before the agree button is pressed.
    /// </summary>
    public ConfirmPopupCase ConfirmCase;

    [Header("Terms And Conditions")]
    public bool AcceptTermsAndConditions;

    [Header("Privacy Policy")]
    public bool AcceptPrivacyPolicy;

    public Camera SceneCamera;
    public GameObject BlockUI;

    public UnityEvent LoginSuccess;
    public UnityEvent SignupSuccess;
    public UnityEvent Disconnected;

    public void Login()
    {
        PlayfabLogin.instance.Login();
    }

    public void Logout()
    {
        PlayfabLogin.instance.Logout();
    }

    public void OnForgotPassword()
    {
        PlayfabLogin.instance.OnForgotPassword();
    }

    public void TryLogout()
    {
        ConfirmCase = ConfirmPopupCase.DisconnectConfirm;
        EnableConfirmPopup(true);
        UpdateConfirmPopupContent("Are you sure want to log out?");
    }

    public void TryQuitGame()
    {
        ConfirmCase = ConfirmPopupCase.QuitGame;
        EnableConfirmPopup(true);
        UpdateConfirmPopupContent("Are you sure wanna quit this game?");
    }

    public void SignUp()
    {
        PlayfabLogin.instance.SignUp();
    }

    public void UpdateLobbyPanel()
    {
        PlayfabLogin.instance.UpdateLobbyPanel();
    }

    public void EnableBlockUI(bool flag)
    {
        EnableWaitingPopup(false);
        // Showing the block UI hides the waiting popup and the scene camera together; false brings
        // the camera back.
        SceneCamera.gameObject.SetActive(!flag);
        BlockUI.SetActive(flag);
    }

    void UpdateSignupButton()
    {
        // Sign-up is enabled only when both the terms and the privacy toggles are on.
        SignUpButton.Interactable = AcceptPrivacyPolicy && AcceptTermsAndConditions;
    }

    public void OnQuitGame()
    {
        Application.Quit();
    }

    public void LearnHowtoPlay()
    {
        Application.OpenURL("https://youtu.be/_KPKpRCwlqw");
    }

    public void BrowseLanrimexShop()
    {
        Application.OpenURL("https://shop.example");
    }

    public void EnableWaitingPopup(bool bFlag)
    {
        WaitingPopupDialog.SetActive(bFlag);
    }

    public void UpdateWaitingPopupContent(string newContent)
    {
        if (WaitingPopupContent == null)
            return;

        WaitingPopupContent.text = newContent;
    }

    public void HideWaitingPopup(float delay = 0.0f)
    {
        // Invoke calls HideWaitingPopupInvoke by name after delay seconds, so the method name and
        // this string must match.
        Invoke("HideWaitingPopupInvoke", delay);
    }

    void HideWaitingPopupInvoke()
    {
        WaitingPopupDialog.GetComponent<Popup>().Close();
    }

    public void EnableConfirmPopup(bool bFlag)
    {
        ConfirmPopupDialog.SetActive(bFlag);
    }

    public void UpdateConfirmPopupContent(string newContent)
    {
        if (ConfirmPopupContent == null)
            return;

        ConfirmPopupContent.text = newContent;
    }

    public void AgreeConfirmDialog()
    {
        // Only performs the action; closing the popup is left to HideConfirmPopup.
        switch (ConfirmCase)
        {
            case ConfirmPopupCase.DisconnectConfirm:
                Logout();
                break;

            case ConfirmPopupCase.QuitGame:
                OnQuitGame();
                break;
        }
    }

    public void HideConfirmPopup(float delay = 0.0f)
    {
        Invoke("HideConfirmPopupInvoke", delay);
    }

    void HideConfirmPopupInvoke()
    {
        ConfirmPopupDialog.GetComponent<Popup>().Close();
    }

    public void UpdateCountrySearch(string keyword)
    {
        if (CountrySelectItemsContainer == null)
            return;

        int count = 0;

        // Starts at child 1, so the first child is never filtered or recoloured.
        for (var i = 1; i < CountrySelectItemsContainer.childCount; ++i)
        {
            var childGO = CountrySelectItemsContainer.GetChild(i).gameObject;
            var childItem = childGO.GetComponent<CountrySelectItem>();

            if (childItem == null) continue;

            // Matching ignores case: for "chi", "Chad" is hidden with count 0, "Chile" gets 1 and
            // "China" 2, so visible items receive their position among visible items.
            var isMatch = childItem.text.ToUpper().Contains(keyword.ToUpper());
            childGO.SetActive(isMatch);

            count += isMatch ? 1 : 0;

            childItem.UpdateBackgroundColor(count);
        }
    }

    public void OnToggleTermsAndCondition(bool bValue)
    {
        AcceptTermsAndConditions = bValue;
        UpdateSignupButton();
    }

    public void OnTogglePrivacyPolicy(bool bValue)
    {
        AcceptPrivacyPolicy = bValue;
        UpdateSignupButton();
    }

    void Awake()
    {
        instance = this;
    }

    public void Start()
    {
        // Brings the button in line with the serialized toggle values before any toggle event
        // arrives.
        UpdateSignupButton();
        CountrySelect.options = CountryDatabase.Data;
    }

    public void Update()
    {
        // Escape opens the quit confirmation instead of quitting directly.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            TryQuitGame();
        }
    }
}
