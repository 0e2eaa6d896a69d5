/*
 * Fills one achievement row's labels and icon from AchievementUtil and styles it by unlock state.
 * Unlocked rows get black text and a fully opaque icon. Locked rows get grey text (161/255 per
 * channel) and the icon at a quarter opacity. The owning menu sets the achievement field before
 * calling RefreshAchievementData.
 */
using UnityEngine;

public class AchievementItem : MonoBehaviour 
{
	[HideInInspector]
	public Achievement achievement;
	
	public UILabel title;
	public UILabel description;
	public UITexture icon;
	
	private static readonly Color unlockedColor = new Color(0f, 0f, 0f);
	private static readonly Color lockedColor = new Color(161f / 255, 161f / 255f, 161f / 255f);
	
	public void RefreshAchievementData()
	{
		// Name and description are shown in both states, so only the colours and the icon alpha
		// tell a locked row from an unlocked one.
		if (AchievementUtil.IsUnlocked(achievement))
		{
			title.text = AchievementUtil.GetLocalizedName(achievement);
			description.text = AchievementUtil.GetLocalizedDescription(achievement);
			
			title.color = unlockedColor;
			description.color = unlockedColor;
			
			//new Material
			icon.material = new Material(Shader.Find("Unlit/Transparent Colored"));
			icon.material.mainTexture = AchievementUtil.GetIcon(achievement);
			
			icon.alpha = 1;
		}
		else
		{
			title.text = AchievementUtil.GetLocalizedName(achievement);
			description.text = AchievementUtil.GetLocalizedDescription(achievement);
			
			title.color = lockedColor;
			description.color = lockedColor;
			
			//new Material
			icon.material = new Material(Shader.Find("Unlit/Transparent Colored"));
			icon.material.mainTexture = AchievementUtil.GetIcon(achievement);
			
			icon.alpha = 0.25f;
		}
	}
}
