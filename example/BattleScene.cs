// Plays Unity's part for the battle scripts: builds the battle scene in code as the inspector would
// set it, runs the engine stand-in's frames, and delivers clicks and hovers typed on standard input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Keeps every object it creates in objects, in creation order; Find and the printed button list
/// both walk that list, so where several objects share a name (the three Back buttons), the first
/// one that is active in the hierarchy is the one used.
/// </summary>
public class BattleScene
{
    /// <summary>
    /// Each frame moves the engine clock a quarter second, so a coroutine that yields
    /// WaitForSeconds(1) resumes on the fourth frame after it yields; 0.25 adds up exactly in a
    /// float, so no frame is lost to rounding.
    /// </summary>
    public const float FrameSeconds = 0.25f;

    public readonly BattleManager Manager;
    public readonly Player Knight, Mage;
    public readonly Enemy Goblin, Slime;
    readonly List<GameObject> objects = new List<GameObject>();
    readonly TextWriter output;
    /// <summary>
    /// The text last printed from each Text; Show compares against it, so a message left in place
    /// over many frames prints once. Both start null, like the Text fields, so nothing prints until
    /// a text is set.
    /// </summary>
    string shownBattleText, shownSkillText;

    /// <summary>Commands on standard input: click NAME, hover NAME.</summary>
    public static void Main()
    {
        var scene = new BattleScene(Console.Out);
        scene.RunFrames();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // Splits at the first space only, so NAME may hold spaces; a line without a space
            // gives one word and gets the help line.
            string[] words = line.Trim().Split(' ', 2);
            if (words.Length == 2 && words[0] == "click")
            {
                scene.Click(words[1]);
            }
            else if (words.Length == 2 && words[0] == "hover")
            {
                scene.Hover(words[1]);
            }
            else
            {
                Console.WriteLine("Commands: click NAME, hover NAME");
            }
        }
    }

    public BattleScene(TextWriter output)
    {
        this.output = output;
        var managerObject = Add("BattleManager", null);
        var battleUI = Add("BattleUI", null);
        var normalUI = Add("NormalUI", battleUI);
        // The numbers are mana cost, damage multiplier and crit multiplier: Attack costs nothing
        // and scales damage by 1, or by 2 on a crit, which the tests' 6-damage hit and 4 × 2 = 8
        // crit bear out.
        var attack = Skill("Attack", normalUI, 0, 1, 2);
        attack.isRegularAttack = true;
        attack.isAttackSkill = true;
        attack.Description = "A plain hit with the weapon.";
        Button("Skills", normalUI, () => Manager.OpenSkillMenu());
        Button("Defend", normalUI, () => Manager.PlayerDefend());
        var skillMenuUI = Add("SkillMenuUI", battleUI);
        var fireball = Skill("Fireball", skillMenuUI, 6, 2, 1.5f);
        fireball.isAttackSkill = true;
        fireball.Description = "Hurls a ball of fire at one enemy.";
        var heal = Skill("Heal", skillMenuUI, 4, 0, 0);
        heal.isAllyTargetable = true;
        heal.isHeal = true;
        heal.HealPercent = 25;
        heal.Description = "Restores one ally's health.";
        Button("Back", skillMenuUI, () => Manager.CloseSkillMenu());
        var skillText = Add("SkillText", skillMenuUI).AddComponent<Text>();
        var attackingUI = Add("AttackingUI", battleUI);
        Button("Back", attackingUI, () => Manager.BackToRegularMenu());
        var skillAttackUI = Add("SkillAttackUI", battleUI);
        Button("Back", skillAttackUI, () => Manager.BackToSkillMenu());
        var battleText = Add("BattleText", battleUI).AddComponent<Text>();
        var gameOverUI = Add("GameOverUI", null);
        var youWinUI = Add("YouWinUI", null);
        gameOverUI.SetActive(false);
        youWinUI.SetActive(false);
        // Only these three start inactive; the other menus are left active as built, and Find and
        // the button list see whatever is active once the frames have run.
        skillAttackUI.SetActive(false);

        var playerGroup = Add("PlayerGroup", null);
        // The numbers are health, mana, damage, crit chance and speed; the speeds 8, 6, 5 and 3
        // are what the tests expect to order turns Knight, Goblin, Mage, Slime.
        Knight = Hero("Knight", playerGroup, 30, 5, 6, 10, 8);
        Mage = Hero("Mage", playerGroup, 20, 10, 4, 0, 5);
        var enemyGroup = Add("EnemyGroup", null);
        Goblin = Foe("Goblin", enemyGroup, 25, 5, 6);
        Slime = Foe("Slime", enemyGroup, 20, 3, 3);

        // added last, so that the fighters' and skills' Start run before its own
        Manager = managerObject.AddComponent<BattleManager>();
        Manager.BattleUI = battleUI;
        Manager.GameOverUI = gameOverUI;
        Manager.YouWinUI = youWinUI;
        Manager.NormalUI = normalUI;
        Manager.SkillMenuUI = skillMenuUI;
        Manager.AttackingUI = attackingUI;
        Manager.SkillAttackUI = skillAttackUI;
        Manager.battleText = battleText;
        Manager.skillText = skillText;
        Manager.playerGroup = playerGroup;
        Manager.enemyGroup = enemyGroup;
        // All references are set before any frame runs, and Start only runs inside Engine.Frame,
        // so every Start sees a fully wired scene.
        Knight.BattleManagerScript = Mage.BattleManagerScript = Manager;
        Goblin.BattleManagerScript = Slime.BattleManagerScript = Manager;
        attack.BattleManagerScript = fireball.BattleManagerScript = heal.BattleManagerScript = Manager;
    }

    GameObject Add(string name, GameObject parent)
    {
        var gameObject = new GameObject(name);
        gameObject.transform.SetParent(parent?.transform);
        objects.Add(gameObject);
        return gameObject;
    }

    void Button(string name, GameObject parent, UnityAction onClick)
    {
        Add(name, parent).AddComponent<Button>().onClick.AddListener(onClick);
    }

    SkillPrefab Skill(string name, GameObject parent, float manaCost, float damageMultiplier, float critDamageMultiplier)
    {
        // The skill's Button gets no listener here; what clicking it does is left to listeners
        // that other components add to it.
        var button = Add(name, parent);
        button.AddComponent<Button>();
        Add("Label", button).AddComponent<Text>();
        var skill = button.AddComponent<SkillPrefab>();
        button.AddComponent<SkillOnHover>();
        skill.SkillName = name;
        skill.ManaCost = manaCost;
        skill.DamageMultiplier = damageMultiplier;
        skill.CritDamageMultiplier = critDamageMultiplier;
        return skill;
    }

    Player Hero(string name, GameObject group, float health, float mana, float damage, float critChance, float speed)
    {
        var hero = Add(name, group).AddComponent<Player>();
        hero.maxHealth = health;
        hero.maxMana = mana;
        hero.Damage = damage;
        hero.CritChance = critChance;
        hero.Speed = speed;
        hero.HealthBar = Add("HealthBar", hero.gameObject).AddComponent<Slider>();
        hero.ManaBar = Add("ManaBar", hero.gameObject).AddComponent<Slider>();
        hero.playerText = Add("PlayerText", hero.gameObject).AddComponent<Text>();
        // Each fighter is also a button named after it, whose click calls its checkState; that is
        // how "click Slime" picks a target.
        hero.gameObject.AddComponent<Button>().onClick.AddListener(hero.checkState);
        return hero;
    }

    Enemy Foe(string name, GameObject group, float health, float damage, float speed)
    {
        var enemy = Add(name, group).AddComponent<Enemy>();
        enemy.maxHealth = health;
        enemy.Damage = damage;
        enemy.Speed = speed;
        enemy.HealthBar = Add("HealthBar", enemy.gameObject).AddComponent<Slider>();
        enemy.gameObject.AddComponent<Button>().onClick.AddListener(enemy.checkState);
        return enemy;
    }

    GameObject Find(string name, Func<GameObject, bool> usable, string what)
    {
        // activeInHierarchy needs the object and every parent to be active, so buttons of hidden
        // menus are never found. When nothing matches, a notice is printed and null returned, and
        // Click and Hover then run no frames.
        var found = objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy && usable(o));
        if (found == null)
        {
            output.WriteLine("No active {0} named {1}", what, name);
        }
        return found;
    }

    /// <summary>Clicks the active button of that name, then runs frames.</summary>
    public void Click(string name)
    {
        var button = Find(name, o => o.GetComponent<Button>() != null, "button");
        if (button != null)
        {
            // Listeners run right away; a coroutine that one starts runs to its first yield here
            // and goes on in the frames that follow.
            button.GetComponent<Button>().onClick.Invoke();
            RunFrames();
        }
    }

    /// <summary>Sends pointer-enter to the handlers of the active object of that name, then runs frames.</summary>
    public void Hover(string name)
    {
        var target = Find(name, o => true, "object");
        if (target != null)
        {
            foreach (var handler in target.GetComponents<IPointerEnterHandler>())
            {
                // Every IPointerEnterHandler on the object gets its own empty event data, in the
                // order the components were added.
                handler.OnPointerEnter(new PointerEventData());
            }
            RunFrames();
        }
    }

    /// <summary>
    /// Checks activeSelf only, which is enough for these root objects; null while neither end
    /// screen shows.
    /// </summary>
    GameObject EndScreen => new[] { Manager.GameOverUI, Manager.YouWinUI }.FirstOrDefault(o => o.activeSelf);

    /// <summary>
    /// Runs frames until the battle waits for a click or an end screen is shown, printing each new
    /// message, then the fighters' bars and the buttons that can be clicked.
    /// </summary>
    public void RunFrames()
    {
        do
        {
            Engine.Frame(FrameSeconds);
            // Texts are read once per frame, so a text that is set and replaced within a single
            // frame never prints.
            Show(Manager.battleText.text, ref shownBattleText);
            Show(Manager.skillText.text, ref shownSkillText);
        } while (EndScreen == null && !new[] { "Normal", "Attack", "Support" }.Contains(Manager.currentState));
        // Each bar prints as value/maxValue, for example Knight HP 27.5/30 after a halved 5-point
        // hit.
        var bars = new[] { Knight, Mage }.Select(p => string.Format("{0} HP {1} MP {2}", p.name, Bar(p.HealthBar), Bar(p.ManaBar)))
            .Concat(new[] { Goblin, Slime }.Select(e => string.Format("{0} HP {1}", e.name, Bar(e.HealthBar))));
        output.WriteLine(string.Join(" | ", bars));
        // Fighters appear here too, since they carry Buttons; a name shared by several active
        // buttons is listed once per button.
        output.WriteLine("Buttons: " + string.Join(", ", objects.Where(o => o.activeInHierarchy && o.GetComponent<Button>() != null).Select(o => o.name)));
        var endScreen = EndScreen;
        if (endScreen != null)
        {
            output.WriteLine(endScreen.name);
        }
    }

    static string Bar(Slider bar) => bar.value + "/" + bar.maxValue;

    void Show(string text, ref string shown)
    {
        // Only the last printed text is kept, so a message that comes back after another prints
        // again.
        if (text != shown)
        {
            shown = text;
            output.WriteLine(text);
        }
    }
}
