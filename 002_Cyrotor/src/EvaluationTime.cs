/*
 * Value-compared ushort counter: Increase adds one, and a step from 65534 jumps back to 1,
 * skipping 65535 and 0.
 */
using System;

public struct EvaluationTime : IEquatable<EvaluationTime>
{
    public EvaluationTime(ushort initValue = 1)
    {
        this.lastTime = initValue;
    }
    
    public void Increase()
    {
        this.lastTime += 1;

        if (this.lastTime == 65535)
        {
            this.lastTime = 1;
        }
    }

    public bool Equals(EvaluationTime other)
    {
        return this.lastTime.Equals(other.lastTime);
    }
    private ushort lastTime;
}
