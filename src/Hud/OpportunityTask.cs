/*
 * Keeps a static list of pending opportunity offers, each identified by a sim and a 64-bit
 * opportunity ID. Start adds an offer unless one with the same pair is already pending and
 * notifies OpportunityReceived listeners. Finish removes it, reports acceptance or rejection to
 * the HUD model, notifies OpportunityRemoved listeners and disposes it. An offer created with a
 * positive timeout schedules a threaded one-shot function that finishes it as rejected unless it
 * has already been finished. Unload disposes all pending offers without reporting them.
 */
using System;
using System.Collections.Generic;

using Sims3.SimIFace;
using System.Runtime.CompilerServices;

namespace Sims3.UI.Hud
{
    /// <summary>
    /// Value wrapper for an opportunity GUID; ==, != and Equals all compare only mGuid, and Equals
    /// returns false for any object that is not an OpportunityID.
    /// </summary>
    public struct OpportunityID
    {
        public ulong mGuid;

        //-----------------------------------------------------------
        public OpportunityID(ulong guid)
        {
            mGuid = guid;
        }

        //-----------------------------------------------------------
        public static bool operator ==(OpportunityID opp0, OpportunityID opp1)
        {
            return (opp0.mGuid == opp1.mGuid);
        }
        //-----------------------------------------------------------
        public static bool operator !=(OpportunityID opp0, OpportunityID opp1)
        {
            return (opp0.mGuid != opp1.mGuid);
        }
        //-----------------------------------------------------------
        public override bool Equals(object obj)
        {
            if (!(obj is OpportunityID))
            {
                return false;
            }

            OpportunityID opp1 = (OpportunityID)obj;
            return (this.mGuid == opp1.mGuid);
        }
        //-----------------------------------------------------------
        public override int GetHashCode()
        {
            // XORs the high 32 bits into the low 32 bits and keeps the low 32 bits as the hash:
            // 0x0000000100000002 gives 1 XOR 2 = 3. Equal GUIDs always produce equal hashes,
            // consistent with Equals.
            return ((int)((mGuid >> 32) ^ mGuid));
        }
    }

    public class OpportunityTask : IDisposable
    {
        public delegate void PendingOpportunityNotification(OpportunityTask task, bool accept);
        /// <summary>
        /// Pending tasks in insertion order; FindLatest relies on this order to return the newest
        /// task for a sim.
        /// </summary>
        private static List<OpportunityTask> sTasks = new List<OpportunityTask>();

        private static PendingOpportunityNotification sOpportunityReceived;
        private static PendingOpportunityNotification sOpportunityRemoved;

        //-----------------------------------------------------------
        public static void Unload()
        {
            // Disposing only stops each task's timeout; nothing is sent to the HUD model and no
            // OpportunityRemoved event is raised.
            foreach (OpportunityTask t in sTasks)
            {
                t.Dispose();
            }
            
            sTasks.Clear();
        }

        //-----------------------------------------------------------
        public static bool Start(ObjectGuid simID, 
                                  ulong oppID, 
                                  ThumbnailKey thumbKey,
                                  string opportunityName, 
                                  string opportunityDesc,
                                  bool prompt,
                                  float timeout,
                                  ObjectGuid sourceSimID,
                                  OpportunityDialog.OpportunityType opportunityType,
                                  string objectiveText,
                                  string rewardText,
                                  OpportunityDialog.MaptagObjectInfo mapTagObject,
                                  OpportunityDialog.DescriptionBackgroundType backgroundType)
        {
            bool showDialog = false;
            // If an offer for the same sim and ID is already pending, it is left unchanged, with
            // no new task and no event.
            OpportunityTask task = Find(simID, new OpportunityID(oppID));

            if (null == task)
            {
                task = new OpportunityTask(simID, oppID, thumbKey, opportunityName, opportunityDesc,
                                           prompt, timeout, sourceSimID, opportunityType, objectiveText, rewardText,
                                           mapTagObject, backgroundType);
                sTasks.Add(task);

                if (sOpportunityReceived != null)
                {
                    // Listeners receive the same showDialog flag that Start returns.
                    sOpportunityReceived(task, showDialog);
                }
            }

            return showDialog;
        }

        //-----------------------------------------------------------
        public static void Finish(OpportunityTask task, bool accept)
        {
            // The task leaves the list first, so Find no longer returns it even when the HUD model
            // is unavailable and the remaining steps are skipped.
            sTasks.Remove(task);
            if ((Responder.Instance != null) && (Responder.Instance.HudModel != null))
            {
                // Marking the task finished before reporting means a later Timeout call will not
                // finish it a second time.
                task.mFinished = true;
                if (accept)
                {
                    // The sim and GUID stored at creation identify the offer to the HUD model.
                    Responder.Instance.HudModel.AcceptOpportunity(task.mSimID, task.mOpportunityID.mGuid);
                }
                else
                {
                    Responder.Instance.HudModel.RejectOpportunity(task.mSimID, task.mOpportunityID.mGuid);
                }

                if (sOpportunityRemoved != null)
                {
                    sOpportunityRemoved(task, accept);
                }

                // Disposing stops and destroys any pending timeout function.
                task.Dispose();
            }
        }

