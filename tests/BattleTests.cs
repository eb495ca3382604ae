/*
 * Drives whole battles through BattleScene the way a player would: it clicks buttons by name and
 * reads back the printed log, the manager's fields and the fighters' bars. Each test gets a fresh
 * scene whose constructor already runs the frames up to the Knight's first turn. Play then clicks
 * names in order, and each click runs frames until the battle waits again. Where an enemy's turn
 * can go more than one way, a test either accepts every outcome or first sets crit chance, damage
 * or health so that only one outcome can happen.
 */
using System.IO;
using System.Linq;
using Xunit;

// The engine stand-in keeps one scene and one frame clock, so the battles run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class BattleTests
{
    readonly StringWriter output = new StringWriter();
    readonly BattleScene scene;

    public BattleTests()
    {
        scene = new BattleScene(output);
        scene.RunFrames();
    }

    string Printed => output.ToString();

    void Play(params string[] clicks)
    {
        foreach (var name in clicks)
        {
            scene.Click(name);
        }
    }

    [Fact]
    public void BattleStartsWithTheTurnOrderBySpeedAndTheFastestHerosTurn()
    {
        // Speeds 8, 6, 5 and 3 sort into this order, fastest first.
        Assert.Equal(new[] { "Knight", "Goblin", "Mage", "Slime" }, scene.Manager.BattleQueue.Select(o => o.name));
        Assert.Equal("Normal", scene.Manager.currentState);
        Assert.Contains("Knight's turn", Printed);
        Assert.Equal("30/30", scene.Knight.playerText.text);
        Assert.Contains("Knight HP 30/30 MP 5/5 | Mage HP 20/20 MP 10/10 | Goblin HP 25/25 | Slime HP 20/20", Printed);
        Assert.Contains("Buttons: Attack, Skills, Defend, Knight, Mage, Goblin, Slime", Printed);
    }

    [Fact]
    public void EnemyHitsALivingHeroOrDefendsThenTheNextTurnStarts()
    {
        Play("Defend");

        // The Knight defended, so a Goblin hit on him is halved: 5 / 2 = 2.5 leaves 27.5 of 30. A
        // hit on the Mage is whole: 20 - 5 = 15.
        if (scene.Goblin.Defending)
        {
            Assert.Contains("Goblin defends!", Printed);
        }
        else if (scene.Knight.currentHealth < 30)
        {
            Assert.Contains("Goblin hits Knight for 2.5 damage!", Printed);
            Assert.Equal(27.5f, scene.Knight.HealthBar.value);
        }
        else
        {
            Assert.Contains("Goblin hits Mage for 5 damage!", Printed);
            Assert.Equal(15, scene.Mage.HealthBar.value);
        }
        Assert.Contains("Mage's turn", Printed);
        // After the Goblin's turn comes the Mage's, third in the speed order.
        Assert.Same(scene.Mage.gameObject, scene.Manager.currentTurn);
    }

    [Fact]
    public void AttackHitsForDamageCritsForMoreAndHalvesOnADefendingEnemy()
    {
        // Clicking an enemy without first choosing Attack must leave it untouched and keep the
        // menu state.
        Play("Slime");
        Assert.Equal(20, scene.Slime.currentHealth);
        Assert.Equal("Normal", scene.Manager.currentState);

        // A crit chance of 0 makes the Knight's 6 × 1 a plain 6: 20 - 6 = 14.
        scene.Knight.CritChance = 0;
        Play("Attack", "Slime");
        Assert.Contains("Knight hits Slime for 6 damage!", Printed);
        Assert.Equal(14, scene.Slime.HealthBar.value);

        // The Goblin's turn passes and the Mage acts; a crit chance of 100 forces a crit, 4 × 2 =
        // 8, so 14 - 8 = 6.
        scene.Mage.CritChance = 100;
        Play("Attack", "Slime");
        Assert.Contains("MAGE CRITS SLIME FOR 8 DAMAGE!", Printed);
        Assert.Equal(6, scene.Slime.currentHealth);

        // Set after the Slime's own turn has passed, so it still holds when the Knight, with crit
        // chance still 0, attacks again: 6 / 2 = 3, and 6 - 3 = 3.
        scene.Slime.Defending = true;
        Play("Attack", "Slime");
        Assert.Contains("Knight hits Slime for 3 damage!", Printed);
        Assert.Equal(3, scene.Slime.currentHealth);
    }

    [Fact]
    public void SkillAttackMultipliesDamageAndSpendsManaWhenThereIsEnough()
    {
        // The Knight has 5 mana, less than Fireball's 6, so no skill is chosen and no target menu
        // opens.
        Play("Skills", "Fireball");
        Assert.Null(scene.Manager.currentSkill);
        Assert.False(scene.Manager.SkillAttackUI.activeSelf);

        // Back and Defend pass the turn on to the Mage, whose 10 mana pays for it: 4 × 2 = 8
        // damage, 20 - 8 = 12, and 10 - 6 = 4 mana left.
        Play("Back", "Defend", "Skills", "Fireball", "Slime");
        Assert.Contains("Mage hits Slime for 8 damage!", Printed);
        Assert.Equal(12, scene.Slime.currentHealth);
        Assert.Equal(4, scene.Mage.ManaBar.value);
    }

    [Fact]
    public void HealRaisesHealthUpToTheMaximumAndSpendsMana()
    {
        scene.Goblin.Damage = scene.Slime.Damage = 0; // so that only the heals change the Mage's health
        // 25% of the Mage's maximum of 20 is 5, so 5 becomes 10, and the Knight's 5 mana drops by
        // Heal's 4 to 1.
        scene.Mage.currentHealth = 5;
        Play("Skills", "Heal", "Mage");
        Assert.Contains("Knight healed Mage for 25% of their HP!", Printed);
        Assert.Equal(10, scene.Mage.currentHealth);
        Assert.Equal("10/20", scene.Mage.playerText.text);
        Assert.Equal(1, scene.Knight.ManaBar.value);

        // 18 + 5 = 23 is held to the maximum of 20; the Mage's 10 mana less 4 leaves 6.
        scene.Mage.currentHealth = 18;
        Play("Skills", "Heal", "Mage");
        Assert.Contains("Mage healed themselves for 25% of their HP!", Printed);
        Assert.Equal(20, scene.Mage.currentHealth);
        Assert.Equal(6, scene.Mage.currentMana);
    }

    [Fact]
    public void DefendHalvesDamageUntilTheHerosNextTurn()
    {
        scene.Mage.currentHealth = 0; // leaves the Knight as the enemies' only target
        // Bounded at 20 rounds, since either enemy may defend instead of hitting; Defending must
        // already be cleared whenever the battle next waits for a click.
        for (int round = 0; round < 20 && !Printed.Contains("hits Knight"); round++)
        {
            Play("Defend");
            Assert.Contains("Knight defends!", Printed);
            Assert.False(scene.Knight.Defending);
        }
        // Either enemy's hit on the defending Knight is halved: 5 / 2 = 2.5 or 3 / 2 = 1.5.
        Assert.Matches("(Goblin hits Knight for 2.5|Slime hits Knight for 1.5) damage!", Printed);
    }

    [Fact]
    public void MenusOpenCloseAndGoBack()
    {
        Play("Skills");
        Assert.True(scene.Manager.SkillMenuUI.activeSelf);
        Assert.False(scene.Manager.NormalUI.activeSelf);

        // The Knight's 5 mana covers Heal's 4, so Heal opens the target menu that this Back then
        // leaves.
        Play("Heal", "Back");
        Assert.True(scene.Manager.SkillMenuUI.activeSelf);
        Assert.False(scene.Manager.SkillAttackUI.activeSelf);

        Play("Back");
        Assert.True(scene.Manager.NormalUI.activeSelf);
        Assert.Null(scene.Manager.currentSkill);
        Play("Mage"); // a skill backed out of is not cast
        Assert.Equal(5, scene.Knight.currentMana);

        Play("Attack");
        Assert.True(scene.Manager.AttackingUI.activeSelf);
        Play("Back");
        Assert.True(scene.Manager.NormalUI.activeSelf);
        Assert.Equal("Normal", scene.Manager.currentState);
        Assert.Null(scene.Manager.currentSkill);
    }

    [Fact]
    public void HoverShowsTheSkillsDetails()
    {
        scene.Click("Skills");
        // The skill menu must be open first, since Hover only finds active objects.
        scene.Hover("Fireball");
        Assert.Equal("Fireball \n\nMana Cost: 6 \nDamage Multiplier: 2\nExtra Crit Damage Multiplier: 1.5\nExtra Crit Chance: 0\n\nHurls a ball of fire at one enemy.", scene.Manager.skillText.text);
        scene.Hover("Heal");
        Assert.Equal("Heal \n\nMana Cost: 4 \nHeal Percentage: 25% \n\nRestores one ally's health.", scene.Manager.skillText.text);
    }

    [Fact]
    public void DeadFightersLeaveTheBattleUntilOneSideWins()
    {
        scene.Slime.currentHealth = 1;
        // Any Knight hit, 6 or more, takes the Slime from 1 to dead.
        Play("Attack", "Slime");
        Assert.Contains("Slime is dead", Printed);
        Assert.DoesNotContain(scene.Slime.gameObject, scene.Manager.BattleQueue);
        Assert.DoesNotContain(scene.Slime.gameObject, scene.Manager.EnemySide);

        scene.Goblin.currentHealth = 1;
        // The Goblin's turn passes, then the Mage's 4 damage, or more on a crit, finishes the last
        // enemy.
        Play("Attack", "Goblin");
        Assert.True(scene.Manager.YouWinUI.activeSelf);
        Assert.False(scene.Manager.BattleUI.activeSelf);
        // RunFrames prints the end screen's name after the bars and buttons.
        Assert.EndsWith("YouWinUI" + System.Environment.NewLine, Printed);

        // A second scene in which both heroes start at 0 health; its components join the same
        // static engine list as the first scene's.
        var lost = new BattleScene(new StringWriter());
        lost.RunFrames();
        lost.Knight.currentHealth = lost.Mage.currentHealth = 0;
        lost.Click("Defend");
        Assert.Equal("Mage is dead", lost.Manager.battleText.text);
        Assert.True(lost.Manager.GameOverUI.activeSelf);
    }
}
