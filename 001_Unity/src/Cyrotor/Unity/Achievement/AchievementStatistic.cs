/*
 * Holds one achievement statistic whose type, copied from its definition, decides whether reads
 * and writes use the integer field or the float field; the other field is left untouched.
 */
using System;

namespace Cyrotor.Unity.Achievement
{
    public class AchievementStatistic
    {
        public StaticString Name;

        public StatisticType Type;

        public int IntValue;

        public float FloatValue;

        public AchievementStatistic(AchievementStatisticDefinition statisticDefinition, float value)
        {
            // Type is set before SetValue because SetValue branches on it.
            this.Type = statisticDefinition.StatisticType;
            this.Name = statisticDefinition.Name;

            SetValue(value);
        }

        public float Value
        {
            get
            {
                if (this.Type == StatisticType.Float)
                {
                    return this.FloatValue;
                }
                else if (this.Type == StatisticType.Int)
                {
                    return this.IntValue;
                }

                // Returns -1 for a Type that is neither Int nor Float.
                return -1;
            }
        }

        public void SetValue(float value)
        {
            if (this.Type == StatisticType.Float)
            {
                this.FloatValue = value;
            }
            else if (this.Type == StatisticType.Int)
            {
                // The cast truncates toward zero: 2.7 becomes 2 and -2.7 becomes -2.
                this.IntValue = (int)value;
            }
        }

        public void AddToStat(float value)
        {
            if (this.Type == StatisticType.Float)
            {
                this.FloatValue += value;
            }
            else if (this.Type == StatisticType.Int)
            {
                // Each addend is truncated on its own, so adding 0.6 twice to an Int statistic
                // leaves it unchanged.
                this.IntValue += (int)value;
            }
        }

        public void Increment()
        {
            if (this.Type == StatisticType.Float)
            {
                this.FloatValue += 1;
            }
            else if (this.Type == StatisticType.Int)
            {
                this.IntValue += 1;
            }
        }

        public enum StatisticType
        {
            Int,

            Float
        }
    }
}
