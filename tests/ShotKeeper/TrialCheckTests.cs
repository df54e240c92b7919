using System;
using Microsoft.Win32;
using Xunit;

namespace ShotKeeper.Tests
{
	// The trial record is shared with the Mainwin tests, so they never run at the same time.
	[CollectionDefinition("TrialRecord", DisableParallelization = true)]
	public class TrialRecordCollection { }

	// Sets the recorded first start (null: none) for the duration of a test.
	public class TrialRecord : IDisposable
	{
		readonly object m_Saved;

		public TrialRecord(object firstStart)
		{
			m_Saved = Key().GetValue("FirstStart");
			Set(firstStart);
		}

		public static RegistryKey Key() { return Registry.CurrentUser.CreateSubKey("Software\\ShotKeeper"); }

		static void Set(object value)
		{
			using (RegistryKey key = Key())
			{
				if (value == null)
					key.DeleteValue("FirstStart", false);
				else
					key.SetValue("FirstStart", value);
			}
		}

		public void Dispose() { Set(m_Saved); }
	}

	[Collection("TrialRecord")]
	public class TrialCheckTests
	{
		[Fact]
		public void FirstStart_IsRecorded_AndNotExpired()
		{
			using (new TrialRecord(null))
			{
				Assert.False(TrialCheck.IsExpired());
				long first = Convert.ToInt64(TrialRecord.Key().GetValue("FirstStart"));
				Assert.InRange(DateTime.Now.Ticks - first, 0, TimeSpan.TicksPerMinute);
				// A second start keeps the first record.
				Assert.False(TrialCheck.IsExpired());
				Assert.Equal(first, Convert.ToInt64(TrialRecord.Key().GetValue("FirstStart")));
			}
		}

		[Theory]
		[InlineData(31, true)]
		[InlineData(29, false)]
		public void ExpiresMoreThan30DaysAfterFirstStart(int daysAgo, bool expired)
		{
			using (new TrialRecord(DateTime.Now.AddDays(-daysAgo).Ticks.ToString()))
				Assert.Equal(expired, TrialCheck.IsExpired());
		}
	}
}
