/*
 * Reacts to a GameCar's raycast events to apply road rules. Roadblock hits scatter the block with
 * physics, reset the combo unless the car is invincible, and count toward a roadblock tally for
 * user-driven cars. Other non-roadblock hits are treated as named mark points, and only the player
 * car acts on them. Hits on other cars are reduced to distinct car GUIDs and registered with
 * RuleManager. Roadblock and mark-point handling waits until CheckIfCanStart sets Start, but
 * car-to-car handling does not wait.
 */
using UnityEngine;
using System.Collections.Generic;

public class CarRule
{
    /// <summary>
    /// Stays false from construction until CheckIfCanStart finds the car close to its lane point;
    /// while false, OnRaycastHit ignores every hit.
    /// </summary>
    public bool Start;
    public float PlayerCrashLimitDuration = 0.1f;
    public float RearEndSpeedRadio = 0.6f;
    public float HeadOnSpeedRadio = 0.3f;

    private GameCar _car;
    private float lastCheckPointMileage = 0;
    
    public CarRule(GameCar car)
    {
        _car = car;
        // These subscriptions are the only way the hit handlers below get called.
        _car.EventListener.RaycastHitHander += OnRaycastHit;
        _car.EventListener.RaycastHitCarHander += OnRaycastHitCar;
        Start = false;
        if (!string.IsNullOrEmpty(_car.Info.Setting.FX.CoinStar))
        {
            // Pre-fills a pool of 5 coin effects so the coin branch of OnArriveMarkPoint can draw
            // from it; no pool is made when no effect name is set.
            PoolManager.CreatePool(_car.Info.Setting.FX.CoinStar, 5, () => { });
        }
    }

    public void CheckIfCanStart()
    {
        // With no current raceway, Start is left unchanged and the check simply runs again on a
        // later call.
        if (_car.Info.Status.CurRacewayObj == null)
            return;
        var p = _car.Info.Status.CurRacewayObj.GetPoint(_car.Info.Status.LaneIndex, _car.Info.Status.CurRacewayMileage);
        // Compares squared distance with 2, which means a distance under about 1.41 units; an
        // offset of (1,0,1) gives exactly 2 and does not start.
        if (p != null && (_car.CarObj.CarTransform.position - p.Position).sqrMagnitude < 2)
            Start = true;
    }

    private void OnRaycastHit(RaycastHit hit)
    {
        if (!Start)
            return;
        if (hit.collider.name.StartsWith("Roadbock"))
        {
            // Disabling the root collider stops later rays from hitting this roadblock again while
            // its pieces fly off.
            hit.transform.gameObject.GetComponent<BoxCollider>().enabled = false;
            RacewayObject raceway;
            float mileage;
            // Asks for a raceway and mileage 10 ahead; the lane 1 direction there is used below to
            // throw the pieces forward along the road.
            _car.RequestRaceway(10f, out raceway, out mileage);
            foreach (var boxCol in hit.transform.GetComponentsInChildren<BoxCollider>())
            {
                boxCol.gameObject.AddComponent<Rigidbody>();
                boxCol.GetComponent<Rigidbody>().mass = 0.5f;
                // All Random.Range arguments are ints, so the maximum is exclusive: the upward
                // push is 60 to 89, the diagonal push -200 to 199, and the forward push 300 to
                // 499.
                boxCol.GetComponent<Rigidbody>().AddForce(Vector3.up * Random.Range(60, 90));
                boxCol.GetComponent<Rigidbody>().AddForce(new Vector3(1, 0, 1) * Random.Range(-200, 200));
                boxCol.GetComponent<Rigidbody>().AddForce(raceway.GetPoint(1, mileage).Direction * Random.Range(300, 500));
                boxCol.GetComponent<Rigidbody>().AddTorque(Vector3.one * Random.Range(150, 300));
            }
            
            // Destroys the roadblock 10 seconds later, which gives the loose pieces time to fall.
            Object.Destroy(hit.transform.gameObject, 10);

            // An invincibility buff keeps the combo; otherwise the combo and its cooldown drop to
            // zero and listeners are told.
            if (!_car.Info.Status.AttrBuff.Invincible)
            {
                _car.Info.Status.CurCombo = 0;
                _car.Info.Status.CurComboCDTime = 0;
                _car.EventListener.OnComboChanged(0, 0);
            }
            
            if (_car.CurCtrllerType == GameCar.ControllerType.User)
            {
                RoadObstacleManager.Instance.GetRoadblock++;
            }
        }
        else if (_car.CurCtrllerType >= GameCar.ControllerType.NPC1)
        {
            // Any non-roadblock hit becomes a mark point for cars whose controller type is at or
            // after NPC1 in the enum.
            OnArriveMarkPoint(_car.GUID, hit);
        }
    }

