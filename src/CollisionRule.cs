/*
 * Judges one collision between two cars and spreads its penalties over frames. The constructor
 * clears both cars' overtake memory and picks a case from their states, controller types, lanes
 * and directions: a roll-over by an invincible or AI3 car, a double roll when either drives
 * reversed, a side hit (DealWithLateral), a rear-end hit (DealWithPileup) or a head-on crash
 * (DealwithCrash). These write speed limits, punish times, lives, lane changes and hit callbacks
 * into the cars, saving any handling they lower. Update then counts the rule's punish time down,
 * restores saved handling and removes the rule from RuleManager under ThisCar's GUID.
 */
using System;
using System.Collections.Generic;

public class CollisionRule
{
    public GameCar ThisCar;
    public GameCar OtherCar;
    public bool Adjudged;
    /// <summary>
    /// Seconds left before Update restores handling and ends the rule. It is set by most
    /// DealWithLateral paths and by DealWithPileup when the front car's NOS is not playing. Other
    /// outcomes leave it at 0, so the rule ends on the first Update.
    /// </summary>
    float _punishTime;
    /// <summary>
    /// Marks a rule already settled, either by an immediate roll-over outcome in CollisionAdjudge
    /// or by Update after the countdown. While it is set, each Update call repeats the restore and
    /// the removal.
    /// </summary>
    bool _over;
    /// <summary>
    /// True when a NOS is playing in a side hit or a User car is behind in a rear-end hit.
    /// CollisionAdjudge then leaves both cars' combos untouched.
    /// </summary>
    bool IsPassive;

    /// <summary>
    /// Multiplier for the speed limit of a car sent into CarOverRollState. At 1, the rolled car is
    /// held to exactly the other car's speed.
    /// </summary>
    float _overCarSpeedRadio = 1f;
    /// <summary>
    /// Target for lowered handling: a car's HandlingAddtion becomes this value minus its base
    /// Handling, so Handling plus the addition comes to 0.5. For a Handling of 1.2 the addition is
    /// -0.7.
    /// </summary>
    float _hitedToChangeLaneHandling = 0.5f;

    /// <summary>
    /// -1 means no value has been saved for that car. Any other value is the car's HandlingAddtion
    /// from before the rule changed it, and Update writes it back.
    /// </summary>
    float _thisCarLastHandlingAddtion = -1;
    float _otherCarLastHandlingAddtion = -1;

    /// <summary>
    /// Judging happens here, so the cars' state is read at the moment the rule is made, and
    /// Adjudged is already true when the constructor returns.
    /// </summary>
    public CollisionRule(GameCar thisCar, GameCar otherCar)
    {
        ThisCar = thisCar;
        OtherCar = otherCar;
        Adjudged = false;
        _punishTime = 0;
        _over = false;
        ThisCar.StateMgr.OverTakeMemory.Clear();
        OtherCar.StateMgr.OverTakeMemory.Clear();
        CollisionAdjudge();
    }

