/*
 * Each frame, finds the health bar on this object if it has none yet, then pushes the inspector's
 * max health, max armor, health, armor and down flag into it.
 */
using UnityEngine;

public class HealthBarTestScript : MonoBehaviour
{
    public int maxHealth = 10;
    public int health = 10;
    public int maxArmor = 5;
    public int armor = 5;
    public int temporaryArmor = 3;
        
    public bool isDown;
    private Boardgame.Ui.HealthBarUIBase hb;

    void Update()
    {
        if(hb == null)
            hb = Fidelity.UnityMisc.Find.ComponentOnGameObject<Boardgame.Ui.HealthBarUIBase>(this);


        hb.SetupHealthBar(maxHealth, maxArmor, 0);
        hb.SetHealth(health, isDown, armor, 0);
    }
}
