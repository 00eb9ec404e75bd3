/*
 * Drives a hero figure's look as a picker button. Hover shows the info object when showInfoOnHover
 * is set and marks the HeroSkinSwap as hovering; the regular state undoes both. The hovering flag
 * makes each transition happen once, so Hovered fires only when hover starts. A click applies
 * hover if needed and then always raises Selected.
 */
using Boardgame;
using System;
using DataKeys;
using Prototyping.Gui;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PieceButtonEffect : MonoBehaviour, IButtonEffect
{
    public delegate void ButtonActionDelegate(PieceButtonEffect buttonEffect);

    public event ButtonActionDelegate Selected;
    public event ButtonActionDelegate Hovered;

    public GameObject showOnHover;
    
    [NonSerialized]
    public bool isInGroup;
    
    private Animator anim;

    [SerializeField]
    private bool showInfoOnHover = true;

    [SerializeField]
    private HeroSkinSwap heroSkin;
    
    /// <summary>
    /// True while hover visuals are applied; every state change checks it first.
    /// </summary>
    private bool hovering;

    /// <summary>
    /// OnButtonRegular here only has an effect if hovering was already set, for example by Toggle.
    /// </summary>
    public void Init()
    {
        this.heroSkin.SetPickerAnimation(true);
        this.OnButtonRegular();
    }
    
    public void OnButtonRegular()
    {
        if (this.hovering)
        {
            if (this.showInfoOnHover)
            {
                this.showOnHover.SetActive(false);
            }
            
            this.heroSkin.SetHovering(false);
            this.hovering = false;
        }	
    }
    
    public void OnButtonHover(IButtonEffect.ControllerHandedness h)
    {
        if (!this.hovering)
        {
            if (this.showInfoOnHover)
            {
                this.showOnHover.SetActive(true);
            }
            
            this.heroSkin.SetHovering(true);
            this.hovering = true;

            if (this.Hovered != null) this.Hovered(this); 
        }
    }
    
    public void OnButtonDown()
    {
        
    }
    
    public void OnButtonDisable()
    {
        if (this.showInfoOnHover)
        {
            this.showOnHover.SetActive(false);
        }
    }
    
    public void OnButtonEnable(){}
    
    public void OnButtonOther(){}
    
    /// <summary>
    /// Clicking without a prior hover still raises Hovered first, then Selected.
    /// </summary>
    public void OnClicked(IButtonEffect.ControllerHandedness h)
    {
        if (!this.hovering)
        {
            if (this.showInfoOnHover)
            {
                this.showOnHover.SetActive(true);
            }
            
            this.heroSkin.SetHovering(true);
            this.hovering = true;
        
            if (this.Hovered != null) this.Hovered(this); 
        }

        if (this.Selected != null) this.Selected(this);	
    }

    /// <summary>
    /// Toggle and UnToggle set the flag and the info object directly. They skip the HeroSkinSwap
    /// hover and the showInfoOnHover check, and raise no events.
    /// </summary>
    public void Toggle()
    {
        this.hovering = true;
        this.showOnHover.SetActive(true);
    }

    public void UnToggle()
    {
        this.hovering = false;
        this.showOnHover.SetActive(false);
    }
}
