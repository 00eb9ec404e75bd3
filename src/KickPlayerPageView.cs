/*
 * Shows the kick popup and its report flow as a small state machine, where SetViewState turns on
 * either the main dialog or one report sub-view. Awake binds each serialized report button to its
 * report type. Clicks reach userReportSelected only while the report view is active. Disabling the
 * object returns it to the main dialog.
 */
using System;
using System.Threading.Tasks;
using Boardgame;
using Boardgame.Networking;
using Fidelity.Localization;
using JetBrains.Annotations;
using Prototyping;
using UnityEngine;


public class KickPlayerPageView : MonoBehaviour
{
    private enum ManageVrPlayerViewState
    {
        UserReportSelectType,
        UserReportSending,
        UserReportSend,
        MainDialog
    }

    public Action<UserReportType> userReportSelected;

    [Space]
    [SerializeField] private LocalizedText userNameTextMainView;
    [SerializeField] private LocalizedText userNameTextReportView;
    
    public ClickableButton cancelButton;
    public ClickableButton kickButton;
    public ClickableButton kickAndBanButton;
    public ClickableButton reportUserButton;
    public ClickableButton reportSendCloseButton;
    
    [Space]
    [SerializeField]
    private GameObject kickButtonOffState;
    
    [SerializeField]
    private GameObject kickAndBanButtonOffState;

    [Space]
    [SerializeField]
    private GameObject mainView;
    
    [SerializeField]
    private GameObject reportUserViewAll;
    
    [SerializeField]
    private GameObject reportUserViewMain;
    
    [SerializeField]
    private GameObject reportUserViewSending;
    
    [SerializeField]
    private GameObject reportUserViewSend;

    [SerializeField, UsedImplicitly, Boardgame.ArrayElementTitle("reportType")]
    private UserReportButtonsArray[] userReportButtons;

    private void Awake()
    {
        foreach (var userReportButton in userReportButtons)
        {
            userReportButton.button.clickCallback = (() => { OnUserReportButtonClicked(userReportButton.reportType); });
        }
    }
    
    private void OnUserReportButtonClicked(UserReportType reportType)
    {
        // Ignores report clicks while the report view is hidden.
        if (reportUserViewAll.activeInHierarchy)
        {
            userReportSelected?.Invoke(reportType);
        }
    }

    [Serializable]
    private struct UserReportButtonsArray
    {
        public UserReportType reportType;
        public ClickableButton button;
    }

    /// <summary>
    /// Non-master clients see the off-state placeholders instead of the kick buttons.
    /// </summary>
    public void SetupAndShowView(string playerName, bool isUserMasterClient)
    {
        ShowMainPage();
        
        userNameTextMainView.ShowString(playerName);
        userNameTextReportView.ShowString(playerName);
        
        kickButton.gameObject.SetActive(isUserMasterClient);
        kickAndBanButton.gameObject.SetActive(isUserMasterClient);
        kickButtonOffState.SetActive(!isUserMasterClient);
        kickAndBanButtonOffState.SetActive(!isUserMasterClient);
    }
    
    public void ShowMainPage()
    {
        SetViewState(ManageVrPlayerViewState.MainDialog);
    }
    
    public void ShowUserReportPage()
    {
        SetViewState(ManageVrPlayerViewState.UserReportSelectType);
    }
    
    /// <summary>
    /// Shows the sending view for a fixed 2000 ms, not tied to the report's outcome, then the sent
    /// view. It is async void, so the caller does not wait.
    /// </summary>
    public async void ShowSendingReportState()
    {
        SetViewState(ManageVrPlayerViewState.UserReportSending);
        await Task.Delay(2000);
        SetViewState(ManageVrPlayerViewState.UserReportSend);

        reportSendCloseButton.clickCallback = (() =>
        {
            SetViewState(ManageVrPlayerViewState.MainDialog);
        });
    }

    private void OnDisable()
    {
        ShowMainPage();
    }

    /// <summary>
    /// reportUserViewAll wraps the three report sub-views and is on for every state except
    /// MainDialog.
    /// </summary>
    private void SetViewState(ManageVrPlayerViewState state)
    {
        reportUserViewMain.SetActive(state == ManageVrPlayerViewState.UserReportSelectType);
        reportUserViewSend.SetActive(state == ManageVrPlayerViewState.UserReportSend);
        reportUserViewSending.SetActive(state == ManageVrPlayerViewState.UserReportSending);
        reportUserViewAll.SetActive(state != ManageVrPlayerViewState.MainDialog);
        mainView.SetActive(state == ManageVrPlayerViewState.MainDialog);
    }
}
