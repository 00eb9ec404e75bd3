/*
 * Shows experience and currency from the progression service found on the scene's GameStartup,
 * with two buttons that each add 100 to one of them. Service calls report their results through
 * callbacks that rewrite the labels. Awake fetches the service before OnEnable asks for the
 * current values.
 */
using Boardgame;
using Boardgame.PVP.Progression;
using TMPro;
using UnityEngine;

public class TempProgressionViewVR : MonoBehaviour
{
    private IProgressionService progressionService;
    
    [SerializeField]
    private TextMeshPro experienceText;
    [SerializeField]
    private TextMeshPro currencyText;
    [SerializeField]
    private ClickableButton addExperienceButton;
    [SerializeField]
    private ClickableButton addCurrencyButton;

    private void Awake()
    {
        progressionService = FindObjectOfType<GameStartup>().progressionService;

        this.addExperienceButton.clickCallback += () =>
        {
            // The label changes only when the service invokes the callback with a value.
            progressionService.TryAddExperience(new Experience(100), UpdateExperienceText);
        };
        
        this.addCurrencyButton.clickCallback += () =>
        {
            progressionService.TryAddCurrency(new Currency(100), UpdateCurrencyText);
        };
    }

    private void OnEnable()
    {
        progressionService.TryGetExperience(UpdateExperienceText);
        progressionService.TryGetCurrency(UpdateCurrencyText);
    }

    private void UpdateExperienceText(Experience newValue)
    {
        experienceText.text = $"Experience: {newValue.Amount}";
    }
    
    private void UpdateCurrencyText(Currency newValue)
    {
        currencyText.text = $"Currency: {newValue.Amount}";
    }

}
