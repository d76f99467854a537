/*
 * Keeps autobalance tuning values and a running player-skill estimate in persistent data, each
 * with a default used when nothing is stored. UpdatePlayerSkill compares remaining health with the
 * target and shifts the skill by at most MaxPlayerSkillChange times the mission's weight. The
 * result is clamped to the minimum and maximum.
 */
using UnityEngine;

public class Autobalance
{
	private const float defaultTargetPlayerHealth = 0.65f;
	public static float TargetPlayerHealth
	{
		get
		{
            // Reads use the encrypted tracking mode.
            return Galnovia.PersistentData.GetFloat("Autobalance.TargetPlayerHealth", defaultTargetPlayerHealth, Galnovia.PersistentData.StartTrackMode.encrypted);
		}

		set
		{
            Galnovia.PersistentData.SetFloat("Autobalance.TargetPlayerHealth", value);
		}
	}

    private const float defaultPlayerSkill = 1.0f;
	public static float PlayerSkill
	{
		get 
		{
            return Galnovia.PersistentData.GetFloat("Autobalance.PlayerSkill", defaultPlayerSkill, Galnovia.PersistentData.StartTrackMode.encrypted);
		}
		
		set 
		{
            Galnovia.PersistentData.SetFloat("Autobalance.PlayerSkill", value);
        }
	}

	private const float defaultMinPlayerSkill = 0.25f;
	public static float MinPlayerSkill
	{
		get
		{
			return Galnovia.PersistentData.GetFloat("Autobalance.MinPlayerSkill", defaultMinPlayerSkill, Galnovia.PersistentData.StartTrackMode.encrypted);
		}
		
		set
		{
			Galnovia.PersistentData.SetFloat("Autobalance.MinPlayerSkill", value);
		}
	}

    private const float defaultMaxPlayerSkill = 3.0f;
    public static float MaxPlayerSkill
    {
        get
        {
            return Galnovia.PersistentData.GetFloat("Autobalance.MaxPlayerSkill", defaultMaxPlayerSkill, Galnovia.PersistentData.StartTrackMode.encrypted);
        }

        set
        {
            Galnovia.PersistentData.SetFloat("Autobalance.MaxPlayerSkill", value);
        }
    }

    private const float defaultMaxPlayerSkillChange = 0.15f;
	public static float MaxPlayerSkillChange
	{
		get
		{
			return Galnovia.PersistentData.GetFloat("Autobalance.MaxPlayerSkillChange", defaultMaxPlayerSkillChange, Galnovia.PersistentData.StartTrackMode.encrypted);
		}
		
		set
		{
			Galnovia.PersistentData.SetFloat("Autobalance.MaxPlayerSkillChange", value);
		}
	}
	
	public static void UpdatePlayerSkill(float normalizedHp, ChallengeMission mission)
	{
		// Only primary and spec-op missions adjust skill, and only while mission.Finished is
		// false.
		if(mission.missionType == ChallengeMission.Type.primary
		   || mission.missionType == ChallengeMission.Type.specOp)
		{
			if(mission.Finished == false)
			{
				if(normalizedHp >= TargetPlayerHealth)
				{
					float newHealthRange = 1.0f - TargetPlayerHealth;
					// Excess health is scaled over the range above the target. With a target of
					// 0.65 and 0.825 hp, the range is 0.35, giving (0.175 / 0.35) × 0.15 = 0.075,
					// which is the full 0.15 at 1.0 hp. Min caps the step at MaxPlayerSkillChange.
					float skillUpdateValue = Mathf.Min((normalizedHp - TargetPlayerHealth) / newHealthRange * MaxPlayerSkillChange, MaxPlayerSkillChange);
					DDebug.Log(PlayerSkill + " -> Update player skill (weight = " + mission.playerSkillChangeWeight + " hp = " + normalizedHp + ") +" + skillUpdateValue * mission.playerSkillChangeWeight, LogTags.autobalance);

					// With a weight of 1, a skill of 1.0 becomes 1.075, kept inside [0.25, 3.0] by
					// default.
					PlayerSkill = Mathf.Clamp(PlayerSkill + skillUpdateValue * mission.playerSkillChangeWeight, MinPlayerSkill, MaxPlayerSkill);
				}
				else if(mission.RecommendedWeaponPower <= EquipmentManager.Instance.GetBestEquippedWeaponPower())
				{
					float healthRange = TargetPlayerHealth;
					// The shortfall is scaled over the range below the target. With 0.325 hp,
					// (0.65 − 0.325) / 0.65 × 0.15 = 0.075 is subtracted before weighting.
					float skillUpdateValue = Mathf.Min((TargetPlayerHealth - normalizedHp) / healthRange * MaxPlayerSkillChange, MaxPlayerSkillChange);
					DDebug.Log(PlayerSkill + " -> Update player skill (weight = " + mission.playerSkillChangeWeight + " hp = " + normalizedHp + ") -" + skillUpdateValue * mission.playerSkillChangeWeight, LogTags.autobalance);

					PlayerSkill = Mathf.Clamp(PlayerSkill - skillUpdateValue * mission.playerSkillChangeWeight, MinPlayerSkill, MaxPlayerSkill);
				}

				DDebug.Log("Update player new value: " + PlayerSkill, LogTags.autobalance);
			}
		}
	}
}
