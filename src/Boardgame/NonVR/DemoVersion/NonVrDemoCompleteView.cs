/*
 * Shows a paged panel whose previous and next buttons step through a set of page objects, and
 * whose leave button runs whatever action the caller assigns. The current page is read back from
 * whichever page object is active. Showing the view when it was hidden starts it on the first
 * page.
 */
using System;
using UnityEngine;
using Boardgame.NonVR.Ui;


namespace Boardgame.NonVR.DemoVersion
{
	public class NonVrDemoCompleteView : MonoBehaviour
	{
		[SerializeField]
		private NonVrButton previousPageButton = default;

		[SerializeField]
		private NonVrButton nextPageButton = default;

		[SerializeField]
		private NonVrButton leaveGameButton = default;

		[SerializeField]
		private GameObject[] pages = default;

		private void Awake()
		{
			this.previousPageButton.clickCallback = this.OnPreviousPageButtonClicked;
			this.nextPageButton.clickCallback = this.OnNextPageButtonClicked;
		}

		public Action LeaveGameButtonAction
		{
			set => this.leaveGameButton.clickCallback = value;
		}
		public bool IsVisible
		{
			get => this.gameObject.activeSelf;
			set
			{
				if (value && !this.IsVisible)
				{
					this.PageIndex = 0;
				}

				this.gameObject.SetActive(value);
			}
		}

		public void OnBuyNowLinkClicked()
		{
			MotherbrainSteamUtils.OpenSteamAppAndShowDemeoPCPage();
		}

		private void OnPreviousPageButtonClicked()
		{
			this.PageIndex -= 1;
		}

		private void OnNextPageButtonClicked()
		{
			this.PageIndex += 1;
		}

		/// <summary>
		/// The getter gives the first active page's index, or -1 if none is active. The setter
		/// shows only page value and hides previous on page 0 and next on the last page, so with 3
		/// pages and value 2 only previous stays visible.
		/// </summary>
		private int PageIndex
		{
			get => Array.FindIndex(this.pages, x => x.activeSelf);
			set
			{
				int pageCount = this.pages.Length;
				for (int i = 0; i < pageCount; i++)
				{
					this.pages[i].SetActive(i == value);
				}

				this.previousPageButton.gameObject.SetActive(value > 0);
				this.nextPageButton.gameObject.SetActive(value < pageCount - 1);
			}
		}
	}
}
