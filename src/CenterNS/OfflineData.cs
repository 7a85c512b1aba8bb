/*
 * Holds serializable local settings (sound and music toggles and volumes, graphics, control and
 * language indices) plus a list of mission records. Defaults come from the field initialisers and
 * are set again in the constructor. Clone copies another instance into this one in place and
 * rebuilds the mission list from new MissionData copies, so the two objects share no mission
 * dictionaries. Clone does not copy ChangedHander.
 */
using System;
using System.Collections.Generic;

namespace CenterNS
{
    [Serializable]
    public class OfflineData
    {
        public Action ChangedHander;

        public bool SoundToggle = true;
        public float SoundVolume = 1.0f;
        public bool MusicToggle = true;
        public float MusicVolume = 1.0f;
        public int Graphic = (int)Constant.Graphic.Simple;
        public int Control = (int)Constant.Control.Slide;
        public int Language = (int)Constant.SupportedLanguageIdx.ENGLISH;
        public List<MissionData> MissionData = new List<MissionData>();

        public OfflineData()
        {
            SoundToggle = true;
            SoundVolume = 1.0f;
            MusicToggle = true;
            MusicVolume = 1.0f;
            Graphic = (int)Constant.Graphic.Simple;
            Control = (int)Constant.Control.Slide;
            Language = (int)Constant.SupportedLanguageIdx.ENGLISH;
        }
        public void Clone(OfflineData data)
        {
            SoundToggle = data.SoundToggle;
            SoundVolume = data.SoundVolume;
            MusicToggle = data.MusicToggle;
            MusicVolume = data.MusicVolume;
            Graphic = data.Graphic;
            Control = data.Control;
            Language = data.Language;
            // Clearing first keeps Clone from appending to the missions already held; a null
            // source throws on the first field read.
            MissionData.Clear();
            for (int i = 0; i < data.MissionData.Count; ++i)
            {
                MissionData.Add(new MissionData(data.MissionData[i]));
            }
        }
    }

    [Serializable]
    public class MissionData
    {
        public Dictionary<int, int> MissionID = new Dictionary<int, int>();
        public string Date;
        public Dictionary<int,bool> IsGetReward = new Dictionary<int,bool>();
        /// <summary>
        /// Copies Date and both dictionaries entry by entry, so the new record can change without
        /// affecting the source.
        /// </summary>
        public MissionData(MissionData data)
        {
            Date = data.Date;
            MissionID.Clear();
            foreach (var current in data.MissionID)
            {
                MissionID[current.Key] = current.Value;
            }
            IsGetReward.Clear();
            foreach (var current in data.IsGetReward)
            {
                IsGetReward[current.Key] = current.Value;
            }
        
        }
        /// <summary>
        /// Leaves both dictionaries empty and Date null.
        /// </summary>
        public MissionData()
        { 
        
        }
    }

}
