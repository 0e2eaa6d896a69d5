// Stand-in for the Unity engine's Social API (not Unity itself), as its own local platform does:
// an in-memory local user that signs in, and achievements kept in memory. A test may set
// Social.SimulateSignInFailure to have sign-ins fail.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
	public interface IAchievement
	{
		string id { get; }
		double percentCompleted { get; }
		bool completed { get; }
		DateTime lastReportedDate { get; }
	}

	public interface ILocalUser
	{
		bool authenticated { get; }
		void Authenticate(Action<bool> callback);
	}
}

namespace UnityEngine
{
	public static class Social
	{
		class LocalUser : ILocalUser
		{
			public bool authenticated { get; set; }

			public void Authenticate(Action<bool> callback)
			{
				authenticated = !SimulateSignInFailure;
				callback(authenticated);
			}
		}

		class Achievement : IAchievement
		{
			public string id { get; set; }
			public double percentCompleted { get; set; }
			public bool completed { get { return percentCompleted >= 100.0; } }
			public DateTime lastReportedDate { get; set; }
		}

		/// <summary>Test-facing: sign-ins fail while this is set.</summary>
		public static bool SimulateSignInFailure;

		static LocalUser user = new LocalUser();
		static Dictionary<string, Achievement> achievements = new Dictionary<string, Achievement>();

		public static ILocalUser localUser
		{
			get { return user; }
		}

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			if (!user.authenticated)
			{
				callback(false);
				return;
			}
			achievements[achievementID] = new Achievement { id = achievementID, percentCompleted = progress, lastReportedDate = DateTime.Now };
			callback(true);
		}

		public static void LoadAchievements(Action<IAchievement[]> callback)
		{
			callback(new List<IAchievement>(achievements.Values).ToArray());
		}

		/// <summary>Shows the reported achievements, on the console.</summary>
		public static void ShowAchievementsUI()
		{
			Debug.Log("Achievements: " + achievements.Count + " reported");
			foreach (Achievement achievement in achievements.Values)
			{
				Debug.Log("  " + achievement.id + " " + achievement.percentCompleted + "%");
			}
		}
	}
}
