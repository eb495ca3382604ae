/*
 * Runs a turn-based battle. At start it gathers the children of the two group objects into the two
 * sides, sorts them by speed into a turn queue, then treats the queue head as the acting unit. A
 * player unit waits for UI input, whose handlers set currentState and currentSkill for
 * Enemy.checkState to read; an enemy unit acts at once. Every turn ends through EndTurn, which
 * moves the head to the back, pauses a second, removes units at zero health and then either ends
 * the battle or starts the next turn. UI panels are switched in step with currentState.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BattleManager : MonoBehaviour
{
    [Header("UI")]
    public GameObject BattleUI;
    public GameObject GameOverUI;
    public GameObject YouWinUI;
    public GameObject NormalUI;
    public GameObject SkillMenuUI;
    public GameObject AttackingUI;
    public GameObject SkillAttackUI;
    public Text battleText;
    public Text skillText;

    [Header("Current")]
    public string currentState;
    public GameObject currentTurn;
    public Enemy currentTurnEnemyScript;
    public Player currentTurnPlayerScript;
    /// <summary>
    /// Set by SelectSkill and cleared by CloseSkillMenu and BackToRegularMenu; its mana cost is
    /// paid only when the hit lands in Enemy.takeDamage.
    /// </summary>
    public SkillPrefab currentSkill;

    [Header("Groups")]
    public GameObject playerGroup;
    public GameObject enemyGroup;
    public List<GameObject> PlayerSide = new List<GameObject>();
    public List<GameObject> EnemySide = new List<GameObject>();
    /// <summary>
    /// Turn order, where index 0 is the unit acting now; EndTurn moves it to the back and checkDead
    /// drops dead units.
    /// </summary>
    public List<GameObject> BattleQueue = new List<GameObject>();
    /// <summary>
    /// Units already reported dead, checked by checkDead alongside their removal from the side
    /// lists.
    /// </summary>
    public List<GameObject> DeadPlayers = new List<GameObject>();
    public List<GameObject> DeadEnemies = new List<GameObject>();

    #region Unity Functions
    void Start()
    {
        // Every direct child of each group becomes a unit of that side, in hierarchy order.
        int enemyChildren = enemyGroup.transform.childCount;
        for (int i = 0; i < enemyChildren; i++)
        {
            GameObject child = enemyGroup.transform.GetChild(i).gameObject;
            EnemySide.Add(child);
        }
        int playerChildren = playerGroup.transform.childCount;
        for (int i = 0; i < playerChildren; i++)
        {
            GameObject child = playerGroup.transform.GetChild(i).gameObject;
            PlayerSide.Add(child);
        }
        // Builds BattleQueue by insertion, fastest first: each unit goes before the first queued
        // unit it is strictly faster than, or else at the end. Enemies are inserted before players
        // and ties never move ahead, so an enemy and a player both at speed 5 give the enemy the
        // earlier turn.
        foreach (var enemy in EnemySide)
        {
            // if the queue is empty, add the first enemy to make it non-empty
            if (BattleQueue.Count < 1)
            {
                BattleQueue.Add(enemy);
                continue;
            } else
            {
                //get the battle queue ready
                int queueIndex = 0;

                Enemy newScript = enemy.GetComponent<Enemy>();
                
                //go through battle queue
                foreach (var entity in BattleQueue)
                {
                    if (PlayerSide.Contains(entity))
                    {
                        Player playerScript = entity.GetComponent<Player>();
                        if (newScript.Speed > playerScript.Speed)
                        {
                            // Breaking right after Insert leaves the foreach before its enumerator
                            // sees the changed list, which would otherwise throw.
                            BattleQueue.Insert(queueIndex, enemy);
                            break;
                        }
                    }
                    else
                    {
                        if (EnemySide.Contains(entity))
                        {
                            Enemy queueScript = entity.GetComponent<Enemy>();
                            if (newScript.Speed > queueScript.Speed)
                            {
                                BattleQueue.Insert(queueIndex, enemy);
                                break;
                            }
                        }
                    }
                    // The last queued unit was reached without finding a slower one, so the new
                    // unit is appended. With speeds 8 and 5 queued and a new speed of 3, index 0
                    // fails, index 1 is the last entry (Count 2 == 1 + 1), so the 3 goes in at
                    // index 2.
                    if (BattleQueue.Count == queueIndex + 1)
                    {
                        BattleQueue.Insert(queueIndex + 1, enemy);
                        break;
                    }
                    queueIndex++;
                }
                
            }            
        }
        foreach (var player in PlayerSide)
        {
            if (BattleQueue.Count < 1)
            {
                BattleQueue.Add(player);
                continue;
            } else
            {
                int queueIndex = 0;
                Player newScript = player.GetComponent<Player>();
                foreach (var entity in BattleQueue)
                {
                    // Players are matched to a side by parent transform rather than list
                    // membership; this agrees with the side lists because both were filled from
                    // these same children.
                    if (entity.transform.parent == playerGroup.transform)
                    {
                        Player playerScript = entity.GetComponent<Player>();
                        if (newScript.Speed > playerScript.Speed)
                        {
                            BattleQueue.Insert(queueIndex, player);
                            break;
                        }
                            
                    }
                    if (entity.transform.parent == enemyGroup.transform)
                    {
                        Enemy enemyScript = entity.GetComponent<Enemy>();
                        if (newScript.Speed > enemyScript.Speed)
                        {
                            BattleQueue.Insert(queueIndex, player);
                            break;
                        }
                    }
                    if (BattleQueue.Count == queueIndex + 1)
                    {
                        BattleQueue.Insert(queueIndex + 1, player);
                        break;
                    }
                    queueIndex++;
                }
            }
        }
        StartTurn();
    }
    void Update()
    {

    }
    #endregion

    /// <summary>
    /// Grabs the current turn assignment and manages what UI and Enemies are affiliated
    /// </summary>
    public void StartTurn()
    {
        // The queue must not be empty; its head is the unit whose turn this is.
        currentTurn = BattleQueue[0];
        if (PlayerSide.Contains(currentTurn))
        {
            currentTurnPlayerScript = currentTurn.GetComponent<Player>();
            // Clearing Defending here ends any defence this player set on their previous turn, so
            // it covered every enemy action in between.
            currentTurnPlayerScript.Defending = false;
            currentState = "Normal";
            AttackingUI.SetActive(false);
            NormalUI.SetActive(true);
            SkillMenuUI.SetActive(false);
            battleText.text = currentTurn.name + "'s turn";
        } else
        {
            if (EnemySide.Contains(currentTurn))
            {
                currentTurnEnemyScript = currentTurn.GetComponent<Enemy>();
                currentState = "Enemy";
                AttackingUI.SetActive(false);
                NormalUI.SetActive(false);
                SkillMenuUI.SetActive(false);
                // The enemy's move resolves within this call, so its turn ends straight away; the
                // one-second pause in Delay keeps its result on screen before the next turn.
                currentTurnEnemyScript.Move();
                EndTurn();
            }
        }
        // if turn is party member, bring up menu and set status
        // if turn is enemy, run enemy code
    }

    /// <summary>
    /// Moves you to the back of the battle Queue
    /// </summary>
    public void EndTurn()
    {
        StartCoroutine(Delay());
    }

    /// <summary>
    /// Shared turn-end step: hides every action menu so no choice can be made during the pause,
    /// moves the acting unit from head to tail, then hands over to checkDead after one second.
    /// </summary>
    IEnumerator Delay()
    {
        currentState = "Standby";
        AttackingUI.SetActive(false);
        NormalUI.SetActive(false);
        SkillMenuUI.SetActive(false);
        SkillAttackUI.SetActive(false);
        // Appending before RemoveAt(0) keeps the order right even with one unit queued: [A]
        // becomes [A, A], then [A].
        BattleQueue.Insert(BattleQueue.Count, currentTurn);
        BattleQueue.RemoveAt(0);
        yield return new WaitForSeconds(1);
        StartCoroutine(checkDead());
    }

    /// <summary>
    /// Dead units are first gathered into DeadQueue because the side lists can't be changed while
    /// they are iterated. Each death is shown for a second. Players are checked before enemies, so
    /// if both sides fall on the same turn the battle ends in GameOver.
    /// </summary>
    IEnumerator checkDead()
    {
        List<GameObject> DeadQueue = new List<GameObject>();
        foreach(var player in PlayerSide)
        {
            Player script = player.GetComponent<Player>();
            if (script.currentHealth <= 0 && DeadPlayers.IndexOf(player)<0)
            {
                DeadQueue.Add(player);
            }
        }
        foreach(var deadPlayer in DeadQueue)
        {
            DeadPlayers.Add(deadPlayer);
            BattleQueue.Remove(deadPlayer);
            PlayerSide.Remove(deadPlayer);
            battleText.text = deadPlayer.name + " is dead";
            yield return new WaitForSeconds(1);
            if (PlayerSide.Count <= 0)
            {
                //End the Game
                GameOver();
                // yield break stops the coroutine so no further turn is started behind the end
                // screen.
                yield break;
            }
        }
        DeadQueue = new List<GameObject>();
        foreach (var enemy in EnemySide)
        {
            Enemy script = enemy.GetComponent<Enemy>();
            if (script.currentHealth <= 0 && DeadEnemies.IndexOf(enemy) < 0)
            {
                DeadQueue.Add(enemy);
            }
        }
        foreach (var deadEnemy in DeadQueue)
        {
            DeadEnemies.Add(deadEnemy);
            BattleQueue.Remove(deadEnemy);
            EnemySide.Remove(deadEnemy);
            battleText.text = deadEnemy.name + " is dead";
            yield return new WaitForSeconds(1);
            if (EnemySide.Count <= 0)
            {
                //You win!
                YouWin();
                yield break;
            }
        }
        // Reached only while both sides still have units.
        StartTurn();
    }

    public void GameOver()
    {
        BattleUI.SetActive(false);
        GameOverUI.SetActive(true);
    }

    public void YouWin()
    {
        BattleUI.SetActive(false);
        YouWinUI.SetActive(true);
    }

    /// <summary>
    /// Opens the skill menu
    /// </summary>
    public void OpenSkillMenu()
    {
        NormalUI.SetActive(false);
        SkillMenuUI.SetActive(true);
    }

    /// <summary>
    /// closes and nullifies skill
    /// </summary>
    public void CloseSkillMenu()
    {
        NormalUI.SetActive(true);
        SkillMenuUI.SetActive(false);
        currentSkill = null;
    }

    /// <summary>
    /// Backs out of Skill Attack
    /// </summary>
    public void BackToSkillMenu()
    {
        // Back in "Normal", clicks on enemies do nothing; currentSkill stays set until
        // CloseSkillMenu clears it.
        currentState = "Normal";
        SkillAttackUI.SetActive(false);
        SkillMenuUI.SetActive(true);
    }

    /// <summary>
    /// Back to Normal UI irregardless of Skill Menu (used for Regular Attacks)
    /// </summary>
    public void BackToRegularMenu()
    {
        currentState = "Normal";
        AttackingUI.SetActive(false);
        NormalUI.SetActive(true);
        currentSkill = null;
    }

    public void PlayerDefend()
    {
        // Player.Defend is followed at once by EndTurn; StartTurn clears the flag when this
        // player's turn comes round again.
        currentTurnPlayerScript.Defend();
        EndTurn();
    }

    /// <summary>
    /// Selects the skill if the current player has enough mana
    /// </summary>
    public void SelectSkill(SkillPrefab newSkill)
    {
        // With too little mana nothing changes, so the menu stays as it is and the click has no
        // visible effect.
        if (currentTurnPlayerScript.currentMana >= newSkill.ManaCost)
        {
            currentSkill = newSkill;
            currentState = "Attack";
            // Regular attacks are picked from the normal menu, so they swap out NormalUI; other
            // skills come from the skill menu and swap out SkillMenuUI.
            if (newSkill.isRegularAttack)
            {
                AttackingUI.SetActive(true);
                NormalUI.SetActive(false);
            } else
            {
                if (newSkill.isAllyTargetable)
                {
                    SkillAttackUI.SetActive(true);
                    SkillMenuUI.SetActive(false);
                    // Ally-targeted skills switch to "Support", which Enemy.checkState ignores, so
                    // clicking an enemy can't apply them as damage.
                    currentState = "Support";
                }
                else
                {
                    SkillAttackUI.SetActive(true);
                    SkillMenuUI.SetActive(false);
                }
            }
        }
    }
    public void ChangeSkillText(SkillPrefab newSkill)
    {
        // Name and cost always appear; attack figures appear only for attack skills and the heal
        // percentage only for heal skills, so a skill with both flags shows both blocks before the
        // description.
        skillText.text = string.Format("{0} \n\nMana Cost: {1} \n", newSkill.SkillName, newSkill.ManaCost);
        if (newSkill.isAttackSkill == true)
        {
            skillText.text += string.Format("Damage Multiplier: {0}\nExtra Crit Damage Multiplier: {1}\nExtra Crit Chance: {2}\n\n", 
                newSkill.DamageMultiplier, newSkill.CritDamageMultiplier, newSkill.CritChance);
        }
        if (newSkill.isHeal)
        {
            skillText.text += string.Format("Heal Percentage: {0}% \n\n", 
                newSkill.HealPercent);
        }
        skillText.text += newSkill.Description;
    }
}
