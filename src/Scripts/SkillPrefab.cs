/*
 * Skill definition that also serves as its own menu button: on start it labels the button with
 * SkillName and sends clicks to BattleManager.SelectSkill, while hover text comes through
 * ChangeSkillText. SkillButton and SkillText are replaced with the components found on this
 * object, whatever the inspector held.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkillPrefab : MonoBehaviour
{
    public string SkillName;
    public float DamageMultiplier;
    public float CritChance;
    public float CritDamageMultiplier;
    public float ManaCost;
    public bool isRegularAttack;
    public bool isAttackSkill;
    public bool isAllyTargetable;
    public bool isHeal;
    public float HealPercent;
    public string Description;
    public Button SkillButton;
    public Text SkillText;
    public BattleManager BattleManagerScript;

    void Start()
    {
        SkillButton = GetComponent<Button>();
        SkillText = GetComponentInChildren<Text>();
        SkillText.text = SkillName;
        SkillButton.onClick.AddListener(SelectSkill);
    }

    private void SelectSkill()
    {
        BattleManagerScript.SelectSkill(this);
    }

    public void ChangeSkillText()
    {
        BattleManagerScript.ChangeSkillText(this);
    }
    
}
