/*
 * Holds a car's skills by ID and forwards toggle, start, stop and per-frame update calls to them,
 * ignoring unknown IDs.
 */
using System.Collections.Generic;

public class SkillManager
{
	Dictionary<string, Skill> _skills = new Dictionary<string, Skill>();
	List<string> _skillKeys = new List<string>();

	public void AddSkill(string skillId, Skill skill)
	{
		if (string.IsNullOrEmpty(skillId))
		{
			return;
		}
		if (skill == null)
		{
			return;
		}
		if (_skills.ContainsKey(skillId))
		{
			return;
		}
		_skills[skillId] = skill;
		// The first skill stored under an ID is kept. The key list is rebuilt on each add, and
		// Update walks that list.
		_skillKeys = new List<string>(_skills.Keys);
	}

	public bool Contains(string skillId)
	{
		return _skills.ContainsKey(skillId);
	}

	public Skill GetSkill(string skillId)
	{
		if (!_skills.ContainsKey(skillId))
		{
			return null;
		}
		return _skills[skillId];
	}

	public void ToggleSkill(string skillId, bool on)
	{
		if (_skills.ContainsKey(skillId) && _skills[skillId] != null)
		{
			_skills[skillId].Toggle(on);
		}
	}

	public void StartSkill(string skillId)
	{
		if (_skills.ContainsKey(skillId) && _skills[skillId] != null)
		{
			_skills[skillId].StartPlay();
			// The cooldown is set to full even when StartPlay declined because a cooldown was
			// running, so a start during cooldown restarts it. After a successful start, both
			// timers count down together.
			_skills[skillId].CDDeltaTime = _skills[skillId].CDDuration;
		}
	}

	public void StopSkill(string skillId)
	{
		if (_skills.ContainsKey(skillId) && _skills[skillId] != null)
		{
			_skills[skillId].StopPlay();
		}
	}

	public void ReCreateFxNos()
	{
		if (_skills.ContainsKey(SkillNOS.ID))
		{
			(_skills[SkillNOS.ID] as SkillNOS).ReCreateFxNos();
		}
	}

	public void Update()
	{
		for (int i = 0; i < _skillKeys.Count; i++)
		{
			if (_skills.ContainsKey(_skillKeys[i]) && _skills[_skillKeys[i]] != null)
			{
				_skills[_skillKeys[i]].Update();
			}
		}
	}
}