    private void OnRaycastHitCar(List<RaycastHit> hits)
    {
        // The IgnoreCol buff skips all car-to-car handling, including the trimming of the hit
        // list.
        if (_car.Info.Status.AttrBuff.IgnoreCol)
            return;
        List<string> guidList = new List<string>();
        // Walks backwards so that RemoveAt does not shift entries that have not been visited yet;
        // the caller's list is left holding only car-layer hits.
        for (int i = hits.Count - 1; i >= 0; i--)
        {
            if (hits[i].transform.gameObject.layer == LayerMask.NameToLayer("Car") || hits[i].transform.gameObject.layer == LayerMask.NameToLayer("NpcCar"))
            {
                // A car's GUID is read from the name of the collider's great-grandparent, so
                // several colliders on one car reduce to a single entry.
                var guid = hits[i].transform.parent.parent.parent.name;
                if(!guidList.Contains(guid))
                    guidList.Add(guid);
            }
            else
            {
                hits.RemoveAt(i);
            }
        }

        for (int i = 0; i < guidList.Count; i++)
        {
            GameCar car = GameCarManager.Instance.GetCar(guidList[i]);
            // Each distinct car is registered with RuleManager once per call, paired with this
            // car.
            RuleManager.Instance.Add(_car, car);
        }
    }

