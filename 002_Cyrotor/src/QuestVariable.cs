/*
 * Pairs a variable name with a value object whose type is not restricted here.
 */
using System;

public class QuestVariable
{
    public QuestVariable() { }

    public QuestVariable(string name)
    {
        Name = name;
    }

    public QuestVariable(string name, object target)
    {
        Name = name;
        Object = target;
    }

    public string Name { get; set; }

    public object Object { get; set; }
}
