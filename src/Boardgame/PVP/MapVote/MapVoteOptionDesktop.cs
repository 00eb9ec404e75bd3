/*
 * Desktop map vote button. It forwards its NonVrButton click to onClicked, which the owning view
 * assigns, and writes one name to every text and one sprite to every image.
 */
using System;
using Boardgame.NonVR.Ui;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Boardgame.PVP.MapVote
{
    public class MapVoteOptionDesktop : MonoBehaviour
    {
        [SerializeField] private NonVrButton selectButton;
        [SerializeField] private TextMeshProUGUI[] nameText;
        [SerializeField] private Image[] image;

        public Action onClicked;

        private void Awake()
        {
            selectButton.clickCallback = () => onClicked?.Invoke();
        }

        public void Show(string name, Sprite sprite)
        {
            foreach (var text in nameText)
            {
                text.SetText(name);
            }

            foreach (var img in image)
            {
                // A null sprite hides each image object rather than showing an empty image.
                img.gameObject.SetActive(sprite != null);
                img.sprite = sprite;
            }
        }
    }
}
