/*
 * Singleton entry point that exposes the NPC configuration through NPCCfg.
 */
using UnityEngine;

public class ConfigManager : TSingleton<ConfigManager>
{
	public NPCConfig NPCCfg = new NPCConfig();
}
