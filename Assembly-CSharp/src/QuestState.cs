/*
 * Quest states as bit flags. Unstarted is zero, which means no flag is set.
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
