/*
 * Enemy unit that holds health, speed and damage. On its turn it either attacks a random player
 * still on the player side or defends. It takes damage from the current player's chosen skill
 * while the battle is in the "Attack" state, and each hit it takes ends the player's turn through
 * BattleManager.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Enemy : MonoBehaviour
{
    //Behaviors
    public float currentHealth;
    public float maxHealth;
    public float Speed;
    public float Damage;
    public BattleManager BattleManagerScript;
    public bool Defending;
    //UI
    public Slider HealthBar;

    void Start()
    {
        currentHealth = maxHealth;
        HealthBar.maxValue = maxHealth;
        HealthBar.value = currentHealth;
    }

    void Update()
    {
        
    }

    public void Move()
    {
        Defending = false;
        // Integer Random.Range excludes its upper bound, so the roll is 1 to 4: 1–3 attack (75%),
        // 4 defends (25%).
        int moveRoll = Random.Range(1, 5);
        if (moveRoll >= 1 && moveRoll <= 3)
        {
            Attack();
        }
        else
        {
            if (moveRoll == 4)
            {
                Defend();
            }
        }
    }

    public void Attack()
    {
        List<GameObject> playerParty = BattleManagerScript.PlayerSide;
        int partyCount = playerParty.Count;
        // Picks uniformly among the players still on PlayerSide, since checkDead removes the dead
        // ones.
        int playerIndex = Random.Range(0, partyCount);
        playerParty[playerIndex].GetComponent<Player>().takeDamage(this);
    }

    public void Defend()
    {
        Defending = true;
        BattleManagerScript.battleText.text = string.Format("{0} defends!", this.name);
    }
    public void checkState()
    {
        if (BattleManagerScript.currentState == "Attack")
        {
            takeDamage(BattleManagerScript.currentTurnPlayerScript, BattleManagerScript.currentSkill);
        }
    }

    /// <summary>
    /// Applies skill damage to self
    /// </summary>
    private void takeDamage(Player playerScript, SkillPrefab attackScript)
    {
        float damage = playerScript.Damage * attackScript.DamageMultiplier;
        // Crit chances are percentages added together and compared with a 0–99 roll; for example
        // 10 + 15 = 25 makes rolls 0–24 crit.
        float critChanceAdd = playerScript.CritChance + attackScript.CritChance;
        int roll = Random.Range(0, 100);
        bool isCrit = false;
        if (roll < critChanceAdd)
        {
            damage = damage * attackScript.CritDamageMultiplier;
            isCrit = true;
        }
        // Halving comes after the crit multiplier: Damage 20 × 1.5 = 30, a crit at ×2 gives 60,
        // and defending brings it to 30.
        if (Defending)
        {
            damage = damage / 2;
        }
        if (!isCrit)
        {
            BattleManagerScript.battleText.text = string.Format("{0} hits {1} for {2} damage!", BattleManagerScript.currentTurn.name, this.name, damage);
        } else
        {
            BattleManagerScript.battleText.text = string.Format("{0} crits {1} for {2} damage!", BattleManagerScript.currentTurn.name, this.name, damage).ToUpper();
        }         
        // Health can go below zero; checkDead treats anything at or below zero as dead.
        currentHealth -= damage;
        HealthBar.value = currentHealth;
        // Mana is paid here, after the hit, not when the skill is picked.
        playerScript.currentMana -= attackScript.ManaCost;
        playerScript.ManaBar.value = playerScript.currentMana;
        BattleManagerScript.EndTurn();
    }

}
