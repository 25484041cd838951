using System;

namespace GAlarm
{
	/// <summary>
	/// Sums for the quiz. The numbers grow with the difficulty; from difficulty 2.5 on there are
	/// products too.
	/// </summary>
	public class Maths
	{
		private static Random rnd = new Random();

		/// <summary>
		/// Four different answers, one of them (at index right) correct.
		/// </summary>
		public void AskQuestion(double difficulty, out string question, out int[] results, out int right)
		{
			int level = Math.Max(0, (int)(difficulty + 0.5));
			int low = 1 + 5 * level, high = 10 * (level + 1);
			int a = rnd.Next(low, high + 1), b = rnd.Next(low, high + 1), answer;

			switch (rnd.Next(level >= 3 ? 3 : 2))
			{
				case 0:
					question = a + " + " + b;
					answer = a + b;
					break;
				case 1:
					question = (a + b) + " - " + b;
					answer = a;
					break;
				default:
					a = rnd.Next(2, level + 3);
					b = rnd.Next(3, 10);
					question = a + " × " + b;
					answer = a * b;
					break;
			}

			results = new int[4];
			right = rnd.Next(4);
			results[right] = answer;
			for (int i = 0; i < 4; i++)
			{
				if (i == right) continue;
				int wrong;
				do wrong = answer + rnd.Next(-10, 11);
				while (wrong < 0 || wrong == answer || Array.IndexOf(results, wrong, 0, i) >= 0);
				results[i] = wrong;
			}
		}
	}
}
