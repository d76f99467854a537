/*
 * Sends a ToggleEnemyDecoration event carrying a localized header and description, then completes;
 * both strings are copied to clones.
 */
using UnityEngine;

[System.Serializable]
public class EnemyCommandToggleDecorations : EnemyCommand
{
    /// <summary>
    /// header and description hold keys that are passed through Localization.Get when the command
    /// starts.
    /// </summary>
    public string header;
    public string description;

    public EnemyCommandToggleDecorations()
    { }

    public static string CommandName()
    {
        return "ToggleDecorations";
    }

    protected override EnemyCommand InitClone(EnemyCommand other)
    {
        (other as EnemyCommandToggleDecorations).clone = true;
        (other as EnemyCommandToggleDecorations).header = this.header;
        (other as EnemyCommandToggleDecorations).description = this.description;

        return other;
    }

    public override void StartCommand(Enemy enemy)
    {
        base.StartCommand(enemy);

       // Translation happens at dispatch, so listeners receive text in the current language rather
       // than the keys.
       Evt<string, string>.Dispatch("ToggleEnemyDecoration", Localization.Get(header, true), Localization.Get(description, true));

        isDone = true;
    }

    public override void FixedUpdate()
    { }

}
