/*
 * Pairs a major empire with a statistics snapshot and keeps a current score read from that
 * snapshot.
 */
using System;
using Cyrotor;

public class GameScoreComparer
{
	public GameScoreComparer(MajorEmpire majorEmpire, Snapshot snapshot)
	{
		if (majorEmpire == null)
		{
			throw new ArgumentNullException("majorEmpire");
		}

		if (snapshot == null)
		{
			throw new ArgumentNullException("snapshot");
		}

		this.MajorEmpire = majorEmpire;
		this.Snapshot = snapshot;
	}

	public MajorEmpire MajorEmpire { get; private set; }

	public float Score { get; set; }

	public Snapshot Snapshot { get; private set; }

	/// <summary>
	/// Stores and returns the value that TryRead writes out for the named entry.
	/// </summary>
	public float Reset(StaticString name)
	{
		float score;

		this.Snapshot.TryRead(name, out score);
		this.Score = score;

		return score;
	}
}
