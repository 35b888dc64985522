/*
 * Quest state flags. Unstarted is 0, so test for it with equality, because ANDing any value with 0
 * gives 0.
 */
using System;

[Flags]
public enum QuestState
{
	Unstarted = 0,
	InProgress = 1,
	Completed = 2,
	Failed = 4
}
