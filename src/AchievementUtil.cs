/*
 * Maps each Achievement enum value to a record holding its platform social ID string and a lazily
 * loaded icon, and exposes extension methods that read these, resolve a social ID back to its
 * achievement, build localization keys and query unlock state. The static constructor fills both
 * lookup tables once: it adds one record per enum value, assigns social IDs by hand, then builds
 * the reverse map from every non-empty ID. Localized text and unlock state come from
 * LocalizationManager and AchievementManager.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public static class AchievementUtil
{
    private class AchievementData
    {
        public Achievement achievement;
        public string socialID;        

        /// <summary>
        /// Cache for Icon; a failed load leaves it null, so the next access tries Resources.Load
        /// again.
        /// </summary>
        private Texture2D icon;
        public Texture2D Icon
        {
            get
            {
                if (icon == null)
                {
                    // The path uses the lowercased enum name, e.g. Beat10Levels loads
                    // "Achievements/icon_beat10levels".
                    icon = Resources.Load("Achievements/icon_" + achievement.ToString().ToLowerInvariant()) as Texture2D;
                }

                return icon;
            }
        }

        public AchievementData(Achievement achievement)
        {
            this.achievement = achievement;
        }

        public AchievementData()
        {

        }
    }

    /// <summary>
    /// Holds a record for every enum value, so indexing with any Achievement succeeds; values never
    /// given an ID return a null social ID.
    /// </summary>
    static Dictionary<Achievement, AchievementData> achievementData = new Dictionary<Achievement, AchievementData>();
    static Dictionary<string, Achievement> achievementSocialMap = new Dictionary<string, Achievement>();

    static AchievementUtil()
    {
        Array allAchievements = Enum.GetValues(typeof(Achievement));

        foreach (var achievement in allAchievements)
        {
            achievementData.Add((Achievement)achievement, new AchievementData((Achievement)achievement));
        }

        // These assignments must follow the loop above, because the indexer throws
        // KeyNotFoundException for a value with no record.
        achievementData[Achievement.BasicsIntro].socialID = "ACHIEVEMENT_ID_BASICS_INTRO";
        achievementData[Achievement.Beat10Levels].socialID = "ACHIEVEMENT_ID_BEAT_10_LEVELS";
        achievementData[Achievement.Beat20Levels].socialID = "ACHIEVEMENT_ID_BEAT_20_LEVELS";
        achievementData[Achievement.Beat30Levels].socialID = "ACHIEVEMENT_ID_BEAT_30_LEVELS";
        achievementData[Achievement.Beat40Levels].socialID = "ACHIEVEMENT_ID_BEAT_40_LEVELS";
        achievementData[Achievement.Beat50Levels].socialID = "ACHIEVEMENT_ID_BEAT_50_LEVELS";
        achievementData[Achievement.Beat60Levels].socialID = "ACHIEVEMENT_ID_BEAT_60_LEVELS";
        achievementData[Achievement.Beat70Levels].socialID = "ACHIEVEMENT_ID_BEAT_70_LEVELS";
        achievementData[Achievement.MasterLevels].socialID = "ACHIEVEMENT_ID_MASTER_LEVELS";

        achievementData[Achievement.UnderPar].socialID = "ACHIEVEMENT_ID_UNDER_PAR";
        achievementData[Achievement.ThreeUnderPar].socialID = "ACHIEVEMENT_ID_THREE_UNDER_PAR";
        achievementData[Achievement.Beat5LevelsAtUnderPar].socialID = "ACHIEVEMENT_ID_BEAT_5_LEVELS_UNDER_PAR";
        achievementData[Achievement.Beat15LevelsAtUnderPar].socialID = "ACHIEVEMENT_ID_BEAT_15_LEVELS_UNDER_PAR";
        achievementData[Achievement.Beat25LevelsAtUnderPar].socialID = "ACHIEVEMENT_ID_BEAT_25_LEVELS_UNDER_PAR";
        achievementData[Achievement.Beat35LevelsAtUnderPar].socialID = "ACHIEVEMENT_ID_BEAT_35_LEVELS_UNDER_PAR";

        achievementData[Achievement.Use50Pins].socialID = "ACHIEVEMENT_ID_USE_50_PINS";
        achievementData[Achievement.Nudge75Blocks].socialID = "ACHIEVEMENT_ID_NUDGE_75_BLOCKS";
        achievementData[Achievement.Remove25Blocks].socialID = "ACHIEVEMENT_ID_REMOVE_25_BLOCKS";

        // Achievements without an ID are skipped; two achievements sharing an ID would make Add
        // throw inside the static constructor and fail type initialization.
        foreach(var data in achievementData.Values)
        {
            if (!String.IsNullOrEmpty(data.socialID))
            {
                achievementSocialMap.Add(data.socialID, data.achievement);
            }
        }
    }

    public static string GetSocialID(this Achievement self)
    {
        return achievementData[self].socialID;
    }

    public static Texture2D GetIcon(this Achievement self)
    {
        return achievementData[self].Icon;
    }

    public static bool TryGet(string socialID, out Achievement achievement)
    {        
        if (achievementSocialMap.ContainsKey(socialID))
        {
            achievement = achievementSocialMap[socialID];
            return true;
        }

        // BasicsIntro is only a placeholder for the out parameter; callers must check the return
        // value.
        achievement = Achievement.BasicsIntro;
        return false;
    }

    public static string GetLocalizedName(this Achievement self)
    {
        // Beat10Levels looks up the key "achievement_beat10levels_name"; the description uses the
        // "_desc" suffix instead.
        return LocalizationManager.GetString( String.Format("achievement_{0}_name", self.ToString().ToLowerInvariant()) );
    }

    public static string GetLocalizedDescription(this Achievement self)
    {
        return LocalizationManager.GetString( String.Format("achievement_{0}_desc", self.ToString().ToLowerInvariant()) );
    }

    public static bool IsUnlocked(this Achievement self)
    {
        return AchievementManager.IsAchievementUnlocked(self);
    }

    public static DateTime GetUnlockedTime(this Achievement self)
    {
        DateTime time;
        if (AchievementManager.IsAchievementUnlocked(self, out time))
        {
            return time;
        }

        // DateTime.MinValue marks a locked achievement, since DateTime cannot be null.
        return DateTime.MinValue;
    }
}
