using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The command of a waypoint: runs its commands one after another, each starting when the one
/// before it is done. Commands holding per-enemy state are cloned along with it.
/// </summary>
[System.Serializable]
public class EnemyCommandCustom : EnemyCommand
{
    public List<EnemyCommand> commands = new List<EnemyCommand>();

    private int current;

    public override bool cloneable
    {
        get { return true; }
    }

    public static string CommandName()
    {
        return "Custom";
    }

    protected override EnemyCommand InitClone(EnemyCommand other)
    {
        EnemyCommandCustom custom = other as EnemyCommandCustom;
        custom.commands = new List<EnemyCommand>(commands.Count);
        foreach (EnemyCommand command in commands)
        {
            custom.commands.Add(command != null && command.cloneable ? command.Clone() : command);
        }
        return custom;
    }

    public override void StartCommand(Enemy enemy)
    {
        base.StartCommand(enemy);
        current = 0;
        StartCurrent();
    }

    /// <summary>
    /// Starts commands until one keeps running; a command may end this one (or replace it on the
    /// enemy) while starting, which stops the walk through the list.
    /// </summary>
    private void StartCurrent()
    {
        while (current < commands.Count)
        {
            EnemyCommand command = commands[current];
            if (command != null)
            {
                command.StartCommand(target);
                if (isDone)
                {
                    return;
                }
                if (!command.isDone)
                {
                    return;
                }
            }
            current++;
        }
        isDone = true;
    }

    public override void FixedUpdate()
    {
        if (isDone || current >= commands.Count)
        {
            return;
        }
        EnemyCommand command = commands[current];
        command.FixedUpdate();
        if (!isDone && command.isDone)
        {
            current++;
            StartCurrent();
        }
    }

    public override void Destroy()
    {
        if (isClone)
        {
            foreach (EnemyCommand command in commands)
            {
                if (command != null && command.isClone)
                {
                    command.Destroy();
                }
            }
        }
        base.Destroy();
    }
}
