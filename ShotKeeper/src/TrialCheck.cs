using System;
using Microsoft.Win32;

namespace ShotKeeper
{
	/// <summary>
	/// The trial runs 30 days from the first start, which is recorded under the current user's
	/// Software\ShotKeeper key the first time the check runs.
	/// </summary>
	public class TrialCheck
	{
		public const int TrialDays = 30;

		public static bool IsExpired()
		{
			RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\ShotKeeper");
			object first = key.GetValue("FirstStart");
			if (first == null)
			{
				first = DateTime.Now.Ticks.ToString();
				key.SetValue("FirstStart", first);
			}
			key.Close();
			return (DateTime.Now - new DateTime(Convert.ToInt64(first))).TotalDays > TrialDays;
		}
	}
}