    /// <summary>
    /// 更新规则，规则时间为0的时候去掉规则
    /// </summary>
    public void Update()
    {
        if (!_over)
        {
            // Adjudged is public. Setting it false makes the next Update clear both memories and
            // judge again from the cars' current state, skipping the countdown for that frame.
            if (!Adjudged)
            {
                ThisCar.StateMgr.OverTakeMemory.Clear();
                OtherCar.StateMgr.OverTakeMemory.Clear();
                CollisionAdjudge();
                return;
            }
            // Counts down by frame time. A punish time of 1.5 s at 30 frames a second takes about
            // 45 calls to reach zero, and the call after that ends the rule.
            if (_punishTime > 0)
            {
                _punishTime -= UnityEngine.Time.deltaTime;
                return;
            }
            else
            {
                // Only cars whose addition was saved are written back; a car the rule never
                // touched keeps the addition it has now.
                if (_thisCarLastHandlingAddtion != -1)// 重设加成 如果规则存在的话
                {
                    ThisCar.Info.Status.AttrBuff.HandlingAddtion = _thisCarLastHandlingAddtion;
                }
                if (_otherCarLastHandlingAddtion != -1)
                {
                    OtherCar.Info.Status.AttrBuff.HandlingAddtion = _otherCarLastHandlingAddtion;
                }
                RuleManager.Instance.Remove(ThisCar.GUID);
                _over = true;
            }
        }
        else
        {
            // Outcomes that set _over inside CollisionAdjudge have already asked RuleManager to
            // remove the rule. Whenever Update still runs on such a rule, this branch repeats the
            // restore and the removal.
            if (_thisCarLastHandlingAddtion != -1)// 重设加成 如果规则存在的话
            {
                ThisCar.Info.Status.AttrBuff.HandlingAddtion = _thisCarLastHandlingAddtion;
            }
            if (_otherCarLastHandlingAddtion != -1)
            {
                OtherCar.Info.Status.AttrBuff.HandlingAddtion = _otherCarLastHandlingAddtion;
            }
            RuleManager.Instance.Remove(ThisCar.GUID);
        }
    }
    /// <summary>
    /// 碰撞裁决
    /// </summary>
    void CollisionAdjudge()
    {
        // Recomputed on each judgement. The Deal methods may set it before the combo reset at the
        // end reads it.
        IsPassive = false;//调用一次的时候是主动判定
        Adjudged = true;
        // A car already rolling over takes no new penalty. This return also skips the combo reset,
        // and because _punishTime is 0 the next Update ends the rule.
        if (ThisCar.StateMgr.CurStateId == "CarOverRollState" || OtherCar.StateMgr.CurStateId == "CarOverRollState")
        {
            return;
        }

        // An invincible or AI3 ThisCar flips another car whose controller type is below AI1 into
        // CarOverRollState. That car is held to ThisCar's speed for a limit time of 1, negated
        // when they drive in opposite directions. A car at AI1 or above takes a rear-end hit
        // instead.
        if (ThisCar.Info.Status.AttrBuff.Invincible || ThisCar.CurCtrllerType == GameCar.ControllerType.AI3)
        {
            if (OtherCar.CurCtrllerType < GameCar.ControllerType.AI1)
            {
                OtherCar.StateMgr.RollUp = true;
                OtherCar.Info.Status.CurLimitSpeed = ThisCar.Info.Status.Speed * _overCarSpeedRadio;

                OtherCar.Info.Status.CurLimitTime = 1;
                if (OtherCar.Info.Status.Reverse != ThisCar.Info.Status.Reverse)
                {
                    OtherCar.Info.Status.CurLimitSpeed *= -1;
                }
                OtherCar.StateMgr.ChangeState("CarOverRollState");
                // Each car's callback gets the other car and HitCarPart.MAX. NosHitOtherHander is
                // used while that car's NOS plays and HitOtherCarHander otherwise; neither is
                // called if NosHitOtherHander is null.
                if (ThisCar.StateMgr.NosHitOtherHander != null)
                {
                    if (ThisCar.CurNOS != null && ThisCar.CurNOS.IsPlaying)
                    {
                        ThisCar.StateMgr.NosHitOtherHander(OtherCar, GameCar.HitCarPart.MAX);
                    }
                    else
                    {
                        if (ThisCar.StateMgr.HitOtherCarHander != null)
                            ThisCar.StateMgr.HitOtherCarHander(OtherCar, GameCar.HitCarPart.MAX);
                    }
                }
                if (OtherCar.StateMgr.NosHitOtherHander != null)
                {
                    if (OtherCar.CurNOS != null && OtherCar.CurNOS.IsPlaying)
                    {
                        OtherCar.StateMgr.NosHitOtherHander(ThisCar, GameCar.HitCarPart.MAX);
                    }
                    else
                    {
                        if (OtherCar.StateMgr.HitOtherCarHander != null)
                            OtherCar.StateMgr.HitOtherCarHander(ThisCar, GameCar.HitCarPart.MAX);
                    }
                }
                // The outcome is final at once: the rule asks to be removed and _over is set, but
                // the combo reset at the end still applies to any car that is not invincible.
                RuleManager.Instance.Remove(ThisCar.GUID);
                _over = true;
            }
            else
            {
                DealWithPileup(ThisCar, OtherCar);
                // OtherCar also plays the left dip after the rear-end handling, whichever side
                // DealWithPileup chose.
                OtherCar.Animator.DipLeftPlayer();
            }
        }
        else if (ThisCar.CurCtrllerType < GameCar.ControllerType.AI1 && OtherCar.Info.Status.AttrBuff.Invincible)
        {
            // Mirror of the case above with the roles swapped: ThisCar below AI1 is flipped by an
            // invincible OtherCar. This is reached only when ThisCar is neither invincible nor
            // AI3.
            ThisCar.StateMgr.RollUp = true;
            ThisCar.Info.Status.CurLimitSpeed = OtherCar.Info.Status.Speed * _overCarSpeedRadio;

            ThisCar.Info.Status.CurLimitTime = 1;
            if (ThisCar.Info.Status.Reverse != OtherCar.Info.Status.Reverse)
            {
                ThisCar.Info.Status.CurLimitSpeed *= -1;
            }
            ThisCar.StateMgr.ChangeState("CarOverRollState");
            if (ThisCar.StateMgr.NosHitOtherHander != null)
            {
                if (ThisCar.CurNOS != null && ThisCar.CurNOS.IsPlaying)
                {
                    ThisCar.StateMgr.NosHitOtherHander(OtherCar, GameCar.HitCarPart.MAX);
                }
                else
                {
                    if (ThisCar.StateMgr.HitOtherCarHander != null)
                        ThisCar.StateMgr.HitOtherCarHander(OtherCar, GameCar.HitCarPart.MAX);
                }
            }
            if (OtherCar.StateMgr.NosHitOtherHander != null)
            {
                if (OtherCar.CurNOS != null && OtherCar.CurNOS.IsPlaying)
                {
                    OtherCar.StateMgr.NosHitOtherHander(ThisCar, GameCar.HitCarPart.MAX);
                }
                else
                {
                    if (OtherCar.StateMgr.HitOtherCarHander != null)
                        OtherCar.StateMgr.HitOtherCarHander(ThisCar, GameCar.HitCarPart.MAX);
                }
            }
            RuleManager.Instance.Remove(ThisCar.GUID);
            _over = true;
        }
        else if (ThisCar.CurCtrllerType < GameCar.ControllerType.AI1 && OtherCar.CurCtrllerType < GameCar.ControllerType.AI1 &&
            (ThisCar.Info.Status.Reverse || OtherCar.Info.Status.Reverse))
        {
            // Two cars below AI1, with at least one reversed, both roll. ThisCar rolls front and
            // OtherCar rolls back, each held to the other's speed (negated when their directions
            // differ) for a limit time of 1.
            ThisCar.StateMgr.RollFront = true;
            ThisCar.Info.Status.CurLimitSpeed = OtherCar.Info.Status.Speed * _overCarSpeedRadio;

            ThisCar.Info.Status.CurLimitTime = 1;
            if (ThisCar.Info.Status.Reverse != OtherCar.Info.Status.Reverse)
            {
                ThisCar.Info.Status.CurLimitSpeed *= -1;
            }
            ThisCar.StateMgr.ChangeState("CarOverRollState");
            RuleManager.Instance.Remove(ThisCar.GUID);
            _over = true;

            OtherCar.StateMgr.RollBack = true;
            OtherCar.Info.Status.CurLimitSpeed = ThisCar.Info.Status.Speed * _overCarSpeedRadio;

            OtherCar.Info.Status.CurLimitTime = 1;
            if (OtherCar.Info.Status.Reverse != ThisCar.Info.Status.Reverse)
            {
                OtherCar.Info.Status.CurLimitSpeed *= -1;
            }
            OtherCar.StateMgr.ChangeState("CarOverRollState");
            if (ThisCar.StateMgr.NosHitOtherHander != null)
            {
                if (ThisCar.CurNOS != null && ThisCar.CurNOS.IsPlaying)
                {
                    ThisCar.StateMgr.NosHitOtherHander(OtherCar, GameCar.HitCarPart.MAX);
                }
                else
                {
                    if (ThisCar.StateMgr.HitOtherCarHander != null)
                        ThisCar.StateMgr.HitOtherCarHander(OtherCar, GameCar.HitCarPart.MAX);
                }
            }
            if (OtherCar.StateMgr.NosHitOtherHander != null)
            {
                if (OtherCar.CurNOS != null && OtherCar.CurNOS.IsPlaying)
                {
                    OtherCar.StateMgr.NosHitOtherHander(ThisCar, GameCar.HitCarPart.MAX);
                }
                else
                {
                    if (OtherCar.StateMgr.HitOtherCarHander != null)
                        OtherCar.StateMgr.HitOtherCarHander(ThisCar, GameCar.HitCarPart.MAX);
                }
            }
            RuleManager.Instance.Remove(ThisCar.GUID);
            _over = true;
        }
        else if (ThisCar.StateMgr.CurStateId == "CarChangeLaneState" && OtherCar.StateMgr.CurStateId == "CarChangeLaneState")
        {
            // Both cars are changing lanes. A side hit follows when they swap lanes (each one's
            // last lane is the other's current lane) or end in the same lane. Any other pairing
            // gets no penalty, though combos are still reset.
            if (ThisCar.StateMgr.LastLaneIndex == OtherCar.Info.Status.LaneIndex &&
                OtherCar.StateMgr.LastLaneIndex == ThisCar.Info.Status.LaneIndex)
            {
                DealWithLateral(ThisCar, OtherCar);
            }
            else if (ThisCar.Info.Status.LaneIndex == OtherCar.Info.Status.LaneIndex)
            {
                DealWithLateral(ThisCar, OtherCar);
            }
        }
        else if (ThisCar.StateMgr.CurStateId == "CarChangeLaneState")
        {
            // ThisCar alone is changing lanes. A car already pushed by an earlier hit
            // (IsPassivity) is judged as in a rear-end hit rather than as the car that moved.
            if (ThisCar.IsPassivity)
            {
                DealWithPileup(ThisCar, OtherCar);
            }
            else if (OtherCar.StateMgr.CurStateId == "CarChangeLaneState" && ThisCar.Info.Status.LaneIndex == OtherCar.Info.Status.LaneIndex)
            {
                if (ThisCar.StateMgr.LastLaneIndex == OtherCar.StateMgr.LastLaneIndex)
                {
                    DealWithPileup(ThisCar, OtherCar);
                }
                else
                {
                    DealWithLateral(ThisCar, OtherCar);
                }
            }
            else if (ThisCar.StateMgr.LastLaneIndex == OtherCar.Info.Status.LaneIndex)
            {
                // ThisCar's last lane is OtherCar's lane: a head-on crash if their directions
                // differ, a rear-end hit otherwise.
                if (ThisCar.Info.Status.Reverse != OtherCar.Info.Status.Reverse)
                {
                    DealwithCrash(ThisCar, OtherCar);
                }
                else
                {
                    DealWithPileup(ThisCar, OtherCar);
                }
            }
            else if (ThisCar.Info.Status.Reverse != OtherCar.Info.Status.Reverse)
            {
                // The offset of HorizontalPosition from LaneIndex picks the outcome: under 0.2 or
                // over 0.7 is a crash, and anything between is a side hit. With LaneIndex 2, a
                // position of 2.1 or 2.8 gives a crash and 2.5 gives a side hit.
                if (Math.Abs(ThisCar.Info.Status.HorizontalPosition - ThisCar.Info.Status.LaneIndex) < 0.2f ||
                   Math.Abs(ThisCar.Info.Status.HorizontalPosition - ThisCar.Info.Status.LaneIndex) > 0.7f)
                {
                    DealwithCrash(ThisCar, OtherCar);
                }
                else
                {
                    DealWithLateral(ThisCar, OtherCar);
                }
            }
            else
            {
                // Same directions: the same 0.2 and 0.7 offset test gives a rear-end hit outside
                // that band and a side hit inside it.
                if (Math.Abs(ThisCar.Info.Status.HorizontalPosition - ThisCar.Info.Status.LaneIndex) < 0.2f ||
                   Math.Abs(ThisCar.Info.Status.HorizontalPosition - ThisCar.Info.Status.LaneIndex) > 0.7f)
                {
                    DealWithPileup(ThisCar, OtherCar);
                }
                else
                {
                    DealWithLateral(ThisCar, OtherCar);
                }
            }
        }
        else if (OtherCar.StateMgr.CurStateId == "CarChangeLaneState")
        {
            // OtherCar alone is changing lanes. The tests match those above with OtherCar passed
            // as the active car, except the IsPassivity case, where DealWithPileup works out front
            // and back by distance anyway.
            if (OtherCar.IsPassivity)
            {
                DealWithPileup(ThisCar, OtherCar);
            }
            else if (ThisCar.StateMgr.CurStateId == "CarChangeLaneState" && ThisCar.Info.Status.LaneIndex == OtherCar.Info.Status.LaneIndex)
            {
                if (ThisCar.StateMgr.LastLaneIndex == OtherCar.StateMgr.LastLaneIndex)
                {
                    DealWithPileup(OtherCar, ThisCar);
                }
                else
                {
                    DealWithLateral(OtherCar, ThisCar);
                }
            }
            else if (OtherCar.StateMgr.LastLaneIndex == ThisCar.Info.Status.LaneIndex)
            {
                if (OtherCar.Info.Status.Reverse != ThisCar.Info.Status.Reverse)
                {
                    DealwithCrash(OtherCar, ThisCar);
                }
                else
                {
                    DealWithPileup(OtherCar, ThisCar);
                }
            }
            else if (OtherCar.Info.Status.Reverse != ThisCar.Info.Status.Reverse)
            {
                if (Math.Abs(OtherCar.Info.Status.HorizontalPosition - OtherCar.Info.Status.LaneIndex) < 0.2f ||
                   Math.Abs(OtherCar.Info.Status.HorizontalPosition - OtherCar.Info.Status.LaneIndex) > 0.7f)
                {
                    DealwithCrash(OtherCar, ThisCar);
                }
                else
                {
                    DealWithLateral(OtherCar, ThisCar);
                }
            }
            else
            {
                if (Math.Abs(OtherCar.Info.Status.HorizontalPosition - OtherCar.Info.Status.LaneIndex) < 0.2f ||
                   Math.Abs(OtherCar.Info.Status.HorizontalPosition - OtherCar.Info.Status.LaneIndex) > 0.7f)
                {
                    DealWithPileup(OtherCar, ThisCar);
                }
                else
                {
                    DealWithLateral(OtherCar, ThisCar);
                }
            }
        }
        else if (ThisCar.Info.Status.Reverse == OtherCar.Info.Status.Reverse)
        {
            // No earlier case matched: same directions give a rear-end hit and opposite directions
            // a head-on crash.
            DealWithPileup(ThisCar, OtherCar);
        }
        else
        {
            DealwithCrash(ThisCar, OtherCar);
        }
        // Combos are reset for each car that is not invincible, unless a Deal method set
        // IsPassive. The early return for a car already rolling over skips this.
        if (!ThisCar.Info.Status.AttrBuff.Invincible && !IsPassive)
        {
            ThisCar.Info.Status.CurCombo = 0;
            ThisCar.Info.Status.CurComboCDTime = 0;
            ThisCar.EventListener.OnComboChanged(0, 0);
        }
        if (!OtherCar.Info.Status.AttrBuff.Invincible && !IsPassive)
        {
            OtherCar.Info.Status.CurCombo = 0;
            OtherCar.Info.Status.CurComboCDTime = 0;
            OtherCar.EventListener.OnComboChanged(0, 0);
        }
    }

