/*
 * Holds a ushort counter that is compared by value and advanced by Increase.
 */
using System;

namespace Cyrotor.Extensions
{
	public struct EvaluationTime : IEquatable<EvaluationTime>
	{
		private ushort lastTime;

		public EvaluationTime(ushort initValue = 1)
		{
			this.lastTime = initValue;
		}

		public void Increase()
		{
			this.lastTime += 1;
			// Reaching 65535 restarts the count at 1, so 65534 steps to 1 and the count skips 0 on
			// wrap.
			if (this.lastTime == ushort.MaxValue)
			{
				this.lastTime = 1;
			}
		}

		public bool Equals(EvaluationTime other)
		{
			return this.lastTime.Equals(other.lastTime);
		}
	}
}
