using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Player : MonoBehaviour
{
    //Behaviors
    public float Damage;
    public float CritChance;
    public float currentHealth;
    public float maxHealth;
    public float currentMana;
    public float maxMana;
    public float Speed;

    //UI
    public Text playerText;
    public BattleManager BattleManagerScript;
    public bool Defending;

    public Slider HealthBar;
    public Slider ManaBar;

    void Start()
    {
        currentHealth = maxHealth;
        currentMana = maxMana;
        playerText.text = currentHealth.ToString() + "/" + maxHealth.ToString();
        HealthBar.maxValue = maxHealth;
        HealthBar.value = currentHealth;
        ManaBar.maxValue = maxMana;
        ManaBar.value = currentMana;
    }

    void Update()
    {
        
    }

    public void checkState()
    {
        // Clicks on a party member only count while an ally-targetable skill is selected.
        if (BattleManagerScript.currentState == "Support")
        {
            ApplySupport(BattleManagerScript.currentSkill, BattleManagerScript.currentTurn, BattleManagerScript.currentTurnPlayerScript, BattleManagerScript.battleText);
        }
    }

    /// <summary>
    /// This does not end the turn; StartTurn ends the enemy's turn after Move.
    /// </summary>
    public void takeDamage(Enemy enemyScript)
    {
        float damage = enemyScript.Damage;
        if (Defending)
        {
            damage = damage / 2;
        }
        currentHealth -= damage;
        playerText.text = currentHealth.ToString() + "/" + maxHealth.ToString();
        BattleManagerScript.battleText.text = string.Format("{0} hits {1} for {2} damage!", BattleManagerScript.currentTurn.name, this.name, damage);
        HealthBar.value = currentHealth;
    }

    public void Defend()
    {
        Defending = true;
        BattleManagerScript.battleText.text = string.Format("{0} defends!", this.name);
    }

    public void ApplySupport(SkillPrefab currentSkill, GameObject currentTurn, Player playerScript, Text battleText)
    {
        if(currentSkill.isHeal)
        {
            // The heal is HealPercent out of 100 of the target's max health: 25 on a max of 80
            // heals 20, and the result is capped at the max.
            currentHealth += (currentSkill.HealPercent/100) * maxHealth;
            if (currentHealth > maxHealth)
            {
                currentHealth = maxHealth;
            }
            HealthBar.value = currentHealth;
            playerText.text = currentHealth.ToString() + "/" + maxHealth.ToString();
            bool healSelf=false;
            if(currentTurn == this.gameObject)
            {
                healSelf = true;
            }
            StartCoroutine(HealthText(healSelf, currentTurn, currentSkill, battleText));
        }
        // Mana comes from the caster, not the target. Support skills that don't heal still cost
        // mana and end the turn.
        playerScript.currentMana -= currentSkill.ManaCost;
        playerScript.ManaBar.value = playerScript.currentMana;
        BattleManagerScript.EndTurn();
    }

    IEnumerator HealthText(bool healSelf, GameObject currentTurn, SkillPrefab currentSkill, Text battleText)
    {
        // Delay doesn't change battleText, so this message stays up through the one-second pause.
        if (healSelf)
        {
            battleText.text = string.Format("{0} healed themselves for {1}% of their HP!",
                            currentTurn.name, currentSkill.HealPercent);
        }
        else
        {
            battleText.text = string.Format("{0} healed {1} for {2}% of their HP!", currentTurn.name, this.name, currentSkill.HealPercent);
        }
        yield return new WaitForSeconds(1);
    }
}