    /// <summary>
    /// Side hit. The active car is normally the one that moved: it is bounced back toward its last
    /// lane, while the passive car is slowed, pushed or rolled and loses a life, depending on NOS
    /// and controller types. Lane changes and rolls go through the cars' state managers, and hit
    /// callbacks fire at the end.
    /// </summary>
    void DealWithLateral(GameCar activeCar, GameCar passiveCar)
    {
        // A car holding a NOS object takes the active role when the other car holds none, so the
        // NOS checks below look at it first.
        if (passiveCar.CurNOS != null && activeCar.CurNOS == null)
        {
            GameCar Ex = activeCar;
            activeCar = passiveCar;
            passiveCar = Ex;
        }
        string debugStr = "侧撞：";
        // A playing NOS on either car marks the hit as passive, which spares both combos in
        // CollisionAdjudge.
        if (passiveCar.CurNOS != null && passiveCar.CurNOS.IsPlaying)
        {
            IsPassive = true;
        }
        if (activeCar.CurNOS != null && activeCar.CurNOS.IsPlaying)
        {
            IsPassive = true;
        }
        // NOS path: the active car's NOS is playing. Whichever branch runs, both cars then play
        // the active car's HitSide sound, and the active car's NosHitOtherHander is told which
        // side it hit.
        if (activeCar.CurNOS != null && activeCar.CurNOS.IsPlaying)
        {
            IsPassive = true;
            if (passiveCar.CurNOS != null && passiveCar.CurNOS.IsPlaying)
            {
                // Direction points back to the car's last lane. Coming from lane 1 into lane 2
                // gives -1, so the lane change heads to lane 1; a last lane equal to or above the
                // current one gives 1.
                activeCar.StateMgr.Direction = activeCar.StateMgr.LastLaneIndex < activeCar.Info.Status.LaneIndex ? -1 : 1;
                activeCar.StateMgr.CurChangeLaneStatus.Continuous = false;

                if (activeCar.GUID == ThisCar.GUID)
                {
                    _thisCarLastHandlingAddtion = activeCar.Info.Status.AttrBuff.HandlingAddtion;
                }
                else if (activeCar.GUID == OtherCar.GUID)
                {
                    _otherCarLastHandlingAddtion = activeCar.Info.Status.AttrBuff.HandlingAddtion;
                }
                // Handling is lowered only when the passive car's controller type is below AI1.
                // The value is saved either way, so Update's restore changes nothing when the
                // handling was left alone.
                if (passiveCar.CurCtrllerType < GameCar.ControllerType.AI1)
                {
                    activeCar.Info.Status.AttrBuff.HandlingAddtion = _hitedToChangeLaneHandling - activeCar.Info.Setting.Attr.Handling;
                }
                activeCar.IsPassivity = true;
                activeCar.StateMgr.ChangeState("CarChangeLaneState");
                if (activeCar.StateMgr.Direction == -1)
                {
                    activeCar.Animator.DipLeftPlayer();
                }
                else if (activeCar.StateMgr.Direction == 1)
                {
                    activeCar.Animator.DipRightPlayer();
                }
                debugStr += activeCar.GUID + " from " + activeCar.Info.Status.LaneIndex + " goback to Lane " + (activeCar.Info.Status.LaneIndex + activeCar.StateMgr.Direction) + "\n";

                // If the passive car is changing lanes and the two swapped lanes or share one, it
                // is bounced back to its own last lane too and punished for its own Handling.
                // Otherwise it is punished for the active car's Handling without moving.
                if (passiveCar.StateMgr.CurStateId == "CarChangeLaneState")
                {
                    if (passiveCar.StateMgr.LastLaneIndex == activeCar.Info.Status.LaneIndex &&
                       activeCar.StateMgr.LastLaneIndex == passiveCar.Info.Status.LaneIndex ||
                       passiveCar.Info.Status.LaneIndex == activeCar.Info.Status.LaneIndex)
                    {
                        passiveCar.StateMgr.Direction = passiveCar.StateMgr.LastLaneIndex < passiveCar.Info.Status.LaneIndex ? -1 : 1;
                        passiveCar.StateMgr.CurChangeLaneStatus.Continuous = false;

                        if (passiveCar.GUID == ThisCar.GUID)
                        {
                            _thisCarLastHandlingAddtion = passiveCar.Info.Status.AttrBuff.HandlingAddtion;
                        }
                        else if (passiveCar.GUID == OtherCar.GUID)
                        {
                            _otherCarLastHandlingAddtion = passiveCar.Info.Status.AttrBuff.HandlingAddtion;
                        }
                        if (passiveCar.CurCtrllerType < GameCar.ControllerType.AI1)
                        {
                            passiveCar.Info.Status.AttrBuff.HandlingAddtion = _hitedToChangeLaneHandling - passiveCar.Info.Setting.Attr.Handling;
                        }
                        passiveCar.IsPassivity = true;
                        passiveCar.StateMgr.ChangeState("CarChangeLaneState");
                        debugStr += passiveCar.GUID + " from " + passiveCar.Info.Status.LaneIndex + " goback to Lane " + (passiveCar.Info.Status.LaneIndex + passiveCar.StateMgr.Direction) + "\n";
                        if (passiveCar.StateMgr.Direction == -1)
                        {
                            passiveCar.Animator.DipLeftPlayer();
                        }
                        else if (passiveCar.StateMgr.Direction == 1)
                        {
                            passiveCar.Animator.DipRightPlayer();
                        }
                        passiveCar.StateMgr.PunishTime = passiveCar.Info.Setting.Attr.Handling;
                    }
                    else
                    {
                        passiveCar.StateMgr.PunishTime = activeCar.Info.Setting.Attr.Handling;
                    }
                }
                else
                {
                    passiveCar.StateMgr.PunishTime = activeCar.Info.Setting.Attr.Handling;
                }
                // The active car's punish time and the rule's countdown both equal the active
                // car's Handling, counted in seconds of frame time by Update.
                activeCar.StateMgr.PunishTime = activeCar.Info.Setting.Attr.Handling;
                _punishTime = activeCar.Info.Setting.Attr.Handling;
                // The passive car counts a crashed car only when the active car's type is NPC3 or
                // below. Its callback gets the side opposite to the active car's: an active
                // Direction of -1 gives the active car Left and the passive car Right.
                if (passiveCar.StateMgr.NosHitOtherHander != null)
                {
                    if (activeCar.CurCtrllerType <= GameCar.ControllerType.NPC3)
                    {
                        passiveCar.CStatus.CrashCars++;
                    }
                    GameCar.HitCarPart part = (activeCar.StateMgr.Direction == -1) ? GameCar.HitCarPart.Left : GameCar.HitCarPart.Right;
                    GameCar.HitCarPart part2 = part == GameCar.HitCarPart.Right ? GameCar.HitCarPart.Left : GameCar.HitCarPart.Right;

                    passiveCar.StateMgr.NosHitOtherHander(activeCar, part2);
                }
            }
            else if (passiveCar.CurCtrllerType > GameCar.ControllerType.NPC3)
            {
                // A passive car above NPC3 outside lanes 0 and 3 is shoved one lane in the
                // direction the active car moved. In lane 0 or 3 it stays put and is held at -10
                // instead. Either way it loses a life and the rule lasts for its Handling.
                if (passiveCar.Info.Status.LaneIndex != 0 && passiveCar.Info.Status.LaneIndex != 3)
                {
                    // The sign is the opposite of the bounce-back rule. An active car that came
                    // from lane 1 into lane 2 gives Direction 1, pushing the passive car one lane
                    // up.
                    passiveCar.StateMgr.Direction = activeCar.StateMgr.LastLaneIndex < activeCar.Info.Status.LaneIndex ? 1 : -1;
                    passiveCar.StateMgr.CurChangeLaneStatus.Continuous = false;
                    passiveCar.StateMgr.ChangeState("CarChangeLaneState");
                    debugStr += passiveCar.GUID + " hitted from " + passiveCar.Info.Status.LaneIndex + " to Lane " + (passiveCar.Info.Status.LaneIndex + passiveCar.StateMgr.Direction) + "\n";

                    if (passiveCar.StateMgr.Direction == -1)
                    {
                        passiveCar.Animator.DipLeftPlayer();
                    }
                    else if (passiveCar.StateMgr.Direction == 1)
                    {
                        passiveCar.Animator.DipRightPlayer();
                    }
                    passiveCar.Info.Status.CurLimitSpeed = activeCar.Info.Status.Speed * RuleManager.Instance.LateralSpeedRadio;
                    passiveCar.Info.Status.CurLimitTime = passiveCar.Info.Setting.Attr.Handling;
                    passiveCar.StateMgr.PunishTime = passiveCar.Info.Setting.Attr.Handling;
                    passiveCar.CStatus.Life -= 1;
                    _punishTime = passiveCar.Info.Setting.Attr.Handling;
                }
                else
                {
                    passiveCar.Info.Status.SpeedBeforeLimit = passiveCar.Info.Status.Speed;
                    debugStr += passiveCar.GUID + " hitted to limitSpeed " + passiveCar.Info.Status.CurLimitSpeed + "\n";
                    if (activeCar.StateMgr.LastLaneIndex > activeCar.Info.Status.LaneIndex)
                    {
                        passiveCar.Animator.DipLeftPlayer();
                    }
                    else if (activeCar.StateMgr.LastLaneIndex < activeCar.Info.Status.LaneIndex)
                    {
                        passiveCar.Animator.DipRightPlayer();
                    }
                    // The dip side follows the active car's move, and no dip plays when the active
                    // car's last lane equals its current lane.
                    passiveCar.Info.Status.CurLimitSpeed = -10f;
                    passiveCar.Info.Status.CurLimitTime = passiveCar.Info.Setting.Attr.Handling;
                    passiveCar.StateMgr.PunishTime = passiveCar.Info.Setting.Attr.Handling;
                    passiveCar.CStatus.Life -= 1;
                    _punishTime = passiveCar.Info.Setting.Attr.Handling;
                }
            }
            else
            {
                // A passive car at NPC3 or below rolls left when the active car moved to a lower
                // lane index and right when it moved higher. It is held to the active car's speed
                // (negated for opposite directions) for a limit time of 1. This branch sets no
                // rule punish time, so the rule ends on the next Update.
                if (activeCar.StateMgr.LastLaneIndex > activeCar.Info.Status.LaneIndex)
                {
                    passiveCar.StateMgr.RollFreedomLeft = true;
                }
                else if (activeCar.StateMgr.LastLaneIndex < activeCar.Info.Status.LaneIndex)
                {
                    passiveCar.StateMgr.RollFreedomRight = true;
                }
                passiveCar.Info.Status.CurLimitSpeed = activeCar.Info.Status.Speed * _overCarSpeedRadio;

                passiveCar.Info.Status.CurLimitTime = 1;
                if (passiveCar.Info.Status.Reverse != activeCar.Info.Status.Reverse)
                {
                    passiveCar.Info.Status.CurLimitSpeed *= -1;
                }
                passiveCar.StateMgr.ChangeState("CarOverRollState");
            }
            // Loop is passed as true, so each sound repeats until it is stopped through
            // AudioManager.StopAudio.
            activeCar.AudioMgr.PlayAudio(activeCar.Info.Setting.SFX.HitSide, true);
            passiveCar.AudioMgr.PlayAudio(activeCar.Info.Setting.SFX.HitSide, true);
            if (activeCar.StateMgr.NosHitOtherHander != null)
            {
                if (passiveCar.CurCtrllerType <= GameCar.ControllerType.NPC3)
                {
                    activeCar.CStatus.CrashCars++;
                }
                GameCar.HitCarPart part = (activeCar.StateMgr.Direction == -1) ? GameCar.HitCarPart.Left : GameCar.HitCarPart.Right;
                activeCar.StateMgr.NosHitOtherHander(passiveCar, part);
            }
            return;
        }
        // Path without the active car's NOS: the active car is bounced back to its last lane. Both
        // cars lose a life and are slowed to their own speed times LateralSpeedRadio.
        activeCar.StateMgr.Direction = activeCar.StateMgr.LastLaneIndex < activeCar.Info.Status.LaneIndex ? -1 : 1;
        activeCar.StateMgr.CurChangeLaneStatus.Continuous = false;

        if (activeCar.GUID == ThisCar.GUID)
        {
            _thisCarLastHandlingAddtion = activeCar.Info.Status.AttrBuff.HandlingAddtion;
        }
        else if (activeCar.GUID == OtherCar.GUID)
        {
            _otherCarLastHandlingAddtion = activeCar.Info.Status.AttrBuff.HandlingAddtion;
        }
        // In this path the handling cut follows the active car's own controller type.
        if (activeCar.CurCtrllerType < GameCar.ControllerType.AI1)
        {
            activeCar.Info.Status.AttrBuff.HandlingAddtion = _hitedToChangeLaneHandling - activeCar.Info.Setting.Attr.Handling;
        }
        activeCar.IsPassivity = true;
        activeCar.StateMgr.ChangeState("CarChangeLaneState");
        debugStr += activeCar.GUID + " from " + activeCar.Info.Status.LaneIndex + " goback to Lane " + (activeCar.Info.Status.LaneIndex + activeCar.StateMgr.Direction) + "\n";

        if (activeCar.StateMgr.Direction == -1)
        {
            activeCar.Animator.DipLeftPlayer();
        }
        else if (activeCar.StateMgr.Direction == 1)
        {
            activeCar.Animator.DipRightPlayer();
        }
        // A passive car that is also changing lanes, and that swapped lanes or shares one with the
        // active car, is bounced back as well and punished for its own Handling. Any other passive
        // car keeps its lane and is punished for the active car's Handling.
        if (passiveCar.StateMgr.CurStateId == "CarChangeLaneState")
        {
            if (passiveCar.StateMgr.LastLaneIndex == activeCar.Info.Status.LaneIndex &&
                activeCar.StateMgr.LastLaneIndex == passiveCar.Info.Status.LaneIndex ||
                passiveCar.Info.Status.LaneIndex == activeCar.Info.Status.LaneIndex)
            {
                passiveCar.StateMgr.Direction = passiveCar.StateMgr.LastLaneIndex < passiveCar.Info.Status.LaneIndex ? -1 : 1;
                passiveCar.StateMgr.CurChangeLaneStatus.Continuous = false;

                if (passiveCar.GUID == ThisCar.GUID)
                {
                    _thisCarLastHandlingAddtion = passiveCar.Info.Status.AttrBuff.HandlingAddtion;
                }
                else if (passiveCar.GUID == OtherCar.GUID)
                {
                    _otherCarLastHandlingAddtion = passiveCar.Info.Status.AttrBuff.HandlingAddtion;
                }
                if (passiveCar.CurCtrllerType < GameCar.ControllerType.AI1)
                {
                    passiveCar.Info.Status.AttrBuff.HandlingAddtion = _hitedToChangeLaneHandling - passiveCar.Info.Setting.Attr.Handling;
                }
                passiveCar.IsPassivity = true;
                passiveCar.StateMgr.ChangeState("CarChangeLaneState");
                debugStr += passiveCar.GUID + " from " + passiveCar.Info.Status.LaneIndex + " goback to Lane " + (passiveCar.Info.Status.LaneIndex + passiveCar.StateMgr.Direction) + "\n";

                if (passiveCar.StateMgr.Direction == -1)
                {
                    passiveCar.Animator.DipLeftPlayer();
                }
                else if (passiveCar.StateMgr.Direction == 1)
                {
                    passiveCar.Animator.DipRightPlayer();
                }
                passiveCar.Info.Status.CurLimitSpeed = passiveCar.Info.Status.Speed * RuleManager.Instance.LateralSpeedRadio;
                passiveCar.Info.Status.CurLimitTime = passiveCar.Info.Setting.Attr.Handling;
                passiveCar.StateMgr.PunishTime = passiveCar.Info.Setting.Attr.Handling;
                passiveCar.CStatus.Life -= 1;
            }
            else
            {
                passiveCar.Info.Status.CurLimitSpeed = passiveCar.Info.Status.Speed * RuleManager.Instance.LateralSpeedRadio;
                passiveCar.Info.Status.CurLimitTime = activeCar.Info.Setting.Attr.Handling;
                passiveCar.StateMgr.PunishTime = activeCar.Info.Setting.Attr.Handling;
                passiveCar.CStatus.Life -= 1;
            }
        }
        else
        {
            passiveCar.Info.Status.CurLimitSpeed = passiveCar.Info.Status.Speed * RuleManager.Instance.LateralSpeedRadio;
            passiveCar.Info.Status.CurLimitTime = activeCar.Info.Setting.Attr.Handling;
            passiveCar.StateMgr.PunishTime = activeCar.Info.Setting.Attr.Handling;
            passiveCar.CStatus.Life -= 1;
        }

        // The active car's limit time, its punish time and the rule's countdown all use its
        // Handling, so a Handling of 1.5 gives a 1.5 s penalty and a 1.5 s rule.
        activeCar.Info.Status.CurLimitSpeed = activeCar.Info.Status.Speed * RuleManager.Instance.LateralSpeedRadio;
        activeCar.Info.Status.CurLimitTime = activeCar.Info.Setting.Attr.Handling;
        activeCar.StateMgr.PunishTime = activeCar.Info.Setting.Attr.Handling;
        activeCar.CStatus.Life -= 1;
        _punishTime = activeCar.Info.Setting.Attr.Handling;
        activeCar.AudioMgr.PlayAudio(activeCar.Info.Setting.SFX.HitSide, true);
        passiveCar.AudioMgr.PlayAudio(activeCar.Info.Setting.SFX.HitSide, true);
        // Callback sides: with Direction -1 the active car reports Right and the passive car Left;
        // with 1 it is the reverse.
        if (activeCar.StateMgr.HitOtherCarHander != null)
        {
            GameCar.HitCarPart part = (activeCar.StateMgr.Direction == -1) ? GameCar.HitCarPart.Right : GameCar.HitCarPart.Left;
            activeCar.StateMgr.HitOtherCarHander(passiveCar, part);
        }
        if (passiveCar.StateMgr.HitOtherCarHander != null)
        {
            GameCar.HitCarPart part = (activeCar.StateMgr.Direction == -1) ? GameCar.HitCarPart.Left : GameCar.HitCarPart.Right;
            passiveCar.StateMgr.HitOtherCarHander(activeCar, part);
        }
    }
    /// <summary>
    /// Rear-end hit, with the two cars in either argument order; car1.RequestDistance decides which
    /// one is in front. The front car is slowed, loses a life and dips. A back car below AI1 gets
    /// 1.2 times the front car's speed and is shunted sideways. When the player car is behind, only
    /// the front car is penalised.
    /// </summary>
    void DealWithPileup(GameCar car1, GameCar car2)
    {
        if (car1 == null || car2 == null) return;
        string debugStr = "追尾：";
        GameCar frontCar = null;
        GameCar backCar = null;
        // A positive distance puts car1 in front and a negative one puts car2 there. A distance of
        // exactly 0 leaves both unset, and the method returns with no effect.
        var dis = car1.RequestDistance(car2.GUID);
        if (dis > 0)
        {
            frontCar = car1;
            backCar = car2;
        }
        if (dis < 0)
        {
            frontCar = car2;
            backCar = car1;
        }
        if (frontCar == null || backCar == null) return;
        // A User car behind marks the hit as passive, so CollisionAdjudge keeps both combos.
        if (backCar.CurCtrllerType == GameCar.ControllerType.User)
            IsPassive = true;

        // The front car's NOS is playing: slowing and shunting as in the path below, but the back
        // car's punish time is set inside, and only NOS callbacks fire, Front for the front car
        // and Rear for the back car.
        if (frontCar.CurNOS != null && frontCar.CurNOS.IsPlaying)
        {

            if (backCar.GUID != GameCarManager.PlayerCarGUID)
            {
                // The front car's speed is read before its limit is written, and the back car's
                // limit is built from it: a front car at 200 gives the back car a limit of 240.
                var limitSpeed = frontCar.Info.Status.Speed;
                frontCar.Info.Status.SpeedBeforeLimit = 0;
                frontCar.Info.Status.CurLimitSpeed = frontCar.Info.Status.Speed * RuleManager.Instance.RearEndSpeedRadio;
                frontCar.Info.Status.CurLimitTime = RuleManager.Instance.PunishDuration;
                frontCar.StateMgr.PunishTime = RuleManager.Instance.PunishDuration;
                frontCar.CStatus.Life -= 1;
                if (frontCar != null)
                {
                    frontCar.Animator.DipCrash();
                }

                debugStr += frontCar.GUID + " hit to limitSpeed " + frontCar.Info.Status.CurLimitSpeed + "\n";
                if (backCar.CurCtrllerType < GameCar.ControllerType.AI1)
                {
                    backCar.Info.Status.SpeedBeforeLimit = backCar.Info.Status.Speed;
                    backCar.Info.Status.CurLimitSpeed = limitSpeed * 1.2f;
                    backCar.Info.Status.CurLimitTime = RuleManager.Instance.PunishDuration;
                    backCar.StateMgr.PunishTime = RuleManager.Instance.PunishDuration;

                    backCar.GetCurController()._isHitMe = true;
                    // In lanes 1 and 2 the shunt side is random, since Range(0, 2) returns 0 or 1.
                    // Lane 0 goes to +1 and lane 3 to -1, so the target stays within 0 to 3.
                    if (backCar.Info.Status.LaneIndex != 0 && backCar.Info.Status.LaneIndex != 3)
                    {
                        backCar.StateMgr.Direction = UnityEngine.Random.Range(0, 2) == 0 ? -1 : 1;
                        if (backCar.StateMgr.Direction == -1)
                        {
                            backCar.Animator.DipLeftPlayer();
                        }
                        else
                        {
                            backCar.Animator.DipRightPlayer();
                        }
                    }
                    else
                    {
                        backCar.StateMgr.Direction = backCar.Info.Status.LaneIndex == 0 ? 1 : -1;
                        if (backCar.StateMgr.Direction == -1)
                        {
                            backCar.Animator.DipLeftPlayer();
                        }
                        else
                        {
                            backCar.Animator.DipRightPlayer();
                        }
                    }
                    backCar.StateMgr.CurChangeLaneStatus.Continuous = false;

                }
                if (backCar.GUID == ThisCar.GUID)
                {
                    _thisCarLastHandlingAddtion = backCar.Info.Status.AttrBuff.HandlingAddtion;
                }
                else if (backCar.GUID == OtherCar.GUID)
                {
                    _otherCarLastHandlingAddtion = backCar.Info.Status.AttrBuff.HandlingAddtion;
                }
                // The lane change below runs for every back car, but only one below AI1 had its
                // Direction chosen above. Others keep the Direction their state manager already
                // holds.
                if (backCar.CurCtrllerType < GameCar.ControllerType.AI1)
                {
                    backCar.Info.Status.AttrBuff.HandlingAddtion = _hitedToChangeLaneHandling - backCar.Info.Setting.Attr.Handling;
                }
                backCar.IsPassivity = true;
                backCar.StateMgr.ChangeState("CarChangeLaneState");
                debugStr += backCar.GUID + " hited to limitSpeed " + backCar.Info.Status.CurLimitSpeed + " AND  hitted from " + backCar.Info.Status.LaneIndex + " to Lane " + (backCar.Info.Status.LaneIndex + backCar.StateMgr.Direction) + "\n";
                if (backCar.StateMgr.Direction == -1)
                {
                    backCar.Animator.DipLeftPlayer();
                }
                else if (backCar.StateMgr.Direction == 1)
                {
                    backCar.Animator.DipRightPlayer();
                }
                // A front car changing lanes out of the same last lane as the back car is bounced
                // back to it as well, with the same save-and-lower handling steps.
                if (frontCar.StateMgr.CurStateId == "CarChangeLaneState" && frontCar.StateMgr.LastLaneIndex == backCar.StateMgr.LastLaneIndex)
                {
                    frontCar.StateMgr.Direction = frontCar.StateMgr.LastLaneIndex < frontCar.Info.Status.LaneIndex ? -1 : 1;
                    frontCar.StateMgr.CurChangeLaneStatus.Continuous = false;

                    if (frontCar.GUID == ThisCar.GUID)
                    {
                        _thisCarLastHandlingAddtion = frontCar.Info.Status.AttrBuff.HandlingAddtion;
                    }
                    else if (frontCar.GUID == OtherCar.GUID)
                    {
                        _otherCarLastHandlingAddtion = frontCar.Info.Status.AttrBuff.HandlingAddtion;
                    }
                    if (frontCar.CurCtrllerType < GameCar.ControllerType.AI1)
                    {
                        frontCar.Info.Status.AttrBuff.HandlingAddtion = _hitedToChangeLaneHandling - frontCar.Info.Setting.Attr.Handling;
                    }
                    frontCar.IsPassivity = true;
                    frontCar.StateMgr.ChangeState("CarChangeLaneState");
                }
            }
            //is Player
            else
            {
                // The player car is behind: only the front car is penalised, limited to the
                // player's speed times RearEndSpeedRadio.
                frontCar.Info.Status.SpeedBeforeLimit = 0;
                frontCar.Info.Status.CurLimitSpeed = backCar.Info.Status.Speed * RuleManager.Instance.RearEndSpeedRadio;
                frontCar.Info.Status.CurLimitTime = RuleManager.Instance.PunishDuration;
                frontCar.StateMgr.PunishTime = RuleManager.Instance.PunishDuration;
                frontCar.CStatus.Life -= 1;
                if (frontCar != null)
                {
                    frontCar.Animator.DipCrash();
                }
                debugStr += frontCar.GUID + " hit Player to limitSpeed " + frontCar.Info.Status.CurLimitSpeed + "\n";
            }
            // Both sounds come from the front car's SFX settings, HitFront on the front car and
            // HitRear on the back car, both looping.
            frontCar.AudioMgr.PlayAudio(frontCar.Info.Setting.SFX.HitFront, true);
            backCar.AudioMgr.PlayAudio(frontCar.Info.Setting.SFX.HitRear, true);

            if (frontCar.StateMgr.NosHitOtherHander != null)
            {
                frontCar.StateMgr.NosHitOtherHander(backCar, GameCar.HitCarPart.Front);
            }
            if (backCar.StateMgr.NosHitOtherHander != null)
            {
                backCar.StateMgr.NosHitOtherHander(frontCar, GameCar.HitCarPart.Rear);
            }
            // This return skips the rule's punish time and the plain hit callbacks below, so the
            // rule ends on its next Update.
            return;
        }

        // Path without the front car's NOS: the same front, back and bounce-back handling as
        // above, except that the back car's punish time is left to the common step below.
        if (backCar.GUID != GameCarManager.PlayerCarGUID)
        {
            var limitSpeed = frontCar.Info.Status.Speed;
            frontCar.Info.Status.SpeedBeforeLimit = 0;
            frontCar.Info.Status.CurLimitSpeed = limitSpeed * RuleManager.Instance.RearEndSpeedRadio;
            frontCar.Info.Status.CurLimitTime = RuleManager.Instance.PunishDuration;
            frontCar.StateMgr.PunishTime = RuleManager.Instance.PunishDuration;
            frontCar.CStatus.Life -= 1;
            if (frontCar != null)
            {
                frontCar.Animator.DipCrash();
            }
            if (backCar.CurCtrllerType < GameCar.ControllerType.AI1)
            {
                backCar.Info.Status.SpeedBeforeLimit = backCar.Info.Status.Speed;
                backCar.Info.Status.CurLimitSpeed = limitSpeed * 1.2f;
                backCar.Info.Status.CurLimitTime = RuleManager.Instance.PunishDuration;
                backCar.GetCurController()._isHitMe = true;
                debugStr += backCar.GUID + " hited to limitSpeed " + backCar.Info.Status.CurLimitSpeed + "\n";
                if (backCar.Info.Status.LaneIndex != 0 && backCar.Info.Status.LaneIndex != 3)
                {
                    backCar.StateMgr.Direction = UnityEngine.Random.Range(0, 2) == 0 ? -1 : 1;
                    if (backCar.StateMgr.Direction == -1)
                    {
                        backCar.Animator.DipLeftPlayer();
                    }
                    else
                    {
                        backCar.Animator.DipRightPlayer();
                    }
                }
                else
                {
                    backCar.StateMgr.Direction = backCar.Info.Status.LaneIndex == 0 ? 1 : -1;
                    if (backCar.StateMgr.Direction == -1)
                    {
                        backCar.Animator.DipLeftPlayer();
                    }
                    else
                    {
                        backCar.Animator.DipRightPlayer();
                    }
                }
                backCar.StateMgr.CurChangeLaneStatus.Continuous = false;

            }
            if (backCar.GUID == ThisCar.GUID)
            {
                _thisCarLastHandlingAddtion = backCar.Info.Status.AttrBuff.HandlingAddtion;
            }
            else if (backCar.GUID == OtherCar.GUID)
            {
                _otherCarLastHandlingAddtion = backCar.Info.Status.AttrBuff.HandlingAddtion;
            }
            if (backCar.CurCtrllerType < GameCar.ControllerType.AI1)
            {
                backCar.Info.Status.AttrBuff.HandlingAddtion = _hitedToChangeLaneHandling - backCar.Info.Setting.Attr.Handling;
            }
            backCar.IsPassivity = true;
            backCar.StateMgr.ChangeState("CarChangeLaneState");
            if (frontCar.StateMgr.CurStateId == "CarChangeLaneState" && frontCar.StateMgr.LastLaneIndex == backCar.StateMgr.LastLaneIndex)
            {
                frontCar.StateMgr.Direction = frontCar.StateMgr.LastLaneIndex < frontCar.Info.Status.LaneIndex ? -1 : 1;
                frontCar.StateMgr.CurChangeLaneStatus.Continuous = false;

                if (frontCar.GUID == ThisCar.GUID)
                {
                    _thisCarLastHandlingAddtion = frontCar.Info.Status.AttrBuff.HandlingAddtion;
                }
                else if (frontCar.GUID == OtherCar.GUID)
                {
                    _otherCarLastHandlingAddtion = frontCar.Info.Status.AttrBuff.HandlingAddtion;
                }
                if (frontCar.CurCtrllerType < GameCar.ControllerType.AI1)
                {
                    frontCar.Info.Status.AttrBuff.HandlingAddtion = _hitedToChangeLaneHandling - frontCar.Info.Setting.Attr.Handling;
                }
                frontCar.IsPassivity = true;
                frontCar.StateMgr.ChangeState("CarChangeLaneState");
            }
            debugStr += frontCar.GUID + " hited to limitSpeed " + frontCar.Info.Status.CurLimitSpeed + "\n";
        }
        else
        {
            // The player car is behind: the front car is slowed to the player's speed times
            // RearEndSpeedRadio, and the player gets no punish time.
            frontCar.Info.Status.SpeedBeforeLimit = 0;
            frontCar.Info.Status.CurLimitSpeed = backCar.Info.Status.Speed * RuleManager.Instance.RearEndSpeedRadio;
            frontCar.Info.Status.CurLimitTime = RuleManager.Instance.PunishDuration;
            frontCar.StateMgr.PunishTime = RuleManager.Instance.PunishDuration;
            frontCar.CStatus.Life -= 1;
            if (frontCar != null)
            {
                frontCar.Animator.DipCrash();
            }
            debugStr += frontCar.GUID + " hited to limitSpeed " + frontCar.Info.Status.CurLimitSpeed + "\n";
            backCar.StateMgr.PunishTime = 0;
        }

        frontCar.AudioMgr.PlayAudio(frontCar.Info.Setting.SFX.HitFront, true);
        backCar.AudioMgr.PlayAudio(frontCar.Info.Setting.SFX.HitRear, true);
        // The rule's own countdown is PunishDuration, whatever either car's Handling is.
        _punishTime = RuleManager.Instance.PunishDuration;
        //前车惩罚时间是稍长的
        frontCar.StateMgr.PunishTime = frontCar.Info.Setting.Attr.Handling;
        // A back car other than the player waits PunishDuration; the player car gets 0, matching
        // the branch above.
        backCar.StateMgr.PunishTime = backCar.GUID != GameCarManager.PlayerCarGUID ? RuleManager.Instance.PunishDuration : 0;
        if (frontCar.StateMgr.HitOtherCarHander != null)
        {
            frontCar.StateMgr.HitOtherCarHander(backCar, GameCar.HitCarPart.Front);
        }
        if (backCar.StateMgr.HitOtherCarHander != null)
        {
            backCar.StateMgr.HitOtherCarHander(frontCar, GameCar.HitCarPart.Rear);
        }
    }
    /// <summary>
    /// Head-on crash, with each car handled on its own. A car below AI1 rolls front into
    /// CarOverRollState. A car at AI1 or above is slowed to its speed times HeadOnSpeedRadio, loses
    /// a life, plays the big-crash dip and HitFront sound, and fires its NOS or plain hit callback.
    /// No rule punish time is set, so Update ends the rule on its next call.
    /// </summary>
    void DealwithCrash(GameCar activeCar, GameCar passiveCar)
    {
        string debug = "";

        // An active car below AI1 is held to its own speed times HeadOnSpeedRadio for
        // PunishDuration and loses a life before rolling; it fires no callback.
        if (activeCar.CurCtrllerType < GameCar.ControllerType.AI1)
        {
            activeCar.StateMgr.RollFront = true;
            activeCar.Info.Status.CurLimitSpeed = activeCar.Info.Status.Speed * RuleManager.Instance.HeadOnSpeedRadio;
            activeCar.Info.Status.CurLimitTime = RuleManager.Instance.PunishDuration;
            activeCar.StateMgr.PunishTime = RuleManager.Instance.PunishDuration;
            activeCar.CStatus.Life -= 1;

            if (activeCar.Info.Status.Reverse != passiveCar.Info.Status.Reverse)
            {
                activeCar.Info.Status.CurLimitSpeed *= -1;
            }
            activeCar.StateMgr.ChangeState("CarOverRollState");
            debug += activeCar.GUID + " is Over\n";
        }
        else
        {
            activeCar.Info.Status.SpeedBeforeLimit = 0;
            activeCar.Info.Status.CurLimitSpeed = activeCar.Info.Status.Speed * RuleManager.Instance.HeadOnSpeedRadio;
            activeCar.Info.Status.CurLimitTime = RuleManager.Instance.PunishDuration;
            activeCar.StateMgr.PunishTime = RuleManager.Instance.PunishDuration;
            activeCar.CStatus.Life -= 1;
            if (activeCar != null)
            {
                activeCar.Animator.DipBigCrash();
            }
            activeCar.AudioMgr.PlayAudio(activeCar.Info.Setting.SFX.HitFront, true);
            // While the car's NOS plays it reports through NosHitOtherHander, otherwise through
            // HitOtherCarHander, each time with the Front part.
            if (activeCar.CurNOS != null && activeCar.CurNOS.IsPlaying)
            {
                if (activeCar.StateMgr.NosHitOtherHander != null)
                {
                    activeCar.StateMgr.NosHitOtherHander(passiveCar, GameCar.HitCarPart.Front);
                }
            }
            else
            {

                if (activeCar.StateMgr.HitOtherCarHander != null)
                {
                    activeCar.StateMgr.HitOtherCarHander(passiveCar, GameCar.HitCarPart.Front);
                }
            }
            debug += activeCar.GUID + " slow down " + activeCar.Info.Status.CurLimitSpeed + "\n";
        }

        // A passive car below AI1 gets no ratio: it is held to the active car's full speed for a
        // limit time of 1, with no punish time and no life lost.
        if (passiveCar.CurCtrllerType < GameCar.ControllerType.AI1)
        {
            passiveCar.StateMgr.RollFront = true;
            passiveCar.Info.Status.CurLimitSpeed = activeCar.Info.Status.Speed;
            passiveCar.Info.Status.CurLimitTime = 1;
            if (passiveCar.Info.Status.Reverse != activeCar.Info.Status.Reverse)
            {
                passiveCar.Info.Status.CurLimitSpeed *= -1;
            }
            passiveCar.StateMgr.ChangeState("CarOverRollState");
            debug += passiveCar.GUID + " is Over\n";
        }
        else
        {
            // Slowing uses each car's own speed, so a passive car at 150 is held to 150 times
            // HeadOnSpeedRadio for PunishDuration.
            passiveCar.Info.Status.SpeedBeforeLimit = 0;
            passiveCar.Info.Status.CurLimitSpeed = passiveCar.Info.Status.Speed * RuleManager.Instance.HeadOnSpeedRadio;
            passiveCar.Info.Status.CurLimitTime = RuleManager.Instance.PunishDuration;
            passiveCar.StateMgr.PunishTime = RuleManager.Instance.PunishDuration;
            passiveCar.CStatus.Life -= 1;
            if (passiveCar != null)
            {
                passiveCar.Animator.DipBigCrash();
            }
            passiveCar.AudioMgr.PlayAudio(passiveCar.Info.Setting.SFX.HitFront, true);
            if (passiveCar.CurNOS != null && passiveCar.CurNOS.IsPlaying)
            {
                if (passiveCar.StateMgr.NosHitOtherHander != null)
                {
                    passiveCar.StateMgr.NosHitOtherHander(activeCar, GameCar.HitCarPart.Front);
                }
            }
            else
            {

                if (passiveCar.StateMgr.HitOtherCarHander != null)
                {
                    passiveCar.StateMgr.HitOtherCarHander(activeCar, GameCar.HitCarPart.Front);
                }
            }
            debug += passiveCar.GUID + " slow down " + passiveCar.Info.Status.CurLimitSpeed + "\n";
        }
    }
}