    private void OnArriveMarkPoint(string guid, RaycastHit hit)
    {
        // The collider's name alone chooses the branch below.
        string markName = hit.collider.name;

        if (_car.GUID == GameCarManager.PlayerCarGUID)
        {
            if (markName.Contains("InvincibleBegin"))
            {
                _car.ToggleBuffInvincible(true);
            }
            else if (markName.EndsWith("InvincibleEnd"))
            {
                _car.ToggleBuffInvincible(false);
            }
            else if(markName == "ChangeSceneSetting")
            {
                if (_car.Info.Status.CurRacewayObj != null && _car.Info.Status.CurRacewayObj.NextRacewayObject != null)
                {
                    AreaManager.Instance.UpdateSceneSetting(_car.Info.Status.CurRacewayObj.LastRacewayObject.ParentBlock, _car.Info.Status.CurRacewayObj.NextRacewayObject.ParentBlock);
                }
            }
            else if (markName.EndsWith("_DriftBegin"))      //Drift准备区域
            {
                if (_car.GUID != GameCarManager.PlayerCarGUID)      //User准备区域
                    return;

                // An L_ or R_ prefix sets Direction to -1 or 1; any other prefix keeps the
                // previous direction.
                if (markName.StartsWith("L_"))
                {
                    _car.StateMgr.Direction = -1;
                }
                else if (markName.StartsWith("R_"))
                {
                    _car.StateMgr.Direction = 1;
                }
                _car.StateMgr.CurDriveState = CarStateManager.DriveState.DriftReady;
                _car.Info.RigInput.Motor = 0;
                _car.Info.RigInput.Brake = 0;
                Transform t = hit.transform;
                // Builds the sibling name from the first two characters, so "L_DriftBegin" looks
                // up "L_DriftPrefectBegin" under the same parent; if no sibling is found,
                // DriftReadyDist keeps its old value.
                string s = markName.Substring(0, 2) + "DriftPrefectBegin";
                Transform t2 = hit.transform.parent.Find(s);
                if (t2 != null)
                {
                    _car.StateMgr.DriftReadyDist = (t.position - t2.position).magnitude;
                }

                // Entering the drift state only when not already in it keeps the enter handler
                // from firing twice.
                if (_car.StateMgr.CurStateId != "CarDriftState")
                {
                    _car.StateMgr.ChangeState("CarDriftState");
                    if (_car.StateMgr.DriftEnterHander != null)
                    {
                        _car.StateMgr.DriftEnterHander(_car.StateMgr.Direction);
                    }
                }
                // Clears NPC cars within 30 ahead in the player's lane before the drift.
                NPCCarManager.Instance.ClearPlayerFront(_car.Info.Status.LaneIndex, 30f);
            }
            else if (markName.EndsWith("_DriftPrefectBegin"))      //DriftPerfect区域开始
            {
                //Start drift
                _car.StateMgr.CurDriveState = CarStateManager.DriveState.DriftPrefect;
                _car.Info.RigInput.Motor = 0;
                _car.Info.RigInput.Brake = 0;
                _car.StateMgr.IsReadyForPerfect = true;
            }
            else if (markName.EndsWith("_DriftPrefectEnd"))      //DriftPerfect区域结束
            {
                _car.StateMgr.CurDriveState = CarStateManager.DriveState.DriftSlow;
                _car.Info.RigInput.Motor = 0;
                // Full brake with no motor slows the car once the perfect window has passed.
                _car.Info.RigInput.Brake = 1;
                _car.StateMgr.IsReadyForPerfect = false;
            }
            else if (markName.EndsWith("_DriftEnd"))
            {
                _car.Info.Status.InfiniteLimit = false;
                //Stop Driving Drift
                _car.StateMgr.CurDriveState = CarStateManager.DriveState.Normal;
                // Restores full motor, calls the exit handler with the drift direction, and only
                // then returns to the run state.
                _car.Info.RigInput.Motor = 1;
                _car.Info.RigInput.Brake = 0;
                if (_car.StateMgr.DriftExitHander != null)
                {
                    _car.StateMgr.DriftExitHander(_car.StateMgr.Direction);
                }
                _car.StateMgr.ChangeState("CarRunState");
            }
            else if (markName == "TriggerHide" && _car.Info.Status.CurRacewayObj != null &&  _car.Info.Status.CurRacewayObj.NextRacewayObject != null)
            {
                _car.Info.Status.CurRacewayObj.NextRacewayObject.ParentBlock.ToggleSceneHide(true);
                // Inside a Block_C_ block, the NPC cars ahead are cleared in each of lanes 0 to 3.
                if(hit.collider.transform.parent.parent.name.StartsWith("Block_C_"))
                {
                    for (int i = 0; i < 4; i++)
                    {
                        NPCCarManager.Instance.ClearPlayerFront(i, 30f);
                    }
                }
                
            }
            else if (markName.StartsWith("FX_Coin"))
            {
                // The coin is identified by its great-grandparent's name; the effect is then
                // attached to the car's front point at zero local offset.
                PickUpManager.Instance.DestoryCoin(hit.transform.parent.parent.parent.name);
                GameObject FXobj = PoolManager.GetObjectFromPool(_car.Info.Setting.FX.CoinStar);
                FXobj.transform.parent = _car.CarObj.Dp_Front;
                FXobj.transform.localPosition = Vector3.zero;
                FXobj.transform.localRotation = Quaternion.identity;
                FXobj.GetComponent<FxObj>().Play();
                // The pickup is counted before the coin handler runs, so the handler sees the new
                // total.
                _car.CStatus.Pickups++;

                if (_car.StateMgr.PickUpCoinHander != null)
                {
                    _car.StateMgr.PickUpCoinHander();
                }
            }
        }
    }


    private void Crash(GameCar activeCar)
    {
        //碰撞规则
        activeCar.Info.Status.SpeedBeforeLimit = 0;
        // The limit speed is the current speed times RuleManager's ratio, so a speed of 20 with a
        // ratio of 0.6 gives a limit of 12, held for RuleManager's punish duration.
        activeCar.Info.Status.CurLimitSpeed = activeCar.Info.Status.Speed * RuleManager.Instance.RearEndSpeedRadio;
        activeCar.Info.Status.CurLimitTime = RuleManager.Instance.PunishDuration;

        if (activeCar.Animator != null)
            activeCar.Animator.DipCrash();
        
        activeCar.AudioMgr.PlayAudio(activeCar.Info.Setting.SFX.HitRear,true);
    }

}
