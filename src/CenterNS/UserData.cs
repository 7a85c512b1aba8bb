/*
 * Keeps the player's saved profile: level, currencies, cars, career and tutorial progress, unlock
 * flags, sign-on time and nested offline settings. Load reads a stored copy keyed by Nickname
 * through Utility.Instance and copies it in with Clone, or sets up a new player when nothing is
 * returned; Save increments Version and writes this object back under the same key. Currency is a
 * three-entry list indexed by the ShopData.CurrencyType values. The car, tutorial and currency
 * helpers change these lists in place and do not save.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CenterNS
{
    [Serializable]
    public class UserData
    {
        public enum CarType
        {
            Agile = 1,
            Strong = 2,
            Fast = 3,
            All = 4
        }

        public Action ChangedHander;
        public OfflineData Offline = new OfflineData();
        /// <summary>
        /// -1 is the default before any Load; Save increments Version before writing, so the first
        /// save of a fresh object writes 0.
        /// </summary>
        public long UserID = -1;
        public int Version = -1;
        /// <summary>
        /// Nickname is the storage key for Load and Save, so changing it reads and writes a
        /// different saved profile.
        /// </summary>
        public string Nickname = "Guest";
        public long Exp = 0;
        public int Lv = 1;
        /// <summary>
        /// The capacity of 3 only reserves space; the constructor adds the three zero entries that
        /// indexing needs.
        /// </summary>
        public List<long> Currency = new List<long>(3);
        public List<CarData> CarList = new List<CarData>();
        public int SelectedCar = 0;
        public List<CareerData> CareerDatas = new List<CareerData>();
        public List<TutorialData> TutorialDatas = new List<TutorialData>();

        public bool ModeEndlessUnlocked = false;
        public bool ModeTimeUnlocked = false;
        public bool ModeEscapeUnlocked = false;
        public bool ModeOnlineUnlocked = false;
        public bool HasOpennedFacebook = false;
        public bool HasOpennedTwitter = false;
        public bool HasOpennedYoutube = false;
        public bool HasWatchedVideoAd = false;
        public float LastWatchVideoAdTime = 0f;
        public bool DoubleCash = false;
        public bool NoAds = false;   
        /// <summary>
        /// 签到时间，单位：天
        /// </summary>
        public int SignOnDays = 0;

        /// <summary>
        /// Holds the DateTime.ToBinary value, with -1 meaning no sign-on is recorded; Clone copies
        /// it from the other instance.
        /// </summary>
        private long SignOnTime = - 1;

        public void SignOn(DateTime dt)
        {
            // ToBinary keeps the DateTime Kind, so FromBinary in GetSignOnTime restores the value
            // as local or UTC.
            SignOnTime = dt.ToBinary();
        }

        public bool HasSignOn()
        {
            return SignOnTime != -1;
        }

        /// <summary>
        /// With no sign-on stored this returns the current local time, so the result alone can't
        /// show whether one exists; HasSignOn tells that.
        /// </summary>
        public DateTime GetSignOnTime()
        {
            if (SignOnTime == -1)
            {
                return DateTime.Now;
            }
            return DateTime.FromBinary(SignOnTime);
        }


        public UserData()
        {
            // Seeds the Money, Diamond and RMB slots with 0 so that index access works before
            // Load.
            Currency.Add(0);
            Currency.Add(0);
            Currency.Add(0);
        }
        /// <summary>
        /// Copies another profile into this one in place and deep-copies the cars, career and
        /// tutorial entries and the offline settings; ChangedHander is not copied.
        /// </summary>
        public void Clone(UserData data)
        {
            UserID = data.UserID;
            Version = data.Version;
            Nickname = data.Nickname;
            Exp = data.Exp;
            Lv = data.Lv;
            ModeEndlessUnlocked = data.ModeEndlessUnlocked;
            ModeTimeUnlocked = data.ModeTimeUnlocked;
            ModeEscapeUnlocked = data.ModeEscapeUnlocked;
            ModeOnlineUnlocked = data.ModeOnlineUnlocked;
            Currency.Clear();
            // Currency is rebuilt to exactly three entries: a source [500, 20] becomes [500, 20,
            // 0], and any source entries beyond RMB are dropped.
            for (int i = 0; i <= (int)ShopData.CurrencyType.RMB; ++i)
            {
                if (data.Currency.Count > i)
                {
                    Currency.Add(data.Currency[i]);
                }
                else
                {
                    Currency.Add(0);
                }
            }
            CarList.Clear();
            for (int i = 0; i < data.CarList.Count; ++i)
            {
                CarList.Add(new CarData(data.CarList[i]));
            }
            SelectedCar = data.SelectedCar;
            CareerDatas.Clear();
            for (int i = 0; i < data.CareerDatas.Count; ++i)
            {
                CareerData newData = new CareerData();
                newData.Clone(data.CareerDatas[i]);
                CareerDatas.Add(newData);
            }
            TutorialDatas.Clear();
            for (int i = 0; i < data.TutorialDatas.Count; ++i)
            {
                TutorialData newData = new TutorialData();
                newData.Clone(data.TutorialDatas[i]);
                TutorialDatas.Add(newData);
            }
            HasOpennedFacebook = data.HasOpennedFacebook;
            HasOpennedTwitter = data.HasOpennedTwitter;
            HasOpennedYoutube = data.HasOpennedYoutube;
            HasWatchedVideoAd = data.HasWatchedVideoAd;
            LastWatchVideoAdTime = data.LastWatchVideoAdTime;
            DoubleCash = data.DoubleCash;
            NoAds = data.NoAds;
            SignOnDays = data.SignOnDays;
            SignOnTime = data.SignOnTime;
            Offline.Clone(data.Offline);
        }

        public void Init()
        {
        }

        public void Load(Action onCompleted)
        {
            // A null result sends this object into NewPlayer; onCompleted runs on both paths,
            // right after the copy or setup.
            var arg = Utility.Instance.LoadData<UserData>(Nickname);
            if (arg != null)
            {
                Clone(arg);
            }
            else
            {
                NewPlayer();
            }
            if (onCompleted != null)
            {
                onCompleted.Invoke();
            }
        }

        private void NewPlayer()
        {
            // A new player gets 6000 Money, one car with ID 1000 at index 0, which the default
            // SelectedCar 0 points to, and one default career entry; nothing is saved here.
            Currency[(int)ShopData.CurrencyType.Money] = 6000;
            CarData carData = new CarData();
            carData.ID = 1000;
            CarList.Add(carData);
            CareerDatas.Add(new CareerData());
        }

        public void Save()
        {
            Version += 1;
            Utility.Instance.SaveData<UserData>(Nickname, this);
        }

        /// <summary>
        /// 检查货币数量是否满足
        /// </summary>
        /// <param name="need">不满足时缺少的货币数量</param>
        /// <returns>货币数量是否满足</returns>
        public bool CheckCurrency(int currencyType, long currencyCount, out long need)
        {
            // Example: a Money balance of 6000 and a cost of 7500 gives false with need 1500,
            // while a cost of 5000 gives true with need 0. A currencyType outside 0 to 2 matches
            // no case and returns true.
            bool result = true;
            need = 0;
            switch (currencyType)
            {
                case (int)ShopData.CurrencyType.Money:
                    if (Currency[(int)ShopData.CurrencyType.Money] < currencyCount)
                    {
                        result = false;
                        need = currencyCount - Currency[(int)ShopData.CurrencyType.Money];
                    }
                    break;
                case (int)ShopData.CurrencyType.Diamond:
                    if (Currency[(int)ShopData.CurrencyType.Diamond] < currencyCount)
                    {
                        result = false;
                        need = currencyCount - Currency[(int)ShopData.CurrencyType.Diamond];
                    }
                    break;
                case (int)ShopData.CurrencyType.RMB:
                    if (Currency[(int)ShopData.CurrencyType.RMB] < currencyCount)
                    {
                        result = false;
                        need = currencyCount - Currency[(int)ShopData.CurrencyType.RMB];
                    }
                    break;
            }

            return result;
        }
        public void ChangeCurrency(int currencyType, long currencyCount)
        {
            // There is no lower bound, so a negative count can take the balance below zero; an
            // index outside 0 to 2 throws.
            Currency[currencyType] = Currency[currencyType] + currencyCount;
        }


        public CarData GetSelectedCarData()
        {
            // An out-of-range SelectedCar is reset to 0 and kept; this needs at least one car,
            // otherwise CarList[0] throws.
            if (SelectedCar < 0 || SelectedCar >= CarList.Count)
            {
                SelectedCar = 0;
            }
            return CarList[SelectedCar];
        }
        public CarData GetCar(int carID)
        {
            // Returns the first car with a matching ID, or null when none matches.
            for (int i = 0; i < CarList.Count; ++i)
            {
                if (CarList[i].ID == carID)
                {
                    return CarList[i];
                }
            }
            return null;
        }

        public void SelectCar(int carID)
        {

            // The loop does not stop at a match, so with duplicate IDs the last one is selected;
            // an unknown ID leaves SelectedCar unchanged.
            for (int i = 0; i < CarList.Count; ++i)
            {
                if (CarList[i].ID == carID)
                {
                    SelectedCar = i;
                }

            }
        }
        public bool HasCar(int carID)
        {
            for (int i = 0; i < CarList.Count; ++i)
            {
                if (CarList[i].ID == carID)
                {
                    return true;
                }
            }
            return false;
        }
        #region 教程
        /// <summary>
        /// 是否完成了教程
        /// </summary>
        public bool IsTutorialCompleted(int tutorialID)
        {
            // Completion is judged only by whether an entry with this ID exists; its IsCompleted
            // flag is not read.
            bool result = false;
            for (int i = 0; i < TutorialDatas.Count;i ++)
            {
                if (TutorialDatas[i].ID == tutorialID)
                {
                    result = true;
                    break;
                }
            }
            return result;
        }
        /// <summary>
        /// 完成一个教程
        /// </summary>
        public void CompleteTutorial(int tutorialID)
        {
            // An existing entry is left as it is, so repeat calls add no duplicates; nothing is
            // saved.
            TutorialData td = null;
            for (int i = 0; i < TutorialDatas.Count; i++)
            {
                if (TutorialDatas[i].ID == tutorialID)
                {
                    td = TutorialDatas[i];
                    break;
                }
            }
            if (td == null)
            {
                td = new TutorialData();
                td.ID = tutorialID;
                td.IsCompleted = true;
                TutorialDatas.Add(td);
            }
        }
        #endregion
    }
}






namespace CenterNS
{
    using System;
    [Serializable]
    public class CarData
    {
        public int ID;
        public int Power;
        public int PowerMax;
        public int PaintColorIndex = 1;
        public int LifeIndex = 1;
        public int SpeedMaxIndex = 1;
        public int AccelerationIndex = 1;
        public int HandlingIndex = 1;
        public int NOSLevelIndex = 1;
        public int NOSDurationIndex = 1;
        
        public CarData()
        { 
        
        }
        /// <summary>
        /// Copies every field, so the new car shares no state with the source.
        /// </summary>
        public CarData(CarData data)
        {
            ID = data.ID;
            PaintColorIndex = data.PaintColorIndex;
            LifeIndex = data.LifeIndex;
            SpeedMaxIndex = data.SpeedMaxIndex;
            AccelerationIndex = data.AccelerationIndex;
            HandlingIndex = data.HandlingIndex;
            NOSLevelIndex = data.NOSLevelIndex;
            NOSDurationIndex = data.NOSDurationIndex;
            Power = data.Power;
            PowerMax = data.PowerMax;
        }

    }
}








namespace CenterNS
{
    using System;
   

    [Serializable]
    public class CareerData
    {
        public bool IsMissionCompleted;
        public bool IsBonusCompleted;
        public void Clone(CareerData data)
        {
            IsMissionCompleted = data.IsMissionCompleted;
            IsBonusCompleted = data.IsBonusCompleted;
        }
    }

    [Serializable]
    public class TutorialData
    {
        public int ID;
        public bool IsCompleted;
        public void Clone(TutorialData data)
        {
            ID = data.ID;
            IsCompleted = data.IsCompleted;
        }
    }
}
