/*
 * Combo limits: ComboLevelMax defaults to 4 and ComboCDDuration to 2.
 */
using UnityEngine;

public class RuleConfig
{
	public int ComboLevelMax = 4;
	public float ComboCDDuration = 2f;
}
