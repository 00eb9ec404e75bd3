/*
 * Runs a bug-report control through a timed cycle of states. A click on the view's button calls
 * RG.SaveLogFileAllClients and swaps the button for a "sending" status text. Two seconds later the
 * text changes to "sent", and two minutes after that the button comes back. Awake wires the view's
 * callback and enters the Button state. SetState records the next state and its deadline, and
 * Update polls Time.time against that deadline to apply it.
 */
using Fidelity.Localization;
using Fidelity.Singleton;
using Fidelity.UnityMisc;
using Prototyping;
using UnityEngine;

namespace Boardgame.Ui.HandSettings
{
    public class SendBugReportController : MonoBehaviour
    {
        private enum State
        {
            None,
            Button,
            Sending,
            Sent
        }
        private SendBugReportView view;

        float lastSaveLogTimeStamp;

        /// <summary>
        /// currentState starts at its default, None, so the first SetState(State.Button) in Awake
        /// isn't swallowed by the same-state guard.
        /// </summary>
        State currentState;
        /// <summary>
        /// nextState and nextStateTime form one pending transition. None, or a time of zero or
        /// less, means nothing is pending.
        /// </summary>
        State nextState;
        float nextStateTime;

        void Awake()
        {
            view = Find.ComponentOnGameObject<SendBugReportView>(this);
            view.Init();
            view.RequestSendBugReport = BugReportRequested;
            
            SetState(State.Button);
        }

        /// <summary>
        /// The button is hidden outside the Button state, so clicks normally arrive only while the
        /// button is showing.
        /// </summary>
        void BugReportRequested()
        {
            RG.SaveLogFileAllClients();
            SetState(State.Sending);
        }

        void Update()
        {
            if (nextState == State.None)
            {
                return;
            }

            if (nextStateTime <= 0)
            {
                return;
            }

            if (Time.time >= nextStateTime)
            {
                SetState(nextState);
            }
        }

        void SetState(State state)
        {
            // Re-entering the current state returns early, leaving the pending transition and its
            // timer untouched.
            if (state == currentState)
            {
                return;
            }

            currentState = state;
            switch (state)
            {
                case State.Button:
                    SetShowButton();
                    nextState = State.None;
                    nextStateTime = 0;
                    break;
                case State.Sending:
                    ShowSending();
                    nextState = State.Sent;
                    // The "sending" text stays for two seconds; Update then moves on to Sent.
                    nextStateTime = Time.time + 2;
                    break;
                case State.Sent:
                    ShowSent();
                    nextState = State.Button;
                    // 2 * 60 = 120 seconds, so a report marked sent at Time.time 10 shows the
                    // button again at 130.
                    nextStateTime = Time.time + 2 * 60;
                    break;
                default:
                    break;
            }
        }

        void SetShowButton()
        {
            view.SetStatusTextVisible(false);
            view.SetButtonVisible(true);
        }

        void SetShowStatus()
        {
            view.SetStatusTextVisible(true);
            view.SetButtonVisible(false);
        }

        void ShowSending()
        {
            SetShowStatus();
            view.SetStatusText(Singleton<Locale>.Instance.GetString("Ui/bugReport/sending"));
        }

        void ShowSent()
        {
            SetShowStatus();
            view.SetStatusText(Singleton<Locale>.Instance.GetString("Ui/bugReport/sent"));
        }
    }
}
