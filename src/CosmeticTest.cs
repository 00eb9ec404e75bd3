/*
 * Applies the cosmetics chosen in the inspector to the assigned avatar, hero and dice objects on
 * every frame, so inspector changes show up at once. The registry instance is set in Start and
 * again before each pass, so the handler calls always read this component's registry.
 */
using DataKeys;
using UnityEngine;

public class CosmeticTest : MonoBehaviour
{
	public CosmeticsRegistry cosmeticRegistry;
	public GameObject bard;
	public GameObject guardian;
	public GameObject hunter;
	public GameObject assassin;
	public GameObject sorcerer;
	public GameObject avatar;
	public GameObject dice;

	public GuardianCosmetic guardianCosmetic;
	public HunterCosmetic hunterCosmetic;
	public AssassinCosmetic assasinCosmetic;
	public SorcererCosmetic sorcererCosmetic;
	public DrawLineCosmetic drawLineCosmetic;
	public GloveCosmetic gloveCosmetic;
	public BaseplateCosmetic baseplateCosmetic;
	public MaskCosmetic maskCosmetic;
	public Dice12Cosmetic dice12Cosmetic;
	
	public void Start()
	{
		CosmeticsRegistry.Instance = cosmeticRegistry;
		
	}

	// Update is called once per frame
	void Update()
	{
		UpdateCosmetics();
	}
	
	private void UpdateCosmetics()
	{
		CosmeticsRegistry.Instance = cosmeticRegistry;
		
		// The mask and glove go on the avatar; only the glove call passes an extra true argument.
		CosmeticHandler.ChangeMaskCosmetic (maskCosmetic,avatar);
		CosmeticHandler.ChangeGloveCosmetic (gloveCosmetic,avatar, true);
		// Each hero first gets its own class cosmetic and then the shared baseplate cosmetic.
		CosmeticHandler.ChangeGuardianCosmetic(guardianCosmetic, guardian);
	    CosmeticHandler.ChangeBaseplateCosmetic(baseplateCosmetic, guardian);
	    CosmeticHandler.ChangeHunterCosmetic(hunterCosmetic, hunter);
	    CosmeticHandler.ChangeBaseplateCosmetic(baseplateCosmetic, hunter);
	    CosmeticHandler.ChangeSorcererCosmetic(sorcererCosmetic, sorcerer);
	    CosmeticHandler.ChangeBaseplateCosmetic(baseplateCosmetic, sorcerer);
	    CosmeticHandler.ChangeAssassinCosmetic(assasinCosmetic, assassin);
	    CosmeticHandler.ChangeBaseplateCosmetic(baseplateCosmetic, assassin);
	    // The sorcerer's baseplate is applied a second time here. The dice get only the 12-sided
	    // dice cosmetic.
	    CosmeticHandler.ChangeBaseplateCosmetic(baseplateCosmetic,sorcerer);
	    CosmeticHandler.ChangeCosmeticsForDice12(dice12Cosmetic,dice);
	}
}