        //-----------------------------------------------------------
        public static OpportunityTask Find(ObjectGuid simID, OpportunityID oppID)
        {
            foreach (OpportunityTask t in sTasks)
            {
                if ((t.mSimID == simID) && (t.mOpportunityID == oppID))
                {
                    return t;
                }
            }
            return null;
        }
        //-----------------------------------------------------------
        public static OpportunityTask FindLatest(ObjectGuid simID)
        {
            // Scans from the end so that the most recently started task for the sim is returned.
            for (int i = sTasks.Count - 1; i >= 0; i--)
            {
                if (sTasks[i].mSimID == simID)
                {
                    return sTasks[i];
                }
            }
            return null;
        }

        //-----------------------------------------------------------
        public static event PendingOpportunityNotification OpportunityReceived { [MethodImpl(MethodImplOptions.Synchronized)] add { sOpportunityReceived += value; } [MethodImpl(MethodImplOptions.Synchronized)] remove { sOpportunityReceived -= value; } }
        //-----------------------------------------------------------
        public static event PendingOpportunityNotification OpportunityRemoved { [MethodImpl(MethodImplOptions.Synchronized)] add { sOpportunityRemoved += value; } [MethodImpl(MethodImplOptions.Synchronized)] remove { sOpportunityRemoved -= value; } }

        private OpportunityID mOpportunityID = new OpportunityID();
        private string mOpportunityName;
        private string mOpportunityDesc;
        private ObjectGuid mSimID;
        private ObjectGuid mSourceSimID;
        private bool mPrompt;
        private bool mFinished = false;
        OneShotFunctionThreaded mTask = null;
        private ThumbnailKey mThumbKey;
        private OpportunityDialog.OpportunityType mOppType;
        string mObjectiveText;
        private string mRewardText;
        private OpportunityDialog.MaptagObjectInfo mMapTagObject;
        private OpportunityDialog.DescriptionBackgroundType mBackgroundType;

        //-----------------------------------------------------------
        private OpportunityTask(ObjectGuid simID, 
                                 ulong oppID, 
                                 ThumbnailKey thumbKey,
                                 string opportunityName, 
                                 string opportunityDesc, 
                                 bool prompt, 
                                 float timeout,
                                 ObjectGuid sourceSimID,
                                 OpportunityDialog.OpportunityType opportunityType,
                                 string objectiveText,
                                 string rewardText,
                                 OpportunityDialog.MaptagObjectInfo mapTagObject,
                                 OpportunityDialog.DescriptionBackgroundType backgroundType)
        {
            mSimID = simID;
            // The ID starts as a default OpportunityID, and only its GUID is set here.
            mOpportunityID.mGuid = oppID;
            mOpportunityName = opportunityName;
            mOpportunityDesc = opportunityDesc;
            mPrompt = prompt;
            mThumbKey = thumbKey;
            mSourceSimID = sourceSimID;
            mOppType = opportunityType;
            mObjectiveText = objectiveText;
            mRewardText = rewardText;
            mMapTagObject = mapTagObject;
            mBackgroundType = backgroundType;

            // A timeout of zero or less means the offer never expires on its own; otherwise a
            // one-shot threaded function registered with the simulator calls Timeout after that
            // delay.
            if (timeout > 0.0f)
            {
                mTask = new OneShotFunctionThreaded(Timeout, timeout);
                Simulator.AddObject(mTask);
            }
        }

        //-----------------------------------------------------------
        ~OpportunityTask()
        {
            // The finalizer passes true, so it cleans up the timeout function but skips
            // SuppressFinalize.
            Dispose(true);
        }

        //-----------------------------------------------------------
        public void Dispose()
        {
            // Explicit disposal also suppresses finalization; repeated calls skip the cleanup
            // because mTask is nulled the first time.
            Dispose(false);
        }

        //-----------------------------------------------------------
        void Dispose(bool fromDtor)
        {
            // Stops the timeout function, removes it from the simulator and drops the reference,
            // so later calls skip this block.
            if (mTask != null)
            {
                mTask.Stop();
                Simulator.DestroyObject(mTask.ObjectId);
                mTask = null;
            }

            if (!fromDtor)
            {
                GC.SuppressFinalize(this);
            }
        }

        //-----------------------------------------------------------
        void Timeout()
        {
            // Rejects the offer only if it has not already been finished through Finish.
            if (!mFinished)
            {
                Finish(this, false);
            }
        }

        public string Name
        {
            get { return mOpportunityName; }
        }

        public string Description
        {
            get { return mOpportunityDesc; }
        }

        public ObjectGuid SimID
        {
            get { return mSimID; }
        }

        public ObjectGuid SourceSimID
        {
            get { return mSourceSimID; }
        }

        public OpportunityID OpportunityID
        {
            get { return mOpportunityID; }
        }

        public bool Prompt
        {
            get { return mPrompt; }
        }

        public ThumbnailKey ThumbKey
        {
            get { return mThumbKey; }
        }
        public OpportunityDialog.OpportunityType OppType
        {
            get { return mOppType; }
        }
        public String ObjectiveText
        {
            get { return mObjectiveText; }
        }
        public string RewardText
        {
            get { return mRewardText; }
        }
        public OpportunityDialog.MaptagObjectInfo MapTagObject
        {
            get { return mMapTagObject; }
        }
        public OpportunityDialog.DescriptionBackgroundType BackgroundType
        {
            get { return mBackgroundType; }
        }
    }


}
